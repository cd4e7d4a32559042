/*
 * Declares the channel contract used across the program: a full id of the form "PluginId.Name",
 * value limits, a settable value with a change event, and a status enum.
 */
using System;

namespace NorleRel.Interfaces
{
    /// <summary>
    /// 测点接口
    /// </summary>
    public interface IChannel
    {
        string Name { get; }

        /// <summary>
        /// 全名: "PluginId.Name"
        /// </summary>
        string FullId { get; }

        string PluginId { get; }

        int Level { get; }

        double RangeMax { get; }

        double RangeMin { get; }

        double DeadZone { get; }

        string Unit { get; }

        string Description { get; }

        bool IsReadOnly { get; }

        Type Type { get; }

        object Value { get; set; }

        ChannelStatusFlags StatusFlags { get; }

        /// <summary>
        /// 值最近一次改变的时间
        /// </summary>
        DateTime ModifyTime { get; }

        /// <summary>
        /// 值最近一次写入的时间
        /// </summary>
        DateTime ValueUpdateTime { get; }

        /// <summary>
        /// MemoryChannel raises this on every write, even when the value is unchanged.
        /// </summary>
        event EventHandler ValueChanged;
    }

    /// <summary>
    /// 测点状态标志
    /// </summary>
    public enum ChannelStatusFlags
    {
        Unknown = 0,
        Good = 1,
        Bad = 2,
        NotTransfer = 3,
        NotUsed = 65535,
    }
}
