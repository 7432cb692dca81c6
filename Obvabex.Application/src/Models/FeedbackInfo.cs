/*
 * Holds a feedback form's text and reply email and checks them through the FormValidation base.
 * ValidateProperty returns an empty string when a named field is acceptable and a localized
 * message when it is not.
 */
using Obvabex.Application.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Obvabex.Translations;

namespace Obvabex.Application.Models
{
    public class FeedbackInfo : FormValidation
    {
        [Required(AllowEmptyStrings = false)]
        public string Text { get; set; }

        [EmailAddress]
        [Required(AllowEmptyStrings = false)]
        public string Email { get; set; }

        public FeedbackInfo()
        {
            // Both field names go into the base class's InvalidProperties list at construction,
            // before any value is entered.
            InvalidProperties.Add(nameof(Email));
            InvalidProperties.Add(nameof(Text));
        }

        protected override string ValidateProperty(string propertyName)

        {
            var message = string.Empty;
            switch (propertyName)
            {
                case "Text":
                    if (string.IsNullOrWhiteSpace(Text))
                    {
                        message = Resource.Validation_FieldRequired;
                    }
                    break;
                case "Email":
                    if ((string.IsNullOrWhiteSpace(Email)) || (!new Regex(@"\b[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}\b", RegexOptions.IgnoreCase).IsMatch(Email)))
                    {
                        message = Resource.Validation_EmailInvalid;
                    }
                    break;
            }
            return message;
        }
    }
}
