/*
 * Checks SimpleExcelGrid, a ReoGrid control. Its Columns and Rows settings push titles, widths,
 * alignment and heights into the current worksheet as soon as they change. The tests also cover
 * auto-width refits, CSV loading with header promotion and trimming, behaviour flags, and scroll
 * bars that follow whether the content fits. LoadCsv reuses one fixed temp file for every test.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using unvell.ReoGrid;
using Xunit;

namespace GARVAVAN.Controls.Tests
{
    public class SimpleExcelGridTests
    {
        // Header row, then data; the 备注 column has a header but no data, and the last two
        // columns and the last row are empty.
        private const string Csv = "名称,数量,\"备注, 说明\",,\n苹果,3,,,\n\"梨 \"\"新\"\"\",5,,,\n,,,,\n";

        // A header line and three data lines, nothing after them.
        private const string PlainCsv = "姓名,部门,\"备注, 说明\",年龄\n张三,研发部,\"说 \"\"你好\"\"\",31\n李四,市场部,,28\n王五,财务部,\"a,b\",45";

        /// <summary>
        /// Five rows, where row 1 is 30 high and the others 22. The third column has no title and
        /// fits its width to its text.
        /// </summary>
        private static SimpleExcelGrid GridWithThreeColumns()
        {
            var grid = new SimpleExcelGrid();
            grid.Columns.Clear();
            grid.Columns.Add(new GridColumnSetting { Title = "名称", Width = 120 });
            grid.Columns.Add(new GridColumnSetting { Title = "数量", Width = 60, HAlign = GridHAlign.右对齐 });
            grid.Columns.Add(new GridColumnSetting { AutoWidth = true });
            grid.Rows.Clear();
            for (int i = 0; i < 5; i++)
                grid.Rows.Add(new GridRowSetting { Height = i == 1 ? 30 : 22 });
            return grid;
        }

        private static string[] Headers(Worksheet sheet)
        {
            return Enumerable.Range(0, sheet.ColumnCount).Select(c => sheet.GetColumnHeader(c).Text).ToArray();
        }

        private static string LoadCsv(SimpleExcelGrid grid, string csv = Csv)
        {
            // The same path is overwritten on each call, and the path is returned.
            string path = Path.Combine(Path.GetTempPath(), "SimpleExcelGridTests.csv");
            File.WriteAllText(path, csv);
            grid.Load(path);
            return path;
        }

        [Fact]
        public void ColumnsAndRowsDriveTheSheet()
        {
            var grid = GridWithThreeColumns();
            var sheet = grid.CurrentWorksheet;

            Assert.Equal(5, sheet.RowCount);
            Assert.Equal(3, sheet.ColumnCount);
            // The untitled third column shows an empty header.
            Assert.Equal(new[] { "名称", "数量", "" }, Headers(sheet));
            Assert.Equal(120, sheet.GetColumnWidth(0));
            Assert.Equal(60, sheet.GetColumnWidth(1));
            Assert.Equal(new[] { 22, 30, 22, 22, 22 }, Enumerable.Range(0, 5).Select(r => (int)sheet.GetRowHeight(r)));
            Assert.All(Enumerable.Range(0, 5), r =>
            {
                // Column 0 sets no alignment and is expected to center. Column 1 sets no vertical
                // alignment and is expected to be Middle.
                Assert.Equal(ReoGridHorAlign.Center, sheet.GetCellStyles(r, 0).HAlign);
                Assert.Equal(ReoGridHorAlign.Right, sheet.GetCellStyles(r, 1).HAlign);
                Assert.Equal(ReoGridVerAlign.Middle, sheet.GetCellStyles(r, 1).VAlign);
            });
        }

        [Fact]
        public void AutoWidthFitsTheColumnsCellTexts()
        {
            var grid = GridWithThreeColumns();
            var sheet = grid.CurrentWorksheet;
            string longText = "some much longer cell text";
            // Measured with the grid's own font, so it matches the sizing the auto width uses.
            int longWidth = TextRenderer.MeasureText(longText, grid.Font).Width;

            sheet.SetCellData(4, 2, longText);
            // A title change triggers a refit, which must widen the column to at least the long
            // text.
            grid.Columns[2].Title = "备注";
            Assert.True(sheet.GetColumnWidth(2) >= longWidth);

            sheet.SetCellData(4, 2, "ab");
            // A row change also triggers a refit from the current text. The column must shrink
            // below the long text but still fit "ab".
            grid.Rows[0].Height = 25;
            Assert.InRange(sheet.GetColumnWidth(2), TextRenderer.MeasureText("ab", grid.Font).Width, longWidth - 1);
        }

        [Fact]
        public void CollectionChangesUpdateTheSheetAtOnce()
        {
            var grid = GridWithThreeColumns();
            var sheet = grid.CurrentWorksheet;

            grid.Columns.Add(new GridColumnSetting { Title = "单价", Width = 90 });
            // Removing row 0 makes the 30-high row the first.
            grid.Rows.RemoveAt(0);
            grid.Columns[0].HAlign = GridHAlign.左对齐;
            Assert.Equal(4, sheet.ColumnCount);
            Assert.Equal(90, sheet.GetColumnWidth(3));
            Assert.Equal("单价", sheet.GetColumnHeader(3).Text);
            Assert.Equal(4, sheet.RowCount);
            Assert.Equal(30, sheet.GetRowHeight(0));
            Assert.Equal(ReoGridHorAlign.Left, sheet.GetCellStyles(3, 0).HAlign);
            Assert.Equal(4, grid.GridColumns);
            Assert.Equal(4, grid.GridRows);

            // Once both collections are cleared, the sheet is left at one row and one column,
            // while GridColumns reports 0.
            grid.Columns.Clear();
            grid.Rows.Clear();
            Assert.Equal(1, sheet.ColumnCount);
            Assert.Equal(1, sheet.RowCount);
            Assert.Equal(0, grid.GridColumns);
        }

        [Fact]
        public void LoadPromotesTheHeaderRowAndKeepsOnlyTheFilesRows()
        {
            var grid = new SimpleExcelGrid();
            LoadCsv(grid, PlainCsv);
            var sheet = grid.CurrentWorksheet;

            Assert.Equal(new[] { "姓名", "部门", "备注, 说明", "年龄" }, Headers(sheet));
            Assert.Equal(new[] { "姓名", "部门", "备注, 说明", "年龄" }, grid.Columns.Select(c => c.Title));
            // Four lines in the file, a header and three data lines, leave three rows.
            Assert.Equal(3, sheet.RowCount);
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal("说 \"你好\"", sheet.GetCellText(0, 2));
            Assert.Equal("45", sheet.GetCellText(2, 3));

            // Forcing the handle into being must not bring back rows beyond the file's data.
            Assert.NotEqual(System.IntPtr.Zero, grid.Handle);
            Assert.Equal(3, sheet.RowCount);
            Assert.Equal("王五", sheet.GetCellText(2, 0));
        }

        [Fact]
        public void LoadWithoutPromoteOrTrimKeepsTheFileUntilCalledDirectly()
        {
            var grid = new SimpleExcelGrid { AutoPromoteFirstRowHeader = false, AutoTrimAfterLoad = false };
            LoadCsv(grid);
            var sheet = grid.CurrentWorksheet;
            // The sheet is reset to a new sheet's 100 rows and 26 columns before the file fills it.
            Assert.Equal(100, sheet.RowCount);
            Assert.Equal(26, sheet.ColumnCount);
            Assert.Equal("名称", sheet.GetCellText(0, 0));
            // With promotion off, the file's first line sits in row 0 and every column header
            // stays empty.
            Assert.All(Headers(sheet), Assert.Empty);

            grid.PromoteFirstRowAsHeaders();
            Assert.Equal("苹果", sheet.GetCellText(0, 0));
            Assert.Equal(9, grid.Rows.Count);
            // Trimming keeps 备注, whose header has text, and drops the empty trailing columns and
            // the empty last row, leaving 3 columns and 2 rows.
            grid.TrimToContent();

            Assert.Equal(new[] { "名称", "数量", "备注, 说明" }, Headers(sheet));
            Assert.Equal(2, sheet.RowCount);
            Assert.Equal(3, grid.Columns.Count);
            Assert.Equal(2, grid.Rows.Count);
        }

        [Fact]
        public void BehaviourSettingsReachTheSheet()
        {
            var grid = new SimpleExcelGrid();
            var sheet = grid.CurrentWorksheet;
            // colHeaderHeight is non-public, so the header height is read by reflection.
            var headerHeight = typeof(Worksheet).GetField("colHeaderHeight", BindingFlags.NonPublic | BindingFlags.Instance);
            object defaultHeight = headerHeight.GetValue(sheet);

            grid.AllowEdit = false;
            grid.AllowDragFill = false;
            // A height of 0 must leave the default header height. Turning drag fill off must clear
            // both drag settings.
            grid.HeaderRowHeight = 0;
            Assert.True(sheet.HasSettings(WorksheetSettings.Edit_Readonly));
            Assert.False(sheet.HasSettings(WorksheetSettings.Edit_DragSelectionToMoveCells));
            Assert.False(sheet.HasSettings(WorksheetSettings.Edit_DragSelectionToFillSerial));
            Assert.Equal(defaultHeight, headerHeight.GetValue(sheet));

            grid.AllowEdit = true;
            grid.HeaderRowHeight = 40;
            grid.HeaderTextColor = Color.Red;
            Assert.False(sheet.HasSettings(WorksheetSettings.Edit_Readonly));
            // The field holds a ushort, so the expected value is boxed as one.
            Assert.Equal((ushort)40, headerHeight.GetValue(sheet));
            Assert.All(Enumerable.Range(0, sheet.ColumnCount),
                c => Assert.Equal(new unvell.ReoGrid.Graphics.SolidColor(255, 0, 0), sheet.GetColumnHeader(c).TextColor));
        }

        [Fact]
        public void ScrollBarsFollowWhetherTheContentFits()
        {
            // The default 4 columns of 70 and 10 rows of 22 under a 22 px header: 280 x 242.
            var grid = new SimpleExcelGrid { Size = new Size(400, 300) };
            Assert.False(grid.HasSettings(WorkbookSettings.View_ShowHorScroll));
            Assert.False(grid.HasSettings(WorkbookSettings.View_ShowVerScroll));
            Assert.False(grid.CurrentWorksheet.HasSettings(WorksheetSettings.View_ShowScrollEndSpacing));

            // At 200 wide the 280 px of columns no longer fit, so only the horizontal bar shows.
            grid.Size = new Size(200, 300);
            Assert.True(grid.HasSettings(WorkbookSettings.View_ShowHorScroll));
            Assert.False(grid.HasSettings(WorkbookSettings.View_ShowVerScroll));
            Assert.True(grid.CurrentWorksheet.HasSettings(WorksheetSettings.Edit_AutoGrowScreen));

            grid.Size = new Size(400, 300);
            // Adding a 100 px row gives 242 + 100 = 342 > 300, so only the vertical bar shows.
            grid.Rows.Add(new GridRowSetting { Height = 100 });
            Assert.False(grid.HasSettings(WorkbookSettings.View_ShowHorScroll));
            Assert.True(grid.HasSettings(WorkbookSettings.View_ShowVerScroll));
        }
    }
}
