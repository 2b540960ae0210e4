/*
 * Extension helpers that read one DataTable cell as a string, with DBNull mapped to null, and that
 * return a sorted copy of a table.
 */
using System;
using System.Data;

namespace CommonUtil
{
    /// <summary>
    /// DataTable的扩展方法
    /// </summary>
    public static class TypeExtension_DataTable
    {
        /// <summary>
        /// 单元格的值, DBNull时为null
        /// </summary>
        public static string Value(this DataTable dt, int row, int col)
        {
            object val = dt.Rows[row][col];
            return val == DBNull.Value ? null : val.ToString();
        }

        public static string Value(this DataTable dt, int row, string col)
        {
            object val = dt.Rows[row][col];
            return val == DBNull.Value ? null : val.ToString();
        }

        public static DataTable SortBy(this DataTable dt, string column)
        {
            DataView dv = dt.DefaultView;
            // Sort is set on the table's shared DefaultView, so it stays on dt.DefaultView after
            // the call. The column argument uses DataView sort syntax, such as "name DESC".
            dv.Sort = column;
            return dv.ToTable();
        }
    }
}
