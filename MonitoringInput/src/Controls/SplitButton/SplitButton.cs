using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Controls.SplitButton
{
    /// <summary>
    /// Represents a control similar to the ToolStripSplitButton in Windows Forms.
    /// </summary>
    [TemplatePart(Name = SplitElementName, Type = typeof(UIElement))]
    public class SplitButton : Button, IDisposable
    {
        /// <summary>
        /// The name of the SplitElement template part.
        /// </summary>
        private const string SplitElementName = "SplitElement";

        /// <summary>
        /// A reference to the split element template part.
        /// </summary>
        private UIElement _splitElement;

        /// <summary>
        /// A reference to the context menu.
        /// </summary>
        private System.Windows.Controls.ContextMenu _contextMenu;

        /// <summary>
        /// A reference to the context menu's logical root.
        /// </summary>
        private DependencyObject _logicalChild;

        /// <summary>
        /// The initial offset of the context menu.
        /// </summary>
        private System.Windows.Point _contextMenuInitialOffset;

        /// <summary>
        /// Gets or sets the DropDownItemsSource dependency property.
        /// </summary>
        /// <value>The DropDownItemsSource property.</value>
        public static readonly DependencyProperty DropDownItemsSourceProperty = DependencyProperty.Register("DropDownItemsSource", typeof(ObservableCollection<Control>), typeof(SplitButton), new PropertyMetadata((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
        {
            // Routes values set by SetValue, bindings or styles into the CLR setter so the menu
            // copy is rebuilt. The SetValue there gets an equal value, so it does not call back
            // here again.
            var sender = s as SplitButton;
            var oldSource = e.OldValue as ObservableCollection<Control>;
            if (oldSource != null)
                oldSource.CollectionChanged -= sender.DropDownItemsSource_CollectionChanged;
            sender.DropDownItemsSource = e.NewValue as ObservableCollection<Control>;
        }));

        /// <summary>
        /// A copy of the DropDownItemsSource items, which OpenButtonMenu checks. It is cleared and
        /// refilled on every change of the source.
        /// </summary>
        private ObservableCollection<object> _buttonMenuItemsSource = new ObservableCollection<object>();

        /// <summary>
        /// Exposed as Collection&lt;object&gt;, but the instance is still observable, so a bound
        /// menu sees each rebuild.
        /// </summary>
        public Collection<object> ButtonMenuItemsSource
        {
            get
            {
                return _buttonMenuItemsSource;
            }
        }

        public ObservableCollection<Control> DropDownItemsSource
        {
            get
            {
                return (ObservableCollection<Control>)GetValue(DropDownItemsSourceProperty);
            }
            set
            {
                // Detach before SetValue so the outgoing collection no longer rebuilds the menu
                // copy.
                if (DropDownItemsSource != null)
                    DropDownItemsSource.CollectionChanged -= DropDownItemsSource_CollectionChanged;
                
                SetValue(DropDownItemsSourceProperty, value);
                
                if (DropDownItemsSource != null)
                {
                    // Fill the copy before subscribing. A null value leaves the previous copy in
                    // place.
                    setMenuItems();
                    DropDownItemsSource.CollectionChanged -= DropDownItemsSource_CollectionChanged;
                    DropDownItemsSource.CollectionChanged += DropDownItemsSource_CollectionChanged;
                }
            }
        }

        private void DropDownItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            setMenuItems();
        }

        private void setMenuItems()
        {
            // Rebuilds in full rather than applying the change arguments, so after any add, remove
            // or move the copy matches the source order.
            _buttonMenuItemsSource.Clear();

            foreach (var item in DropDownItemsSource)
                _buttonMenuItemsSource.Add(item);
        }        

        #region IsMouseOverSplitElement (property)

        /// <summary>
        /// Gets a value indicating whether the mouse is currently over the split element.
        /// </summary>
        /// <value>
        /// <c>true</c> if the mouse is currently over the split element; otherwise, <c>false</c>.
        /// </value>
        protected bool IsMouseOverSplitElement { get; private set; }

        #endregion IsMouseOverSplitElement (property)


        protected bool _isShowMenuOnClickContent = false;

        /// <summary>
        /// When true, a click on the main area opens the menu instead of raising Click.
        /// </summary>
        public bool IsShowMenuOnClickContent
        {
            get
            {
                return _isShowMenuOnClickContent;
            }
            set
            {
                _isShowMenuOnClickContent = value;
            }
        }


        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitButton"/> class.
        /// </summary>
        public SplitButton()
        {
            DefaultStyleKey = typeof(SplitButton);
        }

        #endregion constructors


        #region methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Disable the split element.
            if (null != _splitElement)
            {
                // OnApplyTemplate can run more than once. The previous template's handlers and
                // logical child are dropped first so they do not pile up on stale parts.
                _splitElement.MouseEnter -= SplitElement_MouseEnter;
                _splitElement.MouseLeave -= SplitElement_MouseLeave;

                _splitElement = null;
            }

            // Disable the context menu (if any).
            if (null != _contextMenu)
            {
                _contextMenu.Opened -= ContextMenu_Opened;
                _contextMenu.Closed -= ContextMenu_Closed;
                _contextMenu = null;
            }

            // Remove the logical child (if any).
            if (null != _logicalChild)
            {
                // Keeps the old menu's root from staying a logical child of this button.
                RemoveLogicalChild(_logicalChild);
                _logicalChild = null;
            }

            base.OnApplyTemplate();

            // Retrieve the split element.
            _splitElement = GetTemplateChild(SplitElementName) as UIElement;
            if (null != _splitElement)
            {
                _splitElement.MouseEnter += SplitElement_MouseEnter;
                _splitElement.MouseLeave += SplitElement_MouseLeave;

                // Try to retrieve the documented context menu (i.e. attached to the split element).
                _contextMenu = ContextMenuService.GetContextMenu(_splitElement);
                if (null != _contextMenu)
                {
                    // Make sure the context menu's logical root is instantiated so we can call AddLogicalChild and RemoveLogicalChild properly
                    _contextMenu.IsOpen = true;
                    // Walk up to the outermost logical parent. That root, not the menu itself,
                    // becomes this button's logical child, so the menu joins this button's logical
                    // tree.
                    DependencyObject rootLogical = _contextMenu;
                    do
                    {
                        _logicalChild = rootLogical;
                        rootLogical = LogicalTreeHelper.GetParent(rootLogical);
                    }
                    while (null != rootLogical);
                    // The menu was opened only to create its root, so it is closed again before
                    // anything else runs.
                    _contextMenu.IsOpen = false;
                    AddLogicalChild(_logicalChild);

                    // React to the context menu being opened (to position it properly)
                    _contextMenu.Opened += ContextMenu_Opened;
                    _contextMenu.Closed += ContextMenu_Closed;
                }
            }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click"/> event occurs.
        /// </summary>
        protected override void OnClick()
        {
            // A click on the split part always opens the menu, whatever IsShowMenuOnClickContent
            // says.
            if (IsMouseOverSplitElement)
            {
                OpenButtonMenu();
            }
            else
            {
                if (IsShowMenuOnClickContent)
                    OpenButtonMenu();
                else
                    base.OnClick();
            }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.KeyDown" /> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (null == e)
            {
                throw new ArgumentNullException("e");
            }

            // Up and Down open the menu and are not passed to the base. Other keys, including
            // Enter and Space, keep the base handling.
            if (Key.Down == e.Key || Key.Up == e.Key)
            {
                // Opening the menu in an event handler of the base class interferes with its internal bookeeping 

                Dispatcher.BeginInvoke(new Action(() => OpenButtonMenu()));
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Opens the context menu.
        /// </summary>
        protected void OpenButtonMenu()
        {
            // With no items, or no context menu in the template, this does nothing.
            if(0 < _buttonMenuItemsSource.Count && _contextMenu != null)
            {
                // Offsets are reset before opening. ContextMenu_Opened then sets them from the
                // button's position.
                _contextMenu.HorizontalOffset = 0;
                _contextMenu.VerticalOffset = 0;
                _contextMenu.IsOpen = true;
            }            
        }

        /// <summary>
        /// Handles the MouseEnter event of the SplitElement control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void SplitElement_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOverSplitElement = true;
        }

        /// <summary>
        /// Handles the MouseLeave event of the SplitElement control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void SplitElement_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOverSplitElement = false;
        }

        /// <summary>
        /// Handles the Opened event of the ContextMenu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Calculate the context menu's initial offset using transforms
            _contextMenuInitialOffset = TranslatePoint(new Point(0, ActualHeight), _contextMenu);

            // Update the context menu's offsets
            UpdateContextMenuOffsets();

            // React to layout changes
            LayoutUpdated += SplitButton_LayoutUpdated;
        }

        /// <summary>
        /// Handles the Closed event of the ContextMenu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Stop reacting to layout changes
            LayoutUpdated -= SplitButton_LayoutUpdated;

            // Restore focus to the split button.
            Focus();
        }

        /// <summary>
        /// Handles the LayoutUpdated event of the SplitButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SplitButton_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires for layout passes anywhere, so the stored offset is reapplied
            // often while the menu is open. ContextMenu_Closed detaches this handler.
            UpdateContextMenuOffsets();
        }

        /// <summary>
        /// Updates the context menu offsets.
        /// </summary>
        private void UpdateContextMenuOffsets()
        {
            // Subtracting the origin leaves the offset unchanged: a stored point of (-10, 24)
            // gives HorizontalOffset -10 and VerticalOffset 24. The point is computed once on
            // open; layout updates only reapply it.
            Point zero = new Point();

            Point offset = _contextMenuInitialOffset;
            _contextMenu.HorizontalOffset = offset.X - zero.X;
            _contextMenu.VerticalOffset = offset.Y - zero.Y;
            // In RightToLeft the horizontal sign is flipped, so -10 becomes 10.
            if (FlowDirection.RightToLeft == FlowDirection)
            {
                // WPF gives the context menu a negative horizontal offset in RightToLeft mode...

                _contextMenu.HorizontalOffset *= -1;
            }
        }

        /// <summary>
        /// Only detaches the collection handler. Template handlers and the logical child stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            if (DropDownItemsSource != null)
                DropDownItemsSource.CollectionChanged -= DropDownItemsSource_CollectionChanged;
        }

        #endregion methods
    }
}
