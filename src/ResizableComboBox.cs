using System.ComponentModel;
using System.Windows.Forms;

namespace GARVAVAN.Controls
{
    /// <summary>
    /// 可调整大小的下拉框:一个普通的 ComboBox,设计器适配器只用到它的 Items 与 Name。
    /// </summary>
    [ToolboxItem(true)]
    public class ResizableComboBox : ComboBox
    {
    }
}
