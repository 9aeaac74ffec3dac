/*
 * Holds one grid column's header text, pixel width, horizontal and vertical alignment, and
 * auto-width flag. It raises PropertyChanged whenever a setter stores a different value. Each
 * setter compares before assigning, so writing the current value raises nothing. When an instance
 * sits in a BindingList, such as the column collection, the list turns these notifications into
 * ListChanged item-change events, and that is how an edit to one column reaches the grid.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace GARVAVAN.Controls
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand the instance so its members can be
    /// edited in place.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridColumnSetting : INotifyPropertyChanged
    {
        private string _title = "";
        private int _width = 70;
        private GridHAlign _hAlign = GridHAlign.居中;
        private GridVAlign _vAlign = GridVAlign.居中;
        private bool _autoWidth = false;

        [Category("列")]
        [DisplayName("表头文字")]
        [Description("列标题(表头文字)。留空显示默认字母 A/B/C...")]
        [DefaultValue("")]
        public string Title
        {
            get { return _title; }
            set
            {
                // Null is stored as an empty string, so Title never returns null, and assigning
                // null to an empty title raises nothing.
                string v = value ?? "";
                if (_title != v)
                {
                    _title = v;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        [Category("列")]
        [DisplayName("列宽")]
        [Description("列宽(像素)。自动列宽开启时此值忽略,自动按内容计算。")]
        [DefaultValue(70)]
        public int Width
        {
            get { return _width; }
            set
            {
                // Negative widths are clamped to zero before the comparison; for example, setting
                // -5 when the width is already 0 changes nothing and raises no event.
                if (value < 0) { value = 0; }
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        [Category("列")]
        [DisplayName("水平对齐")]
        [Description("水平对齐方式:左/中/右。")]
        [DefaultValue(GridHAlign.居中)]
        public GridHAlign HAlign
        {
            get { return _hAlign; }
            set
            {
                if (_hAlign != value)
                {
                    _hAlign = value;
                    OnPropertyChanged(nameof(HAlign));
                }
            }
        }

        [Category("列")]
        [DisplayName("垂直对齐")]
        [Description("垂直对齐方式:上/中/下。")]
        [DefaultValue(GridVAlign.居中)]
        public GridVAlign VAlign
        {
            get { return _vAlign; }
            set
            {
                if (_vAlign != value)
                {
                    _vAlign = value;
                    OnPropertyChanged(nameof(VAlign));
                }
            }
        }

        [Category("列")]
        [DisplayName("自动列宽")]
        [Description("是否按文字多少自动决定列宽。开启后忽略列宽。")]
        [DefaultValue(false)]
        public bool AutoWidth
        {
            get { return _autoWidth; }
            set
            {
                if (_autoWidth != value)
                {
                    _autoWidth = value;
                    OnPropertyChanged(nameof(AutoWidth));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // For example, an empty title, centred alignments and width 70 give "(默认), 居中/居中, 宽
            // 70"; with AutoWidth on, the width part becomes ", 自动宽".
            string t = string.IsNullOrEmpty(_title) ? "(默认)" : _title;
            return t + ", " + _hAlign.ToString() + "/" + _vAlign.ToString()
                + (_autoWidth ? ", 自动宽" : ", 宽 " + _width);
        }
    }
}
