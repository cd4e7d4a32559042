/*
 * Defines a serializable storage condition that takes its name and description from
 * StringConstants, exposes a dead-zone interval in seconds that can be edited, and reports no
 * column-type support.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorleRel.Archiver
{
	/// <summary>
	/// 数据发生变化存储条件
	/// </summary>
	[Serializable()]
	public class ValueChangedCondition : BaseCondition
	{
		/// <summary>
		/// Dead-zone time in seconds, 60 by default; the setter stores any value, including zero or
		/// negatives, without checking it.
		/// </summary>
		private int interval = 60;

		public ValueChangedCondition()
		{
		}

		~ValueChangedCondition()
		{
		}

		/// <summary>
		/// 存储条件类型名
		/// </summary>
		public override string Name
		{
			get
			{
				return StringConstants.ValueChangedConditionName;
			}
		}

		/// <summary>
		/// 描述
		/// </summary>
		public override string Description
		{
			get
			{
				return StringConstants.ValueChangedConditionDescription;
			}
		}

		/// <summary>
		/// 处理
		/// </summary>
		public override void Process()
		{

		}

		/// <summary>
		/// 存储间隔
		/// </summary>
		[DisplayName("死区时间(s)"),
		Description("死区时间，单位秒，如果超过设定时间数据未发生变化，执行存储")]
		public int Interval
		{
			get
			{
				return interval;
			}
			set
			{
				interval = value;
			}
		}

		/// <summary>
		/// 是否支持存储到ADU，BDU,或者映射
		/// </summary>
		[Browsable(false)]
		public override bool SupportColType
		{
			get
			{
				// Fixed at false, and hidden from property grids.
				return false;
			}
		}
	}
}
