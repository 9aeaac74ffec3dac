/*
 * Wraps a ReoGrid control so that its single worksheet is shaped by two designer-editable
 * collections, with one entry per column and one per row. ApplyAll is the central step: it resizes
 * the sheet to the collection counts (at least one each), then writes widths, header texts,
 * alignments and row heights, and finally reapplies the header, scroll, edit and drag-fill
 * settings. Any ListChanged from a hooked collection triggers ApplyAll, so methods that change
 * both the sheet and the collections unhook first and rehook in finally. The Load overloads then
 * optionally promote the first data row to headers and trim empty trailing rows and columns.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using unvell.ReoGrid;
using unvell.ReoGrid.Graphics;
using unvell.ReoGrid.IO;

namespace GARVAVAN.Controls
{
    [ToolboxItem(true)]
    [DefaultProperty("Columns")]
    public class SimpleExcelGrid : ReoGridControl
    {
        /// <summary>
        /// Starting shape of a new grid: 10 rows by 4 columns, each 70 by 22 pixels.
        /// </summary>
        private const int DefaultRowCount = 10;
        private const int DefaultColCount = 4;
        private const int DefaultColWidth = 70;
        private const int DefaultRowHeight = 22;

        private GridColumnSettingCollection _columns;
        private GridRowSettingCollection _rows;
        /// <summary>
        /// Zero or below leaves the sheet's own header height untouched; see ApplyHeaderSettings.
        /// </summary>
        private int _headerRowHeight = 0;
        /// <summary>
        /// Fixed allowance added to the sheet height in the scroll check, in place of measuring the
        /// header.
        /// </summary>
        private const int HeaderHeightEstimate = 22;
        private bool _allowDragFill = true;
        private bool _allowEdit = true;
        /// <summary>
        /// Color.Empty means header text colors are not written.
        /// </summary>
        private Color _headerTextColor = Color.Empty;

        /// <summary>
        /// Read only by PostLoad, so changing it does not re-run anything on the current sheet.
        /// </summary>
        [Category("网格")]
        [Description("加载文件后是否自动把首行数据提升为列头。默认开启。")]
        [DefaultValue(true)]
        public bool AutoPromoteFirstRowHeader { get; set; } = true;

        [Category("网格")]
        [Description("加载文件后是否自动裁剪掉无内容的空行空列。默认开启。")]
        [DefaultValue(true)]
        public bool AutoTrimAfterLoad { get; set; } = true;

        public SimpleExcelGrid()
        {
            SheetTabVisible = false;
            SheetTabNewButtonVisible = false;

            // Both collections must exist before ApplyAll, which returns early while either one is
            // null.
            _columns = CreateDefaultColumns(DefaultColCount);
            _rows = CreateDefaultRows(DefaultRowCount);

            HookCollection(_columns);
            HookCollection(_rows);

            ApplyAll();
            ApplyDragFillSettings();
            ApplyEditSettings();
        }

        [Category("网格")]
        [Description("列集合。每项含表头文字和列宽,可添加/移除列。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("System.ComponentModel.Design.CollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [Localizable(false)]
        public GridColumnSettingCollection Columns
        {
            get { return _columns; }
            set
            {
                // Null is replaced by an empty collection, which ApplyAll shows as one column. The
                // old collection is unhooked so later edits to it no longer reshape this grid.
                if (value == null) { value = new GridColumnSettingCollection(); }
                UnhookCollection(_columns);
                _columns = value;
                HookCollection(_columns);
                ApplyAll();
            }
        }

        [Category("网格")]
        [Description("行集合。每项含行高,可添加/移除行。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("System.ComponentModel.Design.CollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [Localizable(false)]
        public GridRowSettingCollection Rows
        {
            get { return _rows; }
            set
            {
                // Same replacement rule as Columns: null becomes an empty list, shown as one row.
                if (value == null) { value = new GridRowSettingCollection(); }
                UnhookCollection(_rows);
                _rows = value;
                HookCollection(_rows);
                ApplyAll();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int GridColumns
        {
            // Counts setting entries, which can differ from the sheet's ColumnCount after a load,
            // because PromoteFirstRowAsHeaders and TrimToContent do not call ApplyAll.
            get { return _columns.Count; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int GridRows
        {
            get { return _rows.Count; }
        }

        /// <summary>
        /// Null lists are ignored; every hook of an existing list is paired with an unhook, so the
        /// handler stays attached once.
        /// </summary>
        private void HookCollection(System.ComponentModel.IBindingList list)
        {
            if (list == null) { return; }
            list.ListChanged += OnCollectionChanged;
        }

        private void UnhookCollection(System.ComponentModel.IBindingList list)
        {
            if (list == null) { return; }
            list.ListChanged -= OnCollectionChanged;
        }

        /// <summary>
        /// Any list change, including an item property change relayed by BindingList, re-runs the
        /// whole layout.
        /// </summary>
        private void OnCollectionChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            ApplyAll();
        }

        /// <summary>
        /// Rebuilds the current sheet's layout from the two collections, and does nothing when
        /// there is no worksheet or either collection is null.
        /// </summary>
        private void ApplyAll()
        {
            var sheet = CurrentWorksheet;
            if (sheet == null) { return; }
            if (_rows == null || _columns == null) { return; }
            // Empty collections still yield one row or column; with zero rows and three columns,
            // the sheet becomes 1 by 3.
            int rc = _rows.Count > 0 ? _rows.Count : 1;
            int cc = _columns.Count > 0 ? _columns.Count : 1;

            // The sheet is cut or grown to exactly these counts, whatever size a loaded file gave
            // it.
            sheet.SetRows(rc);
            sheet.SetCols(cc);

            for (int i = 0; i < _columns.Count && i < cc; i++)
            {
                var col = _columns[i];

                // Auto-width lets ReoGrid size column i to its content, so Width is not applied to
                // that column.
                if (col.AutoWidth)
                {
                    sheet.AutoFitColumnWidth(i);
                }
                else
                {
                    // Width is already clamped by its setter; the check repeats that rule before
                    // the ushort cast.
                    int w = col.Width;
                    if (w < 0) { w = 0; }
                    sheet.SetColumnsWidth(i, 1, (ushort)w);
                }

                var colHeader = sheet.GetColumnHeader(i);
                if (colHeader != null)
                {
                    colHeader.Text = col.Title ?? "";
                }

                // Only the alignment flags are set, so the style changes alignment alone; it
                // covers rows 0 to rc-1 of column i.
                var style = new WorksheetRangeStyle
                {
                    Flag = PlainStyleFlag.HorizontalAlign | PlainStyleFlag.VerticalAlign,
                    HAlign = ToReoHAlign(col.HAlign),
                    VAlign = ToReoVAlign(col.VAlign),
                };
                sheet.SetRangeStyles(0, i, rc, 1, style);
            }

            // Entry i sets the height of sheet row i. When the list is empty, rc is 1 but no
            // height is written, so the single row keeps its size.
            for (int i = 0; i < _rows.Count && i < rc; i++)
            {
                int h = _rows[i].Height;
                if (h < 0) { h = 0; }
                sheet.SetRowsHeight(i, 1, (ushort)h);
            }

            // Header, scroll, edit and drag-fill settings are reapplied after the resize so they
            // act on the reshaped sheet.
            ApplyHeaderSettings(sheet, cc);
            UpdateScrollVisibility(sheet, rc, cc);
            Refresh();
            ApplyEditSettings();
            ApplyDragFillSettings();
        }

        /// <summary>
        /// Moves row 0's cell text into the column headers and Title entries, then removes that row
        /// from the sheet and also removes the first row setting. Empty cells are skipped, so their
        /// headers and titles keep their old text. Columns beyond the settings list get only the
        /// sheet header.
        /// </summary>
        public void PromoteFirstRowAsHeaders()
        {
            var sheet = CurrentWorksheet;
            if (sheet == null || sheet.RowCount <= 0) { return; }

            // Unhooked so that each Title change and the RemoveAt do not run ApplyAll, which would
            // resize the sheet to the settings counts and overwrite the headers mid-loop.
            UnhookCollection(_columns);
            UnhookCollection(_rows);
            try
            {
                int colCount = sheet.ColumnCount;
                for (int c = 0; c < colCount; c++)
                {
                    object cell = sheet.GetCellData(0, c);
                    string text = cell == null ? string.Empty : cell.ToString();
                    if (string.IsNullOrEmpty(text)) { continue; }
                    try
                    {
                        var hd = sheet.GetColumnHeader(c);
                        hd.Text = text;
                    }
                    catch { }
                    if (c < _columns.Count) { _columns[c].Title = text; }
                }

                // The sheet row and the first row setting are removed separately; no ApplyAll
                // follows, so the sheet keeps its loaded size minus this row.
                try { sheet.DeleteRows(0, 1); } catch { }
                if (_rows.Count > 0) { _rows.RemoveAt(0); }
            }
            catch { }
            finally
            {
                HookCollection(_columns);
                HookCollection(_rows);
            }
        }

        /// <summary>
        /// Shrinks the sheet and both lists to the last row and column that hold text. A column
        /// also counts when its header has text, even if its cells are empty, while rows count only
        /// by cell text. Example: text only at row 3, column 2, plus header text on column 4, gives
        /// 4 rows and 5 columns. With no content at all, the target is 1 by 1.
        /// </summary>
        public void TrimToContent()
        {
            var sheet = CurrentWorksheet;
            if (sheet == null) { return; }

            int rowCount = sheet.RowCount;
            int colCount = sheet.ColumnCount;
            if (rowCount <= 0 || colCount <= 0) { return; }

            int lastContentCol = -1;
            int lastContentRow = -1;

            try
            {
                for (int r = 0; r < rowCount; r++)
                {
                    for (int c = 0; c < colCount; c++)
                    {
                        bool hasText = !string.IsNullOrEmpty(sheet.GetCellText(r, c));
                        bool hasHeader = false;
                        try
                        {
                            var h = sheet.GetColumnHeader(c);
                            hasHeader = h != null && !string.IsNullOrEmpty(h.Text);
                        }
                        catch { }

                        if (hasText)
                        {
                            if (c > lastContentCol) { lastContentCol = c; }
                            if (r > lastContentRow) { lastContentRow = r; }
                        }

                        if (hasHeader && c > lastContentCol) { lastContentCol = c; }
                    }
                }
            }
            catch { }

            int targetCols = lastContentCol >= 0 ? lastContentCol + 1 : 1;
            int targetRows = lastContentRow >= 0 ? lastContentRow + 1 : 1;

            UnhookCollection(_columns);
            UnhookCollection(_rows);
            try
            {
                // Only shrinking is done: lists shorter than the target are not extended, and
                // entries are removed from the end.
                if (targetCols < colCount)
                {
                    try { sheet.SetCols(targetCols); } catch { }
                    while (_columns.Count > targetCols) { _columns.RemoveAt(_columns.Count - 1); }
                }

                if (targetRows < rowCount)
                {
                    try { sheet.SetRows(targetRows); } catch { }
                    while (_rows.Count > targetRows) { _rows.RemoveAt(_rows.Count - 1); }
                }
            }
            catch { }
            finally
            {
                HookCollection(_columns);
                HookCollection(_rows);
            }
        }

        /// <summary>
        /// Shows each scroll bar only when the content exceeds the client area by more than one
        /// pixel. Example: cells 280 wide plus a 40-pixel row header give 320; a client width of
        /// 319 hides the horizontal bar, and 318 shows it.
        /// </summary>
        private void UpdateScrollVisibility(Worksheet sheet, int rowCount, int colCount)
        {
            try
            {
                var bounds = sheet.GetRangePhysicsBounds(new RangePosition(0, 0, rowCount, colCount));
                int totalW = (int)bounds.Width;
                int totalH = (int)bounds.Height;
                totalW += sheet.RowHeaderWidth;
                int totalHWithHeader = totalH + HeaderHeightEstimate;

                var sz = ClientRectangle;
                bool needH = totalW > sz.Width + 1;
                bool needV = totalHWithHeader > sz.Height + 1;

                SetSettings(WorkbookSettings.View_ShowHorScroll, needH);
                SetSettings(WorkbookSettings.View_ShowVerScroll, needV);

                // While either bar is shown, scroll end spacing and screen auto-grow are enabled;
                // otherwise both are turned off.
                if (needH || needV)
                {
                    sheet.EnableSettings(WorksheetSettings.View_ShowScrollEndSpacing);
                    sheet.EnableSettings(WorksheetSettings.Edit_AutoGrowScreen);
                }
                else
                {
                    sheet.DisableSettings(WorksheetSettings.View_ShowScrollEndSpacing);
                    sheet.DisableSettings(WorksheetSettings.Edit_AutoGrowScreen);
                }
            }
            catch
            {
            }
        }

        [Category("网格")]
        [Description("是否允许下拉拖拽复制(填充手柄拖拽)。设为 false 禁用整个表格的拖拽复制。默认开启。")]
        [DefaultValue(true)]
        public bool AllowDragFill
        {
            get { return _allowDragFill; }
            set
            {
                if (_allowDragFill != value)
                {
                    _allowDragFill = value;
                    ApplyDragFillSettings();
                }
            }
        }

        /// <summary>
        /// Both drag settings follow AllowDragFill together: dragging a selection to move cells,
        /// and dragging to fill a series.
        /// </summary>
        private void ApplyDragFillSettings()
        {
            try
            {
                var sheet = CurrentWorksheet;
                if (sheet == null) { return; }
                if (_allowDragFill)
                {
                    sheet.EnableSettings(WorksheetSettings.Edit_DragSelectionToMoveCells);
                    sheet.EnableSettings(WorksheetSettings.Edit_DragSelectionToFillSerial);
                }
                else
                {
                    sheet.DisableSettings(WorksheetSettings.Edit_DragSelectionToMoveCells);
                    sheet.DisableSettings(WorksheetSettings.Edit_DragSelectionToFillSerial);
                }
            }
            catch
            {
            }
        }

        [Category("网格")]
        [Description("是否允许编辑表格单元格内容。设为 false 则整个表格变为只读。默认开启。")]
        [DefaultValue(true)]
        public bool AllowEdit
        {
            get { return _allowEdit; }
            set
            {
                if (_allowEdit != value)
                {
                    _allowEdit = value;
                    ApplyEditSettings();
                }
            }
        }

        /// <summary>
        /// Read-only mode is set to the inverse of AllowEdit.
        /// </summary>
        private void ApplyEditSettings()
        {
            try
            {
                var sheet = CurrentWorksheet;
                if (sheet == null) { return; }
                if (_allowEdit)
                {
                    sheet.DisableSettings(WorksheetSettings.Edit_Readonly);
                }
                else
                {
                    sheet.EnableSettings(WorksheetSettings.Edit_Readonly);
                }
            }
            catch
            {
            }
        }

        [Category("表头")]
        [Description("表头行高(像素)。设为 0 使用默认高度。")]
        [DefaultValue(0)]
        public int HeaderRowHeight
        {
            get { return _headerRowHeight; }
            set
            {
                if (_headerRowHeight != value)
                {
                    _headerRowHeight = value;
                    // Any change re-runs the full layout, which in turn calls ApplyHeaderSettings.
                    ApplyAll();
                }
            }
        }

        [Category("表头")]
        [Description("表头文字颜色。设为 Empty 使用默认颜色。")]
        [DefaultValue(typeof(Color), "Empty")]
        public Color HeaderTextColor
        {
            get { return _headerTextColor; }
            set
            {
                if (_headerTextColor != value)
                {
                    _headerTextColor = value;
                    ApplyAll();
                }
            }
        }

        /// <summary>
        /// Applies header height and text color; zero, negative or Empty values leave the sheet's
        /// own header settings in place.
        /// </summary>
        private void ApplyHeaderSettings(Worksheet sheet, int colCount)
        {
            try
            {
                if (colCount <= 0) { colCount = 1; }

                if (_headerRowHeight > 0)
                {
                    try
                    {
                        // The header height is written to a non-public Worksheet field found by
                        // reflection; if no field of that name exists, nothing is changed.
                        var field = typeof(Worksheet).GetField("colHeaderHeight",
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (field != null)
                        {
                            field.SetValue(sheet, (ushort)_headerRowHeight);
                        }
                    }
                    catch { }
                }

                if (_headerTextColor != Color.Empty)
                {
                    try
                    {
                        // Only red, green and blue are copied, so the color's alpha is not passed
                        // on.
                        var solid = new SolidColor(_headerTextColor.R, _headerTextColor.G, _headerTextColor.B);
                        // colCount is at least 1 here, so the first header is colored even when
                        // the column list is empty.
                        for (int i = 0; i < colCount; i++)
                        {
                            var h = sheet.GetColumnHeader(i);
                            if (h != null) { h.TextColor = solid; }
                        }
                    }
                    catch { }
                }

                try { sheet.RequestInvalidate(); } catch { }
                try { Refresh(); } catch { }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides the base Load with new, so a call made through a ReoGridControl reference loads
        /// the file without PostLoad.
        /// </summary>
        public new void Load(string path)
        {
            base.Load(path);
            PostLoad();
        }

        public new void Load(string path, FileFormat fileFormat)
        {
            base.Load(path, fileFormat);
            PostLoad();
        }

        public new void Load(System.IO.Stream stream, FileFormat fileFormat)
        {
            base.Load(stream, fileFormat);
            PostLoad();
        }

        /// <summary>
        /// Promotion runs before trimming, so the header row is already gone and its header texts
        /// already count as content when TrimToContent measures.
        /// </summary>
        private void PostLoad()
        {
            if (AutoPromoteFirstRowHeader)
            {
                PromoteFirstRowAsHeaders();
            }
            if (AutoTrimAfterLoad)
            {
                TrimToContent();
            }
        }

        /// <summary>
        /// Once the handle exists, layout and settings are applied again to the current worksheet
        /// and client size.
        /// </summary>
        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            ApplyAll();
            ApplyDragFillSettings();
            ApplyEditSettings();
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            var sheet = CurrentWorksheet;
            if (sheet != null)
            {
                // Uses the same minimum of one row and one column as ApplyAll, but leaves the
                // layout itself unchanged.
                UpdateScrollVisibility(sheet, _rows.Count > 0 ? _rows.Count : 1,
                    _columns.Count > 0 ? _columns.Count : 1);
            }
        }

        /// <summary>
        /// The first value maps to Left and the third to Right; any other value, including
        /// undefined ones, gives Center.
        /// </summary>
        private static unvell.ReoGrid.ReoGridHorAlign ToReoHAlign(GridHAlign a)
        {
            switch (a)
            {
                case GridHAlign.左对齐: return unvell.ReoGrid.ReoGridHorAlign.Left;
                case GridHAlign.右对齐: return unvell.ReoGrid.ReoGridHorAlign.Right;
                default: return unvell.ReoGrid.ReoGridHorAlign.Center;
            }
        }

        /// <summary>
        /// Top and Bottom are mapped the same way; anything else gives Middle.
        /// </summary>
        private static unvell.ReoGrid.ReoGridVerAlign ToReoVAlign(GridVAlign a)
        {
            switch (a)
            {
                case GridVAlign.上对齐: return unvell.ReoGrid.ReoGridVerAlign.Top;
                case GridVAlign.下对齐: return unvell.ReoGrid.ReoGridVerAlign.Bottom;
                default: return unvell.ReoGrid.ReoGridVerAlign.Middle;
            }
        }

        /// <summary>
        /// Titles are numbered from 1, so the third column's title is "列3".
        /// </summary>
        private static GridColumnSettingCollection CreateDefaultColumns(int count)
        {
            var list = new GridColumnSettingCollection();
            for (int i = 0; i < count; i++)
            {
                list.Add(new GridColumnSetting
                {
                    Title = "列" + (i + 1),
                    Width = DefaultColWidth,
                });
            }
            return list;
        }

        private static GridRowSettingCollection CreateDefaultRows(int count)
        {
            var list = new GridRowSettingCollection();
            for (int i = 0; i < count; i++)
            {
                list.Add(new GridRowSetting { Height = DefaultRowHeight });
            }
            return list;
        }
    }
}
