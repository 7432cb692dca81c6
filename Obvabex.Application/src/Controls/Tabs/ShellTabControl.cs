using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Obvabex.Application.Controls.Tabs.Utilities;

namespace Obvabex.Application.Controls.Tabs;

/// <summary>
/// A tab strip that keeps one content presenter per tab (so a tab's views survive switching tabs),
/// lets the owner restyle each tab container, and reports a tab dragged outside its window.
/// The template must hold a panel named PART_ItemsHolder for the kept presenters.
/// </summary>
public class ShellTabControl : TabControl
{
    #region Native

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    #endregion

    #region Fields

    public static readonly RoutedEvent TabDraggedOutsideBondsEvent = EventManager.RegisterRoutedEvent(
        nameof(TabDraggedOutsideBonds), RoutingStrategy.Bubble, typeof(TabDragEventHandler), typeof(ShellTabControl));

    private Panel _itemsHolder;
    private TabItem _draggedTabItem;
    private Point _dragStartPoint;

    #endregion

    #region Events

    /// <summary>
    /// Raised while a tab is dragged and the cursor leaves the window bounds.
    /// </summary>
    public event TabDragEventHandler TabDraggedOutsideBonds
    {
        add => AddHandler(TabDraggedOutsideBondsEvent, value);
        remove => RemoveHandler(TabDraggedOutsideBondsEvent, value);
    }

    /// <summary>
    /// Raised after a tab container has been prepared for its item.
    /// </summary>
    public event ContainerOverrideEventHandler ContainerItemPreparedForOverride;

    /// <summary>
    /// Raised before the kept presenter of a removed tab is dropped.
    /// </summary>
    public event RemovingPresenterEventHandler RemovingPresenter;

    #endregion

    public ShellTabControl()
    {
        // Content is shown by the kept presenters, not by the template's single presenter.
        Loaded += (_, _) => UpdateSelectedItem();
    }

    #region Overrides

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _itemsHolder = GetTemplateChild("PART_ItemsHolder") as Panel;
        UpdateSelectedItem();
    }

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);

        if (element is TabItem tabItem)
        {
            ContainerItemPreparedForOverride?.Invoke(this, new ContainerOverrideEventArgs(item, tabItem));
        }
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnItemsChanged(e);

        if (_itemsHolder == null)
        {
            return;
        }

        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            foreach (var presenter in _itemsHolder.Children.OfType<ContentPresenter>().ToList())
            {
                RemovePresenter(presenter);
            }
        }
        else if (e.OldItems != null)
        {
            foreach (var item in e.OldItems)
            {
                var presenter = FindPresenter(item);
                if (presenter != null)
                {
                    RemovePresenter(presenter);
                }
            }
        }

        UpdateSelectedItem();
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        UpdateSelectedItem();
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);

        _draggedTabItem = ItemsControl.ContainerFromElement(this, e.OriginalSource as DependencyObject) as TabItem;
        _dragStartPoint = e.GetPosition(this);
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        base.OnPreviewMouseMove(e);

        if (_draggedTabItem == null || e.LeftButton != MouseButtonState.Pressed)
        {
            EndDrag();
            return;
        }

        var position = e.GetPosition(this);
        if (!IsMouseCaptured
            && (Math.Abs(position.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(position.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
        {
            // Captured so that moves outside the window still arrive here.
            CaptureMouse();
        }

        if (IsMouseCaptured && IsCursorOutsideWindow(out var cursor))
        {
            var tabItem = _draggedTabItem;
            var item = ItemContainerGenerator.ItemFromContainer(tabItem);
            EndDrag();

            if (item != DependencyProperty.UnsetValue)
            {
                RaiseEvent(new TabDragEventArgs(TabDraggedOutsideBondsEvent, this, item, cursor, Mouse.GetPosition(tabItem)));
            }
        }
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);
        EndDrag();
    }

    #endregion

    #region Helpers

    private void EndDrag()
    {
        _draggedTabItem = null;
        if (IsMouseCaptured)
        {
            ReleaseMouseCapture();
        }
    }

    private bool IsCursorOutsideWindow(out Point cursor)
    {
        cursor = new Point();
        var window = Window.GetWindow(this);
        if (window == null || !GetCursorPos(out var point))
        {
            return false;
        }

        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero || !GetWindowRect(handle, out var rect))
        {
            return false;
        }

        // GetCursorPos gives device pixels; the position handed on is compared with window bounds
        // in device-independent units, so it is converted here, once.
        cursor = PresentationSource.FromVisual(window).CompositionTarget.TransformFromDevice.Transform(new Point(point.X, point.Y));

        return point.X < rect.Left || point.X > rect.Right || point.Y < rect.Top || point.Y > rect.Bottom;
    }

    /// <summary>
    /// Creates the presenter of the selected tab if needed and shows only that one.
    /// </summary>
    private void UpdateSelectedItem()
    {
        if (_itemsHolder == null)
        {
            return;
        }

        var selectedItem = SelectedItem;
        if (selectedItem != null && FindPresenter(selectedItem) == null)
        {
            var tabItem = selectedItem as TabItem ?? ItemContainerGenerator.ContainerFromItem(selectedItem) as TabItem;
            var presenter = new ContentPresenter
            {
                Content = tabItem != null ? tabItem.Content : selectedItem,
                ContentTemplate = ContentTemplate,
                ContentTemplateSelector = ContentTemplateSelector,
                ContentStringFormat = SelectedContentStringFormat,
                Tag = selectedItem
            };
            _itemsHolder.Children.Add(presenter);
        }

        foreach (var presenter in _itemsHolder.Children.OfType<ContentPresenter>())
        {
            presenter.Visibility = presenter.Tag == selectedItem ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private ContentPresenter FindPresenter(object item)
    {
        return _itemsHolder?.Children.OfType<ContentPresenter>().FirstOrDefault(p => p.Tag == item);
    }

    private void RemovePresenter(ContentPresenter presenter)
    {
        RemovingPresenter?.Invoke(this, new RemovingPresenterEventArgs(presenter));
        _itemsHolder.Children.Remove(presenter);
    }

    #endregion
}
