/*
 * Shared logic for the highlighter property panels. Four bindable selections (type, color, preset
 * thickness and free-entry thickness) write into the shared HighlighterModel in tool, pass a fresh
 * AnnotationModel to the update callback, and then call SaveTool. Derived classes must assign tool
 * before any setter runs, because every change path dereferences it. The preset and free-entry
 * thickness keep each other in step: a preset writes adjustedThickness, a typed value that equals
 * a preset selects that preset, and any other value sets the preset to None.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using Obvabex.Application.Services;
using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing;

public abstract class HighlighterPropertiesViewModelBase : ViewModelBase
{
    protected readonly IHighlighterService toolService;
    /// <summary>
    /// Receives every rebuilt AnnotationModel; the owner decides what to do with it.
    /// </summary>
    protected readonly Action<AnnotationModel> updateAnnotation;
    /// <summary>
    /// Backing field for the free-entry thickness. Code that must not re-enter
    /// OnStrokeThicknessValueAdjusted writes this field directly.
    /// </summary>
    protected double adjustedThickness;
    protected HighlighterType selectedHighlighterType;
    protected HighlighterSelectableStrokeColorType selectedStrokeColorType;
    protected HighlighterStrokeThicknessType selectedStrokeThicknessType;
    /// <summary>
    /// The model that all setters modify in place. It must be non-null before any setter or
    /// CallUpdateAnnotation runs.
    /// </summary>
    protected HighlighterModel tool;

    public HighlighterPropertiesViewModelBase(IHighlighterService toolService, Action<AnnotationModel> updateAnnotation)
    {
        this.toolService = toolService;
        this.updateAnnotation = updateAnnotation;
    }

    public HighlighterType SelectedHighlighterType
    {
        get => selectedHighlighterType;
        set
        {
            Set(ref selectedHighlighterType, value);
            // The handler runs even when Set reports no change, so picking the same value again
            // still updates and saves the tool.
            OnSelectedHighlighterTypeChanged(selectedHighlighterType);
        }
    }

    public HighlighterSelectableStrokeColorType SelectedStrokeColorType
    {
        get => selectedStrokeColorType;
        set
        {
            Set(ref selectedStrokeColorType, value);
            OnSelectedStrokeColorTypeChanged(selectedStrokeColorType);
        }
    }

    public HighlighterStrokeThicknessType SelectedStrokeThicknessType
    {
        get => selectedStrokeThicknessType;
        set
        {
            Set(ref selectedStrokeThicknessType, value);
            OnSelectedStrokeThicknessTypeChanged(selectedStrokeThicknessType);
        }
    }

    public double AdjustedThickness
    {
        get => adjustedThickness;
        set
        {
            Set(ref adjustedThickness, value);
            OnStrokeThicknessValueAdjusted();
        }
    }

    /// <summary>
    /// Bound to enable the thickness controls. It changes whenever the type changes, so
    /// OnSelectedHighlighterTypeChanged raises it by hand.
    /// </summary>
    public bool IsThicknessEnabled =>
        SelectedHighlighterType == HighlighterType.Free;

    private void OnSelectedHighlighterTypeChanged(HighlighterType selectedHighlighterType)
    {
        UpdateAnnotationOnHighlighterTypeChanged(selectedHighlighterType);
        RaisePropertyChanged("IsThicknessEnabled");
    }

    private void OnSelectedStrokeColorTypeChanged(HighlighterSelectableStrokeColorType colorType)
    {
        // None has no color code to apply, so the tool keeps its current color.
        if (colorType == HighlighterSelectableStrokeColorType.None)
            return;

        UpdateAnnotationOnStrokeColorChanged(HighlighterService.GetColorCodeForStrokeColorType(colorType));
    }

    private void OnSelectedStrokeThicknessTypeChanged(HighlighterStrokeThicknessType thicknessType)
    {
        // None is assigned after a custom thickness has already been applied. Returning here keeps
        // that thickness instead of looking up a preset for it.
        if (thicknessType == HighlighterStrokeThicknessType.None)
            return;

        UpdateAnnotationOnStrokeThicknessChanged(HighlighterService.GetThicknessValueForThicknessType(thicknessType));
        // The update wrote adjustedThickness through its field, which raises nothing, so the
        // free-entry binding is notified here.
        RaisePropertyChanged("AdjustedThickness");
    }

    private void OnStrokeThicknessValueAdjusted()
    {
        // Returns when the value already matches the tool, for example right after a preset has
        // written both. This stops the preset from being derived again.
        if (AdjustedThickness == tool.StrokeThickness)
            return;

        // A value that is not in the table is applied as it is. A value that equals a preset is
        // applied by selecting that preset, which runs the preset path and writes the table's
        // value.
        if (!HighlighterService.HighlighterThicknessValues.Values.Contains(AdjustedThickness))
        {
            UpdateAnnotationOnStrokeThicknessChanged(AdjustedThickness);
            // The tool is updated before the preset is cleared. Setting None then hits the early
            // return in OnSelectedStrokeThicknessTypeChanged and does not undo the custom
            // thickness.
            SelectedStrokeThicknessType = HighlighterStrokeThicknessType.None;
        }
        else
        {
            SelectedStrokeThicknessType = HighlighterService.GetSelectedStrokeThicknessType(AdjustedThickness);
        }
    }

    /// <summary>
    /// Only Free and Text are written into the tool. Any other value leaves the tool's type
    /// unchanged, but the tool is still reported and saved.
    /// </summary>
    private void UpdateAnnotationOnHighlighterTypeChanged(HighlighterType highlighterType)
    {
        if (highlighterType == HighlighterType.Free)
        {
            tool.HighlighterType = HighlighterType.Free;
        }

        if (highlighterType == HighlighterType.Text)
        {
            tool.HighlighterType = HighlighterType.Text;
        }

        CallUpdateAnnotation();
        SaveTool(tool);
    }

    private void UpdateAnnotationOnStrokeColorChanged(string colorCode)
    {
        var brushconverter = new BrushConverter();
        // Builds a new brush from the table's color code on each change instead of modifying the
        // existing brush.
        tool.StrokeColor = (SolidColorBrush)brushconverter.ConvertFrom(colorCode);
        CallUpdateAnnotation();
        SaveTool(tool);
    }

    private void UpdateAnnotationOnStrokeThicknessChanged(double thickness)
    {
        tool.StrokeThickness = thickness;
        // Written to the field, not the property, so applying a preset does not re-enter
        // OnStrokeThicknessValueAdjusted.
        adjustedThickness = thickness;
        CallUpdateAnnotation();
        SaveTool(tool);
    }

    /// <summary>
    /// Builds a new AnnotationModel on each call. A Free tool sends its color and thickness, a Text
    /// tool sends only its color, and any other type sends nothing.
    /// </summary>
    protected void CallUpdateAnnotation()
    {
        if (tool.HighlighterType == HighlighterType.Free)
        {
            updateAnnotation(new AnnotationModel()
            {
                AnnotationType = LightEditingAnnotationType.FreeHighlighter,
                StrokeColor = tool.StrokeColor,
                StrokeThickness = tool.StrokeThickness,
            });
        }
        else if (tool.HighlighterType == HighlighterType.Text)
        {
            updateAnnotation(new AnnotationModel()
            {
                AnnotationType = LightEditingAnnotationType.TextHighlighter,
                StrokeColor = tool.StrokeColor,
            });
        }
    }

    /// <summary>
    /// Empty by default, so changes stay unsaved unless a derived class overrides it.
    /// </summary>
    protected virtual void SaveTool(HighlighterModel tool)
    { }
}
