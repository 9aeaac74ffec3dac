/*
 * A ComboBox whose native drop-down is replaced by a ToolStripDropDown hosting a CheckedListBox,
 * so that several items can be checked at once. The options live only in _list. The base
 * ComboBox's own item list holds at most one string, the joined text of the checked items, and
 * UpdateSummary rebuilds it whenever a check changes or the items are cleared. WndProc turns
 * clicks on the box into opening or closing the popup, and Items, SelectedIndices and SelectIndex
 * all go to _list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GARVAVAN.Controls
{
    /// <summary>
    /// 多选下拉框:下拉部分以复选框列出 Items,可勾选多项;框内显示已选项的文字,以 ", " 连接。
    /// </summary>
    [ToolboxItem(true)]
    public class MultiSelectComboBox : ComboBox
    {
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONDBLCLK = 0x0203;
        /// <summary>
        /// A cap, in pixels, on the popup's height.
        /// </summary>
        private const int MaxDropDownHeight = 200;

        private readonly CheckedListBox _list;
        private readonly ToolStripDropDown _dropDown;
        private readonly ItemCollection _items;

        public MultiSelectComboBox()
        {
            // 框内只显示已选项文字,不可直接输入
            DropDownStyle = ComboBoxStyle.DropDownList;
            _items = new ItemCollection(this);

            // With IntegralHeight off, the list can take exactly the height computed in
            // ShowCheckList, rather than a whole number of rows.
            _list = new CheckedListBox
            {
                CheckOnClick = true,
                BorderStyle = BorderStyle.None,
                IntegralHeight = false,
            };
            // This handler is the only path that refreshes the box text when a check changes,
            // whether by click or by SelectIndex.
            _list.ItemCheck += OnListItemCheck;

            _dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            _dropDown.Items.Add(new ToolStripControlHost(_list) { Margin = Padding.Empty, Padding = Padding.Empty });
        }

        /// <summary>可选项集合。清空时一并清除所有已选项。</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ItemCollection Items
        {
            get { return _items; }
        }

        /// <summary>已选项的索引,按升序排列。</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CheckedListBox.CheckedIndexCollection SelectedIndices
        {
            get { return _list.CheckedIndices; }
        }

        /// <summary>选中指定索引的项。</summary>
        public void SelectIndex(int index)
        {
            // SetItemChecked raises ItemCheck, so the box text updates; an index outside the items
            // throws ArgumentOutOfRangeException.
            _list.SetItemChecked(index, true);
        }

        protected override void WndProc(ref Message m)
        {
            // 点击框体时弹出复选列表,代替原生的下拉列表
            if (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_LBUTTONDBLCLK)
            {
                // Both messages are swallowed so the base never opens its native list. Focus is
                // called here because the base never sees the click.
                Focus();
                ShowCheckList();
                return;
            }
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _dropDown.Dispose();
            base.Dispose(disposing);
        }

        private void ShowCheckList()
        {
            // A click while the popup is open closes it, so clicks toggle it.
            if (_dropDown.Visible)
            {
                _dropDown.Close();
                return;
            }
            _list.Font = Font;
            // With ItemHeight 16: 4 items give 4*16+4 = 68; 20 items give 324, capped to 200; an
            // empty list counts as one row, giving 20.
            int height = Math.Min(MaxDropDownHeight, Math.Max(1, _list.Items.Count) * _list.ItemHeight + 4);
            // 列表的最小尺寸撑开下拉部分
            _list.MinimumSize = new Size(Width, height);
            _list.Size = _list.MinimumSize;
            // Opens just below the box's bottom edge, aligned with its left edge.
            _dropDown.Show(this, 0, Height);
        }

        private void OnListItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck 在勾选状态改变之前触发,该项按 e.NewValue 计算
            UpdateSummary(e.Index, e.NewValue == CheckState.Checked);
        }

        /// <summary>把已选项文字以 ", " 连接后作为框内唯一的一项显示。</summary>
        private void UpdateSummary(int changedIndex = -1, bool changedPicked = false)
        {
            var texts = new List<string>();
            for (int i = 0; i < _list.Items.Count; i++)
            {
                // Example: while item 1 is being checked, its new state comes from changedPicked =
                // true; every other item reads its current check state.
                if (i == changedIndex ? changedPicked : _list.GetItemChecked(i))
                    texts.Add(_list.GetItemText(_list.Items[i]));
            }
            // With nothing checked the base list stays empty, so the box shows no text.
            base.Items.Clear();
            if (texts.Count > 0)
            {
                base.Items.Add(string.Join(", ", texts));
                // In DropDownList style, text shows only for a selected item, so the single
                // summary entry is selected.
                SelectedIndex = 0;
            }
        }

        /// <summary>MultiSelectComboBox 的可选项集合。</summary>
        public class ItemCollection : IEnumerable
        {
            private readonly MultiSelectComboBox _owner;

            internal ItemCollection(MultiSelectComboBox owner)
            {
                _owner = owner;
            }

            public int Count
            {
                get { return _owner._list.Items.Count; }
            }

            public int Add(object item)
            {
                // New items start unchecked, so the summary text does not need rebuilding.
                return _owner._list.Items.Add(item);
            }

            /// <summary>清空所有项,已选项随之清除。</summary>
            public void Clear()
            {
                _owner._list.Items.Clear();
                // The default arguments mean no pending change; the list is now empty, so the
                // summary clears.
                _owner.UpdateSummary();
            }

            public IEnumerator GetEnumerator()
            {
                return _owner._list.Items.GetEnumerator();
            }
        }
    }
}
