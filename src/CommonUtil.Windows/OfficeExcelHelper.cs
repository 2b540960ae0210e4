/*
 * Moves tabular data between DataTables and files by separate static routes. GemBox writes each
 * table to its own worksheet of an .xls file, Excel COM automation reads each worksheet's used
 * range as displayed text, the Jet or ACE OLE DB provider queries each sheet as a table, and a
 * line reader splits CSV text. The methods share no state, and each opens and releases its own
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
namespace CommonUtil
{
   public class OfficeExcelHelper
    {
       /// <summary>
       /// 创建Excel文件
       /// </summary>
       /// <param name="fileName">Excel文件路径</param>
       /// <param name="dtDatas">每个DataTable对应一个sheet，TableName作为sheet名称</param>
       /// <param name="isShowExcle">创建后是否打开Excel文件</param>
       /// <returns>Excel文件路径</returns>
       public static string WriterExcel_ByGemBox(string fileName,DataTable[] dtDatas,bool isShowExcle=false)
       {
           try
           {
               // With an empty array nothing is saved, yet the path is still returned and, if
               // requested, opened.
               if (dtDatas.Length != 0)
               {
                   GemBox.Spreadsheet.ExcelFile ef = new GemBox.Spreadsheet.ExcelFile();
                   for (int i = 0; i < dtDatas.Length; i++)
                   {
                       DataTable dtData = dtDatas[i];
                       if (dtData == null) continue;

                       GemBox.Spreadsheet.ExcelWorksheet ws = ef.Worksheets.Add(dtData.TableName);

                       //填充数据
                       if (dtData.Rows.Count > 0)
                       {
                           //表头样式
                           GemBox.Spreadsheet.CellStyle CsTitle = new GemBox.Spreadsheet.CellStyle();
                           CsTitle.HorizontalAlignment = GemBox.Spreadsheet.HorizontalAlignmentStyle.Center;
                           CsTitle.VerticalAlignment = GemBox.Spreadsheet.VerticalAlignmentStyle.Center;
                           // Weight 700 is the bold weight, and sizes are set in twentieths of a
                           // point, so 20 * 11 is an 11-point font.
                           CsTitle.Font.Weight = 700;
                           CsTitle.Font.Size = 20 * 11;
                           CsTitle.WrapText = true;
                           CsTitle.Borders.SetBorders(GemBox.Spreadsheet.MultipleBorders.Outside, System.Drawing.Color.Black, GemBox.Spreadsheet.LineStyle.Medium);
                           // Sheet row 0 holds the column names, each with the bold, centred,
                           // boxed style and a fixed width.
                           for (int j = 0; j < dtData.Columns.Count; j++)
                           {
                               ws.Cells[0, j].Value = dtData.Columns[j].ColumnName;
                               ws.Cells[0, j].Style = CsTitle;
                               ws.Columns[j].Width = 16 * 200;
                           }

                           //内容样式
                           GemBox.Spreadsheet.CellStyle CsContent = new GemBox.Spreadsheet.CellStyle();
                           CsContent.Font.Size = 20 * 11;
                           CsContent.WrapText = true;
                           CsContent.Borders.SetBorders(GemBox.Spreadsheet.MultipleBorders.Outside | GemBox.Spreadsheet.MultipleBorders.Inside, System.Drawing.Color.Black, GemBox.Spreadsheet.LineStyle.Thin);

                           //列数据
                           DataRow row = null;
                           // rowIndex starts at 1 so the data sits under the header: with three
                           // rows, sheet rows 1 to 3 receive table rows 0 to 2.
                           for (int rowIndex = 1; rowIndex <= dtData.Rows.Count; rowIndex++)
                           {
                               row = dtData.Rows[rowIndex - 1];
                               if (row == null) continue;

                               for (int j = 0; j < dtData.Columns.Count; j++)
                               {
                                   ws.Cells[rowIndex, j].Value = row[j];
                                   ws.Cells[rowIndex, j].Style = CsContent;
                               }
                           }
                       }


                       for (int j = 0; j < dtData.Rows.Count; j++)
                       {
                           // 20 * 15 is a 15-point row height in the same twentieths-of-a-point
                           // unit.
                           ws.Rows[j].Height = 20 * 15;
                       }
                      
                   }
                   ef.SaveXls(fileName);
               }
           }
           catch (Exception ex)
           {
               // Any failure is rethrown as a plain Exception whose message carries the original
               // exception's full text, including its type and stack trace.
               throw new Exception(ex.ToString());
           }
           if(isShowExcle)
           {
               System.Diagnostics.Process.Start(fileName);
           }
           return fileName;
       }

        /// <summary>   
		/// 读取Excel至DataTable   
		/// </summary>   
		/// <param name="excelFilePath">Excel文件路径和名称</param>   
		/// <param name="hasTitle">Excel数据是否有第一个数据作为列标题</param>   
		/// <returns> DataTable列表</returns>   
		public static DataTable[] GetExcelData(string excelFilePath, bool hasTitle = true)
		{
            // Starts an Excel instance through COM, which the finally block must close and release
            // so the Excel process can exit.
            Microsoft.Office.Interop.Excel.Application xApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
            Sheets xSheets = null;
            Workbook xBook = null;
            object mst = Missing.Value;
            List<DataTable> tbs = new List<DataTable>();
		    try
		    {
		        DataTable dt = null;

		        if (xApp == null) return null;

		        xBook = xApp.Workbooks.Open(excelFilePath,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst,
		                                    mst);

		        xSheets = xBook.Worksheets;


                for (int i = 1; i <= xSheets.Count; i++)
                {
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)xSheets[i];
                    if (worksheet == null) continue;

                    dt = new DataTable();
                    // The table is added to the result before it is filled, so each non-null
                    // worksheet yields a table, even an empty one.
                    tbs.Add(dt);
                    
		            // Counts come from UsedRange and cells are indexed relative to it: if the used
		            // area starts at B3, Cells[1, 1] is B3.
		            int rowCount = worksheet.UsedRange.Rows.Count;
		            int columnCount = worksheet.UsedRange.Columns.Count;
		            // Without a title row the columns are added unnamed, and the DataTable gives
		            // each a default name.
		            if (!hasTitle) for (int colIndex = 1; colIndex <= columnCount; colIndex++) dt.Columns.Add();

		            for (int rowIndex = 1; rowIndex <= rowCount; rowIndex++)
		            {
		                DataRow row = dt.NewRow();

		                for (int colIndex = 1; colIndex <= columnCount; colIndex++)
		                {
                            Range range = (Range)worksheet.UsedRange.Cells[rowIndex, colIndex];
                            // An empty cell becomes an empty string; otherwise Text gives the
                            // value as Excel displays it, number format applied, rather than the
                            // raw Value2.
                            string strValue = range.Value2 == null ? ""
		                                          : range.Text.ToString();
		                    if (hasTitle && rowIndex == 1)
		                    {
		                        // A header that repeats an earlier name is added with an empty
		                        // name, which the DataTable replaces by a default; headers Id, Id
		                        // give columns Id and Column1.
		                        dt.Columns.Add(dt.Columns.Contains(strValue) ? "" : strValue);
		                    }
		                    else
		                    {
		                        row[colIndex-1] = strValue;
		                    }
		                }

		                if (!(hasTitle && rowIndex == 1)) dt.Rows.Add(row);
		            }
                }




		        return tbs.ToArray();
		    }
		    catch (Exception ex)
		    {
		        Console.WriteLine(ex);
		        throw ex;
		    }
		    finally
		    {
		        try
		        {
		            if (xBook != null)
		            {
		                xBook.Close(false, mst, mst);
                        Marshal.ReleaseComObject(xBook);
                        xBook = null;
		            }

                    xApp.Workbooks.Close();
                    xApp.Quit();
                    Marshal.ReleaseComObject(xApp);
                    xApp = null;

		            // Collecting and waiting for finalizers lets the runtime release the remaining
		            // COM wrappers, such as worksheets and ranges.
		            GC.Collect();
		            GC.WaitForPendingFinalizers();
		        }
		        catch (Exception ex)
		        {
		            Console.WriteLine(ex);
		        }
		    }
		}
        /// <summary>
        /// 读取 Excel的每个Sheet放到对应的DataTable
        /// 每个DataTable的TableName对应Excel的sheet的Name
        /// </summary>
        /// <param name="filePath">Excel文件路径</param>
        /// <param name="ignoreErrSheet">是否忽略读取出错的sheet</param>
        public static DataSet Excel2DataSet(string filePath, bool ignoreErrSheet = true)
        {
            string strconn = "";

            //xls 和xlsx 连接字符串区分处理
            string fileExtName = Path.GetExtension(filePath);
            // A path with no extension returns null instead of an empty DataSet.
            if (string.IsNullOrEmpty(fileExtName)) return null;

            // Only an exact lowercase .xls uses Jet 4.0, and any other extension, .XLS included,
            // uses ACE 12.0. HDR=YES takes the first row as column names, and IMEX=1 reads
            // mixed-type columns as text.
            if (fileExtName == ".xls") strconn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";;Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1\"";
            else strconn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";;Extended Properties=\"Excel 12.0;HDR=YES;IMEX=1\"";

            string sql_F = "Select * FROM [{0}]";

            OleDbConnection conn = null;
            OleDbDataAdapter adapter = null;
            DataTable schemaTable = null;
            DataSet ds = new DataSet();

            try
            {
                conn = new OleDbConnection(strconn);
                conn.Open();


                string sheetname = "";
                // The restriction keeps entries of type TABLE, whose TABLE_NAME gives worksheet
                // names such as Sheet1$, quoted when they contain spaces.
                schemaTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                adapter = new OleDbDataAdapter();
                for (int i = 0; i < schemaTable.Rows.Count; i++)
                {
                    try
                    {
                        sheetname = schemaTable.Rows[i]["TABLE_NAME"].ToString();

                        //通过Excel的表名查询整个表 
                        adapter.SelectCommand = new OleDbCommand(string.Format(sql_F, sheetname), conn);
                       
                        //将查询的数据装在DataSet中

                        DataSet dsItem = new DataSet();
                        // Each sheet is filled into its own DataSet under its name with $ and
                        // quotes removed, so 'My Sheet$' becomes My Sheet.
                        adapter.Fill(dsItem, sheetname.Replace("$","").Replace("'",""));
                        // A DataTable can belong to only one DataSet, so a copy is added to the
                        // result instead of the filled table.
                        ds.Tables.Add(dsItem.Tables[0].Copy());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        // With ignoreErrSheet a failing sheet is logged and left out; otherwise
                        // the outer catch logs it again and rethrows.
                        if (!ignoreErrSheet) throw  ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    adapter.Dispose();
                    conn.Dispose();
                }
            }
            return ds;
        }
        /// <summary>
        /// Csv数据转换成DataTable
        /// </summary>
        /// <param name="pCsvPath">Csv文件路径</param>
        /// <param name="headFirst">用第一行数据作为列头？</param>
        /// <param name="sep">分割符</param>
        /// <param name="encoding">编码方式</param>
        public static DataTable Csv2DataTable(string pCsvPath, bool headFirst = true, string sep = ",",Encoding encoding=null)
        {
            if (encoding == null) encoding = Encoding.Default;
            DataTable dt = new DataTable();
            try
            {
                using (StreamReader sr = new StreamReader(pCsvPath, encoding))
                {
                    string xLine;
                    int xRow = 0;
                    while ((xLine = sr.ReadLine()) != null)
                    {
                        // Blank or whitespace-only lines are skipped and do not count toward xRow.
                        if (xLine.Trim() == "") continue;
                        // Splitting is on the literal separator with no quote handling, and empty
                        // fields are kept, so a,,b gives three fields.
                        string[] xaryStr = xLine.Split(new string[]{sep}, StringSplitOptions.None);

                        //列头
                        if (xRow == 0)
                        {
                            string colname = "";
                            // The first non-blank line fixes the column count. With headFirst its
                            // fields become the names; otherwise the columns are named 1, 2, 3 and
                            // so on.
                            for (int i = 0; i < xaryStr.Length; i++)
                            {
                                if (headFirst)
                                {
                                    colname = xaryStr[i];
                                }
                                else
                                {
                                    colname = (i + 1).ToString();
                                }

                                dt.Columns.Add(new DataColumn(colname));
                            }
                        }
                        // Only a header line is consumed here, so without headFirst the first line
                        // falls through and becomes the first data row.
                        if (headFirst && xRow == 0)
                        {
                            xRow++;
                            continue;
                        }
                        //行
                        DataRow xdr = dt.NewRow();
                        // Later lines must have no more fields than the first, and a shorter line
                        // leaves its remaining cells DBNull.
                        for (int i = 0; i < xaryStr.Length; i++)
                        {
                            xdr[i] = xaryStr[i];
                        }
                        dt.Rows.Add(xdr);
                        xRow++;
                    }
                   
                }
            }
            catch(Exception ex)
            {
                dt = null;
                throw ex;
            }
            return dt;
        }

    }
}
