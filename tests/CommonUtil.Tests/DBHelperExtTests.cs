using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommonUtil.Tests
{
    public class DBHelperExtTests
    {
        /// <summary>A column table shaped as DBHelper.GetColumnInfo(editMode: true) returns it.</summary>
        internal static DataTable Columns()
        {
            var dt = new DataTable("orders");
            foreach (var c in new[] { "idx", "name", "typename", "PK", "isnullable", "default", "comment", "standfor_value", "op_add", "op_edit", "op_view", "op_list" })
                dt.Columns.Add(c);
            dt.Rows.Add("1", "id", "bigint(8)", "True", "False", "", "编号", null, "hide", "readonly", "readonly", null);
            dt.Rows.Add("2", "status", "nvarchar(20)", "False", "False", "A", "状态", "A=甲,B=乙", null, null, "readonly", null);
            dt.Rows.Add("3", "note", "nvarchar(20)", "False", "True", "", "", null, null, null, "readonly", null);
            dt.Rows.Add("4", "memo", "nvarchar(20)", "False", "True", "", "备注", null, null, null, "readonly", "hide");
            return dt;
        }

        internal static DataTable Data()
        {
            var dt = new DataTable("orders");
            dt.Columns.Add("id", typeof(long));
            dt.Columns.Add("status");
            dt.Columns.Add("note");
            dt.Columns.Add("memo");
            dt.Rows.Add(7L, "B", "n", "<x>");
            return dt;
        }

        [Fact]
        public void BuildsAddAndEditWindows()
        {
            string html, json;
            Assert.True(DBHelper_ext.BuildTableDataEditWindow(Columns(), null, DBHelper_ext.Op_Mode.op_add, out html, out json));
            Assert.StartsWith("<table id=\"tbl_orders\">", html);
            Assert.DoesNotContain("tr_id", html);
            Assert.DoesNotContain("tr_note", html);
            Assert.Contains("<select id=\"slt_status\" ><option selected=\"selected\" value=\"A\">甲</option><option value=\"B\">乙</option></select><span style=\"color:red;\">*</span>", html);
            Assert.Contains("<input id=\"tb_memo\" type=\"text\" value=\"\" /></td>", html);
            var rst = JObject.Parse(json);
            Assert.True((bool)rst["success"]);
            Assert.Equal(4, (int)rst["count"]);
            Assert.Equal("slt_status", (string)rst["data"][1]["id"]);
            Assert.Equal("状态", (string)rst["data"][1]["title"]);

            Assert.True(DBHelper_ext.BuildTableDataEditWindow(Columns(), Data(), DBHelper_ext.Op_Mode.op_edit, out html, out json));
            Assert.Contains("<input id=\"tb_id\" type=\"text\" value=\"7\" readonly=\"readonly\"/><span style=\"color:red;\">*</span>", html);
            Assert.Contains("<option selected=\"selected\" value=\"B\">乙</option>", html);
            Assert.Contains("value=\"&lt;x&gt;\"", html);
            Assert.Equal("7", (string)JObject.Parse(json)["data"][0]["default"]);

            DBHelper_ext.BuildTableDataEditWindow(Columns(), Data(), DBHelper_ext.Op_Mode.op_view, out html, out json);
            Assert.Contains("<input id=\"tb_status\" type=\"text\" value=\"乙\" readonly=\"readonly\"/>", html);

            var broken = Columns();
            broken.Columns.Remove("op_view");
            Assert.False(DBHelper_ext.BuildTableDataEditWindow(broken, null, DBHelper_ext.Op_Mode.op_add, out html, out json));
            Assert.False((bool)JObject.Parse(json)["success"]);
            Assert.NotEqual("", (string)JObject.Parse(json)["message"]);
        }

        [Fact]
        public void GridviewFromColumnComments()
        {
            var cols = Columns();
            cols.Rows.Add("5", "level", "int(4)", "False", "True", "", "级别", "1=低,2=高", null, null, "readonly", null);
            var data = Data();
            data.Columns.Add("level", typeof(int));
            data.Rows[0]["level"] = 2;
            var gv = new GridView();
            Assert.True(DBHelper_ext.UseFieldCommentToAssembleGridview(cols, data, ref gv, "<a href=\"?id={0}\">{0}</a>"));
            Assert.Equal(new[] { "编号:id", "状态:status", "级别:level_new" }, gv.Columns.Cast<BoundField>().Select(f => f.HeaderText + ":" + f.DataField));
            Assert.Equal(new[] { "id" }, gv.DataKeyNames);
            var html = new StringWriter();
            gv.RenderControl(new HtmlTextWriter(html));
            Assert.Contains("<td><a href=\"?id=7\">7</a></td><td>乙</td><td>高</td>", html.ToString());
            Assert.DoesNotContain("x&gt;", html.ToString());
            Assert.False(data.Columns.Contains("memo"));

            gv = new GridView();
            DBHelper_ext.UseFieldCommentToAssembleGridview(Columns(), Data(), ref gv, "", false);
            Assert.Equal(new[] { "编号", "状态", "note" }, gv.Columns.Cast<BoundField>().Select(f => f.HeaderText));
            html = new StringWriter();
            gv.RenderControl(new HtmlTextWriter(html));
            Assert.Contains("<td>7</td><td>乙</td><td>n</td>", html.ToString());
        }

        [Fact]
        public void StandforValueOfTheDataInTheFields()
        {
            var dict = DBHelper_ext.GetStandforValueByFieldData(Columns(), Data(), new[] { "status" });
            Assert.Equal(new Dictionary<string, string> { { "B", "乙" } }, dict);
        }

        [Fact]
        public void BuildDictionaryRepeatedKey()
        {
            var kv = new[] { new KeyValuePair<string, object>("a", 1), new KeyValuePair<string, object>("a", 2) };
            Assert.Equal(1, DBHelper.BuildDictionary(kv)["a"]);
            Assert.Throws<System.ArgumentException>(() => DBHelper.BuildDictionary(kv, false));
        }
    }
}
