/*
 * Holds the shared shape state and turns each pick of shape, fill, stroke color or thickness into
 * an update of the tool model, a call to the update callback and a SaveTool call. The handlers
 * also adjust each other. Picking a transparent stroke clears the thickness preset. A visible
 * stroke picked while the preset is None and the thickness is 0 restores ExtraFine. Switching to a
 * line or arrow replaces a transparent stroke with red. A free thickness from AdjustedThickness
 * maps back to its preset type or to None. Because handlers set other properties through their
 * setters, one user pick can send several updates in a row.
 */
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using System.Windows.Media;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing;

public abstract class ShapePropertiesViewModelBase : ViewModelBase
{
    protected readonly IShapeService toolService;
    protected readonly Action<AnnotationModel> updateAnnotation;

    /// <summary>
    /// tool must be set before any setter runs. Subclasses fill these fields directly while
    /// loading, so no handler fires.
    /// </summary>
    protected double adjustedThickness;
    protected ShapeSelectableFillColorType selectedFillColorType;
    protected ShapeSelectableStrokeColorType selectedStrokeColorType;
    protected ShapeType selectedShapeType;
    protected ShapeStrokeThicknessType selectedStrokeThicknessType;
    protected ShapeModel tool;

    public ShapePropertiesViewModelBase(IShapeService toolService, Action<AnnotationModel> updateAnnotation)
    {
        this.toolService = toolService;
        this.updateAnnotation = updateAnnotation;
    }

    // Shape
    public ShapeType SelectedShapeType
    {
        get => selectedShapeType;
        set
        {
            _ = Set(ref selectedShapeType, value);
            OnSelectedShapeTypeChanged(selectedShapeType);
        }
    }

    // Fill color
    public ShapeSelectableFillColorType SelectedFillColorType
    {
        get => selectedFillColorType;
        set
        {
            _ = Set(ref selectedFillColorType, value);
            OnSelectedFillColorTypeChanged(selectedFillColorType);
        }
    }

    // Stroke color
    public ShapeSelectableStrokeColorType SelectedStrokeColorType
    {
        get => selectedStrokeColorType;
        set
        {
            _ = Set(ref selectedStrokeColorType, value);
            OnSelectedStrokeColorTypeChanged(selectedStrokeColorType);
        }
    }

    // Stroke thickness
    public ShapeStrokeThicknessType SelectedStrokeThicknessType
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

    /// <summary>
    /// Only rectangle and ellipse have a fill.
    /// </summary>
    public bool IsFillEnabled => SelectedShapeType == ShapeType.Rectangle || SelectedShapeType == ShapeType.Ellipse;

    /// <summary>
    /// &amp;&amp; binds before ||, so rectangle and ellipse need a visible stroke while line and
    /// arrow are always enabled. For example, Ellipse with a Transparent stroke gives false, and
    /// Arrow gives true.
    /// </summary>
    public bool IsThicknessEnabled =>
        SelectedShapeType == ShapeType.Rectangle && SelectedStrokeColorType != ShapeSelectableStrokeColorType.Transparent ||
        SelectedShapeType == ShapeType.Ellipse && SelectedStrokeColorType != ShapeSelectableStrokeColorType.Transparent ||
        SelectedShapeType == ShapeType.Line || SelectedShapeType == ShapeType.Arrow;

    /// <summary>
    /// Trace, for a rectangle whose transparent stroke left a thickness of 0, switched to Line.
    /// Setting Red restores ExtraFine and sends updates, and the ExtraFine set then runs its
    /// handler again. Only after that does the new shape type reach tool and the callback, so the
    /// earlier updates still carry the old shape.
    /// </summary>
    private void OnSelectedShapeTypeChanged(ShapeType selectedShapeType)
    {
        // Use a visible red extra fine stroke for line or arrow shapes when the stroke is transparent
        if (selectedShapeType == ShapeType.Line && SelectedStrokeColorType == ShapeSelectableStrokeColorType.Transparent ||
            selectedShapeType == ShapeType.Arrow && SelectedStrokeColorType == ShapeSelectableStrokeColorType.Transparent)
        {
            SelectedStrokeColorType = ShapeSelectableStrokeColorType.Red;
            SelectedStrokeThicknessType = ShapeStrokeThicknessType.ExtraFine;
        }

        UpdateAnnotationOnShapeTypeChanged(selectedShapeType);

        // Both flags depend on the shape type, which the setter changed without notifying them.
        RaisePropertyChanged(nameof(IsFillEnabled));
        RaisePropertyChanged(nameof(IsThicknessEnabled));
    }

    private void OnSelectedFillColorTypeChanged(ShapeSelectableFillColorType colorType)
    {
        if (colorType == ShapeSelectableFillColorType.None)
        {
            return;
        }

        UpdateAnnotationOnFillColorChanged(ShapeService.GetColorCodeForFillColorType(colorType));
    }

    private void OnSelectedStrokeColorTypeChanged(ShapeSelectableStrokeColorType colorType)
    {
        if (colorType == ShapeSelectableStrokeColorType.None)
        {
            return;
        }

        // Set stroke thickness type to none if transparent
        if (colorType == ShapeSelectableStrokeColorType.Transparent)
        {
            // The None handler returns early, so this only clears the preset. Any zero thickness
            // comes from UpdateAnnotationOnStrokeColorChanged.
            SelectedStrokeThicknessType = ShapeStrokeThicknessType.None;
        }

        // Set stroke thickness type to extra fine if the stroke was transparent (none, with no
        // thickness on the tool; a custom slider thickness is none too, and is kept)
        if (colorType != ShapeSelectableStrokeColorType.Transparent && SelectedStrokeThicknessType == ShapeStrokeThicknessType.None && tool.StrokeThickness == 0)
        {
            SelectedStrokeThicknessType = ShapeStrokeThicknessType.ExtraFine;
        }

        UpdateAnnotationOnStrokeColorChanged(ShapeService.GetColorCodeForStrokeColorType(colorType));

        // Thickness availability depends on whether the stroke is transparent.
        RaisePropertyChanged(nameof(IsThicknessEnabled));
    }

    private void OnSelectedStrokeThicknessTypeChanged(ShapeStrokeThicknessType thicknessType)
    {
        if (thicknessType == ShapeStrokeThicknessType.None)
        {
            return;
        }

        UpdateAnnotationOnStrokeThicknessChanged(ShapeService.GetThicknessValueForThicknessType(thicknessType));

        // The backing field was written directly, so bound controls are told of the new value
        // here.
        RaisePropertyChanged(nameof(AdjustedThickness));
    }

    private void OnStrokeThicknessValueAdjusted()
    {
        // With no equality guard, every write goes through. A preset value selects its type, whose
        // handler applies and saves it again. Any other value is applied and the type is set to
        // None, which its handler ignores.
        if (!ShapeService.ShapeThicknessValues.Values.Contains(AdjustedThickness))
        {
            UpdateAnnotationOnStrokeThicknessChanged(AdjustedThickness);
            SelectedStrokeThicknessType = ShapeStrokeThicknessType.None;
        }
        else
        {
            SelectedStrokeThicknessType = ShapeService.GetSelectedStrokeThicknessType(AdjustedThickness);
        }
    }

    private void UpdateAnnotationOnShapeTypeChanged(ShapeType shapeType)
    {
        tool.ShapeType = shapeType;

        CallUpdateAnnotation();
        SaveTool(tool);
    }

    private void UpdateAnnotationOnFillColorChanged(string colorCode)
    {
        // A new brush is built from the code each time, so the model's brush is replaced rather
        // than changed.
        tool.FillColor = (SolidColorBrush)new BrushConverter().ConvertFrom(colorCode);

        CallUpdateAnnotation();
        SaveTool(tool);
    }

    private void UpdateAnnotationOnStrokeColorChanged(string colorCode)
    {
        tool.StrokeColor = (SolidColorBrush)new BrushConverter().ConvertFrom(colorCode);

        // The code is compared with the fill table's Transparent entry. When they are equal, the
        // thickness becomes 0, which is the state OnSelectedStrokeColorTypeChanged checks for when
        // restoring ExtraFine.
        if (colorCode == ShapeService.ShapeFillColors[ShapeSelectableFillColorType.Transparent])
        {
            tool.StrokeThickness = 0;
        }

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

    /// <summary>
    /// Rectangle and ellipse send their fill, while line and arrow send stroke only. A shape type
    /// outside these four sends nothing.
    /// </summary>
    protected void CallUpdateAnnotation()
    {
        switch (tool.ShapeType)
        {
            case ShapeType.Rectangle:
                updateAnnotation.Invoke(new AnnotationModel
                {
                    AnnotationType = LightEditingAnnotationType.Rectangle,
                    FillColor = tool.FillColor,
                    StrokeColor = tool.StrokeColor,
                    StrokeThickness = tool.StrokeThickness
                });
                break;
            case ShapeType.Ellipse:
                updateAnnotation.Invoke(new AnnotationModel
                {
                    AnnotationType = LightEditingAnnotationType.Ellipse,
                    FillColor = tool.FillColor,
                    StrokeColor = tool.StrokeColor,
                    StrokeThickness = tool.StrokeThickness
                });
                break;
            case ShapeType.Line:
                updateAnnotation.Invoke(new AnnotationModel
                {
                    AnnotationType = LightEditingAnnotationType.Line,
                    StrokeColor = tool.StrokeColor,
                    StrokeThickness = tool.StrokeThickness
                });
                break;
            case ShapeType.Arrow:
                updateAnnotation.Invoke(new AnnotationModel
                {
                    AnnotationType = LightEditingAnnotationType.Arrow,
                    StrokeColor = tool.StrokeColor,
                    StrokeThickness = tool.StrokeThickness
                });
                break;
        }
    }

    /// <summary>
    /// The tool panel overrides this, while the annotation panel does not, so annotation edits
    /// reach the callback but are not stored.
    /// </summary>
    protected virtual void SaveTool(ShapeModel tool)
    {
        // Base implementation does nothing, derived classes can override if needed
    }
}
