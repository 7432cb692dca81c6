/*
 * Adds two XAML attached properties. ResourceManager picks the resources an element reads from.
 * Setting Key binds a TextBlock's Text or a Window's Title to the translated string through
 * ResExtension.CreateBinding. The base name is resolved only when Key changes, so ResourceManager
 * must already be set by then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Resources;

namespace Obvabex.Application.Helpers;

public class Translation : DependencyObject
{
    public static readonly DependencyProperty ResourceManagerProperty =
        DependencyProperty.RegisterAttached("ResourceManager", typeof(ResourceManager), typeof(Translation));

    public static ResourceManager GetResourceManager(DependencyObject dependencyObject)
    {
        return (ResourceManager)dependencyObject.GetValue(ResourceManagerProperty);
    }
    public static void SetResourceManager(DependencyObject dependencyObject, ResourceManager value)
    {
        dependencyObject.SetValue(ResourceManagerProperty, value);
    }
    public static readonly DependencyProperty KeyProperty =
        DependencyProperty.RegisterAttached("Key", typeof(string), typeof(Translation), new PropertyMetadata(null, OnKeyChanged));

    public static string GetKey(DependencyObject obj)
    {
        return (string)obj.GetValue(KeyProperty);
    }
    public static void SetKey(DependencyObject obj, string value)
    {
        obj.SetValue(KeyProperty, value);
    }

    private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null or empty key leaves the element as it is, so clearing Key keeps any earlier
        // binding or text.
        if (e.NewValue is string key && !string.IsNullOrEmpty(key))
        {
            Binding binding = ResExtension.CreateBinding(d, key);

            if (binding != null)
            {
                // Elements other than TextBlock and Window get nothing.
                if (d is TextBlock textBlock)
                {
                    textBlock.SetBinding(TextBlock.TextProperty, binding);
                }
                else if (d is Window window)
                {
                    window.SetBinding(Window.TitleProperty, binding);
                }
            }
            else
            {
                // With no entry, the key is shown as fixed text, which does not follow language
                // changes.
                if (d is TextBlock tb)
                {
                    tb.Text = key;
                }
                else if (d is Window w)
                {
                    w.Title = key;
                }
            }
        }
    }
}
