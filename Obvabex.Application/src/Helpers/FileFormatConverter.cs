using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obvabex.Application.Helpers;

/// <summary>
/// Turns a file name or path into its format label, e.g. "report.docx" into "DOCX".
/// </summary>
public class FileFormatConverter : MarkupExtension, IValueConverter
{
    private static FileFormatConverter _converter;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A name without an extension gives an empty label, and so does any value that is not a
        // string.
        return value is string path ? Path.GetExtension(path).TrimStart('.').ToUpperInvariant() : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // One shared instance serves every XAML use; the converter keeps no state.
        return _converter ??= new FileFormatConverter();
    }
}
