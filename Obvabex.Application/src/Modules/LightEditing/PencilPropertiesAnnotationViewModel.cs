/*
 * Lets an existing pencil annotation be edited. Assigning AnnotationTool loads its color and
 * thickness into the base selections, and later edits reach the update callback through the base
 * setters; SaveTool is not overridden, so nothing is persisted.
 */
using System;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

public class PencilPropertiesAnnotationViewModel : PencilPropertiesViewModelBase
{
    public PencilPropertiesAnnotationViewModel(IPencilService toolService, Action<AnnotationModel> updateAnnotation)
        : base(toolService, updateAnnotation)
    {
    }

    public PencilModel AnnotationTool
    {
        get => tool;
        set
        {
            _ = Set(ref tool, value);
            SetAnnotationProperties(tool);
        }
    }

    private void SetAnnotationProperties(PencilModel tool)
    {
        // Set the previous values and update selected tool values
        selectedStrokeColorType = PencilService.GetSelectedStrokeColorType(tool.StrokeColor.Color.ToString());
        selectedStrokeThicknessType = PencilService.GetSelectedStrokeThicknessType(tool.StrokeThickness);
        adjustedThickness = tool.StrokeThickness;

        // Raise property changed events
        RaisePropertyChanged(nameof(SelectedStrokeColorType));
        RaisePropertyChanged(nameof(SelectedStrokeThicknessType));
        RaisePropertyChanged(nameof(AdjustedThickness));
    }
}
