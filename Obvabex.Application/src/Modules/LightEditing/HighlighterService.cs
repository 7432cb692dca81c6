/*
 * Persists the highlighter settings under the key Highlighter through SettingsHelper. It also
 * holds static tables that map each selectable colour and thickness type to its code or value,
 * looked up in both directions through DictionaryHelper. Every colour but None is built as # plus
 * alpha A plus six hex digits of RGB, so all of them share one transparency.
 * GetHighlighterTransparentColor puts that alpha back on a brush.
 */
using Obvabex.Application.Helpers;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing
{
    public class HighlighterService : IHighlighterService
    {
        public HighlighterModel GetSavedTool()
        {
            // Reads with the same key that SaveTool writes, so the two keys must stay equal.
            return SettingsHelper.GetSavedTool<HighlighterModel>("Highlighter");
        }

        public void SaveTool(HighlighterModel tool)
        {
            SettingsHelper.SaveTool<HighlighterModel>("Highlighter", tool);
        }

        /// <summary>
        /// The fixed alpha of every highlighter colour, as two hex digits.
        /// </summary>
        public static string A = "80";

        /// <summary>
        /// Maps each selectable highlighter colour to its colour code, alpha A included.
        /// </summary>
        public static Dictionary<HighlighterSelectableStrokeColorType, string> HighlighterStrokeColors = new Dictionary<HighlighterSelectableStrokeColorType, string>()
        {
            { HighlighterSelectableStrokeColorType.None , ColorCode.None },
            { HighlighterSelectableStrokeColorType.Red , "#" + A + "FF0000" },
            { HighlighterSelectableStrokeColorType.Yellow , "#" + A + "FFFF00" },
            { HighlighterSelectableStrokeColorType.Green , "#" + A + "00FF00" },
            { HighlighterSelectableStrokeColorType.Blue , "#" + A + "0000FF" },
            { HighlighterSelectableStrokeColorType.Purple , "#" + A + "800080" },
            { HighlighterSelectableStrokeColorType.Fuchsia , "#" + A + "FF00FF" },
            { HighlighterSelectableStrokeColorType.Magenta , "#" + A + "C71585" }
        };

        /// <summary>
        /// Stroke thicknesses of the presets of the free highlighter; Min and Max bound the slider.
        /// </summary>
        public static Dictionary<HighlighterStrokeThicknessType, double> HighlighterThicknessValues = new Dictionary<HighlighterStrokeThicknessType, double>()
        {
            { HighlighterStrokeThicknessType.None , 0 },
            { HighlighterStrokeThicknessType.Min , 4 },
            { HighlighterStrokeThicknessType.ExtraFine , 8 },
            { HighlighterStrokeThicknessType.Fine , 12 },
            { HighlighterStrokeThicknessType.Medium , 16 },
            { HighlighterStrokeThicknessType.Bold , 20 },
            { HighlighterStrokeThicknessType.Max , 24 }
        };

        /// <summary>
        /// The annotation's colour with the highlighter's alpha A put back.
        /// </summary>
        public static SolidColorBrush GetHighlighterTransparentColor(SolidColorBrush brush)
        {
            var color = brush.Color;
            // Keeps the RGB and replaces the alpha: A is parsed as hex, so 80 becomes 128, and a
            // brush of #FF112233 turns into #80112233.
            return new SolidColorBrush(Color.FromArgb(Convert.ToByte(A, 16), color.R, color.G, color.B));
        }

        public static HighlighterSelectableStrokeColorType GetSelectedStrokeColorType(string colorCode)
        {
            // Reverse lookup through DictionaryHelper against the codes above, all of which carry
            // alpha A in front of the RGB digits.
            return DictionaryHelper.GetSelectedType(HighlighterStrokeColors, colorCode);
        }

        public static HighlighterStrokeThicknessType GetSelectedStrokeThicknessType(double strokeThickness)
        {
            // Reverse lookup of a thickness; the presets run from 4 to 24 in steps of 4, and 16 is
            // the Medium entry.
            return DictionaryHelper.GetSelectedType(HighlighterThicknessValues, strokeThickness);
        }

        public static string GetColorCodeForStrokeColorType(HighlighterSelectableStrokeColorType strokeColorType)
        {
            // Forward lookup from type to code; Yellow gives #80FFFF00.
            return DictionaryHelper.GetSelectedValue(HighlighterStrokeColors, strokeColorType);
        }

        public static double GetThicknessValueForThicknessType(HighlighterStrokeThicknessType strokeThicknessType)
        {
            // Forward lookup; Bold gives 20 and Max gives 24, the top of the slider.
            return DictionaryHelper.GetSelectedValue(HighlighterThicknessValues, strokeThicknessType);
        }
    }
}
