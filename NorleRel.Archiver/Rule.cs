/*
 * Parses rule elements. Each rule has a name, a write interval in seconds (default 1) and a list
 * of plugin/channel pairs whose dotted names are the table's column names. ChannelsSettings turns
 * a parent element into an array of rules, which is empty when the element is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NorleRel.Archiver
{
    /// <summary>
    /// 归档规则: 一个规则的测点存在同名表中
    /// </summary>
    public class Rule
    {
        /// <summary>
        /// 本次运行尚未写入第一行
        /// </summary>
        public bool isFirst = true;

        /// <summary>
        /// 本次运行已重建过表
        /// </summary>
        public bool reCreate;

        public Rule(XElement e)
        {
            Name = (string)e.Attribute("name");
            // An interval that is not an integer throws while loading.
            Interval = (int?)e.Attribute("interval") ?? 1;
            Channels = e.Elements("channel").Select(c => new ChannelInfo
            {
                PluginId = (string)c.Attribute("plugin"),
                ChannelName = (string)c.Attribute("name")
            }).ToList();
        }

        public string Name { get; private set; }

        /// <summary>
        /// 存储间隔(秒)
        /// </summary>
        public int Interval { get; private set; }

        public List<ChannelInfo> Channels { get; private set; }

        /// <summary>
        /// "PluginId.ChannelName", 与表的列名相同
        /// </summary>
        public string[] ChannelNames
        {
            // Built anew on each read. A missing attribute concatenates as empty text, so a
            // channel without a plugin gives ".T".
            get { return Channels.Select(c => c.PluginId + "." + c.ChannelName).ToArray(); }
        }
    }

    /// <summary>
    /// 归档规则设置
    /// </summary>
    public class ChannelsSettings
    {
        public ChannelsSettings(XElement archiver)
        {
            Rules = archiver == null ? new Rule[0] : archiver.Elements("rule").Select(r => new Rule(r)).ToArray();
        }

        public Rule[] Rules { get; private set; }
    }
}
