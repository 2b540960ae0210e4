/*
 * Round-trips small tables through the library's Excel and CSV helpers and checks what comes back.
 * Where a helper only writes or only reads, NPOI builds or inspects the workbook directly. Each
 * test uses its own random file in the temp folder, so tests share no files. The assertions pin
 * down header handling: without a title row, cells come back as strings in data rows and the sheet
 * gets a generated name starting with "Sheet". With a title row, the first sheet row supplies the
 * column names and is left out of the data.
 */
using System.Data;
using System.IO;
using System.Text;
using CommonUtil;
using NPOI.HSSF.UserModel;
using Xunit;

namespace CommonUtil.Tests
{
    public class ExcelTests
    {
        /// <summary>
        /// Two rows, with a non-ASCII name and an int column, so the tests can check both text
        /// encoding and how numbers are turned into strings or numeric cells.
        /// </summary>
        static DataTable Sample()
        {
            var dt = new DataTable("people");
            dt.Columns.Add("name");
            dt.Columns.Add("age", typeof(int));
            dt.Rows.Add("张三", 30);
            dt.Rows.Add("Bob", 41);
            return dt;
        }

        /// <summary>
        /// GetRandomFileName already returns a name with its own dot part, so ext is appended after
        /// it, as in "abcdefgh.xyz.xlsx".
        /// </summary>
        static string TempFile(string ext)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
        }

        /// <summary>
        /// Runs once per format, so the .xlsx and .xls paths of both export and import are covered.
        /// </summary>
        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void NpoiExportThenReadBack(string ext)
        {
            string path = TempFile(ext);
            NPOI_ExcelHelper.ExportToExcel(Sample(), path);

            // Read with no title row: row 0 is the first data row, and the int 30 comes back as
            // the string "30".
            DataSet ds = NPOI_ExcelHelper.Excel2DataSet(path);
            Assert.Single(ds.Tables);
            Assert.StartsWith("Sheet", ds.Tables[0].TableName);
            Assert.Equal(new object[] { "张三", "30" }, ds.Tables[0].Rows[0].ItemArray);
            Assert.Equal(new object[] { "Bob", "41" }, ds.Tables[0].Rows[1].ItemArray);

            // With the title flag set, the first sheet row becomes the column names, so 41 from
            // the second data row is found under the column named "30".
            DataTable titled = NPOI_ExcelHelper.Excel2DataSet(path, true).Tables[0];
            Assert.Equal("张三", titled.Columns[0].ColumnName);
            Assert.Equal("41", titled.Rows[0]["30"]);
        }

        /// <summary>
        /// Three tables go in, one of them null, and two sheets come out: the null entry gets no
        /// sheet, while the table with no rows still gets a sheet named after it.
        /// </summary>
        [Fact]
        public void GemBoxWriterSavesEverySheetWithStyles()
        {
            string path = TempFile(".xls");
            var second = new DataTable("empty");
            second.Columns.Add("x");
            OfficeExcelHelper.WriterExcel_ByGemBox(path, new[] { Sample(), null, second });

            using (var fs = File.OpenRead(path))
            {
                // NPOI reopens the saved .xls on its own, so the checks see the file as written
                // rather than the writer's state.
                var book = new HSSFWorkbook(fs);
                Assert.Equal(2, book.NumberOfSheets);
                var sheet = book.GetSheet("people");
                Assert.Equal("name", sheet.GetRow(0).GetCell(0).StringCellValue);
                // Header cells are bold with a medium bottom border, while data cells in the int
                // column stay numeric (41 as a number, not text).
                Assert.True(sheet.GetRow(0).GetCell(0).CellStyle.GetFont(book).IsBold);
                Assert.Equal(NPOI.SS.UserModel.BorderStyle.Medium, sheet.GetRow(0).GetCell(1).CellStyle.BorderBottom);
                Assert.Equal("张三", sheet.GetRow(1).GetCell(0).StringCellValue);
                Assert.Equal(41, sheet.GetRow(2).GetCell(1).NumericCellValue);
                // NPOI column widths are in 1/256 of a character, so 3200 is 12.5 characters.
                Assert.Equal(3200, sheet.GetColumnWidth(1));
                Assert.Equal("empty", book.GetSheetAt(1).SheetName);
            }
        }

        [Fact]
        public void InteropReadsSheetsWithAndWithoutTitle()
        {
            string path = TempFile(".xlsx");
            NPOI_ExcelHelper.ExportToExcel(Sample(), path, false);

            // The interop reader treats the first row as title by default, leaving one data row.
            // With false, both rows are data and 30 is read as text.
            DataTable titled = OfficeExcelHelper.GetExcelData(path)[0];
            Assert.Equal("张三", titled.Columns[0].ColumnName);
            Assert.Single(titled.Rows);
            Assert.Equal("Bob", titled.Rows[0][0]);

            DataTable plain = OfficeExcelHelper.GetExcelData(path, false)[0];
            Assert.Equal(2, plain.Columns.Count);
            Assert.Equal(2, plain.Rows.Count);
            Assert.Equal("30", plain.Rows[0][1]);
        }

        /// <summary>
        /// Data starts at B2 and two titles are both "a". The interop reader returns only the used
        /// range, three columns. The NPOI reader keeps column A, so row 0 starts with DBNull. A
        /// DataTable cannot hold two columns named "a", and the first one keeps the name, since "a"
        /// reads "1".
        /// </summary>
        [Fact]
        public void SheetFromB2WithRepeatedTitlesReadsWhole()
        {
            string path = TempFile(".xls");
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("s");
            string[][] cells = { new[] { "a", "a", "b" }, new[] { "1", "2", "3" } };
            for (int r = 0; r < 2; r++)
            {
                // Row and cell indexes are shifted by one, so row 0 and column A stay empty and
                // the first used cell is B2.
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; c < 3; c++) row.CreateCell(c + 1).SetCellValue(cells[r][c]);
            }
            using (var fs = File.Create(path)) book.Write(fs);

            DataTable dt = OfficeExcelHelper.GetExcelData(path)[0];
            Assert.Equal(new object[] { "1", "2", "3" }, dt.Rows[0].ItemArray);
            Assert.Equal("3", dt.Rows[0]["b"]);
            dt = NPOI_ExcelHelper.Excel2DataTables(path, true)[0];
            Assert.Equal(new object[] { System.DBNull.Value, "1", "2", "3" }, dt.Rows[0].ItemArray);
            Assert.Equal("1", dt.Rows[0]["a"]);
        }

        [Fact]
        public void CsvWithHeaderWithoutAndOtherSeparator()
        {
            string path = TempFile(".csv");
            // Bare \n line ends and one empty line: two rows with a header and three without show
            // the empty line is not read as a record.
            File.WriteAllText(path, "id,name\n1,甲\n\n2,乙\n", Encoding.UTF8);
            DataTable dt = OfficeExcelHelper.Csv2DataTable(path, encoding: Encoding.UTF8);
            Assert.Equal("name", dt.Columns[1].ColumnName);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("乙", dt.Rows[1]["name"]);

            // Without a header, columns are named by position starting at "1", and the header line
            // becomes data row 0.
            dt = OfficeExcelHelper.Csv2DataTable(path, false, encoding: Encoding.UTF8);
            Assert.Equal("2", dt.Columns[1].ColumnName);
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal("id", dt.Rows[0]["1"]);

            // Written with File.WriteAllText's default encoding and read with the reader's
            // default; only ASCII is used, so the two need not agree.
            File.WriteAllText(path, "a|b\nx|y\n");
            dt = OfficeExcelHelper.Csv2DataTable(path, true, "|");
            Assert.Equal("y", dt.Rows[0]["b"]);

            // An empty field stays an empty string and keeps its place, so "3" is still under "c".
            File.WriteAllText(path, "a,,c\n1,,3\n");
            dt = OfficeExcelHelper.Csv2DataTable(path);
            Assert.Equal(new object[] { "1", "", "3" }, dt.Rows[0].ItemArray);
            Assert.Equal("3", dt.Rows[0]["c"]);
        }
    }
}
