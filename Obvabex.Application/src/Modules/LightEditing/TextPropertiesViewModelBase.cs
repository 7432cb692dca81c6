/*
 * Holds the shared text state and turns each foreground or font size pick into three steps: an
 * update of the tool model, a call to the update callback and a SaveTool call, which does nothing
 * unless overridden. Sizes come from presets through SelectedFontSizeType or freely through
 * AdjustedFontSize. The two are kept in step by mapping a free value to its preset type, or to
 * None.
 */
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using System.Windows.Media;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

public abstract class TextPropertiesViewModelBase : ViewModelBase
{
    protected readonly ITextService toolService;
    protected readonly Action<AnnotationModel> updateAnnotation;

    /// <summary>
    /// tool must be set before any setter runs. Subclasses write these fields directly when loading
    /// a model.
    /// </summary>
    protected double adjustedFontSize;
    protected TextSelectableForegroundColorType selectedForegroundColorType;
    protected TextFontSizeType selectedFontSizeType;
    protected TextModel tool;

    public TextPropertiesViewModelBase(ITextService toolService, Action<AnnotationModel> updateAnnotation)
    {
        this.toolService = toolService;
        this.updateAnnotation = updateAnnotation;
    }

    public double MinimumFontSize => TextService.TextFontSizes[TextFontSizeType.Min];
    public double MaximumFontSize => TextService.TextFontSizes[TextFontSizeType.Max];

    public TextSelectableForegroundColorType SelectedForegroundColorType
    {
        get => selectedForegroundColorType;
        set
        {
            _ = Set(ref selectedForegroundColorType, value);
            // The handler runs even if Set saw no change, so re-picking a color sends and saves
            // again; None is ignored.
            OnSelectedForegroundColorTypeChanged(selectedForegroundColorType);
        }
    }

    public TextFontSizeType SelectedFontSizeType
    {
        get => selectedFontSizeType;
        set
        {
            _ = Set(ref selectedFontSizeType, value);
            OnSelectedFontSizeTypeChanged(selectedFontSizeType);
        }
    }

    public double AdjustedFontSize
    {
        get => adjustedFontSize;
        set
        {
            _ = Set(ref adjustedFontSize, value);
            OnFontSizeValueAdjusted();
        }
    }

    private void OnSelectedForegroundColorTypeChanged(TextSelectableForegroundColorType colorType)
    {
        if (colorType == TextSelectableForegroundColorType.None)
        {
            return;
        }

        UpdateAnnotationOnForegroundColorChanged(TextService.GetColorCodeForForegroundColorType(colorType));
    }

    private void OnSelectedFontSizeTypeChanged(TextFontSizeType fontSizeType)
    {
        if (fontSizeType == TextFontSizeType.None)
        {
            return;
        }

        UpdateAnnotationOnFontSizeChanged(TextService.GetFontSizeForFontSizeType(fontSizeType));

        // UpdateAnnotationOnFontSizeChanged wrote adjustedFontSize directly, so bindings are told
        // of the new size here.
        RaisePropertyChanged(nameof(AdjustedFontSize));
    }

    private void OnFontSizeValueAdjusted()
    {
        // Ends the round trip when a bound control writes back the size that was just announced.
        if (AdjustedFontSize == tool.FontSize)
        {
            return;
        }

        // A size between two presets is applied directly and the type is set to None, which its
        // handler ignores. A preset size selects that type instead, and that type's handler
        // applies it.
        if (!TextService.TextFontSizes.Values.Contains(AdjustedFontSize))
        {
            UpdateAnnotationOnFontSizeChanged(AdjustedFontSize);
            SelectedFontSizeType = TextFontSizeType.None;
        }
        else
        {
            SelectedFontSizeType = TextService.GetSelectedFontSizeType(AdjustedFontSize);
        }
    }

    private void UpdateAnnotationOnForegroundColorChanged(string colorCode)
    {
        tool.ForegroundColor = (SolidColorBrush)new BrushConverter().ConvertFrom(colorCode);

        CallUpdateAnnotation();
        SaveTool(tool);
    }

    private void UpdateAnnotationOnFontSizeChanged(double fontSize)
    {
        tool.FontSize = fontSize;
        adjustedFontSize = fontSize;

        CallUpdateAnnotation();
        SaveTool(tool);
    }

    /// <summary>
    /// The text model reuses the stroke fields: the foreground goes out as StrokeColor and the font
    /// size as StrokeThickness.
    /// </summary>
    protected void CallUpdateAnnotation() => updateAnnotation.Invoke(new AnnotationModel
    {
        AnnotationType = LightEditingAnnotationType.Text,
        StrokeColor = tool.ForegroundColor,
        StrokeThickness = tool.FontSize
    });

    protected virtual void SaveTool(TextModel tool)
    {
        // Base implementation does nothing, derived classes can override if needed
    }
}
