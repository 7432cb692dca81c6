/*
 * SetSavedTool takes the service's model as is and derives each selection from its colors and
 * thickness, while SetDefaultTool builds a new model from the preset tables. Either path pushes
 * the model to the update callback before filling the selection fields, which works because
 * CallUpdateAnnotation reads only tool. InitTool then notifies the bound properties. The SaveTool
 * override writes each later edit to the service, so it is restored the next time the panel is
 * built.
 */
using System;
using System.Windows.Media;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

/// <summary>
/// Tool panel for shapes. It restores the saved shape settings, or a rectangle (ShapeType.Rectangle)
/// with red fill, red stroke and extra fine thickness.
/// </summary>
public class ShapePropertiesToolViewModel : ShapePropertiesViewModelBase
{
    /// <summary>
    /// Rectangle is the default shape; CallUpdateAnnotation sends it as a Rectangle annotation.
    /// </summary>
    private static readonly ShapeType DefaultShapeType = ShapeType.Rectangle;
    /// <summary>
    /// Fill and stroke defaults come from separate tables, so each color is looked up by its own
    /// Red entry.
    /// </summary>
    private static readonly string DefaultFillColorCode = ShapeService.ShapeFillColors[ShapeSelectableFillColorType.Red];
    private static readonly string DefaultStrokeColorCode = ShapeService.ShapeStrokeColors[ShapeSelectableStrokeColorType.Red];
    private static readonly double DefaultStrokeThicknessValue = ShapeService.ShapeThicknessValues[ShapeStrokeThicknessType.ExtraFine];

    private bool _isExpanded = true;
    public ShapePropertiesToolViewModel(IShapeService toolService, Action<AnnotationModel> updateAnnotation)
        : base(toolService, updateAnnotation)
    {
        InitTool();
    }

    public void InitTool()
    {
        ShapeModel savedTool = toolService.GetSavedTool();
        if (savedTool != null)
        {
            SetSavedTool(savedTool);
        }
        else
        {
            SetDefaultTool();
        }

        // Raise property changed events
        RaisePropertyChanged(nameof(SelectedShapeType));
        RaisePropertyChanged(nameof(SelectedFillColorType));
        RaisePropertyChanged(nameof(SelectedStrokeColorType));
        RaisePropertyChanged(nameof(SelectedStrokeThicknessType));
        RaisePropertyChanged(nameof(AdjustedThickness));
        // IsFillEnabled depends on the shape type, so it is notified along with the selections.
        RaisePropertyChanged(nameof(IsFillEnabled));
    }

    private void SetSavedTool(ShapeModel savedTool)
    {
        // Set the previous values and update selected tool values
        tool = savedTool;
        CallUpdateAnnotation();

        selectedShapeType = savedTool.ShapeType;
        // Colors are matched by their #AARRGGBB text; unlike the annotation panel, no alpha check
        // maps a fully clear color to Transparent here.
        selectedFillColorType = ShapeService.GetSelectedFillColorType(savedTool.FillColor.Color.ToString());
        selectedStrokeColorType = ShapeService.GetSelectedStrokeColorType(savedTool.StrokeColor.Color.ToString());
        selectedStrokeThicknessType = ShapeService.GetSelectedStrokeThicknessType(savedTool.StrokeThickness);
        adjustedThickness = savedTool.StrokeThickness;
    }

    private void SetDefaultTool()
    {
        // Create tool with color codes for rectangle / red / extra fine
        tool = new ShapeModel
        {
            ShapeType = DefaultShapeType,
            FillColor = (SolidColorBrush)new BrushConverter().ConvertFrom(DefaultFillColorCode),
            StrokeColor = (SolidColorBrush)new BrushConverter().ConvertFrom(DefaultStrokeColorCode),
            StrokeThickness = DefaultStrokeThicknessValue,
        };

        CallUpdateAnnotation();

        selectedFillColorType = ShapeService.GetSelectedFillColorType(DefaultFillColorCode);
        selectedStrokeColorType = ShapeService.GetSelectedStrokeColorType(DefaultStrokeColorCode);
        selectedStrokeThicknessType = ShapeService.GetSelectedStrokeThicknessType(DefaultStrokeThicknessValue);
        adjustedThickness = DefaultStrokeThicknessValue;
    }

    /// <summary>
    /// Persists every edit the base class applies, since each UpdateAnnotationOn method calls
    /// SaveTool right after the callback.
    /// </summary>
    protected override void SaveTool(ShapeModel tool) => toolService.SaveTool(tool);

    public bool IsExpanded
    {
        get => _isExpanded;
        set => Set(ref _isExpanded, value);
    }
}
