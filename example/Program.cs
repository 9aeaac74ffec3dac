/*
 * Builds one demo form, a side menu filling the window with a SimpleExcelGrid on the "用户管理" page
 * and two combo boxes on the "权限配置" page, and shows it in the mode picked by the first argument.
 * BuildForm takes a factory delegate, so the same layout is made either from plain instances or
 * through an IDesignerHost that sites and names each component. In --codegen mode the
 * designer-built form goes to Codegen. Codegen finds adapter and hook classes in the control
 * library by their attributes, previews each adapted control, then prints the InitializeComponent
 * code and the class-body code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using WinFormsDesigner.Fx48.Plugin;

namespace GARVAVAN.Controls.Example
{
    /// <summary>
    /// 示例程序。无参数:运行时窗体,可给一个 CSV 路径载入表格;--design:同一窗体放在设计面上显示;
    /// --codegen:按表单设计器宿主的方式调用插件类,输出预览内容与生成的代码。
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // The first argument is either a mode flag or, failing that, a CSV path: "data.csv"
            // matches neither flag and reaches the runtime branch, where it is passed to
            // grid.Load.
            string mode = args.Length > 0 ? args[0] : null;
            if (mode == "--design" || mode == "--codegen")
            {
                using (var surface = new DesignSurface(typeof(Form)))
                {
                    var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                    var form = (Form)host.RootComponent;
                    // CreateComponent adds each control to the host's container under the given
                    // name; Codegen later copies that site name onto Control.Name.
                    BuildForm(form, (type, name) => (Control)host.CreateComponent(type, name));
                    if (mode == "--codegen")
                    {
                        // Codegen only writes to the console, and the method returns before any
                        // window is created; the using block still disposes the surface.
                        Codegen(form);
                        return;
                    }
                    // The surface's View shows the designed form inside the designer, so it is
                    // docked into a separate ordinary window titled after the designed form.
                    var view = (Control)surface.View;
                    view.Dock = DockStyle.Fill;
                    var window = new Form { Text = form.Text + " (设计)", ClientSize = new Size(800, 540) };
                    window.Controls.Add(view);
                    Application.Run(window);
                }
                return;
            }

            var runtimeForm = new Form();
            var grid = BuildForm(runtimeForm, (type, name) =>
            {
                // Outside a designer there is no site, so the name is set directly, matching the
                // names the designer branch gives.
                var control = (Control)Activator.CreateInstance(type);
                control.Name = name;
                return control;
            });
            // Any argument other than the two flags is loaded into the grid before the form runs.
            if (mode != null)
                grid.Load(mode);
            Application.Run(runtimeForm);
        }

        /// <summary>侧边菜单铺满窗体;"用户管理"页放表格,"权限配置"页放两个下拉框。</summary>
        private static SimpleExcelGrid BuildForm(Form form, Func<Type, string, Control> create)
        {
            form.Text = "GARVAVAN.Controls 示例";
            form.ClientSize = new Size(720, 460);

            // These names follow the designer's naming pattern; in design mode they become the
            // site names that the generated code refers to.
            var menu = (SideMenuPanel)create(typeof(SideMenuPanel), "sideMenuPanel1");
            menu.Dock = DockStyle.Fill;
            form.Controls.Add(menu);

            var grid = (SimpleExcelGrid)create(typeof(SimpleExcelGrid), "simpleExcelGrid1");
            grid.Dock = DockStyle.Fill;
            PageOf(menu, "用户管理").Controls.Add(grid);

            var roles = PageOf(menu, "权限配置");
            var single = (ResizableComboBox)create(typeof(ResizableComboBox), "resizableComboBox1");
            single.SetBounds(20, 20, 200, 24);
            single.Items.AddRange(new object[] { "管理员", "操作员", "访客" });
            roles.Controls.Add(single);

            var multi = (MultiSelectComboBox)create(typeof(MultiSelectComboBox), "multiSelectComboBox1");
            multi.SetBounds(20, 60, 200, 24);
            foreach (var right in new[] { "查看", "新增", "修改", "删除" })
                multi.Items.Add(right);
            // This checks items 0 and 2, "查看" and "修改", so the box shows "查看, 修改".
            multi.SelectIndex(0);
            multi.SelectIndex(2);
            roles.Controls.Add(multi);
            return grid;
        }

        private static SideMenuPage PageOf(SideMenuPanel menu, string key)
        {
            // First throws InvalidOperationException when no page has a matching MenuKey.
            return menu.Pages.First(p => p.MenuKey == key);
        }

        /// <summary>
        /// 宿主一侧:在控件库中按 [ControlAdapter] 找适配器、按 [FormCodegenHook] 找钩子,
        /// 为有适配器的控件做预览,再输出 InitializeComponent 代码与类体代码。
        /// </summary>
        private static void Codegen(Form form)
        {
            var adapters = new Dictionary<Type, IControlAdapter>();
            var hooks = new List<IFormCodegenHook>();
            // Only the assembly holding SideMenuPanel is scanned. Adapters are keyed by
            // ControlType, so a later adapter for the same type replaces an earlier one, and
            // Activator needs a public parameterless constructor on each class.
            foreach (var type in typeof(SideMenuPanel).Assembly.GetTypes())
            {
                var adapterAttribute = type.GetCustomAttribute<ControlAdapterAttribute>();
                if (adapterAttribute != null)
                    adapters[adapterAttribute.ControlType] = (IControlAdapter)Activator.CreateInstance(type);
                if (type.GetCustomAttribute<FormCodegenHookAttribute>() != null)
                    hooks.Add((IFormCodegenHook)Activator.CreateInstance(type));
            }

            var controls = new List<Control>();
            // Collect walks depth-first, each parent before its children; the form itself is not
            // in the list.
            Collect(form, controls);
            // Mono's Control.Name does not fall back to the site's name as .NET's does; the
            // designer's names are what the generated code refers to.
            foreach (var control in controls)
                if (string.IsNullOrEmpty(control.Name) && control.Site != null)
                    control.Name = control.Site.Name;
            var ctx = new FormCodegenContext
            {
                Components = controls.Cast<IComponent>().ToList(),
                RootControl = form,
                // The class the printed code goes into.
                ClassName = "MainForm",
            };

            var init = new StringBuilder();
            foreach (var control in controls)
            {
                IControlAdapter adapter;
                // The lookup uses the exact runtime type, so a subclass of an adapted control gets
                // no adapter and is skipped.
                if (!adapters.TryGetValue(control.GetType(), out adapter))
                    continue;
                var serializer = adapter as ISerializationAdapter;
                // 适配器不提供克隆时,新建同类控件,经导出/应用集合得到预览
                var preview = (adapter as IPreviewAdapter)?.CloneForPreview(control);
                // A clone is tried first. The export/apply round trip runs only when the clone is
                // null and the adapter can serialize; an adapter with neither leaves preview null.
                if (preview == null && serializer != null)
                {
                    preview = (Control)Activator.CreateInstance(control.GetType());
                    serializer.ApplyCollections(preview, serializer.ExportCollections(control));
                }
                Console.WriteLine("// 预览 " + control.Name + " (" + control.GetType().Name + "):");
                // Exporting from the preview rather than the original shows what survived cloning
                // or the round trip; with no serializer, held is null and "(空)" is printed.
                var held = serializer?.ExportCollections(preview);
                if (held == null)
                    Console.WriteLine("//   (空)");
                else
                    foreach (var collection in held)
                        foreach (var entry in collection.Value)
                            Console.WriteLine("//   " + collection.Key + ": " +
                                string.Join(", ", entry.Select(kv => kv.Key + "=" + kv.Value)));
                // Append(null) adds nothing, so an adapter that is not an ICodegenAdapter
                // contributes no init code.
                init.Append((adapter as ICodegenAdapter)?.GenerateInitCode(control));
            }

            Console.WriteLine();
            Console.WriteLine("// ===== InitializeComponent =====");
            Console.Write(init);
            // Hooks run in the order GetTypes returned their classes. Each hook writes into its
            // own builder, and the printed line count is the hook's own return value, not counted
            // here.
            foreach (var hook in hooks)
            {
                var sb = new StringBuilder();
                int lines = hook.GenerateComponentInitCode(sb, ctx);
                Console.WriteLine("// " + hook.GetType().Name + ".GenerateComponentInitCode: " + lines + " 行");
                Console.Write(sb);
            }

            Console.WriteLine();
            Console.WriteLine("// ===== 类体 =====");
            // The class-body pass starts only after every hook has finished its init pass, and
            // reuses the same order and context.
            foreach (var hook in hooks)
            {
                var sb = new StringBuilder();
                int lines = hook.GenerateClassBodyCode(sb, ctx);
                Console.WriteLine("// " + hook.GetType().Name + ".GenerateClassBodyCode: " + lines + " 行");
                Console.Write(sb);
            }
        }

        private static void Collect(Control parent, List<Control> into)
        {
            foreach (Control child in parent.Controls)
            {
                // Adding before recursing keeps the parent ahead of its children in the list.
                into.Add(child);
                Collect(child, into);
            }
        }
    }
}
