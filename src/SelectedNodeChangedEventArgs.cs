/*
 * Carries the menu item whose selection changed, as a read-only Node, to SelectedNodeChanged
 * handlers.
 */
using System;

namespace GARVAVAN.Controls
{
    /// <summary>选中菜单节点改变事件参数。</summary>
    public class SelectedNodeChangedEventArgs : EventArgs
    {
        public SideMenuItem Node { get; }

        public SelectedNodeChangedEventArgs(SideMenuItem node)
        {
            Node = node;
        }
    }
}
