/*
 * Saves and loads the text tool under the settings key "Text". It also maps between the colors and
 * font sizes offered in the text panel and the values stored in a TextModel. The two static tables
 * serve both directions: the GetSelected methods turn a stored value into its selector entry
 * through DictionaryHelper.GetSelectedType, and the GetFor methods turn a selector entry into the
 * value to apply through GetSelectedValue. Both tables include a None entry.
 */
using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.LightEditing;
using System.Collections.Generic;

namespace Obvabex.Application.Modules.LightEditing
{
    public class TextService : ITextService
    {
        public TextModel GetSavedTool()
        {
            // The same key is used by SaveTool, so the two methods must stay in step.
            return SettingsHelper.GetSavedTool<TextModel>("Text");
        }

        public void SaveTool(TextModel tool)
        {
            SettingsHelper.SaveTool<TextModel>("Text", tool);
        }

        /// <summary>
        /// The keys are the colors the text panel offers. A new color needs both an enum member and
        /// an entry here.
        /// </summary>
        public static Dictionary<TextSelectableForegroundColorType, string> TextForegroundColors = new Dictionary<TextSelectableForegroundColorType, string>()
        {
            { TextSelectableForegroundColorType.None , ColorCode.None },
            { TextSelectableForegroundColorType.Red , ColorCode.Red },
            { TextSelectableForegroundColorType.Yellow , ColorCode.Yellow },
            { TextSelectableForegroundColorType.Green , ColorCode.Green },
            { TextSelectableForegroundColorType.Blue , ColorCode.Blue },
            { TextSelectableForegroundColorType.Black , ColorCode.Black },
            { TextSelectableForegroundColorType.Gray , ColorCode.Gray },
            { TextSelectableForegroundColorType.White , ColorCode.White }
        };

        /// <summary>
        /// The sizes rise from Min at 8 to Max at 72; None maps to 0. For example, a stored font
        /// size of 14 maps back to Third.
        /// </summary>
        public static Dictionary<TextFontSizeType, double> TextFontSizes = new Dictionary<TextFontSizeType, double>()
        {
            { TextFontSizeType.None , 0 },
            { TextFontSizeType.Min , 8 },
            { TextFontSizeType.First , 10 },
            { TextFontSizeType.Second , 12 },
            { TextFontSizeType.Third , 14 },
            { TextFontSizeType.Fourth , 16 },
            { TextFontSizeType.Fifth , 24 },
            { TextFontSizeType.Sixth , 36 },
            { TextFontSizeType.Seventh , 48 },
            { TextFontSizeType.Max , 72 }
        };

        public static TextSelectableForegroundColorType GetSelectedForegroundColorType(string colorCode)
        {
            // What an unmatched color code returns depends on DictionaryHelper.GetSelectedType.
            return DictionaryHelper.GetSelectedType(TextForegroundColors, colorCode);
        }

        public static TextFontSizeType GetSelectedFontSizeType(double fontSize)
        {
            // Matches the font size exactly against the table values, so a size such as 13 matches
            // no entry.
            return DictionaryHelper.GetSelectedType(TextFontSizes, fontSize);
        }

        public static string GetColorCodeForForegroundColorType(TextSelectableForegroundColorType foregroundColorType)
        {
            return DictionaryHelper.GetSelectedValue(TextForegroundColors, foregroundColorType);
        }

        public static double GetFontSizeForFontSizeType(TextFontSizeType fontSizeType)
        {
            // Turns a selector entry into the size to apply; for example, Fifth gives 24.
            return DictionaryHelper.GetSelectedValue(TextFontSizes, fontSizeType);
        }
    }
}
