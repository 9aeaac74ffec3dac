/*
 * Runs SideMenuPanelFormHook's two generators against a form holding a default SideMenuPanel, and
 * checks the lines written and the count each returns. FormWithMenu names the four sample pages
 * page0 to page3. It flattens the whole control tree into the component list the context carries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WinFormsDesigner.Fx48.Plugin;
using Xunit;

namespace GARVAVAN.Controls.Tests
{
    public class SideMenuPanelFormHookTests
    {
        private static FormCodegenContext FormWithMenu()
        {
            var form = new Form { Name = "MainForm" };
            // The space in "menu 1" must become "menu_1" in the generated identifiers and handler
            // names.
            var panel = new SideMenuPanel { Name = "menu 1" };
            form.Controls.Add(panel);
            int n = 0;
            foreach (var page in panel.Pages)
                page.Name = "page" + n++;
            var components = new List<IComponent>();
            // Depth-first, each control before its children, so the pages inside the content panel
            // are listed too.
            AddAll(form.Controls, components);
            return new FormCodegenContext { Components = components, RootControl = form, ClassName = "MainForm" };
        }

        private static void AddAll(Control.ControlCollection controls, List<IComponent> into)
        {
            foreach (Control c in controls)
            {
                into.Add(c);
                AddAll(c.Controls, into);
            }
        }

        private static string[] NonBlankLines(StringBuilder sb)
        {
            return sb.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void ComponentInitCode_RegistersPagesAndHooksHandler()
        {
            var sb = new StringBuilder();
            // The returned count must equal the non-blank lines written, comment lines included.
            int count = new SideMenuPanelFormHook().GenerateComponentInitCode(sb, FormWithMenu());

            var lines = NonBlankLines(sb);
            Assert.Equal(lines.Length, count);
            // Comment lines are filtered out before the order check, but they are still counted
            // above.
            Assert.Equal(new[]
            {
                "this.menu_1.Pages.Clear();",
                "this.menu_1.Pages.Add(this.page0);",
                "this.menu_1.Pages.Add(this.page1);",
                "this.menu_1.Pages.Add(this.page2);",
                "this.menu_1.Pages.Add(this.page3);",
                "this.menu_1.SelectedNodeChanged += MainForm_menu_1_SelectedNodeChanged;",
                "FixLayoutOverflow();",
            }, lines.Where(l => !l.StartsWith("//")));
        }

        [Fact]
        public void ClassBodyCode_CountsEveryNonBlankLine()
        {
            var sb = new StringBuilder();
            int count = new SideMenuPanelFormHook().GenerateClassBodyCode(sb, FormWithMenu());

            var lines = NonBlankLines(sb);
            Assert.Equal(lines.Length, count);
            Assert.Contains("private void MainForm_menu_1_SelectedNodeChanged(object sender, SelectedNodeChangedEventArgs e)", lines);
            Assert.Contains("private void FixLayoutOverflow()", lines);
            // One FixPageOverflow call is expected per page, so four for the sample menu.
            Assert.Equal(4, lines.Count(l => l.StartsWith("FixPageOverflow(this.page")));
            Assert.Contains("private void FixPageOverflow(GARVAVAN.Controls.SideMenuPage page)", lines);
        }
    }
}
