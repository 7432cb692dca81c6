/*
 * Backs the pencil tool panel. The constructor calls InitTool, which takes the service's saved
 * model or builds a red, extra-fine one, pushes it to the update callback, fills the base
 * selection fields and then notifies bindings. Later edits go through the base setters, and the
 * SaveTool override writes each change back to the service, so the next InitTool restores it.
 */
using Obvabex.Application.Services;
using System;
using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing;

public class PencilPropertiesToolViewModel : PencilPropertiesViewModelBase
{
    /// <summary>
    /// Both defaults are read from the service's preset tables when the type is first used, so they
    /// follow whatever those tables hold.
    /// </summary>
    private static readonly string DefaultStrokeColorCode = PencilService.PencilStrokeColors[PencilSelectableStrokeColorType.Red];
    private static readonly double DefaultStrokeThicknessValue = PencilService.PencilThicknessValues[PencilStrokeThicknessType.ExtraFine];

    private bool _isExpanded = true;
    public PencilPropertiesToolViewModel(IPencilService toolService, Action<AnnotationModel> updateAnnotation)
        : base(toolService, updateAnnotation)
    {
        InitTool();
    }

    public void InitTool()
    {
        PencilModel savedTool = toolService.GetSavedTool();
        if (savedTool != null)
        {
            SetSavedTool(savedTool);
        }
        else
        {
            SetDefaultTool();
        }

        // Raise property changed events
        RaisePropertyChanged(nameof(SelectedStrokeColorType));
        RaisePropertyChanged(nameof(SelectedStrokeThicknessType));
        RaisePropertyChanged(nameof(AdjustedThickness));
    }

    private void SetSavedTool(PencilModel savedTool)
    {
        // Set the previous values and update selected tool values
        tool = savedTool;
        // CallUpdateAnnotation reads only tool, so it can run before the selection fields below
        // are filled.
        CallUpdateAnnotation();

        // A WPF Color prints as #AARRGGBB text, and that text is what the color lookup receives.
        selectedStrokeColorType = PencilService.GetSelectedStrokeColorType(savedTool.StrokeColor.Color.ToString());
        selectedStrokeThicknessType = PencilService.GetSelectedStrokeThicknessType(savedTool.StrokeThickness);
        adjustedThickness = savedTool.StrokeThickness;
    }

    private void SetDefaultTool()
    {
        // Create tool with color codes for red / extra fine
        tool = new PencilModel
        {
            StrokeColor = (SolidColorBrush)new BrushConverter().ConvertFrom(DefaultStrokeColorCode),
            StrokeThickness = DefaultStrokeThicknessValue,
        };

        CallUpdateAnnotation();

        selectedStrokeColorType = PencilService.GetSelectedStrokeColorType(DefaultStrokeColorCode);
        selectedStrokeThicknessType = PencilService.GetSelectedStrokeThicknessType(DefaultStrokeThicknessValue);
        adjustedThickness = DefaultStrokeThicknessValue;
    }

    protected override void SaveTool(PencilModel tool) => toolService.SaveTool(tool);

    public bool IsExpanded
    {
        get => _isExpanded;
        set => Set(ref _isExpanded, value);
    }
}
