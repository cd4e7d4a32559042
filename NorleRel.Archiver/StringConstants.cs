/*
 * Holds the name and description texts of the value-changed storage condition, as static fields
 * that can be reassigned.
 */
using System;

namespace NorleRel.Archiver
{
    /// <summary>
    /// 归档用到的名称
    /// </summary>
    public static class StringConstants
    {
        public static String ValueChangedConditionName = "数据变化";

        public static String ValueChangedConditionDescription = "数据发生变化时存储";
    }
}
