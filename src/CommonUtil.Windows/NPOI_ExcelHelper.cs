/*
 * Converts between spreadsheets and ADO.NET data through NPOI. Excel2DataSet gathers the tables
 * that Excel2DataTables returns into one DataSet. ExportToExcel writes one DataTable into a new
 * single-sheet workbook whose format follows the target file's extension.
 */
using System;
using System.IO;
using System.Data;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.Util;

namespace CommonUtil
{
    /// <summary>
    /// 用NPOI实现Excel读写
    /// </summary>
    public partial class NPOI_ExcelHelper
    {
        /// <summary>
        /// Excel转DataSet
        /// 每个sheet转换成一个DataTable
        /// </summary>
        /// <param name="excelFilePath">Excel文件路径</param>
        /// <param name="firstRowAsTitle">第一行是否作为列标题</param>
        public static DataSet Excel2DataSet(string excelFilePath, bool firstRowAsTitle = false)
        {
            DataSet ds = new DataSet();
            // Each returned DataTable is added as it is, and a DataSet rejects two tables with the
            // same TableName, so such a pair makes Add throw.
            foreach (DataTable dt in Excel2DataTables(excelFilePath, firstRowAsTitle))
            {
                ds.Tables.Add(dt);
            }
            return ds;
        }
        /// <summary>
        /// DataTable中导出到Excel
        /// </summary>
        /// <param name="excelFilePath">导出的Excel文件路径及文件名称</param>
        /// <param name="dt">导出的DataTable</param>
        /// <param name="allValueSetAsString">是否将所有导出的Value值Set为Sting类型</param>
        public static void ExportToExcel(DataTable dt, string excelFilePath, bool allValueSetAsString = true)
        {
            ISheet sheet = null;

            //Excel对象
            object workbook = null;
            // The sheet name is built from the current local time formatted as yyMMddHHmmss, which
            // is twelve digits from the two-digit year down to the seconds.
            string sheetName = "Sheet{?}".Format_Ext(DateTime.Now.ToString("yyMMddHHmmss"));

            //创建Excel文档对象
            if (Path.GetExtension(excelFilePath).ToLower() == ".xlsx")
            {
                workbook = new XSSFWorkbook();
                sheet = ((XSSFWorkbook)workbook).CreateSheet(sheetName);
            }
            else if (Path.GetExtension(excelFilePath).ToLower() == ".xls")
            {
                workbook = new HSSFWorkbook();
                sheet = ((HSSFWorkbook)workbook).CreateSheet(sheetName);
            }


            //创建行
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    ICell cell = row.CreateCell(j);
                    if(allValueSetAsString)cell.SetCellType(CellType.String);
                    cell.SetCellValue(dt.Value(i, j));
                }
            }

            //创建Excel文件
            using (FileStream xfile = File.Create(excelFilePath))
            {
                if (Path.GetExtension(excelFilePath).ToLower() == ".xlsx")
                {
                    ((XSSFWorkbook) workbook).Write(xfile);
                }
                else if (Path.GetExtension(excelFilePath).ToLower() == ".xls")
                {
                    ((HSSFWorkbook) workbook).Write(xfile);
                }

                xfile.Close();
                GC.Collect();
            }
        }
    }
}
