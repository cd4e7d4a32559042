/*
 * Turns each channel element of the project into a MemoryChannel, giving an empty array when the
 * project has no channels element; a bad channel element throws out of the constructor.
 */
using System.Linq;
using System.Xml.Linq;
using NorleRel.Interfaces;

namespace NorleRel.Common
{
    /// <summary>
    /// 项目声明的测点
    /// </summary>
    public class CommunicationPlugins
    {
        public CommunicationPlugins(XElement channels)
        {
            ChannelArray = channels == null ? new IChannel[0]
                : channels.Elements("channel").Select(e => (IChannel)new MemoryChannel(e)).ToArray();
        }

        public IChannel[] ChannelArray { get; private set; }
    }
}
