/*
 * Names one channel of an archive rule by plugin id and channel name, and looks it up in the
 * current environment whenever Channel is read.
 */
using NorleRel.Common;
using NorleRel.Interfaces;

namespace NorleRel.Archiver
{
    /// <summary>
    /// 归档规则中的测点
    /// </summary>
    public class ChannelInfo
    {
        public string PluginId { get; set; }

        public string ChannelName { get; set; }

        /// <summary>
        /// 当前环境中的测点 "PluginId.ChannelName", 不存在时为 null
        /// </summary>
        public IChannel Channel
        {
            // The key is rebuilt on every read, so PluginId "p1" with ChannelName "temp" looks up
            // "p1.temp".
            get { return Env.Current.GetChannel(PluginId + "." + ChannelName); }
        }
    }
}
