/*
 * Wraps Convert.ChangeType so that a failed conversion, such as "abc" to int, or a null target
 * type, gives null instead of throwing.
 */
using System;

namespace CommonUtil
{
    public class AppUtil
    {
        /// <summary>
        /// 将字符串转换成指定类型, 不能转换时返回null
        /// </summary>
        public static object ConvertObject(string value, Type type)
        {
            try
            {
                return Convert.ChangeType(value, type);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
