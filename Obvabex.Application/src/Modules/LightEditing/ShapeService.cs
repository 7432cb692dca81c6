/*
 * Persists the shape settings under the key Shape through SettingsHelper. It holds three static
 * tables, for stroke colours, fill colours and thickness presets, each read in both directions
 * through DictionaryHelper. Stroke and fill use separate enum types but the same eight ColorCode
 * constants, including Transparent, which the pencil table lacks. The thickness presets equal
 * those of the pencil.
 */
using Obvabex.Application.Helpers;
using System.Collections.Generic;

namespace Obvabex.Application.Modules.LightEditing
{
    public class ShapeService : IShapeService
    {
        public ShapeModel GetSavedTool()
        {
            // Reads with the same key that SaveTool writes; the two must stay equal.
            return SettingsHelper.GetSavedTool<ShapeModel>("Shape");
        }

        public void SaveTool(ShapeModel tool)
        {
            SettingsHelper.SaveTool<ShapeModel>("Shape", tool);
        }

        /// <summary>
        /// Maps each selectable stroke colour to its colour code.
        /// </summary>
        public static Dictionary<ShapeSelectableStrokeColorType, string> ShapeStrokeColors = new Dictionary<ShapeSelectableStrokeColorType, string>()
        {
            { ShapeSelectableStrokeColorType.None , ColorCode.None },
            { ShapeSelectableStrokeColorType.Red , ColorCode.Red },
            { ShapeSelectableStrokeColorType.Yellow , ColorCode.Yellow },
            { ShapeSelectableStrokeColorType.Green , ColorCode.Green },
            { ShapeSelectableStrokeColorType.Blue , ColorCode.Blue },
            { ShapeSelectableStrokeColorType.Black , ColorCode.Black },
            { ShapeSelectableStrokeColorType.White , ColorCode.White },
            { ShapeSelectableStrokeColorType.Transparent , ColorCode.Transparent }
        };

        /// <summary>
        /// Maps each selectable fill colour to its colour code.
        /// </summary>
        public static Dictionary<ShapeSelectableFillColorType, string> ShapeFillColors = new Dictionary<ShapeSelectableFillColorType, string>()
        {
            { ShapeSelectableFillColorType.None , ColorCode.None },
            { ShapeSelectableFillColorType.Red , ColorCode.Red },
            { ShapeSelectableFillColorType.Yellow , ColorCode.Yellow },
            { ShapeSelectableFillColorType.Green , ColorCode.Green },
            { ShapeSelectableFillColorType.Blue , ColorCode.Blue },
            { ShapeSelectableFillColorType.Black , ColorCode.Black },
            { ShapeSelectableFillColorType.White , ColorCode.White },
            { ShapeSelectableFillColorType.Transparent , ColorCode.Transparent }
        };

        /// <summary>
        /// Stroke thicknesses of the presets; Min and Max bound the slider.
        /// </summary>
        public static Dictionary<ShapeStrokeThicknessType, double> ShapeThicknessValues = new Dictionary<ShapeStrokeThicknessType, double>()
        {
            { ShapeStrokeThicknessType.None , 0 },
            { ShapeStrokeThicknessType.Min , 1 },
            { ShapeStrokeThicknessType.ExtraFine , 2 },
            { ShapeStrokeThicknessType.Fine , 3 },
            { ShapeStrokeThicknessType.Medium , 5 },
            { ShapeStrokeThicknessType.Bold , 8 },
            { ShapeStrokeThicknessType.Max , 12 }
        };

        public static ShapeSelectableStrokeColorType GetSelectedStrokeColorType(string colorCode)
        {
            // Resolves against the stroke table only. Use GetSelectedFillColorType for a fill
            // code, since the same code maps to a different enum type there.
            return DictionaryHelper.GetSelectedType(ShapeStrokeColors, colorCode);
        }

        public static ShapeSelectableFillColorType GetSelectedFillColorType(string colorCode)
        {
            // Resolves against ShapeFillColors, so the Red code yields
            // ShapeSelectableFillColorType.Red here, even though it equals the stroke code.
            return DictionaryHelper.GetSelectedType(ShapeFillColors, colorCode);
        }

        public static ShapeStrokeThicknessType GetSelectedStrokeThicknessType(double strokeThickness)
        {
            // Reverse lookup of a width among 0, 1, 2, 3, 5, 8 and 12; 3 is the Fine entry.
            return DictionaryHelper.GetSelectedType(ShapeThicknessValues, strokeThickness);
        }

        public static string GetColorCodeForStrokeColorType(ShapeSelectableStrokeColorType strokeColorType)
        {
            // Forward lookup from a stroke type to its ColorCode constant.
            return DictionaryHelper.GetSelectedValue(ShapeStrokeColors, strokeColorType);
        }

        public static string GetColorCodeForFillColorType(ShapeSelectableFillColorType fillColorType)
        {
            // Forward lookup for fill; Transparent gives ColorCode.Transparent, the same constant
            // as for stroke.
            return DictionaryHelper.GetSelectedValue(ShapeFillColors, fillColorType);
        }

        public static double GetThicknessValueForThicknessType(ShapeStrokeThicknessType strokeThicknessType)
        {
            // Forward lookup; Min gives 1 and Max gives 12, the slider bounds.
            return DictionaryHelper.GetSelectedValue(ShapeThicknessValues, strokeThicknessType);
        }
    }
}
