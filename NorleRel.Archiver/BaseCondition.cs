using System;

namespace NorleRel.Archiver
{
    /// <summary>
    /// 存储条件基类
    /// </summary>
    [Serializable()]
    public abstract class BaseCondition
    {
        /// <summary>
        /// 存储条件类型名
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// 描述
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// 处理
        /// </summary>
        public abstract void Process();

        /// <summary>
        /// 是否支持列式存储
        /// </summary>
        public virtual bool SupportColType
        {
            get { return true; }
        }
    }
}
