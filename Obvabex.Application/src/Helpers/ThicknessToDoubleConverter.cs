/*
 * A one-way converter, served as a shared markup-extension instance, that turns a Thickness into
 * its Left value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obvabex.Application.Helpers;

public class ThicknessToDoubleConverter : MarkupExtension, IValueConverter
{
    private static ThicknessToDoubleConverter? _instance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // For example, Thickness(8,2,4,2) gives 8.0, and any value that is not a Thickness gives
        // 0.0.
        if (value is Thickness thickness) return thickness.Left;

        return 0d;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // UnsetValue tells the binding not to write anything back to the source.
        return DependencyProperty.UnsetValue;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return _instance ??= new ThicknessToDoubleConverter();
    }
}
