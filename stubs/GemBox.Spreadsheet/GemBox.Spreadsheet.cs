// Stand-in for GemBox.Spreadsheet, which no package registry here serves.
// Only the members that OfficeExcelHelper.WriterExcel_ByGemBox calls; SaveXls writes a real .xls through NPOI (HSSF).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    public enum HorizontalAlignmentStyle { General, Left, Center, Right }
    public enum VerticalAlignmentStyle { Top, Center, Bottom }
    public enum LineStyle { None, Thin, Medium, Thick }
    [Flags]
    public enum MultipleBorders { None = 0, Outside = 1, Inside = 2 }

    public class ExcelFont
    {
        public int Weight = 400;
        public int Size = 200;
    }

    public class CellBorders
    {
        public MultipleBorders Borders;
        public Color Color;
        public LineStyle LineStyle;
        public void SetBorders(MultipleBorders borders, Color color, LineStyle lineStyle)
        {
            Borders = borders; Color = color; LineStyle = lineStyle;
        }
    }

    public class CellStyle
    {
        public HorizontalAlignmentStyle HorizontalAlignment;
        public VerticalAlignmentStyle VerticalAlignment;
        public bool WrapText;
        public ExcelFont Font = new ExcelFont();
        public CellBorders Borders = new CellBorders();
    }

    public class ExcelCell
    {
        public object Value;
        public CellStyle Style;
    }

    public class ExcelColumn { public int Width = -1; }
    public class ExcelRow { public int Height = -1; }

    /// <summary>Items made on first use, as GemBox hands out cells, columns and rows.</summary>
    public class IndexedItems<TKey, T> where T : new()
    {
        internal readonly Dictionary<TKey, T> items = new Dictionary<TKey, T>();
        protected T GetOrAdd(TKey key)
        {
            if (!items.ContainsKey(key)) items[key] = new T();
            return items[key];
        }
    }

    public class ExcelCells : IndexedItems<Tuple<int, int>, ExcelCell>
    {
        public ExcelCell this[int row, int column] { get { return GetOrAdd(Tuple.Create(row, column)); } }
    }

    public class IndexedItems<T> : IndexedItems<int, T> where T : new()
    {
        public T this[int index] { get { return GetOrAdd(index); } }
    }

    public class ExcelWorksheet
    {
        public string Name;
        public ExcelCells Cells = new ExcelCells();
        public IndexedItems<ExcelColumn> Columns = new IndexedItems<ExcelColumn>();
        public IndexedItems<ExcelRow> Rows = new IndexedItems<ExcelRow>();
    }

    public class ExcelWorksheetCollection : List<ExcelWorksheet>
    {
        public ExcelWorksheet Add(string name)
        {
            var ws = new ExcelWorksheet { Name = name };
            Add(ws);
            return ws;
        }
    }

    public class ExcelFile
    {
        public ExcelWorksheetCollection Worksheets = new ExcelWorksheetCollection();

        public void SaveXls(string fileName)
        {
            var book = new HSSFWorkbook();
            var styles = new Dictionary<CellStyle, ICellStyle>();
            foreach (var ws in Worksheets)
            {
                ISheet sheet = book.CreateSheet(string.IsNullOrEmpty(ws.Name) ? "Sheet" + (book.NumberOfSheets + 1) : ws.Name);
                foreach (var c in ws.Cells.items)
                {
                    IRow row = sheet.GetRow(c.Key.Item1) ?? sheet.CreateRow(c.Key.Item1);
                    ICell cell = row.CreateCell(c.Key.Item2);
                    object v = c.Value.Value;
                    if (v is DateTime) cell.SetCellValue((DateTime)v);
                    else if (v is bool) cell.SetCellValue((bool)v);
                    else if (v is IConvertible && !(v is string) && !(v is char) && !(v is DBNull)) cell.SetCellValue(Convert.ToDouble(v));
                    else if (v != null && !(v is DBNull)) cell.SetCellValue(v.ToString());
                    if (c.Value.Style == null) continue;
                    if (!styles.ContainsKey(c.Value.Style)) styles[c.Value.Style] = CreateStyle(book, c.Value.Style);
                    cell.CellStyle = styles[c.Value.Style];
                }
                foreach (var col in ws.Columns.items)
                    if (col.Value.Width >= 0) sheet.SetColumnWidth(col.Key, col.Value.Width);
                foreach (var r in ws.Rows.items)
                    if (r.Value.Height >= 0) (sheet.GetRow(r.Key) ?? sheet.CreateRow(r.Key)).Height = (short)r.Value.Height;
            }
            using (var fs = File.Create(fileName))
            {
                book.Write(fs);
            }
        }

        private static ICellStyle CreateStyle(HSSFWorkbook book, CellStyle s)
        {
            ICellStyle style = book.CreateCellStyle();
            style.Alignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), s.HorizontalAlignment.ToString());
            style.VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), s.VerticalAlignment.ToString());
            style.WrapText = s.WrapText;
            IFont font = book.CreateFont();
            font.IsBold = s.Font.Weight >= 700;
            font.FontHeight = s.Font.Size;
            style.SetFont(font);
            if (s.Borders.Borders != MultipleBorders.None)
            {
                var line = (BorderStyle)Enum.Parse(typeof(BorderStyle), s.Borders.LineStyle.ToString());
                short color = book.GetCustomPalette().FindSimilarColor(s.Borders.Color.R, s.Borders.Color.G, s.Borders.Color.B).Indexed;
                style.BorderTop = style.BorderBottom = style.BorderLeft = style.BorderRight = line;
                style.TopBorderColor = style.BottomBorderColor = style.LeftBorderColor = style.RightBorderColor = color;
            }
            return style;
        }
    }
}
