/*
 * Reads every sheet of an xls or xlsx workbook through NPOI into its own DataTable of strings, in
 * sheet order. For each sheet it first scans all rows to find the widest one. It then creates that
 * many columns, named from the first used row when firstRowAsTitle is set. Finally it copies the
 * remaining rows cell by cell as DataFormatter displays them. The whole workbook is read while the
 * file stream is open.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;

using NPOI.SS.UserModel;

namespace CommonUtil
{
    public partial class NPOI_ExcelHelper
    {
        /// <summary>
        /// 读取Excel(xls或xlsx), 每个sheet转换成一个DataTable, TableName为sheet名称, 单元格的值为文本
        /// </summary>
        /// <param name="excelFilePath">Excel文件路径</param>
        /// <param name="firstRowAsTitle">第一行是否作为列标题</param>
        public static List<DataTable> Excel2DataTables(string excelFilePath, bool firstRowAsTitle = false)
        {
            List<DataTable> tables = new List<DataTable>();
            DataFormatter formatter = new DataFormatter();
            using (FileStream fs = File.OpenRead(excelFilePath))
            {
                IWorkbook workbook = WorkbookFactory.Create(fs);
                for (int s = 0; s < workbook.NumberOfSheets; s++)
                {
                    ISheet sheet = workbook.GetSheetAt(s);
                    DataTable dt = new DataTable(sheet.SheetName);
                    int columnCount = 0;
                    for (int r = 0; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        // LastCellNum is one past the last cell index, so cells A to C give 3,
                        // which is the column count. An empty row gives -1 and never raises the
                        // count.
                        if (row != null && row.LastCellNum > columnCount) columnCount = row.LastCellNum;
                    }
                    IRow titleRow = firstRowAsTitle ? sheet.GetRow(sheet.FirstRowNum) : null;
                    for (int c = 0; c < columnCount; c++)
                    {
                        ICell cell = titleRow == null ? null : titleRow.GetCell(c);
                        string title = cell == null ? "" : formatter.FormatCellValue(cell);
                        // A blank or repeated title is added as "", which DataTable replaces with
                        // a default ColumnN name, so two "a" titles still give two distinct
                        // columns.
                        dt.Columns.Add(dt.Columns.Contains(title) ? "" : title);
                    }
                    // The PhysicalNumberOfRows check stops an empty sheet, where FirstRowNum and
                    // LastRowNum are both 0, from adding one blank row. Missing rows between the
                    // first and last used rows become rows of DBNull.
                    for (int r = firstRowAsTitle ? sheet.FirstRowNum + 1 : sheet.FirstRowNum; r <= sheet.LastRowNum && sheet.PhysicalNumberOfRows > 0; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        DataRow dr = dt.NewRow();
                        for (int c = 0; row != null && c < columnCount; c++)
                        {
                            ICell cell = row.GetCell(c);
                            // Values are stored as displayed text, so numbers keep their cell
                            // format and formula cells give their formula text, since no evaluator
                            // is passed. Missing cells stay DBNull.
                            if (cell != null) dr[c] = formatter.FormatCellValue(cell);
                        }
                        dt.Rows.Add(dr);
                    }
                    tables.Add(dt);
                }
            }
            return tables;
        }
    }
}
