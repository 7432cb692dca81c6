using System;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

/// <summary>
/// Shape panel for an existing annotation. AnnotationTool must be set before any selection setter
/// runs.
/// </summary>
public class ShapePropertiesAnnotationViewModel : ShapePropertiesViewModelBase
{
    public ShapePropertiesAnnotationViewModel(IShapeService toolService, Action<AnnotationModel> updateAnnotation)
        : base(toolService, updateAnnotation)
    {
    }

    public ShapeModel AnnotationTool
    {
        get => tool;
        set
        {
            _ = Set(ref tool, value);
            SetAnnotationProperties(tool);
        }
    }

    private void SetAnnotationProperties(ShapeModel tool)
    {
        // Set the previous values and update selected tool values
        selectedShapeType = tool.ShapeType;

        // Fill applies only to rectangle (ShapeType.Rectangle) and ellipse. For other shapes the
        // previous fill selection is left as it was.
        if (selectedShapeType == ShapeType.Rectangle || selectedShapeType == ShapeType.Ellipse)
        {
            // Alpha 0 is shown as Transparent whatever the RGB is, because the colour-table lookup
            // would not match it.
            selectedFillColorType = tool.FillColor.Color.A == 0 ? ShapeSelectableFillColorType.Transparent : ShapeService.GetSelectedFillColorType(tool.FillColor.Color.ToString());
        }

        selectedStrokeColorType = tool.StrokeColor.Color.A == 0 ? ShapeSelectableStrokeColorType.Transparent : ShapeService.GetSelectedStrokeColorType(tool.StrokeColor.Color.ToString());
        selectedStrokeThicknessType = ShapeService.GetSelectedStrokeThicknessType(tool.StrokeThickness);
        adjustedThickness = tool.StrokeThickness;

        // Raise property changed events
        RaisePropertyChanged(nameof(SelectedShapeType));
        RaisePropertyChanged(nameof(SelectedFillColorType));
        RaisePropertyChanged(nameof(SelectedStrokeThicknessType));
        RaisePropertyChanged(nameof(AdjustedThickness));
        RaisePropertyChanged(nameof(SelectedStrokeColorType));
        // IsFillEnabled and IsThicknessEnabled are computed from the shape type and stroke, so they
        // must be raised after those change.
        RaisePropertyChanged(nameof(IsFillEnabled));
        RaisePropertyChanged(nameof(IsThicknessEnabled));

        if (selectedShapeType == ShapeType.Rectangle || selectedShapeType == ShapeType.Ellipse)
        {
            RaisePropertyChanged(nameof(SelectedFillColorType));
        }
    }
}
