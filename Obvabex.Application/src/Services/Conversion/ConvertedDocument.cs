/*
 * Holds one file's conversion record as a bindable object: the source and output names, paths and
 * sizes, plus the progress and the state. Only Percentage and ConversionState raise change
 * notices. Setting ConversionState also raises notices for the output name, the size text, the
 * folder flag, the icon name and the failure reason, so views bound to those refresh when the
 * state moves. ImageName shows the processing icon during the four busy states and otherwise asks
 * the subclass for its format icon.
 */
using GalaSoft.MvvmLight;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Translations;
using System.IO;

namespace Obvabex.Application.Services.Conversion;

public abstract class ConvertedDocument : ObservableObject
{
    public string SourceFileName { get; set; }
    public string SourceFilePath { get; set; }
    public int SourceFileSize { get; set; }
    public string SourceFileSizeText { get; set; }

    public string ConvertedFileName { get; set; }
    public string ConvertedFilePath { get; set; }
    public long ConvertedFileSize { get; set; }
    public string ConvertedFileSizeText { get; set; }

    /// <summary>
    /// This is re-checked on each read, and it is true only when the output path names an existing
    /// folder.
    /// </summary>
    public bool ConvertedFolderExists => Directory.Exists(ConvertedFilePath);
    public string TemporaryFilePath { get; set; }
    public string ConversionTrigger { get; set; }
    public FileLocationType FileLocationType { get; set; }
    public string FailureReason
    {
        get; set;
    }
    public PdfConversionToMode ConversionMode { get; set; }

    private double _percentage;
    public double Percentage
    {
        get
        {
            return _percentage;
        }
        set
        {
            Set(ref _percentage, value);
        }
    }

    private ConversionState _conversionState;
    public ConversionState ConversionState
    {
        get
        {
            return _conversionState;
        }
        set
        {
            // Set raises a notice only when the value changes, but the five notices below are
            // raised on every assignment, even when the state is unchanged.
            Set(ref _conversionState, value);
            RaisePropertyChanged(nameof(ConvertedFileName));
            RaisePropertyChanged(nameof(ConvertedFileSizeText));
            RaisePropertyChanged(nameof(ConvertedFolderExists));
            RaisePropertyChanged(nameof(ImageName));
            RaisePropertyChanged(nameof(FailureReason));
        }
    }
    public virtual string ImageName
    {
        get
        {
            if (_conversionState is ConversionState.Waiting or ConversionState.Processing or ConversionState.Uploading
                or ConversionState.Downloading)
            {
                return "Processing-Format-40";
            }
            return GetImageFormat();
        }
    }

    protected abstract string GetImageFormat();
    public abstract string GetSuccessMessage();
    public abstract string GetConvertedExtension();
    public virtual string GetErrorMessage(ConversionResult result)
    {
        // The template receives the subclass's output extension, for example "PDF" for images and
        // Office files.
        return string.Format(Resource.NotificationParagraph_DocumentConversionFailed, GetConvertedExtension());
    }
}
