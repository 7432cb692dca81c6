/*
 * Overlays a single Control on an adorned element and keeps it shown only while that element is
 * visible. The constructor binds the adorner's Visibility to the element's IsVisible. The Child
 * setter swaps the one visual child. The layout overrides measure the child at its own size and
 * place it, offsetting it only when the adorning type is SearchFloatingPanelView.
 */
using System;
using Obvabex.Application.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Obvabex.Application.Views;

namespace Obvabex.Application.Helpers.Adorners;

class ControlAdorner : Adorner
{
    Control _child;
    private readonly Type _adorningType;

    public ControlAdorner([NotNull] UIElement adornedElement, Type adorningType) : base(adornedElement)
    {
        _adorningType = adorningType;
        // BooleanToVisibilityConverter maps false to Collapsed, so the overlay disappears whenever
        // the adorned element is not visible.
        Binding visibilityBinding = new Binding("IsVisible")
        {
            Source = adornedElement,
            Converter = new BooleanToVisibilityConverter()
        };
        SetBinding(VisibilityProperty, visibilityBinding);
    }

    /// <summary>
    /// There is always exactly one visual child, so GetVisualChild accepts only index 0.
    /// </summary>
    protected override int VisualChildrenCount
    {
        get { return 1; }
    }

    protected override Visual GetVisualChild(int index)
    {
        if (index != 0) throw new ArgumentOutOfRangeException();
        return _child;
    }

    public Control Child
    {
        get
        {
            return _child;
        }
        set
        {
            // Remove existing child
            if (_child != null)
            {
                // The old child is detached first because WPF lets a Visual have only one visual
                // parent, and it must leave this adorner's tree before the new one is added.
                RemoveVisualChild(_child);
            }

            _child = value;
            // Add new child
            if (_child != null)
            {
                AddVisualChild(_child);
            }
        }
    }

    protected override Size MeasureOverride(Size constraint)
    {
        _child.Measure(constraint);
        return _child.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        Point position = new Point();
        var adornerSize = AdornedElement.RenderSize;
        var controlSize = _child.DesiredSize;
        // The child is right-aligned to the element's right edge plus 46 and placed 12 below the
        // element. For example, a 300x40 element with a 400-wide child gives X = -400 + 300 + 46 =
        // -54 and Y = 52; any other adorning type leaves the child at (0,0).
        if (_adorningType == typeof(SearchFloatingPanelView))
        {
            position.X = ((-1) * controlSize.Width) + adornerSize.Width + 46;
            position.Y = adornerSize.Height + 12;
        }
        
        _child.Arrange(new Rect(position, finalSize));
        return new Size(_child.ActualWidth, _child.ActualHeight);
    }
}
