/*
 * Writes through the indexer, so a new key is added and an existing key is overwritten, never
 * throwing on a repeat as Dictionary.Add would.
 */
using System.Collections.Generic;

namespace CommonUtil
{
    /// <summary>
    /// Dictionary的扩展方法
    /// </summary>
    public static class TypeExtension_Dictionary
    {
        /// <summary>
        /// 不存在则添加, 存在则更新
        /// </summary>
        public static void CreateOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            dict[key] = value;
        }
    }
}
