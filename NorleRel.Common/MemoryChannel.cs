/*
 * A channel whose value lives in memory. The constructor reads identity, type, limits and an
 * optional initial value from a channel element. The Value setter records write and change times,
 * resets status to Good and raises ValueChanged. Nothing else in the class changes the value or
 * the status.
 */
using System;
using System.Xml.Linq;
using NorleRel.Interfaces;

namespace NorleRel.Common
{
    /// <summary>
    /// 内存测点: 值保存在内存中, 初值来自项目文件
    /// </summary>
    public class MemoryChannel : IChannel
    {
        object value;

        public MemoryChannel(XElement e)
        {
            PluginId = (string)e.Attribute("plugin");
            Name = (string)e.Attribute("name");
            // Throws when the type name cannot be resolved; without the attribute, the channel is
            // a Double.
            Type = Type.GetType((string)e.Attribute("type") ?? "System.Double", true);
            Unit = (string)e.Attribute("unit") ?? "";
            Description = (string)e.Attribute("description") ?? "";
            // Parsed with XML number syntax, independent of culture; missing limits are 0.
            RangeMin = (double?)e.Attribute("min") ?? 0;
            RangeMax = (double?)e.Attribute("max") ?? 0;
            DeadZone = (double?)e.Attribute("deadzone") ?? 0;
            Level = (int?)e.Attribute("level") ?? 0;
            IsReadOnly = bool.Parse((string)e.Attribute("readonly") ?? "false");
            string text = (string)e.Attribute("value");
            // The initial text converts with the invariant culture, so "1.5" becomes 1.5 for a
            // Double. Without text, a string channel gets "" because string has no parameterless
            // constructor, and a Double gets 0.
            if (text != null)
                value = StringToValue.ToValue(Type, text);
            else
                value = Type == typeof(string) ? "" : Activator.CreateInstance(Type);
            StatusFlags = ChannelStatusFlags.Good;
            ModifyTime = ValueUpdateTime = DateTime.Now;
        }

        public string Name { get; private set; }

        public string FullId
        {
            get { return PluginId + "." + Name; }
        }

        public string PluginId { get; private set; }

        public int Level { get; private set; }

        public double RangeMax { get; private set; }

        public double RangeMin { get; private set; }

        public double DeadZone { get; private set; }

        public string Unit { get; private set; }

        public string Description { get; private set; }

        public bool IsReadOnly { get; private set; }

        public Type Type { get; private set; }

        /// <summary>
        /// 写值: 记录写入时间, 值改变时记录改变时间, 状态置为 Good 并触发 ValueChanged
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {
                DateTime now = DateTime.Now;
                // object.Equals handles null on either side and compares boxed values by value.
                // Example: writing 5 and then 5 again moves ValueUpdateTime twice but ModifyTime
                // once, and raises ValueChanged both times.
                if (!Equals(this.value, value))
                    ModifyTime = now;
                this.value = value;
                ValueUpdateTime = now;
                StatusFlags = ChannelStatusFlags.Good;
                EventHandler handler = ValueChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public ChannelStatusFlags StatusFlags { get; private set; }

        public DateTime ModifyTime { get; private set; }

        public DateTime ValueUpdateTime { get; private set; }

        public event EventHandler ValueChanged;
    }
}
