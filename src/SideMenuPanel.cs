/*
 * Draws a tree menu on the left of a user control and shows one page at a time in a content panel
 * on the right. Every menu list and item is hooked for change events, and each change re-runs page
 * sync, scroll clamping and a repaint. Page sync gives every distinct leaf text a page whose
 * MenuKey matches it. Choosing a node, by click or through SelectedNode, shows the page whose
 * MenuKey equals the node's text. Painting, hit testing and wheel scrolling all rely on one
 * flattened list of visible rows and a shared scroll offset, and the top header strip switches the
 * menu between full width and an icon-only strip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GARVAVAN.Controls
{
    /// <summary>
    /// The designer, default property and default event attributes are what the forms designer
    /// reads to host the control, show it in the property grid and pick the event that a
    /// double-click wires up.
    /// </summary>
    [ToolboxItem(true)]
    [DefaultProperty("MenuItems")]
    [DefaultEvent("SelectedNodeChanged")]
    [Designer(typeof(SideMenuPanelDesigner))]
    public class SideMenuPanel : UserControl
    {
        private const int DefaultMenuWidth = 160;
        private const int DefaultItemHeight = 34;
        private const int DefaultIndent = 18;
        private const int DefaultIconSize = 18;
        /// <summary>
        /// Width of the square area at the right end of a row that holds the expand arrow. Both
        /// DrawItem and the click test in OnMouseDown use it, so the arrow that is drawn and the
        /// area that toggles it stay in line.
        /// </summary>
        private const int ArrowBox = 16;
        private const int TextLeftGap = 6;
        /// <summary>
        /// Height of the hamburger header strip at the top of the menu. Row painting, hit testing
        /// and scroll limits all start counting rows below this offset.
        /// </summary>
        private const int CollapseHeaderHeight = 34;
        /// <summary>
        /// Width the menu shrinks to while MenuCollapsed is true, which leaves room for a centred
        /// icon only.
        /// </summary>
        private const int CollapsedMenuWidth = 48;

        /// <summary>
        /// Top-level menu items. Each item's Children may hold more items, to any depth, and every
        /// list in the tree is hooked through HookList.
        /// </summary>
        private BindingList<SideMenuItem> _menuItems;
        /// <summary>
        /// Content pages, matched to menu items by comparing MenuKey with item Text (ordinal, so
        /// case matters). SyncPagesWithMenuItems adds missing pages here, and ShowPage toggles
        /// their visibility.
        /// </summary>
        private BindingList<SideMenuPage> _pages;
        /// <summary>
        /// The page that is visible now. It is only assigned in ShowPage and may be null when there
        /// are no pages.
        /// </summary>
        private SideMenuPage _activePage;
        private SideMenuItem _selectedNode;
        /// <summary>
        /// Row under the mouse pointer, used only to paint the hover background. It stays null
        /// while the pointer is over the header or outside the menu.
        /// </summary>
        private SideMenuItem _hoverNode;
        /// <summary>
        /// Vertical scroll of the rows in pixels. ClampScroll and OnMouseWheel keep it between 0
        /// and the total row height minus the view height.
        /// </summary>
        private int _scrollOffset;
        /// <summary>
        /// Total pixel height of all visible rows, cached by ClampScroll. OnMouseWheel uses this
        /// cached value and does not rebuild the list.
        /// </summary>
        private int _contentTotalHeight;
        internal bool _designTimeFlag;
        /// <summary>
        /// While true, OnMenuListChanged skips RehookAll. SyncPagesWithMenuItems and RehookAll set
        /// it around their own work.
        /// </summary>
        private bool _suspendSync;
        private bool _menuCollapsed;
        private bool _collapseHeaderHover;
        /// <summary>
        /// Child control that fills the area to the right of the menu. It is created once, in the
        /// constructor, and hosts every page.
        /// </summary>
        private readonly SideMenuContentPanel _contentPanel;

        private int _menuWidth = DefaultMenuWidth;
        private int _itemHeight = DefaultItemHeight;
        private int _indent = DefaultIndent;
        private int _iconSize = DefaultIconSize;
        private bool _showIcons = true;
        private Color _menuBackColor = Color.White;
        private Color _menuForeColor = Color.FromArgb(80, 80, 80);
        private Color _selectedColor = Color.FromArgb(230, 247, 255);
        private Color _selectedForeColor = Color.FromArgb(24, 144, 255);
        private Color _hoverColor = Color.FromArgb(245, 245, 245);
        private Color _arrowColor = Color.FromArgb(150, 150, 150);
        private Color _splitterColor = Color.FromArgb(235, 235, 235);
        /// <summary>
        /// Last width used while the menu was expanded. Collapsing stores the current width here,
        /// and expanding restores it.
        /// </summary>
        private int _expandedMenuWidth = DefaultMenuWidth;

        public SideMenuPanel()
        {
            // UserPaint with double buffering lets OnPaint draw the whole menu without flicker,
            // and ResizeRedraw repaints it on every size change.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = _menuBackColor;
            Font = new Font("Microsoft YaHei UI", 9F);

            // The content panel has to exist before the lists are created and filled, because
            // their change handlers lead to ShowPage and LayoutChildren, and those return early
            // when the panel is null.
            _contentPanel = new SideMenuContentPanel
            {
                Owner = this,
                BackColor = Color.White,
                BorderStyle = BorderStyle.None,
                TabStop = false
            };
            Controls.Add(_contentPanel);

            _menuItems = new BindingList<SideMenuItem>();
            // Hooking before the sample items are added means each Add raises OnMenuListChanged.
            // That handler rehooks the new item and creates its page.
            HookList(_menuItems);

            _pages = new BindingList<SideMenuPage>();
            HookPages(_pages);

            // Three sample items, one of them expanded with two children, give five visible rows.
            // Their four leaf texts produce four pages.
            AddDefaultSampleItems();
            // Running the sync again here also covers any leaves that the per-add handlers missed.
            SyncPagesWithMenuItems();

            MinimumSize = new Size(120, 80);
            Size = new Size(480, 360);
            LayoutChildren();
            ClampScroll();
            // SelectFirstNode assigns the field directly, so SelectedNodeChanged is not raised
            // during construction. The next line then shows the first item's page explicitly.
            SelectFirstNode();
            ShowPageForSelectedNode();
        }

        [DisplayName("菜单项集合")]
        [Category("菜单")]
        [Description("顶级菜单项集合。每项可在 Children 中编辑子级菜单。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor(typeof(System.ComponentModel.Design.CollectionEditor),
                typeof(UITypeEditor))]
        [Localizable(false)]
        public BindingList<SideMenuItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                // A null assignment is turned into an empty list, so the rest of the class never
                // has to check for a null MenuItems.
                if (value == null)
                    value = new BindingList<SideMenuItem>();

                // Unhooking the old tree first keeps its items from still raising repaints and
                // page syncs once they no longer belong to the menu.
                UnhookList(_menuItems);
                _menuItems = value;
                HookList(_menuItems);
                DbgLog("MenuItems setter: 替换集合, 项数=" + _menuItems.Count);

                // Replacing the list raises no ListChanged event, so page sync and scroll clamping
                // have to be run here by hand.
                SyncPagesWithMenuItems();
                ClampScroll();
                Invalidate();
            }
        }

        [DisplayName("页面集合")]
        [Category("菜单")]
        [Description("内容页面集合。每页设置 MenuKey 关联菜单项文字,点击菜单项自动显示对应页。")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor(typeof(System.ComponentModel.Design.CollectionEditor),
                typeof(UITypeEditor))]
        [Localizable(false)]
        public BindingList<SideMenuPage> Pages
        {
            get { return _pages; }
            set
            {
                // As with MenuItems, null becomes an empty list, and handlers move from the old
                // list to the new one.
                if (value == null)
                    value = new BindingList<SideMenuPage>();

                UnhookPages(_pages);
                _pages = value;
                HookPages(_pages);
                // ShowPageForSelectedNode also hosts every page of the new list in the content
                // panel, by way of EnsureAllPagesHosted.
                ShowPageForSelectedNode();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SideMenuPage ActivePage
        {
            get { return _activePage; }
        }

        // ---- Layout properties -------------------------------------------

        [DisplayName("菜单栏宽度")]
        [Category("菜单布局")]
        [Description("左侧菜单栏的宽度(像素)。")]
        [DefaultValue(DefaultMenuWidth)]
        public int MenuWidth
        {
            get { return _menuWidth; }
            set
            {
                // Widths below 40 are raised to 40. While the menu is collapsed, a new value
                // changes the current width but not the remembered expanded width, so expanding
                // later goes back to the earlier expanded width.
                if (value < 40) value = 40;
                if (_menuWidth != value)
                {
                    if (!_menuCollapsed)
                        _expandedMenuWidth = value;
                    _menuWidth = value;
                    LayoutChildren();
                    Invalidate();
                }
            }
        }

        [DisplayName("菜单栏折叠")]
        [Category("菜单布局")]
        [Description("是否将菜单栏折叠为图标模式(只显示图标)。")]
        [DefaultValue(false)]
        public bool MenuCollapsed
        {
            get { return _menuCollapsed; }
            set
            {
                // Example: with a width of 200, collapsing stores 200 and narrows the menu to 48.
                // Expanding sets the width back to 200, and LayoutChildren moves the content panel
                // to match each time.
                if (_menuCollapsed != value)
                {
                    _menuCollapsed = value;
                    if (value)
                    {
                        _expandedMenuWidth = _menuWidth;
                        _menuWidth = CollapsedMenuWidth;
                    }
                    else
                    {
                        _menuWidth = _expandedMenuWidth;
                    }
                    LayoutChildren();
                    Invalidate();
                }
            }
        }

        [DisplayName("菜单项行高")]
        [Category("菜单布局")]
        [Description("单个菜单项的行高(像素)。")]
        [DefaultValue(DefaultItemHeight)]
        public int ItemHeight
        {
            get { return _itemHeight; }
            set
            {
                // Rows shorter than 18 pixels are raised to 18. A new height changes the total
                // content height, so the scroll offset is clamped again.
                if (value < 18) value = 18;
                if (_itemHeight != value)
                {
                    _itemHeight = value;
                    ClampScroll();
                    Invalidate();
                }
            }
        }

        [DisplayName("子级缩进")]
        [Category("菜单布局")]
        [Description("每深入一级子菜单的缩进宽度(像素)。")]
        [DefaultValue(DefaultIndent)]
        public int Indent
        {
            get { return _indent; }
            set
            {
                if (value < 0) value = 0;
                if (_indent != value)
                {
                    _indent = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("图标尺寸")]
        [Category("菜单布局")]
        [Description("菜单项图标显示尺寸(像素)。设为 0 则不显示图标。")]
        [DefaultValue(DefaultIconSize)]
        public int IconSize
        {
            get { return _iconSize; }
            set
            {
                // Negative sizes become 0. The icon drawing methods treat 0 the same as ShowIcons
                // being false.
                if (value < 0) value = 0;
                if (_iconSize != value)
                {
                    _iconSize = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("显示图标")]
        [Category("菜单外观")]
        [Description("是否显示菜单项图标。")]
        [DefaultValue(true)]
        public bool ShowIcons
        {
            get { return _showIcons; }
            set
            {
                if (_showIcons != value)
                {
                    _showIcons = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("菜单背景色")]
        [Category("菜单外观")]
        [Description("菜单栏背景色。")]
        public Color MenuBackColor
        {
            get { return _menuBackColor; }
            set
            {
                if (_menuBackColor != value)
                {
                    _menuBackColor = value;
                    BackColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The designer calls ShouldSerializeX to decide whether a colour is written into generated
        /// code, and it calls the matching ResetX from the property grid's reset command. Each pair
        /// below compares against, or restores, the same default as its field initializer.
        /// </summary>
        [Browsable(false)]
        public bool ShouldSerializeMenuBackColor()
        {
            return _menuBackColor != Color.White;
        }

        public void ResetMenuBackColor()
        {
            MenuBackColor = Color.White;
        }

        [DisplayName("菜单文字色")]
        [Category("菜单外观")]
        [Description("菜单项文字颜色。")]
        public Color MenuForeColor
        {
            get { return _menuForeColor; }
            set
            {
                if (_menuForeColor != value)
                {
                    _menuForeColor = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool ShouldSerializeMenuForeColor()
        {
            return _menuForeColor != Color.FromArgb(80, 80, 80);
        }

        public void ResetMenuForeColor()
        {
            MenuForeColor = Color.FromArgb(80, 80, 80);
        }

        [DisplayName("选中背景色")]
        [Category("菜单外观")]
        [Description("选中菜单项的背景色。")]
        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool ShouldSerializeSelectedColor()
        {
            return _selectedColor != Color.FromArgb(230, 247, 255);
        }

        public void ResetSelectedColor()
        {
            SelectedColor = Color.FromArgb(230, 247, 255);
        }

        [DisplayName("选中文字色")]
        [Category("菜单外观")]
        [Description("选中菜单项的文字颜色。")]
        public Color SelectedForeColor
        {
            get { return _selectedForeColor; }
            set
            {
                if (_selectedForeColor != value)
                {
                    _selectedForeColor = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool ShouldSerializeSelectedForeColor()
        {
            return _selectedForeColor != Color.FromArgb(24, 144, 255);
        }

        public void ResetSelectedForeColor()
        {
            SelectedForeColor = Color.FromArgb(24, 144, 255);
        }

        [DisplayName("悬停背景色")]
        [Category("菜单外观")]
        [Description("鼠标悬停时菜单项背景色。")]
        public Color HoverColor
        {
            get { return _hoverColor; }
            set
            {
                if (_hoverColor != value)
                {
                    _hoverColor = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool ShouldSerializeHoverColor()
        {
            return _hoverColor != Color.FromArgb(245, 245, 245);
        }

        public void ResetHoverColor()
        {
            HoverColor = Color.FromArgb(245, 245, 245);
        }

        [DisplayName("箭头颜色")]
        [Category("菜单外观")]
        [Description("展开/折叠箭头颜色。")]
        public Color ArrowColor
        {
            get { return _arrowColor; }
            set
            {
                if (_arrowColor != value)
                {
                    _arrowColor = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool ShouldSerializeArrowColor()
        {
            return _arrowColor != Color.FromArgb(150, 150, 150);
        }

        public void ResetArrowColor()
        {
            ArrowColor = Color.FromArgb(150, 150, 150);
        }

        [DisplayName("分隔线颜色")]
        [Category("菜单外观")]
        [Description("菜单与内容区之间的分隔线颜色。")]
        public Color SplitterColor
        {
            get { return _splitterColor; }
            set
            {
                if (_splitterColor != value)
                {
                    _splitterColor = value;
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool ShouldSerializeSplitterColor()
        {
            return _splitterColor != Color.FromArgb(235, 235, 235);
        }

        public void ResetSplitterColor()
        {
            SplitterColor = Color.FromArgb(235, 235, 235);
        }

        /// <summary>
        /// Read-only and hidden from the designer. Its bounds always follow MenuWidth and the
        /// control's size through LayoutChildren.
        /// </summary>
        [Category("内容区")]
        [Description("右侧内容面板。运行时由代码填充内容。")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SideMenuContentPanel ContentPanel
        {
            get { return _contentPanel; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SideMenuItem SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                if (!ReferenceEquals(_selectedNode, value))
                {
                    _selectedNode = value;
                    Invalidate();

                    // The page switches before subscribers see the event, so ActivePage already
                    // holds the new page inside the handler.
                    ShowPageForSelectedNode();

                    if (SelectedNodeChanged != null)
                        SelectedNodeChanged(this, new SelectedNodeChangedEventArgs(value));
                }
            }
        }

        [DisplayName("选中节点改变")]
        [Category("行为")]
        [Description("选中的菜单节点发生改变时触发。")]
        public event System.EventHandler<SelectedNodeChangedEventArgs> SelectedNodeChanged;

        /// <summary>
        /// A node is accepted only if it is found, by reference, somewhere in the current menu
        /// tree. Any other node is silently ignored. Null is allowed and clears the selection,
        /// which shows the first page if there is one.
        /// </summary>
        public void SelectNode(SideMenuItem node)
        {
            if (node != null && !IsDescendantOfMenu(node))
                return;
            SelectedNode = node;
        }

        private void LayoutChildren()
        {
            if (_contentPanel == null)
                return;
            // The panel starts at the menu's right edge and takes the remaining width, never less
            // than zero. Example: a width of 480 with a 160-pixel menu gives a panel 320 pixels
            // wide at x = 160.
            _contentPanel.Bounds = new Rectangle(_menuWidth, 0,
                Math.Max(0, Width - _menuWidth), Height);
            DbgLog(string.Format("LayoutChildren: panel.Bounds={0} this.Size={1} menuWidth={2}",
                _contentPanel.Bounds, Size, _menuWidth));
            // Adds the panel back if it is not among the control's children at that point.
            if (!Controls.Contains(_contentPanel))
                Controls.Add(_contentPanel);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Resizing changes both the space for the content panel and the view height that sets
            // the largest scroll offset.
            LayoutChildren();
            ClampScroll();
            Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Layout runs again once the window handle exists, using the real size it has then.
            base.OnHandleCreated(e);
            LayoutChildren();
            ClampScroll();
        }

        // ------------------------------------------------------------------
        // Collection event wiring (reentrancy-safe)
        // ------------------------------------------------------------------

        private void HookList(IBindingList list)
        {
            if (list == null) return;
            // Removing before adding ensures a list never gets the same handler twice, even though
            // RehookAll and OnChildStructureChanged may hook one list many times.
            list.ListChanged -= OnMenuListChanged;
            list.ListChanged += OnMenuListChanged;
            // The cast checks that this is a menu item list. If it is, the items it already holds
            // are hooked recursively, so the whole subtree gets handlers.
            var bl = list as BindingList<SideMenuItem>;
            if (bl != null)
            {
                foreach (var item in bl)
                    HookItem(item);
            }
        }

        private void UnhookList(IBindingList list)
        {
            if (list == null) return;
            list.ListChanged -= OnMenuListChanged;
            var bl = list as BindingList<SideMenuItem>;
            if (bl != null)
            {
                foreach (var item in bl)
                    UnhookItem(item);
            }
        }

        private void HookItem(SideMenuItem item)
        {
            if (item == null) return;
            item.PropertyChanged -= OnItemPropertyChanged;
            item.PropertyChanged += OnItemPropertyChanged;
            item.ChildrenChanged -= OnChildStructureChanged;
            item.ChildrenChanged += OnChildStructureChanged;
            // Recursing into Children hooks the item's child list and, through it, every
            // descendant.
            HookList(item.Children);
        }

        private void UnhookItem(SideMenuItem item)
        {
            if (item == null) return;
            item.PropertyChanged -= OnItemPropertyChanged;
            item.ChildrenChanged -= OnChildStructureChanged;
            UnhookList(item.Children);
        }

        private void OnMenuListChanged(object sender, ListChangedEventArgs e)
        {
            DbgLog(string.Format("OnMenuListChanged: type={0} suspend={1} propDesc={2}",
                e.ListChangedType, _suspendSync, e.PropertyDescriptor?.Name));
            // Item lists at every depth raise this event. Rehooking the whole tree is how items
            // just added to any list get their handlers, while removed items lose theirs because
            // they are no longer walked.
            if (!_suspendSync && sender is BindingList<SideMenuItem>)
                RehookAll();
            // These three steps run for every list change, even when the rehook is skipped.
            SyncPagesWithMenuItems();
            ClampScroll();
            this.Invalidate();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as SideMenuItem;
            DbgLog(string.Format("OnItemPropertyChanged: item='{0}' prop={1} children={2}",
                item?.Text, e.PropertyName, item?.Children.Count));
            // Expanding or collapsing an item adds or removes visible rows, so only that property
            // change forces the scroll to be clamped. Any property change can rename a leaf, so
            // page sync always runs.
            if (e.PropertyName == "IsExpanded")
                ClampScroll();
            SyncPagesWithMenuItems();
            Invalidate();
        }

        private void OnChildStructureChanged(object sender, EventArgs e)
        {
            var item = sender as SideMenuItem;
            DbgLog(string.Format("OnChildStructureChanged: item='{0}' children={1}",
                item?.Text, item?.Children.Count));
            // Rehooking just this item's subtree reaches children that were added to it.
            if (item != null)
                HookItem(item);
            SyncPagesWithMenuItems();
            ClampScroll();
            Invalidate();
        }

        internal void SyncPagesWithMenuItems()
        {
            if (_pages == null || _menuItems == null) return;

            // 只收集叶子节点(没有子项的菜单项)
            var leafTexts = new HashSet<string>(StringComparer.Ordinal);
            // Leaf texts go into a set, so two leaves with the same text share one page. A
            // parent's own text is never collected, so parents get no auto-created page.
            CollectLeafTexts(_menuItems, leafTexts);

            DbgLog(string.Format("SyncPagesWithMenuItems: 叶子节点={0} 个 ['{1}'] 已有Pages={2}",
                leafTexts.Count, string.Join("', '", leafTexts), _pages.Count));

            int created = 0;
            // The flag is saved and restored rather than cleared, so a call made while RehookAll
            // has already set it leaves it set.
            bool wasSuspended = _suspendSync;
            _suspendSync = true;
            try
            {
                foreach (var text in leafTexts)
                {
                    // Leaves with null or empty text get no page, which means a new unnamed item
                    // does not add a blank page.
                    if (string.IsNullOrEmpty(text))
                    {
                        DbgLog("  跳过空Text叶子节点");
                        continue;
                    }

                    // This is a linear search over the pages for each leaf. Pages are only ever
                    // added here and never removed, so a page stays after its menu item is renamed
                    // or deleted.
                    bool hasPage = false;
                    foreach (var page in _pages)
                    {
                        if (string.Equals(page.MenuKey, text, StringComparison.Ordinal))
                        {
                            hasPage = true;
                            break;
                        }
                    }

                    if (!hasPage)
                    {
                        var page = new SideMenuPage { MenuKey = text };
                        // Adding to Pages raises OnPagesListChanged, which hosts the new page in
                        // the content panel and runs ShowPage again.
                        _pages.Add(page);
                        created++;
                        DbgLog("  自动创建页面: MenuKey='" + text + "'");
                    }
                }
            }
            finally
            {
                _suspendSync = wasSuspended;
            }

            if (created > 0)
                DbgLog(string.Format("SyncPagesWithMenuItems: 新建 {0} 个页面, 总Pages={1}",
                    created, _pages.Count));
        }

        private void CollectLeafTexts(IList<SideMenuItem> items, HashSet<string> texts)
        {
            foreach (var item in items)
            {
                // An item with no children counts as a leaf, whatever its IsExpanded value. An
                // item with children only contributes the leaves below it.
                if (item.Children.Count == 0)
                    texts.Add(item.Text);
                else
                    CollectLeafTexts(item.Children, texts);
            }
        }

        /// <summary>
        /// The flag keeps any list event raised during rehooking from starting another rehook. The
        /// finally block makes sure it is cleared even if hooking throws.
        /// </summary>
        private void RehookAll()
        {
            _suspendSync = true;
            try
            {
                UnhookList(_menuItems);
                HookList(_menuItems);
            }
            finally
            {
                _suspendSync = false;
            }
        }

        // ------------------------------------------------------------------
        // Visible node flattening
        // ------------------------------------------------------------------

        private struct VisibleNode
        {
            /// <summary>
            /// The item shown on this row. Depth is its nesting level, where 0 is top level, and
            /// DrawItem multiplies it by Indent.
            /// </summary>
            public SideMenuItem Node;
            public int Depth;
        }

        /// <summary>
        /// Builds the rows in the order they appear on screen. The list is rebuilt on every paint,
        /// hit test and clamp, so it always matches the current tree and expansion state.
        /// </summary>
        private List<VisibleNode> BuildVisibleList()
        {
            var list = new List<VisibleNode>();
            BuildVisibleList(_menuItems, 0, list);
            return list;
        }

        private void BuildVisibleList(IList<SideMenuItem> source, int depth, List<VisibleNode> list)
        {
            foreach (var item in source)
            {
                list.Add(new VisibleNode { Node = item, Depth = depth });
                // Children are listed only when their parent is expanded. A collapsed branch
                // therefore hides all of its descendants, whatever their own IsExpanded values.
                if (item.IsExpanded && item.Children.Count > 0)
                    BuildVisibleList(item.Children, depth + 1, list);
            }
        }

        private void ClampScroll()
        {
            if (_menuItems == null) return;
            var list = BuildVisibleList();
            // Example: 5 visible rows of 34 pixels give 170. With a control height of 120 the view
            // is 86 pixels, so the largest offset is 84, and an offset of 100 is pulled back to
            // 84.
            _contentTotalHeight = list.Count * _itemHeight;
            int viewHeight = Height - CollapseHeaderHeight;
            int maxScroll = Math.Max(0, _contentTotalHeight - viewHeight);
            if (_scrollOffset > maxScroll)
                _scrollOffset = maxScroll;
            if (_scrollOffset < 0)
                _scrollOffset = 0;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.X > _menuWidth) return;
            int viewHeight = Height - CollapseHeaderHeight;
            int maxScroll = Math.Max(0, _contentTotalHeight - viewHeight);
            // Each wheel notch moves exactly one row whatever the delta size, and relies on the
            // total height computed by the last ClampScroll. Turning the wheel away from the user
            // (a positive delta) scrolls back towards the first row.
            int delta = e.Delta > 0 ? -_itemHeight : _itemHeight;
            int newOffset = _scrollOffset + delta;
            if (newOffset < 0) newOffset = 0;
            if (newOffset > maxScroll) newOffset = maxScroll;
            if (newOffset != _scrollOffset)
            {
                _scrollOffset = newOffset;
                Invalidate();
            }
        }

        // ------------------------------------------------------------------
        // Hit testing
        // ------------------------------------------------------------------

        private VisibleNode? HitTest(int x, int y)
        {
            // Points to the right of the menu, and points inside the header strip, are not rows.
            if (x < 0 || x > _menuWidth) return null;
            int innerY = y - CollapseHeaderHeight;
            if (innerY < 0) return null;

            var list = BuildVisibleList();
            // Example: y = 100 with a scroll of 34 and 34-pixel rows gives innerY = 66, and (66 +
            // 34) / 34 = 2, which is the third visible row. Points below the last row return null.
            int index = (innerY + _scrollOffset) / _itemHeight;
            if (index < 0 || index >= list.Count) return null;
            return list[index];
        }

        // ------------------------------------------------------------------
        // Painting
        // ------------------------------------------------------------------

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_menuItems == null) return;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // The menu background is filled over its full height before anything else, which gives
            // the rows and header their base colour.
            Rectangle menuBg = new Rectangle(0, 0, _menuWidth, Height);
            using (var br = new SolidBrush(_menuBackColor))
                g.FillRectangle(br, menuBg);

            // The clip keeps row backgrounds and text from spilling into the content area; the
            // splitter line is drawn after the paint's own clip is restored, on purpose.
            var oldClip = g.Clip;
            g.SetClip(menuBg);

            // The header is drawn inside the clip, before the rows.
            DrawCollapseHeader(g);

            int baseY = CollapseHeaderHeight;

            var list = BuildVisibleList();
            for (int i = 0; i < list.Count; i++)
            {
                // Example: with a scroll of 40 and 34-pixel rows, row 0 sits at y = -6 and row 1
                // at y = 28. Rows that end above the top are skipped, and the loop stops at the
                // first row that starts below the bottom.
                int y = baseY + i * _itemHeight - _scrollOffset;
                if (y + _itemHeight < 0) continue;
                if (y > Height) break;

                DrawItem(g, list[i], y);
            }

            // The clip saved earlier is put back and the saved region is then disposed.
            g.Clip = oldClip;
            oldClip.Dispose();

            // The splitter is drawn at x = MenuWidth, the same column where the content panel
            // starts.
            using (var pen = new Pen(_splitterColor, 1))
                g.DrawLine(pen, _menuWidth, 0, _menuWidth, Height);
        }

        private void DrawCollapseHeader(Graphics g)
        {
            // While the pointer is over the header, its background uses the hover colour and the
            // bars use the selected text colour.
            var headerRect = new Rectangle(0, 0, _menuWidth, CollapseHeaderHeight);

            bool hover = _collapseHeaderHover;

            if (hover)
            {
                using (var br = new SolidBrush(_hoverColor))
                    g.FillRectangle(br, headerRect);
            }

            // Draw hamburger icon (3 horizontal bars)
            float barWidth = 14;
            float barHeight = 2;
            float gap = 4;
            // When collapsed, the bars are centred: (48 - 14) / 2 = 17. When expanded they sit
            // near the right edge: with a 160-pixel menu, 160 - 14 - 8 = 138.
            float barX = _menuCollapsed
                ? (_menuWidth - barWidth) / 2
                : _menuWidth - barWidth - 8;
            // barY is the header's vertical centre, 17. The three 2-pixel bars are drawn at y =
            // 12, 16 and 20, four pixels apart.
            float barY = CollapseHeaderHeight / 2f;

            using (var br = new SolidBrush(hover ? _selectedForeColor : _menuForeColor))
            {
                g.FillRectangle(br, barX, barY - gap - barHeight / 2, barWidth, barHeight);
                g.FillRectangle(br, barX, barY - barHeight / 2, barWidth, barHeight);
                g.FillRectangle(br, barX, barY + gap - barHeight / 2, barWidth, barHeight);
            }

            // Bottom divider
            using (var pen = new Pen(_splitterColor, 1))
                g.DrawLine(pen, 0, CollapseHeaderHeight, _menuWidth, CollapseHeaderHeight);
        }

        private void DrawItem(Graphics g, VisibleNode vn, int y)
        {
            SideMenuItem node = vn.Node;
            // The row spans the full menu width, so the selected and hover fills cover the
            // indentation as well.
            Rectangle rowRect = new Rectangle(0, y, _menuWidth, _itemHeight);
            bool isSelected = ReferenceEquals(node, _selectedNode);
            // Hover is not shown on the selected row, so the selected colour always wins.
            bool isHover = ReferenceEquals(node, _hoverNode) && !isSelected;
            bool hasChildren = node.Children.Count > 0;

            Color bg;
            if (isSelected)
                bg = _selectedColor;
            else if (isHover)
                bg = _hoverColor;
            else
                bg = Color.Transparent;

            // Rows that are neither selected nor hovered get no fill, and the menu background
            // shows through.
            if (bg != Color.Transparent)
            {
                using (var br = new SolidBrush(bg))
                    g.FillRectangle(br, rowRect);
            }

            // The selected row also gets a 3-pixel accent bar at its left edge, in the selected
            // text colour.
            if (isSelected)
            {
                using (var br = new SolidBrush(_selectedForeColor))
                    g.FillRectangle(br, 0, y, 3, _itemHeight);
            }

            // Collapse mode: show only centered icon, skip text/arrow
            if (_menuCollapsed)
            {
                // In icon-only mode the row shows just its icon, centred, and no text or arrow. At
                // depth 1 the icon is not indented.
                DrawItemIcon(g, node, rowRect, isSelected);
                return;
            }

            // Example: at depth 1 with an indent of 18 the icon starts at x = 22. With an 18-pixel
            // icon the text then starts at 22 + 18 + 6 = 46.
            int iconX = _indent * vn.Depth + 4;
            int textLeft = iconX;

            // The ref argument returns where the text begins. That is after the icon, or just
            // after the indent when icons are turned off.
            DrawItemIconAt(g, node, iconX, y, ref textLeft);

            // Rows with children keep 20 pixels free on the right for the arrow. Example: with a
            // 160-pixel menu the text is cut off at x = 140 and ends in an ellipsis when it is too
            // long.
            int arrowReserved = hasChildren ? 20 : 4;
            int textRight = _menuWidth - arrowReserved;
            Color textColor = isSelected ? _selectedForeColor : _menuForeColor;

            if (!string.IsNullOrEmpty(node.Text))
            {
                Rectangle textRect = new Rectangle(textLeft, y, Math.Max(0, textRight - textLeft), _itemHeight);
                using (StringFormat fmt = new StringFormat
                {
                    LineAlignment = StringAlignment.Center,
                    Alignment = StringAlignment.Near,
                    FormatFlags = StringFormatFlags.NoWrap,
                    Trimming = StringTrimming.EllipsisCharacter
                })
                using (var br = new SolidBrush(textColor))
                    g.DrawString(node.Text, this.Font, br, textRect, fmt);
            }

            if (hasChildren)
            {
                // With a 160-pixel menu the arrow box covers x = 140 to 156. OnMouseDown uses the
                // same span as its toggle area.
                Rectangle arrowRect = new Rectangle(_menuWidth - ArrowBox - 4, y, ArrowBox, _itemHeight);
                DrawArrow(g, arrowRect, node.IsExpanded,
                    isSelected ? _selectedForeColor : _arrowColor);
            }
        }

        private void DrawItemIcon(Graphics g, SideMenuItem node, Rectangle rowRect, bool isSelected)
        {
            if (!_showIcons || _iconSize <= 0) return;
            // Centres the icon in the row. With a 48-pixel menu and an 18-pixel icon, the icon is
            // placed at x = 15.
            int iconX = rowRect.X + (rowRect.Width - _iconSize) / 2;
            int iconY = rowRect.Y + (rowRect.Height - _iconSize) / 2;
            var iconRect = new Rectangle(iconX, iconY, _iconSize, _iconSize);
            var color = isSelected ? _selectedForeColor : _menuForeColor;
            if (node.Icon != null)
                DrawIcon(g, node.Icon, iconRect);
            else
                DrawDefaultIcon(g, node.Text, iconRect, color);
        }

        private void DrawItemIconAt(Graphics g, SideMenuItem node, int x, int y, ref int textLeft)
        {
            // When icons are hidden, no space is kept for one, and the text starts 6 pixels after
            // the indent.
            if (!_showIcons || _iconSize <= 0)
            {
                textLeft = x + TextLeftGap;
                return;
            }

            int iconY = y + (_itemHeight - _iconSize) / 2;
            var iconRect = new Rectangle(x, iconY, _iconSize, _iconSize);
            var color = ReferenceEquals(node, _selectedNode) ? _selectedForeColor : _menuForeColor;

            if (node.Icon != null)
                DrawIcon(g, node.Icon, iconRect);
            else
                DrawDefaultIcon(g, node.Text, iconRect, color);

            // Text begins 6 pixels to the right of the icon's right edge.
            textLeft = iconRect.Right + TextLeftGap;
        }

        private void DrawDefaultIcon(Graphics g, string text, Rectangle rect, Color color)
        {
            // Null text is handled as empty, and empty text falls through to the plain dot drawn
            // in the last branch.
            string t = text ?? "";
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float cx = rect.X + rect.Width / 2f;
            float cy = rect.Y + rect.Height / 2f;
            // The glyph radius is 70% of half the icon size. An 18-pixel icon gives r = 6.3.
            float r = rect.Width / 2f * 0.7f;

            using (var pen = new Pen(color, 1.6f))
            using (var br = new SolidBrush(color))
            {
                // The glyph is picked by ordinal substring matches on the text, checked in order,
                // so the first branch that matches wins. In order, the shapes are an outline
                // house, a head and shoulders, a filled shield-like hexagon, a ring with eight
                // spokes, a bold question mark, and a filled dot.
                if (t.IndexOf("首页") >= 0 || t.IndexOf("主页") >= 0)
                {
                    g.DrawLine(pen, cx - r, cy + r * 0.3f, cx - r, cy);
                    g.DrawLine(pen, cx - r, cy, cx, cy - r);
                    g.DrawLine(pen, cx, cy - r, cx + r, cy);
                    g.DrawLine(pen, cx + r, cy, cx + r, cy + r * 0.3f);
                    g.DrawLine(pen, cx - r, cy + r * 0.3f, cx + r, cy + r * 0.3f);
                }
                else if (t.IndexOf("用户") >= 0)
                {
                    g.DrawEllipse(pen, cx - r * 0.4f, cy - r * 0.7f, r * 0.8f, r * 0.8f);
                    g.DrawArc(pen, cx - r * 0.75f, cy - r * 0.1f, r * 1.5f, r * 1.4f, 180, 180);
                }
                else if (t.IndexOf("权限") >= 0 || t.IndexOf("角色") >= 0)
                {
                    var pts = new PointF[]
                    {
                        new PointF(cx, cy - r),
                        new PointF(cx + r * 0.8f, cy - r * 0.3f),
                        new PointF(cx + r * 0.8f, cy + r * 0.4f),
                        new PointF(cx, cy + r),
                        new PointF(cx - r * 0.8f, cy + r * 0.4f),
                        new PointF(cx - r * 0.8f, cy - r * 0.3f)
                    };
                    g.FillPolygon(br, pts);
                }
                else if (t.IndexOf("系统") >= 0 || t.IndexOf("设置") >= 0)
                {
                    g.DrawEllipse(pen, cx - r * 0.35f, cy - r * 0.35f, r * 0.7f, r * 0.7f);
                    for (int i = 0; i < 8; i++)
                    {
                        float a = i * (float)(Math.PI / 4);
                        float x1 = cx + (float)Math.Cos(a) * r * 0.45f;
                        float y1 = cy + (float)Math.Sin(a) * r * 0.45f;
                        float x2 = cx + (float)Math.Cos(a) * r * 0.9f;
                        float y2 = cy + (float)Math.Sin(a) * r * 0.9f;
                        g.DrawLine(pen, x1, y1, x2, y2);
                    }
                }
                else if (t.IndexOf("关于") >= 0 || t.IndexOf("帮助") >= 0)
                {
                    using (var fmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    using (var f = new Font(this.Font.FontFamily, this.Font.Size, FontStyle.Bold))
                        g.DrawString("?", f, br, rect, fmt);
                }
                else
                {
                    g.FillEllipse(br, cx - r * 0.35f, cy - r * 0.35f, r * 0.7f, r * 0.7f);
                }
            }
        }

        private void DrawArrow(Graphics g, Rectangle rect, bool expanded, Color color)
        {
            float cx = rect.X + rect.Width / 2f;
            float cy = rect.Y + rect.Height / 2f;
            PointF[] pts;
            // An expanded parent gets a triangle pointing down, and a collapsed one gets a
            // triangle pointing right, both centred in the arrow box.
            if (expanded)
            {
                pts = new[] { new PointF(cx - 4, cy - 2), new PointF(cx + 4, cy - 2), new PointF(cx, cy + 4) };
            }
            else
            {
                pts = new[] { new PointF(cx - 2, cy - 4), new PointF(cx - 2, cy + 4), new PointF(cx + 4, cy) };
            }
            using (var br = new SolidBrush(color))
                g.FillPolygon(br, pts);
        }

        private void DrawIcon(Graphics g, Image icon, Rectangle rect)
        {
            try
            {
                // Bicubic interpolation smooths images scaled to the icon size. Any exception
                // thrown while drawing is swallowed, so the icon slot stays empty and the rest of
                // the row still paints.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(icon, rect);
            }
            catch
            {
                // Ignore drawing errors for invalid images
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Once the pointer moves into the content area, hover state is cleared and the default
            // cursor comes back. The menu's right edge, x = MenuWidth, still counts as inside the
            // menu.
            if (e.X > _menuWidth)
            {
                if (_hoverNode != null)
                {
                    _hoverNode = null;
                    Invalidate();
                }
                if (_collapseHeaderHover)
                {
                    _collapseHeaderHover = false;
                    Invalidate();
                }
                Cursor = Cursors.Default;
                return;
            }

            // Over the header strip, only the header shows hover. The row hover is cleared without
            // a repaint of its own, and the hand cursor indicates that the header can be clicked.
            bool headerHover = false;
            if (e.Y < CollapseHeaderHeight)
            {
                headerHover = true;
                if (_hoverNode != null)
                    _hoverNode = null;
                if (headerHover != _collapseHeaderHover)
                {
                    _collapseHeaderHover = headerHover;
                    Invalidate();
                }
                Cursor = Cursors.Hand;
                return;
            }

            if (headerHover != _collapseHeaderHover)
            {
                _collapseHeaderHover = headerHover;
                Invalidate();
            }

            // Below the header, the row under the pointer is found with the same hit test that
            // clicks use, and the display is repainted only when the hovered row changes.
            var hit = HitTest(e.X, e.Y);
            var hover = hit.HasValue ? hit.Value.Node : null;
            if (!ReferenceEquals(hover, _hoverNode))
            {
                _hoverNode = hover;
                Invalidate();
            }
            Cursor = hover != null ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the control clears both kinds of hover, and the control is repainted.
            if (_hoverNode != null)
            {
                _hoverNode = null;
            }
            if (_collapseHeaderHover)
            {
                _collapseHeaderHover = false;
            }
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            DbgLog(string.Format("OnMouseDown enter: e.X={0} e.Y={1} MenuWidth={2} DesignMode={3} Site={4}",
                e.X, e.Y, _menuWidth, DesignMode, Site != null));
            base.OnMouseDown(e);
            // Clicks in the content area are left to the content panel and its pages.
            if (e.X > _menuWidth)
            {
                DbgLog("OnMouseDown exit: x>menuWidth");
                return;
            }

            // Collapse button click
            if (e.Y < CollapseHeaderHeight)
            {
                DbgLog("OnMouseDown: 点击折叠按钮条");
                Focus();
                // A click on the header flips between the collapsed and expanded states. The
                // setter moves the width and re-lays out the content panel.
                MenuCollapsed = !MenuCollapsed;
                SelectSelfInDesigner();
                return;
            }

            // In collapsed mode: click toggles back to expanded
            if (_menuCollapsed)
            {
                DbgLog("OnMouseDown: 折叠模式点击,恢复展开");
                Focus();
                // The panel goes into the designer selection before the node changes, so the
                // designer can then select the page the new node shows.
                SelectSelfInDesigner();
                // The hit test runs while the menu is still 48 pixels wide. A click on a row
                // selects that row and then expands the menu, and a click below the last row only
                // expands it.
                var hit = HitTest(e.X, e.Y);
                if (hit.HasValue)
                    SelectedNode = hit.Value.Node;
                MenuCollapsed = false;
                return;
            }

            var hit2 = HitTest(e.X, e.Y);
            if (!hit2.HasValue)
            {
                DbgLog("OnMouseDown exit: no hit");
                return;
            }

            Focus();

            var node = hit2.Value.Node;
            DbgLog(string.Format("OnMouseDown hit node: {0} children={1}",
                node.Text, node.Children.Count));
            int arrowX = _menuWidth - ArrowBox - 4;
            // A click on a parent inside the arrow box only toggles IsExpanded. A click anywhere
            // else on the row, or on a leaf, selects it.
            if (node.Children.Count > 0 && e.X >= arrowX && e.X <= arrowX + ArrowBox)
            {
                // Changing IsExpanded raises PropertyChanged on the item, which
                // OnItemPropertyChanged handles by clamping the scroll and repainting.
                node.IsExpanded = !node.IsExpanded;
                DbgLog(string.Format("OnMouseDown arrow toggle: {0} → IsExpanded={1}",
                    node.Text, node.IsExpanded));
            }
            else
            {
                // As above: the designer's selection ends on the page the new node shows.
                SelectSelfInDesigner();
                SelectedNode = node;
                DbgLog("OnMouseDown selected: " + node.Text);
            }
        }

        internal static void DbgLog(string msg)
        {
            // Each message is appended as a timestamped line, with the managed thread id, to a
            // file in the application's base directory. Any exception from the write is swallowed,
            // so a failed write does not interrupt the caller.
            try
            {
                string path = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory, "SideMenuPanel.debug.log");
                System.IO.File.AppendAllText(path,
                    string.Format("{0:HH:mm:ss.fff} [{1}] {2}{3}",
                        DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId,
                        msg, Environment.NewLine));
            }
            catch { }
        }

        private void SelectSelfInDesigner()
        {
            try
            {
                // Outside a designer the control normally has no Site, so this lookup yields null
                // and the call does nothing.
                var sel = Site?.GetService(typeof(ISelectionService)) as ISelectionService;
                if (sel != null)
                    sel.SetSelectedComponents(new[] { this });
            }
            catch { }
        }

        private void SelectFirstNode()
        {
            // Assigns the field directly, which raises no event and shows no page. An empty menu
            // leaves the selection null.
            if (_menuItems.Count > 0)
                _selectedNode = _menuItems[0];
        }

        private bool IsDescendantOfMenu(SideMenuItem node)
        {
            // A depth-first search by reference over the whole tree. Two items with the same text
            // are still told apart.
            foreach (var item in _menuItems)
            {
                if (ReferenceEquals(item, node))
                    return true;
                if (IsAncestor(item, node))
                    return true;
            }
            return false;
        }

        private bool IsAncestor(SideMenuItem parent, SideMenuItem target)
        {
            // Recurses into each child's children, so a match at any depth is found.
            foreach (var child in parent.Children)
            {
                if (ReferenceEquals(child, target))
                    return true;
                if (IsAncestor(child, target))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each Add raises ListChanged on the hooked list. Adding the children to the parent before
        /// the parent goes into _menuItems means the parent arrives already holding both children.
        /// </summary>
        private void AddDefaultSampleItems()
        {
            var home = new SideMenuItem { Text = "首页" };
            var system = new SideMenuItem { Text = "系统设置", IsExpanded = true };
            system.Children.Add(new SideMenuItem { Text = "用户管理" });
            system.Children.Add(new SideMenuItem { Text = "权限配置" });
            var about = new SideMenuItem { Text = "关于" };
            _menuItems.Add(home);
            _menuItems.Add(system);
            _menuItems.Add(about);
        }

        // ------------------------------------------------------------------
        // Page management
        // ------------------------------------------------------------------

        private void HookPages(IBindingList list)
        {
            if (list == null) return;
            // Any change to the pages list re-hosts pages and picks the visible page again.
            list.ListChanged += OnPagesListChanged;
        }

        private void UnhookPages(IBindingList list)
        {
            if (list == null) return;
            list.ListChanged -= OnPagesListChanged;
        }

        private void OnPagesListChanged(object sender, ListChangedEventArgs e)
        {
            // Hosting comes first, so a page that was just added is already a child of the content
            // panel when ShowPage changes its visibility.
            EnsureAllPagesHosted();
            ShowPageForSelectedNode();
        }

        private void EnsureAllPagesHosted()
        {
            if (_contentPanel == null || _pages == null) return;
            foreach (var page in _pages)
            {
                // Each page is added to the content panel only once and is docked to fill it.
                // Pages are never taken out of the panel here.
                if (!_contentPanel.Controls.Contains(page))
                {
                    page.Dock = DockStyle.Fill;
                    _contentPanel.Controls.Add(page);
                }
            }
        }

        private void ShowPageForSelectedNode()
        {
            // The selected node's Text is the lookup key. With no selection the key is null, and
            // ShowPage falls back to the first page.
            ShowPage(_selectedNode?.Text);
        }

        public void ShowPage(string key)
        {
            if (_pages == null || _contentPanel == null) return;

            SideMenuPage target = null;
            // The first page whose MenuKey equals the key wins, compared ordinally. Later pages
            // with the same key are never shown.
            if (key != null)
            {
                foreach (var p in _pages)
                {
                    if (string.Equals(p.MenuKey, key, StringComparison.Ordinal))
                    {
                        target = p;
                        break;
                    }
                }
            }

            // 没有匹配页: 若此时无页可显示, 回退到第一个(用户可能只是没建页面)
            if (target == null && key == null && _pages.Count > 0)
                target = _pages[0];

            // key 非 null 且找不到对应页时: 保持当前页不变(避免空白)
            if (target == null && key != null && _activePage != null && _pages.Contains(_activePage))
                target = _activePage;

            // A page removed from Pages is no longer shown once it stops being the target.
            if (_activePage != null && !ReferenceEquals(_activePage, target))
                _activePage.Visible = false;
            // Cases: a matching key shows that page. A null key shows the first page. A key with
            // no match keeps the current page if it is still in Pages, and otherwise shows
            // nothing.
            _activePage = target;

            // Hosting runs before the visibility loop so that every page in the loop is already a
            // child of the content panel.
            EnsureAllPagesHosted();

            // Show/hide by control visibility
            foreach (var page in _pages)
                page.Visible = ReferenceEquals(page, target);

            // Bringing the target to the front makes it the top page among the panel's docked
            // pages.
            if (target != null)
                target.BringToFront();

            DbgLog(string.Format("ShowPage: key='{0}' match={1} activePage={2} pagesCount={3} contentPanelChildren={4}",
                key, target != null ? target.MenuKey : "NULL",
                _activePage?.MenuKey ?? "NULL", _pages.Count,
                _contentPanel.Controls.Count));
        }

        /// <summary>
        /// Hides ForeColor from the property grid. It reads and writes the base value unchanged,
        /// and menu text uses MenuForeColor.
        /// </summary>
        [Browsable(false)]
        public new Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }
    }
}
