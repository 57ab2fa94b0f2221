// Stand-in for the Infragistics Excel workbook (Infragistics.Documents.Excel, v12.2), written from this
// project's calls: a workbook of named worksheets with column widths, row heights, images and print
// options, saved as an Excel 97-2003 file through NPOI.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Infragistics.Documents.Excel
{
    public enum WorkbookFormat
    {
        Excel97To2003
    }

    public enum WorksheetColumnWidthUnit
    {
        Point
    }

    /// <summary>Paper sizes, numbered as in the Excel file format.</summary>
    public enum PaperSize
    {
        Letter = 1,
        A4 = 9
    }

    public enum Orientation
    {
        Default,
        Portrait,
        Landscape
    }

    public enum ScalingType
    {
        UseScalingFactor,
        FitToPages
    }

    /// <summary>A workbook.</summary>
    public class Workbook
    {
        public Workbook()
        {
            this.Worksheets = new WorksheetCollection();
        }

        public WorksheetCollection Worksheets { get; private set; }

        public WorkbookFormat CurrentFormat { get; private set; }

        public void SetCurrentFormat(WorkbookFormat format)
        {
            this.CurrentFormat = format;
        }

        /// <summary>Writes the workbook as an Excel 97-2003 file.</summary>
        public void Save(Stream stream)
        {
            var book = new HSSFWorkbook();
            foreach (var ws in this.Worksheets)
            {
                ws.WriteTo(book);
            }
            book.Write(stream);
        }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public Worksheet Add(string name)
        {
            var ws = new Worksheet(name);
            base.Add(ws);
            return ws;
        }
    }

    /// <summary>A worksheet; rows and columns are made on first use.</summary>
    public class Worksheet
    {
        private readonly Dictionary<int, WorksheetRow> rows = new Dictionary<int, WorksheetRow>();

        private readonly Dictionary<int, WorksheetColumn> columns = new Dictionary<int, WorksheetColumn>();

        internal Worksheet(string name)
        {
            this.Name = name;
            this.Shapes = new List<WorksheetShape>();
            this.PrintOptions = new PrintOptions();
        }

        public string Name { get; private set; }

        public IndexedList<WorksheetRow> Rows
        {
            get { return new IndexedList<WorksheetRow>(this.rows, i => new WorksheetRow(i)); }
        }

        public IndexedList<WorksheetColumn> Columns
        {
            get { return new IndexedList<WorksheetColumn>(this.columns, i => new WorksheetColumn(i)); }
        }

        public List<WorksheetShape> Shapes { get; private set; }

        public PrintOptions PrintOptions { get; private set; }

        internal void WriteTo(HSSFWorkbook book)
        {
            var sheet = book.CreateSheet(this.Name);
            foreach (var column in this.columns.Values)
            {
                // Width in 1/256 of a character; a character of the default font is about 5.25 points wide.
                sheet.SetColumnWidth(column.Index, (int)Math.Min(255 * 256, column.WidthInPoints / 5.25 * 256));
            }
            foreach (var row in this.rows.Values)
            {
                if (row.Height > 0)
                {
                    (sheet.GetRow(row.Index) ?? sheet.CreateRow(row.Index)).Height = (short)row.Height;
                }
            }
            var patriarch = sheet.CreateDrawingPatriarch();
            foreach (var image in this.Shapes)
            {
                int picture = book.AddPicture(image.Png, PictureType.PNG);
                var anchor = new HSSFClientAnchor(0, 0, 0, 0,
                    image.TopLeftCornerCell.ColumnIndex, image.TopLeftCornerCell.RowIndex,
                    image.BottomRightCornerCell.ColumnIndex, image.BottomRightCornerCell.RowIndex);
                patriarch.CreatePicture(anchor, picture);
            }
            this.PrintOptions.WriteTo(book, sheet);
        }
    }

    /// <summary>Items by index, made on first use.</summary>
    public class IndexedList<T>
    {
        private readonly Dictionary<int, T> items;

        private readonly Func<int, T> create;

        internal IndexedList(Dictionary<int, T> items, Func<int, T> create)
        {
            this.items = items;
            this.create = create;
        }

        public T this[int index]
        {
            get
            {
                T item;
                if (!this.items.TryGetValue(index, out item))
                {
                    this.items[index] = item = this.create(index);
                }
                return item;
            }
        }
    }

    public class WorksheetColumn
    {
        internal WorksheetColumn(int index)
        {
            this.Index = index;
        }

        public int Index { get; private set; }

        internal double WidthInPoints { get; private set; }

        public void SetWidth(double width, WorksheetColumnWidthUnit unit)
        {
            this.WidthInPoints = width;
        }
    }

    public class WorksheetRow
    {
        private readonly Dictionary<int, WorksheetCell> cells = new Dictionary<int, WorksheetCell>();

        internal WorksheetRow(int index)
        {
            this.Index = index;
        }

        public int Index { get; private set; }

        /// <summary>Height in twips (1/20 point); 0 keeps the default.</summary>
        public int Height { get; set; }

        public IndexedList<WorksheetCell> Cells
        {
            get { return new IndexedList<WorksheetCell>(this.cells, i => new WorksheetCell(this.Index, i)); }
        }
    }

    public class WorksheetCell
    {
        internal WorksheetCell(int rowIndex, int columnIndex)
        {
            this.RowIndex = rowIndex;
            this.ColumnIndex = columnIndex;
        }

        public int RowIndex { get; private set; }

        public int ColumnIndex { get; private set; }
    }

    /// <summary>A range of cells.</summary>
    public class WorksheetRegion
    {
        public WorksheetRegion(Worksheet worksheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.Worksheet = worksheet;
            this.FirstRow = firstRow;
            this.FirstColumn = firstColumn;
            this.LastRow = lastRow;
            this.LastColumn = lastColumn;
        }

        public Worksheet Worksheet { get; private set; }

        public int FirstRow { get; private set; }

        public int FirstColumn { get; private set; }

        public int LastRow { get; private set; }

        public int LastColumn { get; private set; }
    }

    public class ShapeOutline
    {
        public Color Color { get; private set; }

        public static ShapeOutline FromColor(Color color)
        {
            return new ShapeOutline { Color = color };
        }
    }

    public class ShapeFill
    {
        public Color Color { get; private set; }

        public static ShapeFill FromColor(Color color)
        {
            return new ShapeFill { Color = color };
        }
    }

    /// <summary>A shape placed between two cells.</summary>
    public abstract class WorksheetShape
    {
        public WorksheetCell TopLeftCornerCell { get; set; }

        public PointF TopLeftCornerPosition { get; set; }

        public WorksheetCell BottomRightCornerCell { get; set; }

        public PointF BottomRightCornerPosition { get; set; }

        public ShapeOutline Outline { get; set; }

        public ShapeFill Fill { get; set; }

        internal abstract byte[] Png { get; }
    }

    /// <summary>An image shape; the image is kept as PNG.</summary>
    public class WorksheetImage : WorksheetShape
    {
        private readonly byte[] png;

        public WorksheetImage(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                this.png = stream.ToArray();
            }
        }

        internal override byte[] Png
        {
            get { return this.png; }
        }
    }

    /// <summary>Page set-up of a worksheet. Margins in inches.</summary>
    public class PrintOptions
    {
        private readonly List<int> pageBreaks = new List<int>();

        public PrintOptions()
        {
            this.PrintAreas = new List<WorksheetRegion>();
            this.Reset();
        }

        public double TopMargin { get; set; }

        public double BottomMargin { get; set; }

        public double LeftMargin { get; set; }

        public double RightMargin { get; set; }

        public double HeaderMargin { get; set; }

        public double FooterMargin { get; set; }

        public bool PrintRowAndColumnHeaders { get; set; }

        public bool CenterHorizontally { get; set; }

        public bool CenterVertically { get; set; }

        public PaperSize PaperSize { get; set; }

        public Orientation Orientation { get; set; }

        public List<WorksheetRegion> PrintAreas { get; private set; }

        public ScalingType ScalingType { get; set; }

        public int MaxPagesHorizontally { get; set; }

        public int MaxPagesVertically { get; set; }

        /// <summary>Back to Excel's defaults.</summary>
        public void Reset()
        {
            this.TopMargin = this.BottomMargin = 1;
            this.LeftMargin = this.RightMargin = 0.75;
            this.HeaderMargin = this.FooterMargin = 0.5;
            this.PrintRowAndColumnHeaders = this.CenterHorizontally = this.CenterVertically = false;
            this.PaperSize = PaperSize.Letter;
            this.Orientation = Orientation.Default;
            this.ScalingType = ScalingType.UseScalingFactor;
            this.MaxPagesHorizontally = this.MaxPagesVertically = 1;
            this.PrintAreas.Clear();
            this.pageBreaks.Clear();
        }

        public void ClearPageBreaks()
        {
            this.pageBreaks.Clear();
        }

        /// <summary>Starts a new page at the row given.</summary>
        public void InsertPageBreak(WorksheetRow row)
        {
            this.pageBreaks.Add(row.Index);
        }

        internal void WriteTo(HSSFWorkbook book, ISheet sheet)
        {
            sheet.SetMargin(MarginType.TopMargin, this.TopMargin);
            sheet.SetMargin(MarginType.BottomMargin, this.BottomMargin);
            sheet.SetMargin(MarginType.LeftMargin, this.LeftMargin);
            sheet.SetMargin(MarginType.RightMargin, this.RightMargin);
            sheet.SetMargin(MarginType.HeaderMargin, this.HeaderMargin);
            sheet.SetMargin(MarginType.FooterMargin, this.FooterMargin);
            sheet.IsPrintRowAndColumnHeadings = this.PrintRowAndColumnHeaders;
            sheet.HorizontallyCenter = this.CenterHorizontally;
            sheet.VerticallyCenter = this.CenterVertically;
            sheet.PrintSetup.PaperSize = (short)this.PaperSize;
            sheet.PrintSetup.Landscape = this.Orientation == Orientation.Landscape;
            if (this.ScalingType == ScalingType.FitToPages)
            {
                sheet.FitToPage = true;
                sheet.PrintSetup.FitWidth = (short)this.MaxPagesHorizontally;
                sheet.PrintSetup.FitHeight = (short)this.MaxPagesVertically;
            }
            int index = book.GetSheetIndex(sheet);
            foreach (var area in this.PrintAreas)
            {
                book.SetPrintArea(index, area.FirstColumn, area.LastColumn, area.FirstRow, area.LastRow);
            }
            foreach (int row in this.pageBreaks)
            {
                // A break is set below the row before the one that starts the page.
                if (row > 0)
                {
                    sheet.SetRowBreak(row - 1);
                }
            }
        }
    }
}
