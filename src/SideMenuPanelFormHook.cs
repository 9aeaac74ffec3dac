/*
 * Extends generated form code for forms that contain SideMenuPanel controls.
 * GenerateComponentInitCode writes, for each panel with pages nested inside it, statements that
 * clear and refill its Pages list and subscribe a handler, then one call to FixLayoutOverflow when
 * any page exists. GenerateClassBodyCode writes the handler methods and the FixLayoutOverflow and
 * FixPageOverflow helpers that those statements call, so both methods must build handler names the
 * same way. Each method returns the number of non-blank lines it appended.
 */
using System;
using System.Text;
using System.Collections.Generic;
using WinFormsDesigner.Fx48.Plugin;
using System.Windows.Forms;

namespace GARVAVAN.Controls
{
    /// <summary>
    /// SideMenuPanel 表单代码生成钩子。
    /// 生成页面注册、菜单切换事件处理器与页面布局溢出修复代码。
    /// </summary>
    [FormCodegenHook]
    public class SideMenuPanelFormHook : IFormCodegenHook
    {
        public int GenerateComponentInitCode(StringBuilder sb, FormCodegenContext ctx)
        {
            // RootControl is required because it bounds the parent walk below; with no panels
            // nothing is written and 0 is returned.
            if (ctx == null || ctx.Components == null || ctx.RootControl == null)
                return 0;

            // 收集所有 SideMenuPanel
            var panels = new List<SideMenuPanel>();
            foreach (var c in ctx.Components)
            {
                if (c is SideMenuPanel p)
                    panels.Add(p);
            }

            if (panels.Count == 0)
                return 0;

            // 收集每个 SideMenuPanel 嵌套的所有 SideMenuPage
            var allPages = new List<SideMenuPage>();
            // Keyed by panel, so a page can only be assigned to a panel that is itself among the
            // components.
            var panelPages = new Dictionary<SideMenuPanel, List<SideMenuPage>>();
            foreach (var p in panels)
                panelPages[p] = new List<SideMenuPage>();

            foreach (var c in ctx.Components)
            {
                if (c is SideMenuPage sp)
                {
                    allPages.Add(sp);
                    // Walks up from the page's parent and assigns it to the nearest enclosing
                    // listed panel; the walk stops at the form root, so a page outside any panel
                    // counts in allPages only.
                    for (Control parent = sp.Parent; parent != null && parent != ctx.RootControl; parent = parent.Parent)
                    {
                        if (parent is SideMenuPanel pnl && panelPages.ContainsKey(pnl))
                        {
                            panelPages[pnl].Add(sp);
                            break;
                        }
                    }
                }
            }

            int addedLines = 0;
            foreach (var kv in panelPages)
            {
                var panel = kv.Key;
                var pages = kv.Value;
                // A panel without nested pages gets neither page registration nor a handler
                // subscription.
                if (pages.Count == 0)
                    continue;

                var sanitizedPanel = ctx.SanitizeIdentifier(panel.Name);
                sb.AppendLine();
                sb.AppendLine("            // " + sanitizedPanel + " 页面初始化:注册设计器生成的页面");
                // Clearing first makes the generated Add calls the complete page list, in
                // component order.
                sb.AppendLine("            this." + sanitizedPanel + ".Pages.Clear();");
                addedLines += 2;

                foreach (var page in pages)
                {
                    var sanitizedPage = ctx.SanitizeIdentifier(page.Name);
                    sb.AppendLine("            this." + sanitizedPanel + ".Pages.Add(this." + sanitizedPage + ");");
                    addedLines++;
                }

                // 绑定 SelectedNodeChanged
                var handlerName = ctx.ClassName + "_" + sanitizedPanel + "_SelectedNodeChanged";
                sb.AppendLine("            this." + sanitizedPanel + ".SelectedNodeChanged += " + handlerName + ";");
                addedLines++;
            }

            // SideMenuPage 内布局溢出修复:确保子控件不超出页面范围
            if (allPages.Count > 0)
            {
                // allPages includes pages outside any panel, matching the condition under which
                // GenerateClassBodyCode writes FixLayoutOverflow.
                sb.AppendLine();
                sb.AppendLine("            // 修复 SideMenuPage 内控件布局溢出:确保子控件位置和大小不超出父页面范围");
                sb.AppendLine("            FixLayoutOverflow();");
                addedLines += 2;
            }

            return addedLines;
        }

        public int GenerateClassBodyCode(StringBuilder sb, FormCodegenContext ctx)
        {
            // RootControl is not needed here, since no parent walk happens in this method.
            if (ctx == null || ctx.Components == null)
                return 0;

            int addedLines = 0;

            // 收集所有 SideMenuPanel 和 SideMenuPage
            var panels = new List<SideMenuPanel>();
            var pages = new List<SideMenuPage>();
            foreach (var c in ctx.Components)
            {
                if (c is SideMenuPanel p)
                    panels.Add(p);
                else if (c is SideMenuPage pg)
                    pages.Add(pg);
            }

            // 为每个 SideMenuPanel 生成 SelectedNodeChanged 处理器
            foreach (var panel in panels)
            {
                // A handler is written for every panel, including one with no pages, whose handler
                // then has no subscription in the init code.
                var sanitizedPanel = ctx.SanitizeIdentifier(panel.Name);
                var handlerName = ctx.ClassName + "_" + sanitizedPanel + "_SelectedNodeChanged";

                sb.AppendLine("        /// <summary>SideMenuPanel 菜单切换事件处理(控件:" + sanitizedPanel + ")。</summary>");
                sb.AppendLine("        private void " + handlerName + "(object sender, SelectedNodeChangedEventArgs e)");
                sb.AppendLine("        {");
                sb.AppendLine("            // SideMenuPanel 会自动切换页面,这里可添加额外的页面切换后处理逻辑");
                sb.AppendLine("        }");
                sb.AppendLine();
                // Five counted lines per handler: the summary, the signature, both braces and the
                // placeholder comment.
                addedLines += 5;
            }

            // 为 SideMenuPage 布局溢出修复生成辅助方法
            if (pages.Count > 0)
            {
                sb.AppendLine("        /// <summary>修复 SideMenuPage 内控件布局溢出,确保子控件位置和大小不超出父页面范围。</summary>");
                sb.AppendLine("        private void FixLayoutOverflow()");
                sb.AppendLine("        {");
                foreach (var page in pages)
                {
                    var sanitizedPage = ctx.SanitizeIdentifier(page.Name);
                    // One call per page, in component order, passing the same sanitized page field
                    // used by the Pages.Add calls.
                    sb.AppendLine("            FixPageOverflow(this." + sanitizedPage + ");");
                }
                sb.AppendLine("        }");
                sb.AppendLine();
                // Counts the summary, the signature and both braces, plus one line per page call.
                addedLines += 4 + pages.Count;

                sb.AppendLine("        /// <summary>修复单个 SideMenuPage 内控件布局溢出。</summary>");
                sb.AppendLine("        private void FixPageOverflow(GARVAVAN.Controls.SideMenuPage page)");
                sb.AppendLine("        {");
                sb.AppendLine("            if (page == null) return;");
                sb.AppendLine("            int pageW = page.ClientSize.Width;");
                sb.AppendLine("            int pageH = page.ClientSize.Height;");
                sb.AppendLine("            foreach (System.Windows.Forms.Control c in page.Controls)");
                sb.AppendLine("            {");
                sb.AppendLine("                // 裁剪坐标到有效范围");
                // Negative positions are moved to 0 before sizes are clipped, so a control at Left
                // -20 ends up at Left 0.
                sb.AppendLine("                if (c.Left < 0) c.Left = 0;");
                sb.AppendLine("                if (c.Top < 0) c.Top = 0;");
                sb.AppendLine("                // 裁剪大小确保不超出页面");
                // Math.Max keeps a clipped width of at least 10, so on a page narrower than 10
                // pixels a wider control is set to 10 and still overhangs.
                sb.AppendLine("                if (c.Width > pageW) c.Width = Math.Max(pageW, 10);");
                sb.AppendLine("                if (c.Height > pageH) c.Height = Math.Max(pageH, 10);");
                sb.AppendLine("                // 如果底部超出页面,调整位置使其贴底");
                // Sizes are clipped first, so a control taller than the page is moved to Top 0.
                // For example, with pageH 300, a control at Top 250 and Height 100 is moved to Top
                // 200; the right edge is handled the same way.
                sb.AppendLine("                if (c.Top + c.Height > pageH && c.Height <= pageH)");
                sb.AppendLine("                    c.Top = pageH - c.Height;");
                sb.AppendLine("                if (c.Left + c.Width > pageW && c.Width <= pageW)");
                sb.AppendLine("                    c.Left = pageW - c.Width;");
                sb.AppendLine("            }");
                sb.AppendLine("        }");
                sb.AppendLine();
                // Twenty-one matches the non-blank lines appended above for FixPageOverflow: the
                // summary, the signature and 19 body lines; the trailing blank line is not counted.
                addedLines += 21;
            }

            return addedLines;
        }
    }
}
