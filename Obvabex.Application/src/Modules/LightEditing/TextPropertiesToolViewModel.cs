/*
 * Backs the text tool panel. The constructor calls InitTool, which restores the service's saved
 * model or builds one with the red foreground and First font size from the preset tables. InitTool
 * then pushes the model to the update callback, fills the selection fields and notifies bindings.
 * The SaveTool override persists each later edit, so the next InitTool restores it.
 */
using System;
using System.Windows.Media;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

public class TextPropertiesToolViewModel : TextPropertiesViewModelBase
{
    private static readonly string DefaultForegroundColorCode = TextService.TextForegroundColors[TextSelectableForegroundColorType.Red];
    private static readonly double DefaultFontSizeValue = TextService.TextFontSizes[TextFontSizeType.First];

    /// <summary>
    /// The panel starts expanded.
    /// </summary>
    private bool _isExpanded = true;
    public TextPropertiesToolViewModel(ITextService toolService, Action<AnnotationModel> updateAnnotation)
        : base(toolService, updateAnnotation)
    {
        InitTool();
    }

    public void InitTool()
    {
        TextModel savedTool = toolService.GetSavedTool();
        if (savedTool != null)
        {
            SetSavedTool(savedTool);
        }
        else
        {
            SetDefaultTool();
        }

        // Raise property changed events
        RaisePropertyChanged(nameof(SelectedForegroundColorType));
        RaisePropertyChanged(nameof(SelectedFontSizeType));
        RaisePropertyChanged(nameof(AdjustedFontSize));
    }

    private void SetSavedTool(TextModel savedTool)
    {
        // Set the previous values and update selected tool values
        tool = savedTool;
        // CallUpdateAnnotation reads only tool, so it can run before the selections are derived.
        CallUpdateAnnotation();

        // The foreground is looked up by its #AARRGGBB text and the size by value; a size outside
        // the presets goes to GetSelectedFontSizeType as is.
        selectedForegroundColorType = TextService.GetSelectedForegroundColorType(savedTool.ForegroundColor.Color.ToString());
        selectedFontSizeType = TextService.GetSelectedFontSizeType(savedTool.FontSize);
        adjustedFontSize = savedTool.FontSize;
    }

    private void SetDefaultTool()
    {
        // Create tool with color codes for red / first font size
        tool = new TextModel
        {
            ForegroundColor = (SolidColorBrush)new BrushConverter().ConvertFrom(DefaultForegroundColorCode),
            FontSize = DefaultFontSizeValue,
        };

        CallUpdateAnnotation();

        selectedForegroundColorType = TextService.GetSelectedForegroundColorType(DefaultForegroundColorCode);
        selectedFontSizeType = TextService.GetSelectedFontSizeType(DefaultFontSizeValue);
        adjustedFontSize = DefaultFontSizeValue;
    }

    protected override void SaveTool(TextModel tool) => toolService.SaveTool(tool);

    public bool IsExpanded
    {
        get => _isExpanded;
        set => Set(ref _isExpanded, value);
    }
}
