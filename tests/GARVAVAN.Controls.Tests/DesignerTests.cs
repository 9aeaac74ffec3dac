/*
 * Hosts a SideMenuPanel subclass on a DesignSurface whose root is a Form, as a form designer
 * would. It then checks the panel's designer and its content-panel designer: the site names given
 * to pages, selection following the shown page, sites for pages added later, drop targets and hit
 * testing. The constructor builds a new surface and panel for each test, and Dispose releases the
 * surface.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Xunit;

namespace GARVAVAN.Controls.Tests
{
    /// <summary>The designers as a form designer runs them: a SideMenuPanel on a DesignSurface.</summary>
    public class DesignerTests : IDisposable
    {
        private readonly DesignSurface _surface = new DesignSurface(typeof(Form));
        private readonly SideMenuPanelTests.MousePanel _panel;
        private readonly SideMenuPanelDesigner _designer;

        public DesignerTests()
        {
            var host = (IDesignerHost)_surface.GetService(typeof(IDesignerHost));
            // Creating the panel through the host sites it under the given name, and adding it to
            // the root form places it on the surface. GetDesigner then returns the designer the
            // host made for it.
            _panel = (SideMenuPanelTests.MousePanel)host.CreateComponent(typeof(SideMenuPanelTests.MousePanel), "sideMenuPanel1");
            ((Form)host.RootComponent).Controls.Add(_panel);
            _designer = (SideMenuPanelDesigner)host.GetDesigner(_panel);
        }

        public void Dispose()
        {
            _surface.Dispose();
        }

        private ISelectionService Selection
        {
            get { return (ISelectionService)_surface.GetService(typeof(ISelectionService)); }
        }

        /// <summary>
        /// The content panel's designer is looked up through its own site, so this needs
        /// ContentPanel to be sited.
        /// </summary>
        private SideMenuContentPanelDesigner ContentDesigner()
        {
            var host = (IDesignerHost)_panel.ContentPanel.Site.GetService(typeof(IDesignerHost));
            return (SideMenuContentPanelDesigner)host.GetDesigner(_panel.ContentPanel);
        }

        private bool HitTest(Point client)
        {
            // GetHitTest is non-public on ControlDesigner, so it is reached by reflection. It
            // takes a screen point, hence PointToScreen.
            var method = typeof(ControlDesigner).GetMethod("GetHitTest", BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool)method.Invoke(_designer, new object[] { _panel.PointToScreen(client) });
        }

        [Fact]
        public void PanelOnTheSurfaceExposesItsContentPanelAndPages()
        {
            Assert.Equal("ContentPanel", _panel.ContentPanel.Site.Name);
            Assert.NotNull(ContentDesigner());
            // Page sites are named Page_<index>_<menu key>, in page order.
            Assert.Equal(new[] { "Page_0_首页", "Page_1_用户管理", "Page_2_权限配置", "Page_3_关于" },
                _panel.Pages.Select(p => p.Site.Name));
            Assert.True(_panel.ActivePage.Visible);
            Assert.Equal("首页", _panel.ActivePage.MenuKey);
        }

        [Fact]
        public void PickingANodeSelectsThePageNowShown()
        {
            // MenuItems[2] is the top-level 关于, whose page is Pages[3]. Selecting the node must
            // also make that page the designer's primary selection.
            _panel.SelectNode(_panel.MenuItems[2]);
            Assert.Same(_panel.Pages[3], Selection.PrimarySelection);

            // Row(2) is 用户管理 under the expanded 系统设置. A true hit test lets the click reach the
            // control, and the mouse down then selects Pages[1].
            Assert.True(HitTest(new Point(50, SideMenuPanelTests.Row(2))));
            _panel.Down(50, SideMenuPanelTests.Row(2));
            Assert.Same(_panel.Pages[1], Selection.PrimarySelection);
            Assert.True(_panel.Pages[1].Visible);
        }

        [Fact]
        public void NewLeavesGetExposedPages()
        {
            _panel.MenuItems.Add(new SideMenuItem { Text = "报表" });
            Assert.Equal("Page_4_报表", _panel.Pages.Last().Site.Name);

            // A change the panel does not hear of itself, reported as a component change.
            _panel.MenuItems.RaiseListChangedEvents = false;
            _panel.MenuItems.Add(new SideMenuItem { Text = "日志" });
            _panel.MenuItems.RaiseListChangedEvents = true;
            var changes = (IComponentChangeService)_surface.GetService(typeof(IComponentChangeService));
            changes.OnComponentChanged(_panel, null, null, null);
            Assert.Equal("Page_5_日志", _panel.Pages.Last().Site.Name);

            // A keyless page added at the position an earlier keyless page was exposed at.
            var first = new SideMenuPage();
            _panel.Pages.Add(first);
            _panel.Pages.RemoveAt(0);
            var second = new SideMenuPage();
            _panel.Pages.Add(second);
            Assert.Equal("Page6", first.Site.Name);
            Assert.NotNull(second.Site);
            Assert.NotEqual(first.Site.Name, second.Site.Name);
        }

        [Fact]
        public void DropTargetsAndHitTestFollowTheMenuStrip()
        {
            // x 20 lies in the menu strip and x 300 in the content area, both at y 100.
            var strip = _panel.PointToScreen(new Point(20, 100));
            var content = _panel.PointToScreen(new Point(300, 100));
            Assert.False(_designer.CanDropAt(strip));
            Assert.True(_designer.CanDropAt(content));
            Assert.False(HitTest(new Point(300, 100)));
            Assert.Same(_panel.ActivePage, _designer.GetActiveDropTarget());
            Assert.Same(_panel.ActivePage, ContentDesigner().GetActiveDropTarget());
            Assert.True(ContentDesigner().CanDropAt(content));

            // With no pages and no selected node, the content designer has nowhere to drop.
            _panel.Pages.Clear();
            _panel.SelectNode(null);
            Assert.False(ContentDesigner().CanDropAt(content));
        }
    }
}
