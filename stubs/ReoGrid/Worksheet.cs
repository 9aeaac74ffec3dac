// Stand-in for the ReoGrid spreadsheet component: an in-memory sheet with the members
// SimpleExcelGrid calls, plus the few a test needs to put data in and read settings back.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace unvell.ReoGrid
{
    public class Worksheet
    {
        private const ushort DefaultColumnWidth = 70;
        private const ushort DefaultRowHeight = 20;
        private const int DefaultColumnCount = 26;
        private const int DefaultRowCount = 100;
        private const int CellPadding = 3;

        private class Cell
        {
            public object Data;
            public ReoGridHorAlign HAlign = ReoGridHorAlign.Left;
            public ReoGridVerAlign VAlign = ReoGridVerAlign.Middle;
        }

        private readonly ReoGridControl _owner;
        private readonly List<List<Cell>> _cells = new List<List<Cell>>();
        private readonly List<ushort> _rowHeights = new List<ushort>();
        private readonly List<ColumnHeader> _columns = new List<ColumnHeader>();
        private WorksheetSettings _settings;

        // The header row's height; SimpleExcelGrid.HeaderRowHeight writes this field by reflection.
        private ushort colHeaderHeight = 22;

        internal Worksheet(ReoGridControl owner)
        {
            _owner = owner;
            Reset();
        }

        public int RowCount => _cells.Count;

        public int ColumnCount => _columns.Count;

        /// <summary>This stand-in draws no row header.</summary>
        public int RowHeaderWidth => 0;

        public void SetRows(int count)
        {
            while (_cells.Count < count)
            {
                _cells.Add(NewRow());
                _rowHeights.Add(DefaultRowHeight);
            }
            if (_cells.Count > count)
                DeleteRows(count, _cells.Count - count);
            RequestInvalidate();
        }

        public void SetCols(int count)
        {
            while (_columns.Count < count)
            {
                _columns.Add(new ColumnHeader { Width = DefaultColumnWidth });
                foreach (var row in _cells) row.Add(null);
            }
            if (_columns.Count > count)
            {
                int n = _columns.Count - count;
                _columns.RemoveRange(count, n);
                foreach (var row in _cells) row.RemoveRange(count, n);
            }
            RequestInvalidate();
        }

        public void DeleteRows(int row, int count)
        {
            _cells.RemoveRange(row, count);
            _rowHeights.RemoveRange(row, count);
            RequestInvalidate();
        }

        public object GetCellData(int row, int col)
        {
            return _cells[row][col]?.Data;
        }

        public string GetCellText(int row, int col)
        {
            // This stub turns raw data into text with the current culture and applies no cell
            // number or date format.
            return Convert.ToString(GetCellData(row, col), CultureInfo.CurrentCulture) ?? "";
        }

        public void SetCellData(int row, int col, object data)
        {
            GetOrCreateCell(row, col).Data = data;
            RequestInvalidate();
        }

        public ushort GetColumnWidth(int col) => _columns[col].Width;

        public ushort GetRowHeight(int row) => _rowHeights[row];

        public void SetColumnsWidth(int col, int count, ushort width)
        {
            for (int c = col; c < col + count; c++) _columns[c].Width = width;
            RequestInvalidate();
        }

        public void SetRowsHeight(int row, int count, ushort height)
        {
            for (int r = row; r < row + count; r++) _rowHeights[r] = height;
            RequestInvalidate();
        }

        /// <summary>Sets the column as wide as the widest of its cell texts (the header text is not
        /// measured); a column whose cells hold no text keeps its width.</summary>
        public void AutoFitColumnWidth(int col)
        {
            int widest = 0;
            for (int r = 0; r < RowCount; r++)
            {
                string text = GetCellText(r, col);
                if (text.Length > 0)
                    widest = Math.Max(widest, TextRenderer.MeasureText(text, _owner.Font).Width);
            }
            if (widest > 0)
                SetColumnsWidth(col, 1, (ushort)Math.Min(ushort.MaxValue, widest + 2 * CellPadding));
        }

        public ColumnHeader GetColumnHeader(int col) => _columns[col];

        public void SetRangeStyles(int row, int col, int rows, int cols, WorksheetRangeStyle style)
        {
            for (int r = row; r < row + rows; r++)
            {
                for (int c = col; c < col + cols; c++)
                {
                    var cell = GetOrCreateCell(r, c);
                    if ((style.Flag & PlainStyleFlag.HorizontalAlign) != 0) cell.HAlign = style.HAlign;
                    if ((style.Flag & PlainStyleFlag.VerticalAlign) != 0) cell.VAlign = style.VAlign;
                }
            }
            RequestInvalidate();
        }

        public WorksheetRangeStyle GetCellStyles(int row, int col)
        {
            var cell = _cells[row][col] ?? new Cell();
            return new WorksheetRangeStyle
            {
                Flag = PlainStyleFlag.HorizontalAlign | PlainStyleFlag.VerticalAlign,
                HAlign = cell.HAlign,
                VAlign = cell.VAlign,
            };
        }

        /// <summary>The range's place on the sheet, in pixels from the first cell.</summary>
        public RectangleF GetRangePhysicsBounds(RangePosition range)
        {
            int x = 0, y = 0, w = 0, h = 0;
            for (int c = 0; c < range.Col + range.Cols && c < ColumnCount; c++)
            {
                if (c < range.Col) x += _columns[c].Width; else w += _columns[c].Width;
            }
            for (int r = 0; r < range.Row + range.Rows && r < RowCount; r++)
            {
                if (r < range.Row) y += _rowHeights[r]; else h += _rowHeights[r];
            }
            return new RectangleF(x, y, w, h);
        }

        /// <summary>
        /// This stub only records the flags: Edit_Readonly and the other edit settings change no
        /// behaviour here, because this stub has no editing UI.
        /// </summary>
        public void EnableSettings(WorksheetSettings settings) => _settings |= settings;

        public void DisableSettings(WorksheetSettings settings) => _settings &= ~settings;

        public bool HasSettings(WorksheetSettings settings) => (_settings & settings) == settings;

        public void RequestInvalidate()
        {
            _owner.Invalidate();
        }

        /// <summary>Resets the sheet, then fills it with the loaded records, one row each, growing
        /// it where the file holds more rows or columns than a new sheet.</summary>
        internal void Load(List<List<string>> records)
        {
            // This stub keeps one worksheet and clears it in place, so header texts and column
            // widths set before loading are lost.
            Reset();
            int cols = 0;
            foreach (var record in records) cols = Math.Max(cols, record.Count);
            SetCols(Math.Max(ColumnCount, cols));
            SetRows(Math.Max(RowCount, records.Count));
            for (int r = 0; r < records.Count; r++)
            {
                for (int c = 0; c < records[r].Count; c++)
                    SetCellData(r, c, records[r][c]);
            }
        }

        /// <summary>Makes the sheet a new one: its size, default widths and heights, no header
        /// texts and no cells.</summary>
        private void Reset()
        {
            _cells.Clear();
            _rowHeights.Clear();
            _columns.Clear();
            SetCols(DefaultColumnCount);
            SetRows(DefaultRowCount);
        }

        /// <summary>Draws the header row, the grid lines and the cell texts.</summary>
        internal void Draw(System.Drawing.Graphics g, Font font, Color foreColor, Size area)
        {
            using (var linePen = new Pen(Color.FromArgb(208, 208, 208)))
            {
                // With RowHeaderWidth fixed at 0 in this stub, columns start at the left edge;
                // ReoGrid draws a row header there.
                int x = RowHeaderWidth;
                for (int c = 0; c < ColumnCount && x < area.Width; c++)
                {
                    var header = _columns[c];
                    var rect = new Rectangle(x, 0, header.Width, colHeaderHeight);
                    g.FillRectangle(SystemBrushes.Control, rect);
                    TextRenderer.DrawText(g, HeaderText(c), font, rect, header.TextColor.ToColor(),
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                    g.DrawRectangle(linePen, x, 0, header.Width, colHeaderHeight);
                    x += header.Width;
                }

                int y = colHeaderHeight;
                for (int r = 0; r < RowCount && y < area.Height; r++)
                {
                    x = RowHeaderWidth;
                    for (int c = 0; c < ColumnCount && x < area.Width; c++)
                    {
                        var rect = new Rectangle(x, y, _columns[c].Width, _rowHeights[r]);
                        var cell = _cells[r][c];
                        if (cell != null && cell.Data != null)
                        {
                            var textRect = Rectangle.Inflate(rect, -CellPadding, 0);
                            TextRenderer.DrawText(g, GetCellText(r, c), font, textRect, foreColor,
                                TextFlags(cell) | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
                        }
                        g.DrawRectangle(linePen, rect);
                        x += _columns[c].Width;
                    }
                    y += _rowHeights[r];
                }
            }
        }

        private static TextFormatFlags TextFlags(Cell cell)
        {
            var flags = cell.HAlign == ReoGridHorAlign.Center ? TextFormatFlags.HorizontalCenter
                : cell.HAlign == ReoGridHorAlign.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
            return flags | (cell.VAlign == ReoGridVerAlign.Top ? TextFormatFlags.Top
                : cell.VAlign == ReoGridVerAlign.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter);
        }

        /// <summary>The header's text, or the column's letters (A, B, … Z, AA, …) when it has none.</summary>
        private string HeaderText(int col)
        {
            string text = _columns[col].Text;
            if (!string.IsNullOrEmpty(text)) return text;
            string letters = "";
            for (int n = col + 1; n > 0; n = (n - 1) / 26)
                letters = (char)('A' + (n - 1) % 26) + letters;
            return letters;
        }

        private List<Cell> NewRow()
        {
            var row = new List<Cell>(_columns.Count);
            for (int c = 0; c < _columns.Count; c++) row.Add(null);
            return row;
        }

        private Cell GetOrCreateCell(int row, int col)
        {
            return _cells[row][col] ?? (_cells[row][col] = new Cell());
        }
    }
}
