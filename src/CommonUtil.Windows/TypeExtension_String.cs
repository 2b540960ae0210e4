/*
 * String extension methods for placeholder formatting, for parsing that falls back to 0 or false,
 * for matching any of several substrings, and for cutting text between two markers.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommonUtil
{
    /// <summary>
    /// string的扩展方法
    /// </summary>
    public static class TypeExtension_String
    {
        /// <summary>
        /// 格式化: {?}按顺序填入参数, {0}{1}...按序号填入参数
        /// </summary>
        public static string Format_Ext(this string str, params object[] args)
        {
            // Only {?} advances this counter; numbered placeholders do not. For example,
            // "{?}-{0}-{?}" with ("a", "b") gives "a-a-b".
            int next = 0;
            return Regex.Replace(str, @"\{(\?|\d+)\}", m =>
            {
                // A number too large for int makes int.Parse throw OverflowException.
                int idx = m.Groups[1].Value == "?" ? next++ : int.Parse(m.Groups[1].Value);
                // A placeholder with no matching argument, such as {5} with two arguments, stays
                // in the text unchanged. A null argument becomes "".
                return idx < args.Length ? Convert.ToString(args[idx]) : m.Value;
            });
        }

        public static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        public static int ToInt(this string str)
        {
            int result;
            // Null, empty or non-integer text such as "3.5" gives 0.
            return int.TryParse(str, out result) ? result : 0;
        }

        public static bool ToBoolean(this string str)
        {
            bool result;
            // Returns true only for text that parses as true, in any letter case; anything
            // unparsable gives false.
            return bool.TryParse(str, out result) && result;
        }

        /// <summary>
        /// 是否包含其中一个字符串
        /// </summary>
        public static bool Contains_OneOf(this string str, string[] items, bool ignoreCase = false)
        {
            if (str == null) return false;
            // An empty items array gives false. An empty item matches any non-null string, because
            // IndexOf("") is 0.
            return items.Any(item => str.IndexOf(item, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0);
        }

        /// <summary>
        /// 取两个标记之间的字符串: start为""时从头开始, end为null时到末尾
        /// </summary>
        public static string Mid(this string str, string start, string end)
        {
            int from = 0;
            if (!string.IsNullOrEmpty(start))
            {
                // The first occurrence of start is used, and end is searched only after it. For
                // example, "a[b]c[d]".Mid("[", "]") gives "b".
                from = str.IndexOf(start);
                // When start is not found, the result is empty rather than the whole string.
                if (from < 0) return "";
                from += start.Length;
            }
            // An end of "" is found right at from, so the result is empty. An end that is not
            // found gives the rest of the string.
            int to = end == null ? -1 : str.IndexOf(end, from);
            return to < 0 ? str.Substring(from) : str.Substring(from, to - from);
        }

        public static string[] Split(this string str, bool removeEmptyEntries, params string[] separator)
        {
            return str.Split(separator, removeEmptyEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }
    }
}
