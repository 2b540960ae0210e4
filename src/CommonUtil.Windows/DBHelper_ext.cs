/*
 * Turns column definitions into UI: an HTML edit table with matching JSON control metadata, a
 * bound GridView, or a code-to-description map. The definitions are a DataTable with name,
 * comment, default, isnullable, standfor_value and per-mode columns. standfor_value holds coded
 * choices, split by DBHelper.splite_tags into items and by DBHelper.splite_operator into code/text
 * pairs, and all three methods parse it the same way. Row data comes from a second DataTable read
 * through the Value extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Web;
using System.Web.UI;

namespace CommonUtil
{
    /// <summary>
    /// 1，该类的CS文件在项目 CommonUtil.Windows/DBHelper_ext.cs
    /// 2，改类引用了:
    ///         CommonUtil.Windows/TypeExtension_DataTable.cs
    ///         CommonUtil.Windows/TypeExtension_String.cs
    ///         CommonUtil.Windows/TypeExtension_Dictionary.cs
    /// </summary>
    public class DBHelper_ext
    {
        /// <summary>
        /// Member names are used verbatim as column names of the definition table through ToString,
        /// so renaming one requires renaming the matching column.
        /// </summary>
        public enum Op_Mode
        {
            op_add
            , op_edit
            , op_view
            , op_list
        }

        #region 从table_column的deinition直接生成编辑html代码
        /// <summary>
        /// 根据表列定义生成编辑界面的html代码和控件属性的json
        /// dtColumn 列名的含义如下：
        ///		op_add : create window    op_edit : edit & detail window
        ///		name : the column name    comment : the title
        ///		default : default value
        ///		standfor_value : the value that stands for another value
        /// </summary>
        /// <param name="dtColumn"></param>
        /// <param name="dt"></param>
        /// <param name="op_mode"></param>
        /// <param name="html_cnt"></param>
        /// <param name="json_cnt"></param>
        /// <returns></returns>
        public static bool BuildTableDataEditWindow(DataTable dtColumn, DataTable dt, Op_Mode op_mode, out string html_cnt, out string json_cnt)
        {
            // Out parameters must be assigned on every path, including the failure path.
            html_cnt = "";
            json_cnt = "";

            // Default response envelope: success overwrites its fields, while failure changes only
            // message.
            Dictionary<string, object> rst = new Dictionary<string, object>();
            rst.Add("success", false);
            rst.Add("count", 0);
            rst.Add("data", "[]");
            rst.Add("message", "");

            try
            {
                string op_key = op_mode.ToString();
                StringBuilder sb = new StringBuilder();
                List<Dictionary<string, string>> lattr = new List<Dictionary<string, string>>();  // 控件的属性
                // Each of these columns must exist in dtColumn; a missing one throws and the
                // method returns false.
                string[] common_attrs = new string[] { "idx", "name", "isnullable", "default", "comment", "standfor_value", "op_add", "op_edit", "op_view", "op_list" };
                // Every definition row is added to lattr before the skip test, so hidden and
                // untitled columns still appear in the JSON with an empty id.
                foreach (DataRow row in dtColumn.Rows)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("id", "");
                    foreach (string field in common_attrs)
                    {
                        dict.Add(field == "comment" ? "title" : field, row[field].ToString());
                    }
                    lattr.Add(dict);
                    
                    // Rows without a comment, or marked "hide" in the current mode's column,
                    // produce no HTML row.
                    if (row["comment"].ToString() == "" || row[op_key].ToString() == "hide")
                    {
                        continue;
                    }

                    #region 获得默认值
                    string default_value = !String.IsNullOrWhiteSpace(row["default"].ToString()) ? row["default"].ToString() : "";
                    // Outside add mode, the first data row's value replaces the definition
                    // default, provided dt has rows and that column.
                    if (op_mode != Op_Mode.op_add && dt!=null && dt.Rows.Count>0 && dt.Columns.Contains(row["name"].ToString()))
                    {
                        default_value = dt.Value(0, row["name"].ToString());
                    }
                    dict["default"] = default_value;
                    #endregion

                    string comment = row["comment"].ToString();
                    string readonly_cnt = row[op_key].ToString() == "readonly" ? "readonly=\"readonly\"" : "";
                    // A standfor_value containing a separator becomes a choice list; without one,
                    // the column gets a plain text input.
                    if (row["standfor_value"].ToString().Contains_OneOf(DBHelper.splite_tags, false))
                    {
                        string option = "";
                        string DefaultSelectedText = "";
                        foreach (string item in row["standfor_value"].ToString().Split(DBHelper.splite_tags, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // A pair gives an option whose value is the code and whose text is the
                            // description. Code "*" is marked selected unconditionally.
                            if (item.Contains_OneOf(DBHelper.splite_operator, false))
                            {
                                // With RemoveEmptyEntries, an item missing one side yields a
                                // single element, so kv[1] throws and the whole call returns
                                // false.
                                string[] kv = item.Split(DBHelper.splite_operator, StringSplitOptions.RemoveEmptyEntries);
                                if (!String.IsNullOrWhiteSpace(default_value) && default_value == kv[0])
                                {
                                    option += "<option selected=\"selected\" value=\"" + kv[0] + "\">" + kv[1] + "</option>";
                                    DefaultSelectedText = kv[1];
                                }
                                else if (kv[0] == "*")
                                {
                                    option += "<option selected=\"selected\" value=\"" + kv[0] + "\">" + kv[1] + "</option>";
                                    DefaultSelectedText = kv[1];
                                }
                                else 
                                    option += "<option value=\"" + kv[0] + "\">" + kv[1] + "</option>";
                            }
                            else
                            {
                                // An item without an operator serves as both value and text.
                                if (!String.IsNullOrWhiteSpace(default_value) && default_value == item)
                                {
                                    option += "<option selected=\"selected\">" + item + "</option>";
                                    DefaultSelectedText = item;
                                }
                                else 
                                    option += "<option>" + item + "</option>";
                            }
                        }
                        // Editable modes get a select. View mode and readonly columns get a text
                        // input showing the HTML-encoded text of the selected option, so the
                        // description is displayed instead of the code.
                        if (op_mode != Op_Mode.op_view && row[op_key].ToString() != "readonly")
                        {
                            // Format slots: 0 title, 1 column name used in the tr_ and slt_ ids, 2
                            // options, 3 red asterisk when isnullable does not convert to true, 4
                            // readonly attribute.
                            sb.AppendLine(String.Format("<tr id=\"tr_{1}\"><th>{0}</th><td><select id=\"slt_{1}\" {4}>{2}</select>{3}</td></tr>"
                                , comment, row["name"].ToString(), option, !row["isnullable"].ToString().ToBoolean() ? "<span style=\"color:red;\">*</span>" : "", readonly_cnt));
                            // The recorded id ties each JSON entry to its HTML control.
                            dict["id"] = "slt_" + row["name"].ToString();
                        }
                        else
                        {
                            sb.AppendLine(String.Format("<tr id=\"tr_{1}\"><th>{0}</th><td><input id=\"tb_{1}\" type=\"text\" value=\"{2}\" {4}/>{3}</td></tr>"
                                , comment, row["name"].ToString(), HttpUtility.HtmlEncode(DefaultSelectedText), !row["isnullable"].ToString().ToBoolean() ? "<span style=\"color:red;\">*</span>" : "", readonly_cnt));
                            dict["id"] = "tb_" + row["name"].ToString();
                        }
                    }
                    else
                    {
                        // A column with no choices gets a text input whose value is the
                        // HTML-encoded default.
                        sb.AppendLine(String.Format("<tr id=\"tr_{1}\"><th>{0}</th><td><input id=\"tb_{1}\" type=\"text\" value=\"{2}\" {4}/>{3}</td></tr>"
                            , comment, row["name"].ToString(), HttpUtility.HtmlEncode(default_value), !row["isnullable"].ToString().ToBoolean() ? "<span style=\"color:red;\">*</span>" : "", readonly_cnt));
                        dict["id"] = "tb_" + row["name"].ToString();
                    }
                }
                // The table id is built from dtColumn.TableName.
                html_cnt = "<table id=\"tbl_" + dtColumn.TableName + "\">" + sb.ToString() + "</table>";
                rst["success"] = true;
                rst["count"] = lattr.Count;
                rst["data"] = lattr;
                json_cnt = JsonConvert.SerializeObject(rst);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                // The message carries the stack trace; success stays false and count stays 0.
                rst["message"] = e.Message + "(" + e.StackTrace + ")";
                json_cnt = JsonConvert.SerializeObject(rst);
                return false;
            }
            return true;
        }
        #endregion


        #region 从定义table的tableline表中取值
        /// <summary>
        /// 用table列的comment制作gridview
        /// </summary>
        /// <param name="dtColumn"></param>
        /// <param name="dt">可以使用dtColumn刷新dt</param>
        ///  <param name="ignoreEmptyComment">如果为true, 就不进行空注释的列的操作, 否则会使用列名</param>
        /// <param name="gv"></param>
        /// <param name="pkfield_format">如果设置了而且该列是PK,那么用来表示这个字段的DataFormatString</param>
        /// <returns></returns>
        public static bool UseFieldCommentToAssembleGridview(DataTable dtColumn
            , DataTable dt
            , ref GridView gv
            , string pkfield_format = ""
            , bool ignoreEmptyComment = true)
        {
            // pks collects primary key column names for DataKeyNames. The method changes dt in
            // place, removing hidden columns, rewriting coded values and adding missing columns,
            // before binding.
            List<string> pks = new List<string>();
            string comment = "";
            string column_name = "";
            string standfor_value = "";
            try
            {
                for (int i = 0; i < dtColumn.Rows.Count; i++)
                {
                    comment = dtColumn.Value(i, "comment");
                    column_name = dtColumn.Value(i, "name");
                    standfor_value = dtColumn.Value(i, "standfor_value");
                    // Untitled columns are skipped by default, or titled with their column name
                    // when ignoreEmptyComment is false.
                    if (String.IsNullOrWhiteSpace(comment))
                    {
                        if (ignoreEmptyComment)
                            continue;
                        else
                            comment = column_name;
                    }
                    // A definition for a column absent from dt contributes nothing.
                    if (!dt.Columns.Contains(column_name))
                    {
                        continue;
                    }
                    string op_list = dtColumn.Value(i, "op_list");
                    if(!String.IsNullOrWhiteSpace(op_list))
                    { 
                        // op_list "hide" removes the column from dt itself, so the caller's table
                        // loses it.
                        if(op_list=="hide")
                        {
                            dt.Columns.Remove(column_name);
                            continue;
                        }
                    }

                    // 用Standfor_value替换
                    if (!String.IsNullOrWhiteSpace(standfor_value))
                    {
                        // Every cell equal to a code is overwritten with its description in place;
                        // for example, a pair mapping 1 to Yes turns a cell holding 1 into Yes.
                        for (int rowidx = 0; rowidx < dt.Rows.Count; rowidx++)
                        {
                            foreach (string item in standfor_value.Split(DBHelper.splite_tags, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (item.Contains_OneOf(DBHelper.splite_operator, false))
                                {
                                    string[] kv = item.Split(DBHelper.splite_operator, StringSplitOptions.RemoveEmptyEntries);
                                    if (dt.Value(rowidx, column_name) == kv[0])
                                    {
                                        // A typed column such as an integer column rejects text
                                        // with ArgumentException. The handler copies the column
                                        // into a new string column named with "_new", drops the
                                        // original, and continues under the new name, so the grid
                                        // field binds to that name and the column moves to the end
                                        // of dt.
                                        try
                                        {
                                            dt.Rows[rowidx][column_name] = kv[1];
                                        }
                                        catch (ArgumentException e_arg)
                                        {                                            
                                            Console.WriteLine(e_arg);
                                            dt.Columns.Add(column_name + "_new", typeof(string));
                                            foreach (DataRow dr in dt.Rows)
                                            {
                                                dr[column_name + "_new"] = dr[column_name];
                                            }
                                            dt.Columns.Remove(column_name);
                                            column_name += "_new";
                                            dt.Rows[rowidx][column_name] = kv[1];
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }

                    // The PK flag is read after any rename, so DataKeyNames uses the column's
                    // current name.
                    if (dtColumn.Value(i, "PK").ToBoolean())
                    {
                        pks.Add(column_name);
                    }
                    // A field whose header text already exists is not added again, so repeated
                    // calls on one GridView, or two columns sharing a comment, give a single
                    // field.
                    bool bAdd = true;
                    foreach (DataControlField colGV in gv.Columns)
                    {
                        if (colGV.HeaderText == comment)
                        {
                            bAdd = false;
                            break;
                        }
                    }
                    if (bAdd)
                    {
                        // With pkfield_format set, PK columns use it as DataFormatString, and
                        // markup in the format string is not encoded.
                        if (dtColumn.Value(i, "PK").ToBoolean() && !String.IsNullOrWhiteSpace(pkfield_format))
                            gv.Columns.Add(new BoundField() { HeaderText = comment, DataField = column_name,  HtmlEncodeFormatString = false, DataFormatString = pkfield_format });
                        else
                            gv.Columns.Add(new BoundField() { HeaderText = comment, DataField = column_name });
                    }
                }
                // Fields already on gv whose DataField is missing from dt get an empty column so
                // DataBind can resolve them. A non-BoundField makes f null, and the resulting
                // error is only printed.
                foreach (object o in gv.Columns)
                {
                    try
                    {
                        BoundField f = o as BoundField;
                        if (!f.DataField.IsNullOrWhiteSpace() && !dt.Columns.Contains(f.DataField))
                            dt.Columns.Add(f.DataField);
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
                gv.DataKeyNames = pks.ToArray();
                gv.DataSource = dt;
                gv.DataBind();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        ///  遍历%protected_field%中;的区间, 得到需要解释的字段
        /// </summary>
        /// <param name="dtColumn"></param>
        /// <param name="dt"></param>
        /// <param name="fields"></param>
        /// <returns>
        /// 满足条件的对应字段的值的解释说明字段
        /// </returns>
        public static Dictionary<string, string> GetStandforValueByFieldData(DataTable dtColumn, DataTable dt, string[] fields)
        {
            // For the listed fields only, collects the code/description pairs whose code actually
            // occurs in dt. The result is keyed by code alone, so equal codes from different
            // fields share one entry. An empty dt or no matching cells give an empty dictionary.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string name = "", standfor_value = "";
            for (int i = 0; i < dtColumn.Rows.Count; i++)
            {
                name = dtColumn.Value(i, "name");
                if (!fields.Contains(name))
                {
                    continue;
                }
                standfor_value = dtColumn.Value(i, "standfor_value");
                for (int rowidx = 0; rowidx < dt.Rows.Count; rowidx++)
                {
                    // Parsed the same way as in the other methods; items without an operator are
                    // ignored here.
                    foreach (string item in standfor_value.Split(DBHelper.splite_tags, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (item.Contains_OneOf(DBHelper.splite_operator, false))
                        {
                            string[] kv = item.Split(DBHelper.splite_operator, StringSplitOptions.RemoveEmptyEntries);
                            if (dt.Value(rowidx, name) == kv[0])
                            {
                                dict.CreateOrUpdate<string, string>(kv[0], kv[1]);
                            }
                        }
                    }
                }
            }
            return dict;
        }
    }
}
