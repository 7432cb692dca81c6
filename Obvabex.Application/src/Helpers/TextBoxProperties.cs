/*
 * Declares three attached properties that XAML can set on any element: an inline icon image, a
 * test text and a label. Each has the static Get and Set pair that XAML needs to read and write an
 * attached property.
 */
using System.Windows;
using System.Windows.Media;

namespace Obvabex.Application.Helpers;

public class TextBoxProperties : DependencyObject
{
    /// <summary>
    /// With no default in the metadata, the icon reads null until it is set.
    /// </summary>
    public static readonly DependencyProperty InlineIconProperty =
        DependencyProperty.RegisterAttached("InlineIcon",
            typeof(ImageSource),
            typeof(TextBoxProperties),
            new UIPropertyMetadata());

    public static ImageSource GetInlineIcon(DependencyObject obj)
    {
        return (ImageSource) obj.GetValue(InlineIconProperty);
    }

    public static void SetInlineIcon(DependencyObject obj, ImageSource value)
    {
        obj.SetValue(InlineIconProperty, value);
    }

    /// <summary>
    /// Elements that never set this property read "Bla".
    /// </summary>
    public static readonly DependencyProperty TestTextProperty =
        DependencyProperty.RegisterAttached("TestText",
            typeof(string),
            typeof(TextBoxProperties),
            new PropertyMetadata("Bla"));

    public static string GetTestText(DependencyObject obj)
    {
        return (string)obj.GetValue(TestTextProperty);
    }

    public static void SetTestText(DependencyObject obj, string value)
    {
        obj.SetValue(TestTextProperty, value);
    }

    /// <summary>
    /// The label defaults to null until it is set.
    /// </summary>
    public static readonly DependencyProperty LabelProperty = DependencyProperty.RegisterAttached(
            "Label",
            typeof(string),
            typeof(TextBoxProperties),
            new PropertyMetadata(default(string)));

    public static void SetLabel(DependencyObject element, string value)
    {
        element.SetValue(LabelProperty, value);
    }

    public static string GetLabel(DependencyObject element)
    {
        return (string)element.GetValue(LabelProperty);
    }
}
