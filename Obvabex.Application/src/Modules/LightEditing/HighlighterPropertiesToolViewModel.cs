/*
 * Holds the highlighter settings used to draw new highlights. On construction it loads the tool
 * the service has saved, or builds a Free highlighter from the table defaults when nothing is
 * saved, and passes it out through the update callback. Setup writes the base class's protected
 * fields directly instead of using its public setters, so no update-and-save chain runs halfway
 * through. It then raises the change notifications for every bound property in one pass. Later
 * edits made through the base class's setters are persisted by the SaveTool override.
 */
using Obvabex.Application.Helpers;
using Obvabex.Application.Services;
using System;
using System.Windows.Media;
using static Obvabex.Application.Helpers.SettingsHelper;

namespace Obvabex.Application.Modules.LightEditing;

public class HighlighterPropertiesToolViewModel : HighlighterPropertiesViewModelBase
{
    /// <summary>
    /// The defaults are read from the service's color and thickness tables, so changing the Red or
    /// ExtraFine entries there also changes the tool used when nothing is saved.
    /// </summary>
    private static readonly HighlighterType DefaultHighlighterType = HighlighterType.Free;
    private static readonly string DefaultStrokeColorCode = HighlighterService.HighlighterStrokeColors[HighlighterSelectableStrokeColorType.Red];
    private static readonly double DefaultStrokeThicknessValue = HighlighterService.HighlighterThicknessValues[HighlighterStrokeThicknessType.ExtraFine];
    
    private bool _isExpanded = true;

    public HighlighterPropertiesToolViewModel(IHighlighterService toolService,
                                              Action<AnnotationModel> updateAnnotation) : base(toolService, updateAnnotation)
    {
        // Runs inside the constructor, so the tool is already set and the update callback has
        // already fired before the caller gets this instance back.
        InitTool();
    }

    public void InitTool()
    {
        // Get saved tool
        var savedTool = toolService.GetSavedTool();

        if (savedTool != null)
        {
            SetSavedTool(savedTool);
        }
        else
        {
            SetDefaultTool();
        }

        // Setup wrote only backing fields, which notify nothing, so the bindings are refreshed
        // here. IsThicknessEnabled is derived from SelectedHighlighterType and needs its own
        // notification.
        RaisePropertyChanged("SelectedHighlighterType");
        RaisePropertyChanged("SelectedStrokeColorType");
        RaisePropertyChanged("SelectedStrokeThicknessType");
        RaisePropertyChanged("AdjustedThickness");
        RaisePropertyChanged("IsThicknessEnabled");
    }

    private void SetSavedTool(HighlighterModel savedTool)
    {
        // Apply saved tool
        tool = savedTool;
        // CallUpdateAnnotation reads tool, so the saved model must be assigned before this call.
        CallUpdateAnnotation();

        // Set view properties to saved tool:
        selectedHighlighterType = savedTool.HighlighterType;
        // The saved brush's full color string, alpha included, is matched against the color table
        // as it is, with no alpha replacement.
        selectedStrokeColorType = HighlighterService.GetSelectedStrokeColorType(savedTool.StrokeColor.Color.ToString());
        // Unlike the annotation panel, the thickness is read for every highlighter type here, Text
        // included.
        selectedStrokeThicknessType = HighlighterService.GetSelectedStrokeThicknessType(savedTool.StrokeThickness);
        adjustedThickness = savedTool.StrokeThickness;
    }

    private void SetDefaultTool()
    {

        // Create default annotation
        var brushConverter = new BrushConverter();
        // The default tool sets no selectedHighlighterType. That field stays at its default enum
        // value while the tool itself is Free.
        tool = new HighlighterModel()
        {
            HighlighterType = DefaultHighlighterType,
            StrokeColor = (SolidColorBrush)brushConverter.ConvertFrom(DefaultStrokeColorCode),
            StrokeThickness = DefaultStrokeThicknessValue,
        };
        // Reports the default tool right away, so the owner gets a Free highlighter even before
        // the user changes anything.
        CallUpdateAnnotation();

        // Set view properties to default annotation:
        selectedStrokeColorType = HighlighterService.GetSelectedStrokeColorType(DefaultStrokeColorCode);
        selectedStrokeThicknessType = HighlighterService.GetSelectedStrokeThicknessType(DefaultStrokeThicknessValue);
        // Keeps the free-entry thickness equal to the preset, so OnStrokeThicknessValueAdjusted
        // sees no difference and returns early.
        adjustedThickness = DefaultStrokeThicknessValue;
    }

    protected override void SaveTool(HighlighterModel tool)
    {
        // The base class calls this after each type, color or thickness change. Only this panel
        // overrides it, so edits made in the annotation panel, which keeps the empty base method,
        // are never saved as the tool.
        toolService.SaveTool(tool);
    }

    /// <summary>
    /// Not persisted; each new instance starts expanded.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            Set(ref _isExpanded, value);
        }
    }
}
