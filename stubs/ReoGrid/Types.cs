// Stand-in for the ReoGrid spreadsheet component: the value types SimpleExcelGrid uses.
using System;

namespace unvell.ReoGrid
{
    [Flags]
    public enum PlainStyleFlag
    {
        HorizontalAlign = 1,
        VerticalAlign = 2,
    }

    public enum ReoGridHorAlign
    {
        Left,
        Center,
        Right,
    }

    public enum ReoGridVerAlign
    {
        Top,
        Middle,
        Bottom,
    }

    /// <summary>A style for a range of cells; only the parts named by Flag are applied.</summary>
    public class WorksheetRangeStyle
    {
        public PlainStyleFlag Flag { get; set; }
        public ReoGridHorAlign HAlign { get; set; }
        public ReoGridVerAlign VAlign { get; set; }
    }

    public struct RangePosition
    {
        public RangePosition(int row, int col, int rows, int cols)
        {
            Row = row;
            Col = col;
            Rows = rows;
            Cols = cols;
        }

        public int Row { get; }
        public int Col { get; }
        public int Rows { get; }
        public int Cols { get; }
    }

    [Flags]
    public enum WorkbookSettings
    {
        View_ShowHorScroll = 1,
        View_ShowVerScroll = 2,
    }

    [Flags]
    public enum WorksheetSettings
    {
        View_ShowScrollEndSpacing = 1,
        Edit_AutoGrowScreen = 2,
        Edit_DragSelectionToMoveCells = 4,
        Edit_DragSelectionToFillSerial = 8,
        Edit_Readonly = 16,
    }

    /// <summary>A column's header: its text (empty shows the column letter) and text colour.</summary>
    public class ColumnHeader
    {
        internal ushort Width;

        public string Text { get; set; } = "";
        public Graphics.SolidColor TextColor { get; set; } = new Graphics.SolidColor(0, 0, 0);
    }
}

namespace unvell.ReoGrid.Graphics
{
    public struct SolidColor
    {
        public SolidColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        internal System.Drawing.Color ToColor()
        {
            return System.Drawing.Color.FromArgb(R, G, B);
        }
    }
}

namespace unvell.ReoGrid.IO
{
    /// <summary>File formats the stand-in reads: CSV only.</summary>
    public enum FileFormat
    {
        CSV,
    }
}
