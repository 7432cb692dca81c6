/*
 * Declares asynchronous contracts for converting images and Office files to PDF, converting PDF to
 * Office formats or images, and compressing PDFs. Each call takes a source path, or several, and a
 * save path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obvabex.Desktop.Services.Interfaces;

public interface IImageToPdfConverter
{
    /// <summary>
    /// Takes many image paths in one call and returns a list, so one call can give several results.
    /// </summary>
    Task<List<string>> ConvertFromImage(List<string> filePaths, string savePath, ImageConvertOptions options);
}

public interface IOfficeToPdfConverter
{
    Task<string> ConvertFromOffice(string filePath, string savePath);
}

public enum CompressionMode
{
    Basic,
    Strong
}

public interface IPdfConverter
{
    Task<string> ConvertToPpt(string filePath, string savePath);
    Task<string> ConvertToDoc(string filePath, string savePath);
    Task<string> ConvertToExcel(string filePath, string savePath);
    /// <summary>
    /// Compression alone also takes an OutputType, picking one of the cases declared below.
    /// </summary>
    Task<string> CompressPdf(string filePath, string savePath, CompressionMode mode, OutputType outputType);
}

public enum ImageFormat
{
    Jpeg,
    Png
}
public enum OutputType
{
    Overwrite,
    Duplicate,
    /// <summary>
    /// A separate copy written next to the source file.
    /// </summary>
    SourceLocation,
}

public interface IPdfToImageConverter
{
    Task<List<string>> ExtractPages(string filePath, string savePath, ImageFormat format);
    Task<List<string>> ExtractImages(string filePath, string savePath, ImageFormat format);
}
