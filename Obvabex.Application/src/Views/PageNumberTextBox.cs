using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obvabex.Application.Views
{
    /// <summary>
    /// A TextBox control that allows input of page numbers only.
    /// </summary>
    public class PageNumberTextBox : TextBox
    {
        /// <summary>
        /// Handles the preview text input event.
        /// </summary>
        /// <param name="e">The event arguments for the text input event.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only whole numbers from 1 upward pass; "0", "05" and an empty entry are refused.
            var regex = new Regex("^[1-9]\\d*$");
            // Checks the text as it would read after the insert, e.g. typing "3" at the start of
            // "12" gives "312".
            e.Handled = !regex.IsMatch(Text.Insert(SelectionStart, e.Text));
            
            base.OnPreviewTextInput(e);
        }
    }
}
