/*
 * Provides design-time behavior for SideMenuPanel: it exposes the inner content area and every
 * page to the form designer so controls can be dropped onto them, keeps the designer selection on
 * the active page, and claims mouse input over the left menu strip. Initialize sets up three event
 * subscriptions on the panel and on the component change service, and Dispose removes them again.
 * Any designer component change resyncs pages with menu items, and each change to the Pages list
 * re-runs the exposure pass, which skips pages already exposed. Hit testing and drop checks share
 * one menu-strip rectangle, from x 0 up to MenuWidth across the panel's full height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GARVAVAN.Controls
{
    /// <summary>SideMenuPanel 设计器:菜单栏区域参与设计时命中测试；初始化时暴露内部容器以便在设计器中编辑页面。</summary>
    public class SideMenuPanelDesigner : ParentControlDesigner
    {
        private SideMenuPanel _panel;
        /// <summary>
        /// Caps the MISS log lines from GetHitTest at three per designer instance; hits are logged
        /// every time.
        /// </summary>
        private int _missCount = 0;
        /// <summary>
        /// Set once ContentPanel has been exposed, so later exposure passes do not expose it again.
        /// </summary>
        private bool _contentExposed;

        // 跟踪已通过 EnableDesignMode 暴露的 SideMenuPage，避免重复调用
        private readonly HashSet<SideMenuPage> _exposedPages = new HashSet<SideMenuPage>();

        public override void Initialize(IComponent component)
        {
            SideMenuPanel.DbgLog($"Designer.Initialize ENTER: component={component?.GetType().FullName ?? "NULL"}");
            // Base initialization runs first, before the panel is cast and its events are
            // subscribed.
            base.Initialize(component);
            _panel = component as SideMenuPanel;
            if (_panel != null)
            {
                // Set on the panel before its pages are exposed or shown.
                _panel._designTimeFlag = true;

                // 将内部容器(ContentPanel 与各页面)暴露给设计器。
                ExposeInnerContainers();

                // 订阅 SelectedNodeChanged：设计器选中当前页面。
                _panel.SelectedNodeChanged += OnSelectedNodeChangedDesign;

                // 订阅 Pages 集合变更，用新增 Page 重新触发 ExposeInnerContainers。
                _panel.Pages.ListChanged += OnPagesListChangedDesign;

                // 订阅设计器组件变更通知,同步页面与菜单项。
                var cs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                if (cs != null)
                {
                    cs.ComponentChanged += OnComponentChangedDesign;
                    SideMenuPanel.DbgLog("Designer: 已订阅 IComponentChangeService.ComponentChanged");
                }

                // 初始显示当前选中节点对应的 Page
                _panel.ShowPage(_panel.SelectedNode?.Text);
            }

            SideMenuPanel.DbgLog($"Designer.Initialize DONE: _panel={(_panel != null ? "OK" : "NULL")}");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _panel != null)
            {
                _panel.SelectedNodeChanged -= OnSelectedNodeChangedDesign;
                _panel.Pages.ListChanged -= OnPagesListChangedDesign;
                // The service is looked up again rather than kept, and the ComponentChanged
                // handler is removed only if the lookup succeeds.
                var cs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                if (cs != null)
                {
                    cs.ComponentChanged -= OnComponentChangedDesign;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>IComponentChangeService.ComponentChanged 回调:同步页面与菜单项。</summary>
        private void OnComponentChangedDesign(object sender, ComponentChangedEventArgs e)
        {
            if (_panel == null) return;
            SideMenuPanel.DbgLog($"OnComponentChangedDesign: component={e.Component?.GetType().Name ?? "NULL"} member={e.Member?.Name ?? "NULL"}");
            // The change is not filtered by component or member, so an edit to any component on
            // the design surface triggers a full resync.
            _panel.SyncPagesWithMenuItems();
        }

        /// <summary>Pages 集合变更回调:新/删 SideMenuPage 时重新暴露内部容器。</summary>
        private void OnPagesListChangedDesign(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            // Runs for every kind of list change, including removals; the pass only exposes pages
            // not yet exposed, so a removal exposes nothing new.
            ExposeInnerContainers();
        }

        /// <summary>
        /// 通过 EnableDesignMode 暴露 ContentPanel 及尚未暴露的各个 SideMenuPage，让用户可以拖控件到页面区域。
        /// </summary>
        private void ExposeInnerContainers()
        {
            if (_panel == null)
                return;

            try
            {
                if (!_contentExposed)
                {
                    // 暴露 ContentPanel(SideMenuContentPanel)，让用户可以向页面空白区域拖控件
                    EnableDesignMode(_panel.ContentPanel, "ContentPanel");
                    _contentExposed = true;
                }

                int pageIndex = 0;
                // pageIndex counts every page, exposed or not, so a new name reflects the page's
                // current position in Pages.
                foreach (SideMenuPage page in _panel.Pages)
                {
                    if (!_exposedPages.Contains(page))
                    {
                        // For example, the third page with MenuKey "Home Page" gets
                        // "Page_2_HomePage", and the same page with an empty key gets "Page2".
                        var name = string.IsNullOrEmpty(page.MenuKey)
                            ? "Page" + pageIndex.ToString()
                            : "Page_" + pageIndex.ToString() + "_" + MakeSafeName(page.MenuKey);
                        // Exposed pages keep their names when earlier pages are removed, so a new
                        // page at a position already named gets a numbered suffix, as in "Page6_1".
                        var baseName = name;
                        // Only pages already exposed and sited are compared, since the current
                        // page is not yet in the set.
                        for (int n = 1; _exposedPages.Any(p => p.Site != null && p.Site.Name == name); n++)
                            name = baseName + "_" + n.ToString();
                        EnableDesignMode(page, name);
                        _exposedPages.Add(page);
                        SideMenuPanel.DbgLog($"Designer.EnableDesignMode 新页面: {name}");
                    }
                    pageIndex++;
                }
            }
            catch (Exception ex)
            {
                // A failure stops the pass for the remaining pages and is only logged; pages
                // exposed before the failure stay in the set.
                SideMenuPanel.DbgLog($"Designer.ExposeInnerContainers 失败: {ex.Message}");
            }
        }

        private static string MakeSafeName(string s)
        {
            // 仅保留字母数字下划线，其他字符丢弃
            var sb = new System.Text.StringBuilder();
            foreach (var c in s)
            {
                // char.IsLetterOrDigit accepts letters and digits of any script, so such
                // characters in the key are kept.
                if (char.IsLetterOrDigit(c) || c == '_')
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// SelectedNodeChanged 触发时将设计器选中项设置为当前 SideMenuPage。
        /// </summary>
        private void OnSelectedNodeChangedDesign(object sender, SelectedNodeChangedEventArgs e)
        {
            if (_panel == null)
                return;

            try
            {
                var ss = (ISelectionService)GetService(typeof(ISelectionService));
                if (ss == null)
                    return;

                // With no active page the designer selection is left unchanged.
                if (_panel.ActivePage != null)
                {
                    // 设计器选中 Page，使 SelectedNodeChanged 触发后 Page 显示选中蓝框。
                    ss.SetSelectedComponents(new object[] { _panel.ActivePage }, SelectionTypes.Auto);
                    SideMenuPanel.DbgLog($"Designer 选中 Page: {_panel.ActivePage.MenuKey}");
                }
            }
            catch (Exception ex)
            {
                SideMenuPanel.DbgLog($"Designer 选中 Page 失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 命中测试:点位于左侧菜单栏区域时返回 true,使设计时鼠标操作交给菜单处理。
        /// </summary>
        protected override bool GetHitTest(Point point)
        {
            if (_panel == null)
                return false;
            Point client;
            // point arrives in screen coordinates; a failed conversion is treated as a miss.
            try { client = _panel.PointToClient(point); }
            catch (Exception ex)
            {
                SideMenuPanel.DbgLog($"GetHitTest 坐标转换异常: {ex.Message}");
                return false;
            }

            // With MenuWidth 200, client x 199 is a hit and x 200 falls outside the strip; points
            // above or below the panel are misses.
            if (client.X >= 0 && client.X < _panel.MenuWidth && client.Y >= 0 && client.Y < _panel.Height)
            {
                SideMenuPanel.DbgLog($"GetHitTest HIT: screen={point.X},{point.Y} client={client.X},{client.Y} MenuWidth={_panel.MenuWidth}");
                return true;
            }

            if (_missCount < 3)
            {
                _missCount++;
                SideMenuPanel.DbgLog($"GetHitTest MISS#{_missCount}: adorner={point.X},{point.Y} client={client.X},{client.Y} MenuWidth={_panel.MenuWidth} Size={_panel.Width}x{_panel.Height}");
            }

            return false;
        }

        /// <summary>菜单栏上不允许拖入控件。</summary>
        public bool CanDropAt(Point screenPt)
        {
            if (_panel == null)
                return true;

            Point client;
            // Unlike GetHitTest, a failed conversion here allows the drop.
            try { client = _panel.PointToClient(screenPt); }
            catch { return true; }

            // Same rectangle as GetHitTest, so the strip that takes designer mouse input is also
            // the area that refuses drops.
            if (client.X >= 0 && client.X < _panel.MenuWidth && client.Y >= 0 && client.Y < _panel.Height)
            {
                return false; // 菜单栏不允许拖入
            }
            return true;
        }

        /// <summary>返回当前 ActivePage 作为拖放目标。</summary>
        public Control GetActiveDropTarget()
        {
            if (_panel == null)
                return null;

            // May be null when no page is shown, leaving callers without a drop target.
            var page = _panel.ActivePage;
            SideMenuPanel.DbgLog($"SideMenuPanelDesigner.GetActiveDropTarget: ActivePage={page?.MenuKey ?? "NULL"}");
            return page;
        }
    }
}
