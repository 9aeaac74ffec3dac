/*
 * Converts a SimpleExcelGrid's column and row settings to and from lists of string dictionaries,
 * keyed "Columns" and "Rows", for a designer plug-in's serialization. ExportCollections writes
 * each setting's values with ToString, and ApplyCollections parses them back with TryParse, so a
 * round trip restores the same values. For any other control type, export returns null and apply
 * returns without changes.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using WinFormsDesigner.Fx48.Plugin;

namespace GARVAVAN.Controls
{
    [ControlAdapter(typeof(SimpleExcelGrid))]
    public class SimpleExcelGridAdapter : ISerializationAdapter, IControlAdapter
    {
        public System.Type TargetControlType
        {
            get { return typeof(SimpleExcelGrid); }
        }

        public Dictionary<string, List<Dictionary<string, string>>> ExportCollections(Control source)
        {
            SimpleExcelGrid grid = source as SimpleExcelGrid;
            if (grid == null) { return null; }

            var result = new Dictionary<string, List<Dictionary<string, string>>>();

            // Empty collections are left out, and when both are empty the method returns null
            // rather than an empty dictionary.
            if (grid.Columns != null && grid.Columns.Count > 0)
            {
                var list = new List<Dictionary<string, string>>();
                foreach (GridColumnSetting col in grid.Columns)
                {
                    // Enums are written by name and booleans as True or False, the forms that
                    // Enum.TryParse and bool.TryParse read back.
                    list.Add(new Dictionary<string, string>
                    {
                        ["Title"] = col.Title ?? "",
                        ["Width"] = col.Width.ToString(),
                        ["HAlign"] = col.HAlign.ToString(),
                        ["VAlign"] = col.VAlign.ToString(),
                        ["AutoWidth"] = col.AutoWidth.ToString(),
                    });
                }
                result["Columns"] = list;
            }

            if (grid.Rows != null && grid.Rows.Count > 0)
            {
                var list = new List<Dictionary<string, string>>();
                foreach (GridRowSetting row in grid.Rows)
                {
                    list.Add(new Dictionary<string, string>
                    {
                        ["Height"] = row.Height.ToString(),
                    });
                }
                result["Rows"] = list;
            }

            return result.Count > 0 ? result : null;
        }

        public void ApplyCollections(Control target, Dictionary<string, List<Dictionary<string, string>>> collections)
        {
            if (collections == null) { return; }
            SimpleExcelGrid grid = target as SimpleExcelGrid;
            if (grid == null) { return; }

            List<Dictionary<string, string>> cols;
            // A missing key or an empty list leaves the grid's current columns as they are;
            // otherwise the columns are replaced entirely.
            if (collections.TryGetValue("Columns", out cols) && cols.Count > 0)
            {
                // The grid is still hooked to this list, so Clear and each Add raise ListChanged
                // and re-run its layout; after Clear alone, the sheet shows one column.
                grid.Columns.Clear();
                foreach (var dict in cols)
                {
                    // A key that is missing or fails to parse keeps the new setting's default:
                    // empty title, width 70, centred, no auto-width. A width of "-3" parses and is
                    // clamped to 0 by the setter.
                    var col = new GridColumnSetting();
                    string title;
                    if (dict.TryGetValue("Title", out title)) { col.Title = title; }
                    string w;
                    int wVal;
                    if (dict.TryGetValue("Width", out w) && int.TryParse(w, out wVal)) { col.Width = wVal; }
                    string hAlign;
                    GridHAlign hAlignVal;
                    if (dict.TryGetValue("HAlign", out hAlign) && System.Enum.TryParse<GridHAlign>(hAlign, out hAlignVal)) { col.HAlign = hAlignVal; }
                    string vAlign;
                    GridVAlign vAlignVal;
                    if (dict.TryGetValue("VAlign", out vAlign) && System.Enum.TryParse<GridVAlign>(vAlign, out vAlignVal)) { col.VAlign = vAlignVal; }
                    string autoW;
                    bool autoWVal;
                    if (dict.TryGetValue("AutoWidth", out autoW) && bool.TryParse(autoW, out autoWVal)) { col.AutoWidth = autoWVal; }
                    grid.Columns.Add(col);
                }
            }

            List<Dictionary<string, string>> rows;
            if (collections.TryGetValue("Rows", out rows) && rows.Count > 0)
            {
                // Rows follow the same rule, and an unparsable height keeps the default of 22.
                grid.Rows.Clear();
                foreach (var dict in rows)
                {
                    var row = new GridRowSetting();
                    string h;
                    int hVal;
                    if (dict.TryGetValue("Height", out h) && int.TryParse(h, out hVal)) { row.Height = hVal; }
                    grid.Rows.Add(row);
                }
            }
        }
    }
}
