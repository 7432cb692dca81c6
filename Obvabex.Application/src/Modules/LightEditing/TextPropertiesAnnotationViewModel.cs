/*
 * Lets an existing text annotation be edited. Assigning AnnotationTool loads its foreground color
 * and font size into the base selections, and later edits reach the update callback through the
 * base setters; SaveTool is not overridden, so nothing is persisted.
 */
using System;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

public class TextPropertiesAnnotationViewModel : TextPropertiesViewModelBase
{
    public TextPropertiesAnnotationViewModel(ITextService toolService, Action<AnnotationModel> updateAnnotation)
        : base(toolService, updateAnnotation)
    {
    }

    public TextModel AnnotationTool
    {
        get => tool;
        set
        {
            _ = Set(ref tool, value);
            SetAnnotationProperties(tool);
        }
    }

    private void SetAnnotationProperties(TextModel tool)
    {
        // Set the previous values and update selected tool values
        selectedForegroundColorType = TextService.GetSelectedForegroundColorType(tool.ForegroundColor.Color.ToString());
        selectedFontSizeType = TextService.GetSelectedFontSizeType(tool.FontSize);
        adjustedFontSize = tool.FontSize;

        // Raise property changed events
        RaisePropertyChanged(nameof(SelectedForegroundColorType));
        RaisePropertyChanged(nameof(SelectedFontSizeType));
        RaisePropertyChanged(nameof(AdjustedFontSize));
    }
}
