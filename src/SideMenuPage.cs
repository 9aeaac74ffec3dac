/*
 * Defines the page container shown for a menu item and the content area that hosts those pages,
 * plus a designer for that content area which consults the owning SideMenuPanel. A drop onto the
 * content area is allowed only while the owner has an active page, and that page is offered as the
 * drop target.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GARVAVAN.Controls
{
    /// <summary>
    /// SideMenu 页面:可容纳任意控件的独立容器,在设计器中拖入控件后可像普通 Panel 一样操作。
    /// </summary>
    [ToolboxItem(false)]
    public class SideMenuPage : Panel
    {
        private string _menuKey = "";

        public SideMenuPage()
        {
            BackColor = Color.White;
            // Fills its parent by default, so each page takes up the whole content area when
            // shown.
            Dock = DockStyle.Fill;
        }

        /// <summary>关联的菜单项文字(Key),对应 SideMenuItem.Text。</summary>
        [DisplayName("关联菜单键")]
        [Category("数据")]
        [Description("关联的菜单项文字(Key)。点击匹配的菜单项时自动显示本页。")]
        [DefaultValue("")]
        public string MenuKey
        {
            get { return _menuKey; }
            // Null is stored as an empty string, so a page without a key shows as (未关联).
            set { _menuKey = value ?? ""; }
        }

        public override string ToString()
        {
            return !string.IsNullOrEmpty(_menuKey) ? _menuKey : "(未关联)";
        }
    }

    /// <summary>
    /// SideMenuPanel 的内容区域容器,承载各个 SideMenuPage。
    /// </summary>
    [ToolboxItem(false)]
    [Designer(typeof(SideMenuContentPanelDesigner))]
    public class SideMenuContentPanel : Panel
    {
        /// <summary>所属的 SideMenuPanel,供设计器判断当前活动页面。</summary>
        internal SideMenuPanel Owner;

        public SideMenuContentPanel()
        {
            BackColor = Color.White;
        }
    }

    /// <summary>
    /// SideMenuContentPanel 的设计器。
    /// </summary>
    public class SideMenuContentPanelDesigner : ParentControlDesigner
    {
        public bool CanDropAt(Point screenPt)
        {
            var content = Component as SideMenuContentPanel;
            var owner = content?.Owner;
            // Without an owner there is no active page to check, so drops are not restricted.
            if (owner == null)
                return true;

            // The result depends only on whether the owner currently shows a page, not on where
            // the point lies.
            bool canDrop = owner.ActivePage != null;
            SideMenuPanel.DbgLog($"ContentPanel.CanDropAt: ActivePage={owner.ActivePage?.MenuKey ?? "NULL"} => {canDrop}");
            return canDrop; // 只有真实 Page 可见时才允许向 ContentPanel 落控件
        }

        public Control GetActiveDropTarget()
        {
            // Yields null when the content area has no owner or the owner has no active page.
            return (Component as SideMenuContentPanel)?.Owner?.ActivePage;
        }
    }
}
