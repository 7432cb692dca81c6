/*
 * Persists the pencil settings under the key Pencil through SettingsHelper. It also holds static
 * tables that map each selectable colour type to a ColorCode constant and each thickness type to a
 * width, looked up in both directions through DictionaryHelper. Unlike the highlighter, these
 * colours carry no added alpha, and they include Black, Gray and White.
 */
using Obvabex.Application.Helpers;
using System.Collections.Generic;

namespace Obvabex.Application.Modules.LightEditing
{
    public class PencilService : IPencilService
    {
        public PencilModel GetSavedTool()
        {
            // Reads with the same key that SaveTool writes; the two must stay equal.
            return SettingsHelper.GetSavedTool<PencilModel>("Pencil");
        }

        public void SaveTool(PencilModel tool)
        {
            SettingsHelper.SaveTool<PencilModel>("Pencil", tool);
        }

        /// <summary>
        /// Maps each selectable pencil colour to its colour code. None is an entry too, so a code
        /// that matches no real colour can still resolve to a type.
        /// </summary>
        public static Dictionary<PencilSelectableStrokeColorType, string> PencilStrokeColors = new Dictionary<PencilSelectableStrokeColorType, string>()
        {
            { PencilSelectableStrokeColorType.None , ColorCode.None },
            { PencilSelectableStrokeColorType.Red , ColorCode.Red },
            { PencilSelectableStrokeColorType.Yellow , ColorCode.Yellow },
            { PencilSelectableStrokeColorType.Green , ColorCode.Green },
            { PencilSelectableStrokeColorType.Blue , ColorCode.Blue },
            { PencilSelectableStrokeColorType.Black , ColorCode.Black },
            { PencilSelectableStrokeColorType.Gray , ColorCode.Gray },
            { PencilSelectableStrokeColorType.White , ColorCode.White }
        };

        /// <summary>
        /// Stroke thicknesses of the presets; Min and Max bound the slider.
        /// </summary>
        public static Dictionary<PencilStrokeThicknessType, double> PencilThicknessValues = new Dictionary<PencilStrokeThicknessType, double>()
        {
            { PencilStrokeThicknessType.None , 0 },
            { PencilStrokeThicknessType.Min , 1 },
            { PencilStrokeThicknessType.ExtraFine , 2 },
            { PencilStrokeThicknessType.Fine , 3 },
            { PencilStrokeThicknessType.Medium , 5 },
            { PencilStrokeThicknessType.Bold , 8 },
            { PencilStrokeThicknessType.Max , 12 }
        };

        public static PencilSelectableStrokeColorType GetSelectedStrokeColorType(string colorCode)
        {
            // Reverse lookup through DictionaryHelper from a colour code to its type in
            // PencilStrokeColors.
            return DictionaryHelper.GetSelectedType(PencilStrokeColors, colorCode);
        }

        public static PencilStrokeThicknessType GetSelectedStrokeThicknessType(double strokeThickness)
        {
            // Reverse lookup of a width; the presets run 1, 2, 3, 5, 8 and 12, so 5 is the Medium
            // entry.
            return DictionaryHelper.GetSelectedType(PencilThicknessValues, strokeThickness);
        }

        public static string GetColorCodeForStrokeColorType(PencilSelectableStrokeColorType strokeColorType)
        {
            // Forward lookup from a colour type to its ColorCode constant.
            return DictionaryHelper.GetSelectedValue(PencilStrokeColors, strokeColorType);
        }

        public static double GetThicknessValueForThicknessType(PencilStrokeThicknessType strokeThicknessType)
        {
            // Forward lookup; Bold gives 8 and Max gives 12, the top of the slider.
            return DictionaryHelper.GetSelectedValue(PencilThicknessValues, strokeThicknessType);
        }
    }
}
