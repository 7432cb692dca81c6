/*
 * Holds the shared pencil state and turns each selection change into three steps: an update of the
 * tool model, a call to the update callback and a SaveTool call, which does nothing unless a
 * subclass overrides it. Thickness can be picked from presets through SelectedStrokeThicknessType
 * or set freely through AdjustedThickness. The two stay in step by mapping a free value back to
 * its preset type, or to None when it matches none. Subclasses fill the protected fields directly
 * when loading a model, so no updates fire during a load.
 */
namespace Obvabex.Application.Modules.LightEditing;

using GalaSoft.MvvmLight;
using Obvabex.Application.Services;
using System;
using System.Linq;
using System.Windows.Media;

public abstract class PencilPropertiesViewModelBase : ViewModelBase
{
    protected readonly IPencilService toolService;
    protected readonly Action<AnnotationModel> updateAnnotation;

    /// <summary>
    /// tool must be set before any setter below runs, since every handler reads or changes it.
    /// </summary>
    protected double adjustedThickness;
    protected PencilSelectableStrokeColorType selectedStrokeColorType;
    protected PencilStrokeThicknessType selectedStrokeThicknessType;
    protected PencilModel tool;

    public PencilPropertiesViewModelBase(IPencilService toolService, Action<AnnotationModel> updateAnnotation)
    {
        this.toolService = toolService;
        this.updateAnnotation = updateAnnotation;
    }

    public double MinimumPencilSize => PencilService.PencilThicknessValues[PencilStrokeThicknessType.Min];
    public double MaximumPencilSize => PencilService.PencilThicknessValues[PencilStrokeThicknessType.Max];

    public PencilSelectableStrokeColorType SelectedStrokeColorType
    {
        get => selectedStrokeColorType;
        set
        {
            _ = Set(ref selectedStrokeColorType, value);
            // The handler runs even when Set reports no change, so re-picking the same color sends
            // and saves again.
            OnSelectedStrokeColorTypeChanged(selectedStrokeColorType);
        }
    }

    public PencilStrokeThicknessType SelectedStrokeThicknessType
    {
        get => selectedStrokeThicknessType;
        set
        {
            _ = Set(ref selectedStrokeThicknessType, value);
            OnSelectedStrokeThicknessTypeChanged(selectedStrokeThicknessType);
        }
    }

    public double AdjustedThickness
    {
        get => adjustedThickness;
        set
        {
            _ = Set(ref adjustedThickness, value);
            OnStrokeThicknessValueAdjusted();
        }
    }

    private void OnSelectedStrokeColorTypeChanged(PencilSelectableStrokeColorType colorType)
    {
        if (colorType == PencilSelectableStrokeColorType.None)
        {
            return;
        }

        UpdateAnnotationOnStrokeColorChanged(PencilService.GetColorCodeForStrokeColorType(colorType));
    }

    private void OnSelectedStrokeThicknessTypeChanged(PencilStrokeThicknessType thicknessType)
    {
        if (thicknessType == PencilStrokeThicknessType.None)
        {
            return;
        }

        UpdateAnnotationOnStrokeThicknessChanged(PencilService.GetThicknessValueForThicknessType(thicknessType));

        // UpdateAnnotationOnStrokeThicknessChanged wrote the backing field directly, so bound
        // controls are told of the new value here.
        RaisePropertyChanged(nameof(AdjustedThickness));
    }

    private void OnStrokeThicknessValueAdjusted()
    {
        // Ends the round trip when a bound control writes back the value that was just announced
        // from a preset pick.
        if (AdjustedThickness == tool.StrokeThickness)
        {
            return;
        }

        // A free value between two presets is applied here and the type is cleared to None, which
        // its handler ignores. A value equal to a preset instead selects that type, and that
        // type's handler applies it.
        if (!PencilService.PencilThicknessValues.Values.Contains(AdjustedThickness))
        {
            UpdateAnnotationOnStrokeThicknessChanged(AdjustedThickness);
            SelectedStrokeThicknessType = PencilStrokeThicknessType.None;
        }
        else
        {
            SelectedStrokeThicknessType = PencilService.GetSelectedStrokeThicknessType(AdjustedThickness);
        }
    }

    private void UpdateAnnotationOnStrokeColorChanged(string colorCode)
    {
        tool.StrokeColor = (SolidColorBrush)new BrushConverter().ConvertFrom(colorCode);

        CallUpdateAnnotation();
        SaveTool(tool);
    }

    private void UpdateAnnotationOnStrokeThicknessChanged(double thickness)
    {
        tool.StrokeThickness = thickness;
        adjustedThickness = thickness;

        CallUpdateAnnotation();
        SaveTool(tool);
    }

    protected void CallUpdateAnnotation() => updateAnnotation.Invoke(new AnnotationModel
    {
        AnnotationType = LightEditingAnnotationType.Pencil,
        StrokeColor = tool.StrokeColor,
        StrokeThickness = tool.StrokeThickness
    });

    protected virtual void SaveTool(PencilModel tool)
    {
        // Base implementation does nothing, derived classes can override if needed
    }
}
