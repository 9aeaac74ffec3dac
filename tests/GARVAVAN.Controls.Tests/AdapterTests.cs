/*
 * Round-trips control settings through each adapter's ExportCollections and ApplyCollections, and
 * checks the init code the adapters generate. The exchange format maps a collection name to a list
 * of string-to-string rows. Most tests export from a populated source and apply to a fresh or
 * pre-filled target, so the asserts show that applying replaces what the target held. Hand-built
 * maps cover empty lists, unparseable widths and bad picks.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GARVAVAN.Controls.Tests
{
    public class AdapterTests
    {
        /// <summary>
        /// Builds a one-entry row under the key "Value", the shape these tests feed into the Items
        /// and "__SelectedIndices" lists.
        /// </summary>
        private static Dictionary<string, string> Value(string v)
        {
            return new Dictionary<string, string> { ["Value"] = v };
        }

        /// <summary>
        /// Fingerprint of a grid: each column's ToString joined by "|", then "#", then row heights
        /// joined by ",". For example, rows of 30 and 22 end in "#30,22". Equal fingerprints mean
        /// equal column text and equal row heights.
        /// </summary>
        private static string Describe(SimpleExcelGrid grid)
        {
            return string.Join("|", grid.Columns.Select(c => c.ToString()))
                + "#" + string.Join(",", grid.Rows.Select(r => r.Height));
        }

        [Fact]
        public void SimpleExcelGridAdapter_RoundTripsColumnsAndRows()
        {
            var source = new SimpleExcelGrid();
            // The default columns and rows are cleared so the source holds only the settings added
            // here.
            source.Columns.Clear();
            source.Columns.Add(new GridColumnSetting { Title = "名称", Width = 120, HAlign = GridHAlign.左对齐 });
            source.Columns.Add(new GridColumnSetting { Title = "数量", Width = 60, HAlign = GridHAlign.右对齐, VAlign = GridVAlign.下对齐 });
            source.Columns.Add(new GridColumnSetting { Title = "备注", AutoWidth = true });
            source.Rows.Clear();
            source.Rows.Add(new GridRowSetting { Height = 30 });
            source.Rows.Add(new GridRowSetting { Height = 22 });

            var adapter = new SimpleExcelGridAdapter();
            var target = new SimpleExcelGrid();
            // The target starts with the defaults, so the equal fingerprints show that apply
            // replaces them rather than merging.
            adapter.ApplyCollections(target, adapter.ExportCollections(source));

            Assert.Equal(Describe(source), Describe(target));
            // These worksheet checks show the applied settings reach the sheet, not only the
            // collections.
            Assert.Equal(3, target.CurrentWorksheet.ColumnCount);
            Assert.Equal(2, target.CurrentWorksheet.RowCount);
            Assert.Equal(30, target.CurrentWorksheet.GetRowHeight(0));
        }

        [Fact]
        public void SimpleExcelGridAdapter_EmptyListsKeepTargetAndBadWidthKeepsDefault()
        {
            var adapter = new SimpleExcelGridAdapter();
            var target = new SimpleExcelGrid();
            string before = Describe(target);
            // A present but empty Columns list must leave the target exactly as it was, not clear
            // it.
            adapter.ApplyCollections(target, new Dictionary<string, List<Dictionary<string, string>>>
            {
                ["Columns"] = new List<Dictionary<string, string>>(),
            });
            Assert.Equal(before, Describe(target));

            // The Width "wide" cannot be parsed, so the column keeps the default width of 70. Rows
            // are absent from the map, so the default 10 rows stay.
            adapter.ApplyCollections(target, new Dictionary<string, List<Dictionary<string, string>>>
            {
                ["Columns"] = new List<Dictionary<string, string>>
                {
                    new Dictionary<string, string> { ["Title"] = "x", ["Width"] = "wide" },
                },
            });
            Assert.Equal(70, Assert.Single(target.Columns).Width);
            Assert.Equal(10, target.Rows.Count);
        }

        [Fact]
        public void ResizableComboBoxAdapter_RoundTripsItems()
        {
            var source = new ResizableComboBox();
            source.Items.AddRange(new object[] { "一", "two", 3 });
            var adapter = new ResizableComboBoxAdapter();
            var target = new ResizableComboBox();
            // The "old" item must be gone after apply, because items are replaced, not appended.
            target.Items.Add("old");

            adapter.ApplyCollections(target, adapter.ExportCollections(source));

            // The int 3 comes back as the string "3", so items travel as text.
            Assert.Equal(new[] { "一", "two", "3" }, target.Items.Cast<object>());
        }

        [Fact]
        public void ResizableComboBoxAdapter_InitCodeEscapesBackslashesAndQuotes()
        {
            var box = new ResizableComboBox { Name = "combo1" };
            box.Items.Add("a\"b\\c");

            string code = new ResizableComboBoxAdapter().GenerateInitCode(box);

            // The quote in the item is expected as \" and the backslash as \\ inside the generated
            // string literal.
            Assert.Equal("this.combo1.Items.Add(\"a\\\"b\\\\c\");", code.Trim());
        }

        [Fact]
        public void MultiSelectComboBoxAdapter_RoundTripsItemsAndPicks()
        {
            var source = new MultiSelectComboBox();
            source.Items.Add("a");
            source.Items.Add("b");
            source.Items.Add("c");
            source.SelectIndex(2);
            var target = new MultiSelectComboBox();
            target.Items.Add("x");
            // The target's own item and pick must both be replaced by the source's.
            target.SelectIndex(0);
            var adapter = new MultiSelectComboBoxAdapter();

            adapter.ApplyCollections(target, adapter.ExportCollections(source));

            Assert.Equal(new[] { "a", "b", "c" }, target.Items.Cast<object>());
            Assert.Equal(new[] { 2 }, target.SelectedIndices.Cast<int>());
            Assert.Equal("c", target.Text);
        }

        [Fact]
        public void MultiSelectComboBoxAdapter_SkipsOutOfRangeAndNonNumericPicks()
        {
            var target = new MultiSelectComboBox();
            new MultiSelectComboBoxAdapter().ApplyCollections(target, new Dictionary<string, List<Dictionary<string, string>>>
            {
                ["Items"] = new List<Dictionary<string, string>> { Value("a"), Value("b") },
                ["__SelectedIndices"] = new List<Dictionary<string, string>> { Value("2"), Value("-1"), Value("x"), Value("1") },
            });

            Assert.Equal(new[] { 1 }, target.SelectedIndices.Cast<int>());
        }

        [Fact]
        public void MultiSelectComboBoxAdapter_InitCodeAddsItemsThenPicks()
        {
            var box = new MultiSelectComboBox { Name = "multi" };
            box.Items.Add("a");
            box.Items.Add("b");
            box.Items.Add("c");
            // Picks are made as 2 and then 0, but the expected code has every Items.Add line
            // first, then SelectIndex(0) before SelectIndex(2).
            box.SelectIndex(2);
            box.SelectIndex(0);

            // Splitting on '\n' and trimming makes the check ignore line endings and indentation.
            var lines = new MultiSelectComboBoxAdapter().GenerateInitCode(box)
                .Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);

            Assert.Equal(new[]
            {
                "this.multi.Items.Add(\"a\");",
                "this.multi.Items.Add(\"b\");",
                "this.multi.Items.Add(\"c\");",
                "this.multi.SelectIndex(0);",
                "this.multi.SelectIndex(2);",
            }, lines);
        }
    }
}
