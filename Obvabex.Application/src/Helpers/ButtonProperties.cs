using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Obvabex.Application.Helpers;

/// <summary>
/// NavigateUri makes a Hyperlink or a button open the address in the browser when clicked.
/// </summary>
public static class ButtonProperties
{
    public static readonly DependencyProperty NavigateUriProperty =
        DependencyProperty.RegisterAttached("NavigateUri", typeof(Uri), typeof(ButtonProperties), new PropertyMetadata(null, OnNavigateUriChanged));

    public static Uri GetNavigateUri(DependencyObject obj)
    {
        return (Uri)obj.GetValue(NavigateUriProperty);
    }

    public static void SetNavigateUri(DependencyObject obj, Uri value)
    {
        obj.SetValue(NavigateUriProperty, value);
    }

    private static void OnNavigateUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Hyperlink hyperlink)
        {
            // Removing the handler before adding it keeps exactly one, so setting a new address
            // never makes one click open the page twice.
            hyperlink.Click -= OnClick;
            hyperlink.Click += OnClick;
        }
        else if (d is ButtonBase button)
        {
            button.Click -= OnClick;
            button.Click += OnClick;
        }
    }

    private static void OnClick(object sender, RoutedEventArgs e)
    {
        // The address is read at click time. If it has been cleared, the click does nothing and is
        // left unhandled for other handlers.
        if (sender is DependencyObject d && GetNavigateUri(d) is { } uri)
        {
            // UseShellExecute makes the system open the address with the default browser.
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
