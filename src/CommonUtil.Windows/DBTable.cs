/*
 * Defines the kind of data change (insert, update, delete) and one SQL condition made of logic,
 * field, operator and value strings. Operate translates short operator names into SQL symbols when
 * read.
 */
using System;

namespace CommonUtil
{    
    /// <summary>
    /// 数据操作类型: 插入, 更新, 删除
    /// </summary>
    public enum DBHelper_IUD
    {
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// SQL查询条件: 逻辑, 字段, 操作符, 值
    /// </summary>
    public class DB_SqlCondition
    {
        public string Operate
        {
            set
            {
                _operate = value;
            }
            get
            {
                // An unset or whitespace value reads as "=", and "gt", "lt", "gte" and "lte"
                // become ">", "<", ">=" and "<=". Anything else is returned unchanged, so "like"
                // or ">" pass through. The match is case-sensitive, so "GT" is also returned as
                // is.
                if (String.IsNullOrWhiteSpace(_operate))
                    return "=";
                else
                {
                    switch (_operate)
                    { 
                        case "gt":
                            return ">";
                        case "lt":
                            return "<";
                        case "gte":
                            return ">=";
                        case "lte":
                            return "<=";
                    }
                    return _operate;
                }
            }
        }
        public string Logic = "";
        public string Field = "";
        protected string _operate = "";
        public string Value = "";
    }
}
