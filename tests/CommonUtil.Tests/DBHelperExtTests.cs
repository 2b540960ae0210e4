/*
 * Checks the field-comment driven builders against a fixed column table and one data row, which
 * AspNetTests also uses for its GridView test. The edit-window test goes through AspNetTests.Host,
 * so the builder runs inside the ASP.NET application domain. It covers the add, edit and view
 * modes and a malformed column table. The other tests call the standfor lookup and BuildDictionary
 * directly.
 */
using System.Collections.Generic;
using System.Data;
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
            // The one data row has id 7, status B and memo "<x>", whose angle brackets show
            // whether output is HTML-encoded.
            dt.Rows.Add(7L, "B", "n", "<x>");
            return dt;
        }

        [Fact]
        public void BuildsAddAndEditWindows()
        {
            var host = AspNetTests.Host.Value;
            string[] rst = host.EditWindow(DBHelper_ext.Op_Mode.op_add, false, false);
            string html = rst[1], json = rst[2];
            Assert.Equal("True", rst[0]);
            Assert.StartsWith("<table id=\"tbl_orders\">", html);
            // The test expects id to be left out in add mode, as its op_add is "hide", and note to
            // be left out as well.
            Assert.DoesNotContain("tr_id", html);
            Assert.DoesNotContain("tr_note", html);
            // Status is not nullable, so a red asterisk follows. Its default A is the selected
            // option, and each option shows its label from the value list.
            Assert.Contains("<select id=\"slt_status\" ><option selected=\"selected\" value=\"A\">甲</option><option value=\"B\">乙</option></select><span style=\"color:red;\">*</span>", html);
            Assert.Contains("<input id=\"tb_memo\" type=\"text\" value=\"\" /></td>", html);
            var parsed = JObject.Parse(json);
            Assert.True((bool)parsed["success"]);
            // The JSON is expected to count all four fields even though id and note are absent
            // from the HTML.
            Assert.Equal(4, (int)parsed["count"]);
            Assert.Equal("slt_status", (string)parsed["data"][1]["id"]);
            Assert.Equal("状态", (string)parsed["data"][1]["title"]);

            rst = host.EditWindow(DBHelper_ext.Op_Mode.op_edit, true, false);
            html = rst[1];
            json = rst[2];
            // In edit mode, id takes the value 7 from the data and is read-only, as its op_edit
            // says.
            Assert.Contains("<input id=\"tb_id\" type=\"text\" value=\"7\" readonly=\"readonly\"/><span style=\"color:red;\">*</span>", html);
            Assert.Contains("<option selected=\"selected\" value=\"B\">乙</option>", html);
            // The memo value "<x>" must appear encoded inside the attribute.
            Assert.Contains("value=\"&lt;x&gt;\"", html);
            // In edit mode, the JSON default of a field is the data value rather than the column
            // default.
            Assert.Equal("7", (string)JObject.Parse(json)["data"][0]["default"]);

            // In view mode, status becomes a read-only text box showing the label 乙 instead of a
            // select.
            Assert.Contains("<input id=\"tb_status\" type=\"text\" value=\"乙\" readonly=\"readonly\"/>", host.EditWindow(DBHelper_ext.Op_Mode.op_view, true, false)[1]);

            rst = host.EditWindow(DBHelper_ext.Op_Mode.op_add, false, true);
            Assert.Equal("False", rst[0]);
            Assert.False((bool)JObject.Parse(rst[2])["success"]);
            Assert.NotEqual("", (string)JObject.Parse(rst[2])["message"]);
        }

        [Fact]
        public void StandforValueOfTheDataInTheFields()
        {
            // Only the listed status field is looked up, and its data value B is expected to map
            // to 乙.
            var dict = DBHelper_ext.GetStandforValueByFieldData(Columns(), Data(), new[] { "status" });
            Assert.Equal(new Dictionary<string, string> { { "B", "乙" } }, dict);
        }

        [Fact]
        public void BuildDictionaryRepeatedKey()
        {
            var kv = new[] { new KeyValuePair<string, object>("a", 1), new KeyValuePair<string, object>("a", 2) };
            // By default a repeated key keeps its first value; with false, the second add is
            // expected to throw.
            Assert.Equal(1, DBHelper.BuildDictionary(kv)["a"]);
            Assert.Throws<System.ArgumentException>(() => DBHelper.BuildDictionary(kv, false));
        }
    }
}
