using System;
using System.Windows.Media;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

public class HighlighterPropertiesAnnotationViewModel : HighlighterPropertiesViewModelBase
{
    public HighlighterPropertiesAnnotationViewModel(IHighlighterService toolService,
                                                    Action<AnnotationModel> updateAnnotation) : base(toolService, updateAnnotation)
    {
    }

    /// <summary>
    /// Setting this loads an existing annotation's properties into the panel. The backing fields
    /// are written directly, so the base-class handlers do not run and the annotation is not pushed
    /// back or saved.
    /// </summary>
    public HighlighterModel AnnotationTool
    {
        get => tool;
        set
        {
            Set(ref tool, value);
            SetAnnotationProperties(tool);
        }
    }

    private void SetAnnotationProperties(HighlighterModel tool)
    {
        selectedHighlighterType = tool.HighlighterType;
        // The colour is rebuilt with the highlighter's fixed alpha before the lookup, so it
        // matches the entries in the stroke colour table.
        selectedStrokeColorType = HighlighterService.GetSelectedStrokeColorType(GetTransparentColorCode(tool.StrokeColor.Color));

        // Only the Free highlighter supports a stroke thickness. 
        // If we read this property out of a Text highlighter the property is set to 0, which then causes problems for the adjusted thickness and the thickness type drop-down.
        if (selectedHighlighterType == HighlighterType.Free)
        {
            selectedStrokeThicknessType = HighlighterService.GetSelectedStrokeThicknessType(tool.StrokeThickness);
            adjustedThickness = tool.StrokeThickness;
        }

        // The fields above were set directly, so the bindings are only refreshed by these explicit
        // notifications.
        RaisePropertyChanged("SelectedHighlighterType");
        RaisePropertyChanged("SelectedStrokeColorType");
        RaisePropertyChanged("IsThicknessEnabled");

        // The thickness values were only updated for Free, so only they are announced. For Text
        // the previous thickness stays on show.
        if (selectedHighlighterType == HighlighterType.Free)
        {
            RaisePropertyChanged("SelectedStrokeThicknessType");
            RaisePropertyChanged("AdjustedThickness");
        }
    }

    private string GetTransparentColorCode(Color color)
    {
        // Color.ToString() gives "#AARRGGBB". Substring(3) drops "#" and the two alpha digits, and
        // HighlighterService.A is put in their place.
        return "#" + HighlighterService.A + color.ToString().Substring(3);
    }
}
