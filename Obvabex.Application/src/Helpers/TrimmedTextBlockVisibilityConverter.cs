/*
 * Returns Visible when the bound element is too narrow for its content, and Hidden otherwise,
 * through one shared instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obvabex.Application.Helpers;

public class TrimmedTextBlockVisibilityConverter : MarkupExtension, IValueConverter
{
    private static TrimmedTextBlockVisibilityConverter? _converter;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return Visibility.Hidden;
        }

        // A value that is not a FrameworkElement throws an InvalidCastException here.
        var element = (FrameworkElement)value;

        // Measuring with unlimited space gives the width the content wants without trimming. For
        // example, an ActualWidth of 120 with a desired width of 180 gives Visible.
        element.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

        var desiredSize = element.DesiredSize;
        return element.ActualWidth < desiredSize.Width ? Visibility.Visible : Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return _converter ??= new TrimmedTextBlockVisibilityConverter();
    }
}
