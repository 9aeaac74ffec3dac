/*
 * Models one node of a multi-level side menu as a tree of items, each holding text, an icon, an
 * expanded flag and a BindingList of child items. Every setter raises PropertyChanged only when
 * the stored value actually changes. The item listens to its own child list, so any change in that
 * list is reported as a Children property change. Replacing the whole list also raises
 * ChildrenChanged, which edits inside the list do not.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace GARVAVAN.Controls
{
    /// <summary>菜单项数据模型,用于设计器与运行时数据绑定。</summary>
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class SideMenuItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept non-null because the Text setter maps null to an empty string, so comparisons and
        /// ToString never see null.
        /// </summary>
        private string _text = "";
        private Image _icon;
        private bool _isExpanded;
        /// <summary>
        /// Always refers to the list this item is subscribed to; the constructor and the Children
        /// setter keep the ListChanged hook on the current list only.
        /// </summary>
        private BindingList<SideMenuItem> _children;

        public SideMenuItem()
        {
            _children = new BindingList<SideMenuItem>();
            HookChildren(_children);
        }

        [DisplayName("显示文字")]
        [Category("菜单项")]
        [Description("菜单项显示文字。")]
        [DefaultValue("")]
        public string Text
        {
            get { return _text; }
            set
            {
                // Null is stored as an empty string, so assigning null to an item whose text is
                // already empty raises no event.
                string v = value ?? "";
                if (_text != v)
                {
                    _text = v;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        [DisplayName("图标")]
        [Category("菜单项")]
        [Description("菜单项图标。")]
        [DefaultValue(null)]
        public Image Icon
        {
            get { return _icon; }
            set
            {
                // Compares references, so assigning a different Image object with the same pixels
                // still counts as a change.
                if (!ReferenceEquals(_icon, value))
                {
                    _icon = value;
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }

        [DisplayName("是否展开")]
        [Category("菜单项")]
        [Description("是否有子节点时展开子级。")]
        [DefaultValue(false)]
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        [DisplayName("子菜单")]
        [Category("菜单项")]
        [Description("子菜单集合。每项可继续编辑其 Children 形成多级菜单。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.Editor(
            "System.ComponentModel.Design.CollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Localizable(false)]
        public BindingList<SideMenuItem> Children
        {
            get { return _children; }
            set
            {
                // A null assignment becomes a fresh empty list, so Children is never null for
                // callers or for the designer's collection editor.
                if (value == null)
                    value = new BindingList<SideMenuItem>();

                // The old list is unhooked before the new one is hooked, so a discarded list no
                // longer reaches this item, and reassigning the same list leaves exactly one
                // subscription.
                UnhookChildren(_children);
                _children = value;
                HookChildren(_children);

                // Only a whole-list replacement raises ChildrenChanged; adds and removes within
                // the list reach listeners only through PropertyChanged.
                OnChildrenChanged();
                OnPropertyChanged(nameof(Children));
            }
        }

        [Browsable(false)]
        public event EventHandler ChildrenChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnChildrenChanged()
        {
            ChildrenChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HookChildren(IBindingList list)
        {
            if (list == null) return;
            list.ListChanged += OnChildrenListChanged;
        }

        private void UnhookChildren(IBindingList list)
        {
            if (list == null) return;
            list.ListChanged -= OnChildrenListChanged;
        }

        /// <summary>
        /// BindingList reports property changes of its INotifyPropertyChanged items as ItemChanged,
        /// so a text change on a grandchild bubbles up as a Children change on each ancestor in
        /// turn.
        /// </summary>
        private void OnChildrenListChanged(object sender, ListChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Children));
        }

        public override string ToString()
        {
            // Gives the designer's collection editor a readable label for items with no text.
            return !string.IsNullOrEmpty(_text) ? _text : "(空)";
        }
    }
}
