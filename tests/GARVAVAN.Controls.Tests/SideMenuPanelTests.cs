/*
 * Drives SideMenuPanel through its protected mouse handlers, via MousePanel, and through
 * SelectNode and ShowPage. The tests check selection, the single visible page, arrow toggling,
 * header-strip collapse, wheel scrolling, and page creation when the menu is edited. Row turns a
 * visible row index into a y coordinate inside that row.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GARVAVAN.Controls.Tests
{
    public class SideMenuPanelTests
    {
        // The mouse as the panel receives it; public so a design surface can create it. Rows lie
        // under the 34 px header strip, 34 px each: 首页, 系统设置 (expanded: 用户管理, 权限配置)
        // and 关于 in the sample menu.
        public class MousePanel : SideMenuPanel
        {
            public void Down(int x, int y)
            {
                // Calls the handler directly with a single left click, so no real mouse or window
                // is needed.
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }

            public void Wheel(int delta)
            {
                // The wheel is always at (50, 50). Only the delta varies.
                OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 50, 50, delta));
            }
        }

        internal static int Row(int index)
        {
            // The point is 10 px into the row below the 34 px header, so Row(0) is 44 and Row(2)
            // is 34 + 68 + 10 = 112.
            return 34 + index * 34 + 10;
        }

        private static string[] VisiblePages(SideMenuPanel panel)
        {
            return panel.Pages.Where(p => p.Visible).Select(p => p.MenuKey).ToArray();
        }

        [Fact]
        public void MouseDownOnARowSelectsItAndShowsItsPage()
        {
            var panel = new MousePanel();
            SideMenuItem raised = null;
            SideMenuPage pageInHandler = null;
            // The page is recorded inside the handler, to show the page has already switched when
            // the event is raised.
            panel.SelectedNodeChanged += (s, e) => { raised = e.Node; pageInHandler = panel.ActivePage; };

            panel.Down(50, Row(2));

            Assert.Equal("用户管理", panel.SelectedNode.Text);
            Assert.Same(panel.SelectedNode, raised);
            Assert.Equal("用户管理", pageInHandler.MenuKey);
            Assert.Equal(new[] { "用户管理" }, VisiblePages(panel));
        }

        [Fact]
        public void SelectNodeAndShowPageRules()
        {
            var panel = new SideMenuPanel();
            var about = panel.MenuItems[2];

            panel.SelectNode(about);
            // An item that is not in the menu is ignored, even with a matching text, so the
            // selection stays on 关于.
            panel.SelectNode(new SideMenuItem { Text = "首页" });
            Assert.Same(about, panel.SelectedNode);
            Assert.Equal(new[] { "关于" }, VisiblePages(panel));

            // An unknown key leaves the active page alone, while null shows the first page, 首页.
            panel.ShowPage("没有这一页");
            Assert.Equal("关于", panel.ActivePage.MenuKey);
            panel.ShowPage(null);
            Assert.Equal(new[] { "首页" }, VisiblePages(panel));
        }

        [Fact]
        public void ArrowTogglesChildrenWithoutSelecting()
        {
            var panel = new MousePanel();

            // x 148 on the 系统设置 row hits its arrow. This collapses the children without selecting,
            // so Row(2) then falls on 关于.
            panel.Down(148, Row(1));
            Assert.False(panel.MenuItems[1].IsExpanded);
            Assert.Equal("首页", panel.SelectedNode.Text);

            panel.Down(50, Row(2));
            Assert.Equal("关于", panel.SelectedNode.Text);
        }

        [Fact]
        public void HeaderStripCollapsesAndRestoresTheMenu()
        {
            var panel = new MousePanel { MenuWidth = 200 };

            // A click in the header strip toggles collapse: the menu narrows to 48 and the content
            // panel starts at x 48.
            panel.Down(10, 10);
            Assert.Equal(48, panel.MenuWidth);
            Assert.Equal(new Rectangle(48, 0, panel.Width - 48, panel.Height), panel.ContentPanel.Bounds);
            panel.Down(10, 10);
            Assert.Equal(200, panel.MenuWidth);

            panel.Down(10, 10);
            // Row(4) is 关于 once the menu is expanded. Clicking a row while collapsed restores the
            // menu to 200 and selects that row.
            panel.Down(10, Row(4));
            Assert.False(panel.MenuCollapsed);
            Assert.Equal(200, panel.MenuWidth);
            Assert.Equal("关于", panel.SelectedNode.Text);
        }

        [Fact]
        public void WheelScrollsOneRowWithinRange()
        {
            // Five rows of 34 under the header in a 120 px panel: 86 px show, 84 px can scroll.
            var panel = new MousePanel { Size = new Size(480, 120) };

            // Scrolling up at the top changes nothing, so Row(1) is still 系统设置. One step down
            // shifts the rows by 34, so Row(1) becomes 用户管理.
            panel.Wheel(120);
            panel.Down(50, Row(1));
            Assert.Equal("系统设置", panel.SelectedNode.Text);

            panel.Wheel(-120);
            panel.Down(50, Row(1));
            Assert.Equal("用户管理", panel.SelectedNode.Text);

            // The offset is clamped at 84. y 119 maps to 119 - 34 + 84 = 169 in the rows, which is
            // row 169 / 34 = 4, the last one, 关于.
            for (int i = 0; i < 5; i++) panel.Wheel(-120);
            panel.Down(50, 119);
            Assert.Equal("关于", panel.SelectedNode.Text);
        }

        [Fact]
        public void EditingTheMenuCreatesAPageForEachNewLeafText()
        {
            var panel = new SideMenuPanel();
            var child = new SideMenuItem { Text = "子项" };

            panel.MenuItems.Add(new SideMenuItem { Text = "报表" });
            panel.MenuItems[0].Children.Add(new SideMenuItem { Text = "首页子项" });
            panel.MenuItems[1].Children.Add(child);
            child.Text = "改名";
            // An item with no text adds no page. Renaming 子项 to 改名 adds a page and keeps the old
            // one.
            panel.MenuItems.Add(new SideMenuItem());

            Assert.Equal(new[] { "首页", "用户管理", "权限配置", "关于", "报表", "首页子项", "子项", "改名" },
                panel.Pages.Select(p => p.MenuKey));
            Assert.All(panel.Pages, p => Assert.Same(panel.ContentPanel, p.Parent));
        }
    }
}
