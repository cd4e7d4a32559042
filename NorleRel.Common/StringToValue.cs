/*
 * Converts text to the given type with Convert.ChangeType and the invariant culture, so "2.5"
 * becomes 2.5 whatever the machine locale; text that cannot be converted throws.
 */
using System;
using System.Globalization;

namespace NorleRel.Common
{
    /// <summary>
    /// 文字转换为指定类型的值(不变区域性)
    /// </summary>
    public static class StringToValue
    {
        public static object ToValue(Type type, string text)
        {
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
