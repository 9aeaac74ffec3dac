/*
 * Converts the items and selection of two custom combo boxes into a string dictionary for saving,
 * restores them from it, and writes matching InitializeComponent code. Each saved entry is a
 * one-key dictionary whose "Value" holds the item's text, or a selected index written as a number
 * string. ExportCollections and ApplyCollections are paired through the "Items" and
 * "__SelectedIndices" keys. GenerateInitCode reads the live control and emits Items.Add lines,
 * plus SelectIndex lines for the multi-select box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using WinFormsDesigner.Fx48.Plugin;

namespace GARVAVAN.Controls
{
    // ==================== ResizableComboBoxAdapter ====================

    [ControlAdapter(typeof(ResizableComboBox))]
    public class ResizableComboBoxAdapter : IPreviewAdapter, ICodegenAdapter
    {
        public Type TargetControlType => typeof(ResizableComboBox);

        public Control CloneForPreview(Control source)
        {
            // ResizableComboBox 是 ComboBox，序列化适配器方式够用
            return null;
        }

        /// <summary>导出 Items 集合</summary>
        public Dictionary<string, List<Dictionary<string, string>>> ExportCollections(Control source)
        {
            var cb = source as ResizableComboBox;
            // A non-matching control and an empty list both return null, so an empty "Items" entry
            // is never stored.
            if (cb == null || cb.Items.Count == 0) return null;

            var items = new List<Dictionary<string, string>>();
            foreach (var item in cb.Items)
            {
                // Only the ToString text is kept, and a null item becomes "", so restored items
                // are always strings, not the original objects.
                items.Add(new Dictionary<string, string>
                {
                    ["Value"] = item?.ToString() ?? ""
                });
            }

            return new Dictionary<string, List<Dictionary<string, string>>>
            {
                ["Items"] = items
            };
        }

        /// <summary>应用保存的 Items</summary>
        public void ApplyCollections(Control target, Dictionary<string, List<Dictionary<string, string>>> collections)
        {
            if (collections == null) return;
            var cb = target as ResizableComboBox;
            if (cb == null) return;

            if (collections.TryGetValue("Items", out var items))
            {
                // Clearing first means applying replaces the list rather than appending to it; if
                // "Items" is absent the current items are left alone.
                cb.Items.Clear();
                foreach (var dict in items)
                {
                    // An entry with no "Value" key still adds an empty-string item, so the item
                    // count is preserved.
                    string val = dict.TryGetValue("Value", out string v) ? v : "";
                    cb.Items.Add(val);
                }
            }
        }

        /// <summary>生成 InitializeComponent 中的 Items.Add 代码</summary>
        public string GenerateInitCode(Control control)
        {
            var cb = control as ResizableComboBox;
            if (cb == null || cb.Items.Count == 0) return null;

            var sb = new StringBuilder();
            foreach (var item in cb.Items)
            {
                // 转义双引号和反斜杠
                string escaped = (item?.ToString() ?? "")
                    .Replace("\\", "\\\\").Replace("\"", "\\\"");
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again; text C:\a"b becomes C:\\a\"b inside the emitted
                // string literal, indented twelve spaces and addressed through the control's Name.
                sb.AppendLine($"            this.{cb.Name}.Items.Add(\"{escaped}\");");
            }
            return sb.ToString();
        }
    }

    // ==================== MultiSelectComboBoxAdapter ====================

    [ControlAdapter(typeof(MultiSelectComboBox))]
    public class MultiSelectComboBoxAdapter : IPreviewAdapter, ICodegenAdapter
    {
        public Type TargetControlType => typeof(MultiSelectComboBox);

        /// <summary>
        /// Always returns null, as in the ResizableComboBox adapter.
        /// </summary>
        public Control CloneForPreview(Control source)
        {
            return null;
        }

        /// <summary>导出 Items 集合 + 已选中的索引</summary>
        public Dictionary<string, List<Dictionary<string, string>>> ExportCollections(Control source)
        {
            var combo = source as MultiSelectComboBox;
            if (combo == null) return null;

            // Keys are added only when they have data, and an empty map is turned into null on
            // return.
            var result = new Dictionary<string, List<Dictionary<string, string>>>();

            // 保存 Items
            if (combo.Items.Count > 0)
            {
                var items = new List<Dictionary<string, string>>();
                foreach (var item in combo.Items)
                {
                    items.Add(new Dictionary<string, string>
                    {
                        ["Value"] = item?.ToString() ?? ""
                    });
                }
                result["Items"] = items;
            }

            // 保存已选中的索引
            if (combo.SelectedIndices.Count > 0)
            {
                var selected = new List<Dictionary<string, string>>();
                // Indices are saved as decimal strings and parsed back in ApplyCollections.
                foreach (int idx in combo.SelectedIndices)
                {
                    selected.Add(new Dictionary<string, string>
                    {
                        ["Value"] = idx.ToString()
                    });
                }
                result["__SelectedIndices"] = selected;
            }

            return result.Count > 0 ? result : null;
        }

        /// <summary>应用保存的 Items 和选中状态</summary>
        public void ApplyCollections(Control target, Dictionary<string, List<Dictionary<string, string>>> collections)
        {
            if (collections == null) return;
            var combo = target as MultiSelectComboBox;
            if (combo == null) return;

            // 恢复 Items
            if (collections.TryGetValue("Items", out var items))
            {
                // Items are restored before selections, so the range check below compares against
                // the restored item count.
                combo.Items.Clear();
                foreach (var dict in items)
                {
                    string val = dict.TryGetValue("Value", out string v) ? v : "";
                    combo.Items.Add(val);
                }
            }

            // 恢复已选中索引
            if (collections.TryGetValue("__SelectedIndices", out var selected))
            {
                foreach (var dict in selected)
                {
                    // Entries that are missing, non-numeric or out of range are skipped; with
                    // three items, "5" or "-1" selects nothing. No existing selection is cleared
                    // beforehand.
                    if (dict.TryGetValue("Value", out string idxStr) &&
                        int.TryParse(idxStr, out int idx) &&
                        idx >= 0 && idx < combo.Items.Count)
                    {
                        combo.SelectIndex(idx);
                    }
                }
            }
        }

        /// <summary>生成 InitializeComponent 中的代码</summary>
        public string GenerateInitCode(Control control)
        {
            var combo = control as MultiSelectComboBox;
            if (combo == null) return null;

            // There is no early return on an empty list, so selections alone can still produce
            // output; null comes back only when nothing was written.
            var sb = new StringBuilder();

            // 生成 Items.Add 调用
            foreach (var item in combo.Items)
            {
                string escaped = (item?.ToString() ?? "")
                    .Replace("\\", "\\\\").Replace("\"", "\\\"");
                sb.AppendLine($"            this.{combo.Name}.Items.Add(\"{escaped}\");");
            }

            // 生成已选中 SelectIndex 调用
            foreach (int idx in combo.SelectedIndices)
            {
                // SelectIndex lines come after every Items.Add line, so each index refers to an
                // item that already exists when the generated code runs.
                sb.AppendLine($"            this.{combo.Name}.SelectIndex({idx});");
            }

            return sb.Length > 0 ? sb.ToString() : null;
        }
    }
}
