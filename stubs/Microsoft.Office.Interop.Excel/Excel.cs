// Stand-in for Microsoft.Office.Interop.Excel: Excel itself cannot run here.
// Only the types and members that OfficeExcelHelper.GetExcelData calls; Workbooks.Open reads the file through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks = new Workbooks();
        /// <summary>
        /// Does nothing in this stub, whereas Excel's Application.Quit ends the Excel instance.
        /// </summary>
        public void Quit() { }
    }

    public class ApplicationClass : Application { }

    public class Workbooks : List<Workbook>
    {
        /// <summary>
        /// Only Filename is used here. ReadOnly, Password and the other arguments are ignored,
        /// unlike Excel, which honours them.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            using (var fs = File.OpenRead(Filename))
            {
                var book = new Workbook(WorkbookFactory.Create(fs));
                Add(book);
                return book;
            }
        }

        public void Close()
        {
            foreach (var book in ToArray()) book.Close(false, null, null);
            Clear();
        }
    }

    public class Workbook
    {
        private readonly IWorkbook book;
        public Sheets Worksheets = new Sheets();

        internal Workbook(IWorkbook book)
        {
            this.book = book;
            for (int i = 0; i < book.NumberOfSheets; i++) Worksheets.Add(new Worksheet(book.GetSheetAt(i)));
        }

        /// <summary>
        /// The arguments are ignored and nothing is saved, unlike Excel, which saves the workbook
        /// when SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            book.Close();
        }
    }

    /// <summary>The worksheets of a workbook, numbered from 1.</summary>
    public class Sheets
    {
        private readonly List<Worksheet> items = new List<Worksheet>();
        internal void Add(Worksheet ws) { items.Add(ws); }
        public int Count { get { return items.Count; } }
        /// <summary>
        /// Only a number works here. Excel's Sheets also accepts a sheet name, which this stub
        /// passes to Convert.ToInt32.
        /// </summary>
        public object this[object index] { get { return items[Convert.ToInt32(index) - 1]; } }
    }

    public class Worksheet
    {
        private readonly ISheet sheet;
        internal Worksheet(ISheet sheet) { this.sheet = sheet; }

        public string Name { get { return sheet.SheetName; } }

        /// <summary>From the first cell used to the last, as Excel's: a sheet that begins at B2 has a range that begins there.</summary>
        public Range UsedRange
        {
            get
            {
                int first = int.MaxValue, columns = 0;
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row != null && row.FirstCellNum >= 0) { first = Math.Min(first, row.FirstCellNum); columns = Math.Max(columns, row.LastCellNum); }
                }
                // An empty sheet gives a range of zero cells here, while Excel's UsedRange on an
                // empty sheet is A1, with a Count of 1.
                if (first == int.MaxValue) return new Range(sheet, 1, 1, 0, 0);
                return new Range(sheet, sheet.FirstRowNum + 1, first + 1, sheet.LastRowNum - sheet.FirstRowNum + 1, columns - first);
            }
        }

        public Range Cells { get { return new Range(sheet, 1, 1, 1048576, 16384); } }
    }

    public class Range
    {
        private readonly ISheet sheet;
        private readonly int row, column, rows, columns;

        internal Range(ISheet sheet, int row, int column, int rows, int columns)
        {
            this.sheet = sheet; this.row = row; this.column = column; this.rows = rows; this.columns = columns;
        }

        public int Count { get { return rows * columns; } }
        public Range Rows { get { return new Range(sheet, row, column, rows, 1); } }
        public Range Columns { get { return new Range(sheet, row, column, 1, columns); } }
        public Range Cells { get { return this; } }

        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(sheet, row + Convert.ToInt32(RowIndex) - 1, column + Convert.ToInt32(ColumnIndex) - 1, 1, 1); }
        }

        private ICell Cell
        {
            get
            {
                IRow r = sheet.GetRow(row - 1);
                return r == null ? null : r.GetCell(column - 1);
            }
        }

        /// <summary>The cell's value: a number (dates too) as double, text, a bool, or null when empty.</summary>
        public object Value2
        {
            get
            {
                ICell cell = Cell;
                if (cell == null) return null;
                CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                switch (type)
                {
                    case CellType.Numeric: return cell.NumericCellValue;
                    case CellType.Boolean: return cell.BooleanCellValue;
                    case CellType.String: return cell.StringCellValue == "" ? null : cell.StringCellValue;
                    default: return null;
                }
            }
        }

        /// <summary>The cell as it is shown.</summary>
        public object Text
        {
            get
            {
                ICell cell = Cell;
                return cell == null ? "" : new DataFormatter().FormatCellValue(cell);
            }
        }
    }
}
