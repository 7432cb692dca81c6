/*
 * Registration model that grades a password's strength and requires it to be Strong, reusing
 * LoginModel's email check. Each rule property decodes the password afresh through
 * UnsecurePassword. RulesMetCount adds up five of the rules, and PasswordStrength maps that count
 * to a level. The constructor ties all of these properties to Password through the base class's
 * dependency registration.
 */
using Obvabex.Application.Helpers;
using Obvabex.Translations;
using System;
using System.Linq;

namespace Obvabex.Application.Models
{
    public class RegisterModel : LoginModel
    {
        public const int PasswordMinLength = 10;
        public const int PasswordMaxLength = 64;
        public const string SpecialChars = @"!@#$%^&*()-_+=.";

        public RegisterModel() : base(PasswordMinLength, PasswordMaxLength)
        {
            AddValidationDependency(nameof(Password), nameof(HasContent));
            AddValidationDependency(nameof(Password), nameof(HasMinLength));
            AddValidationDependency(nameof(Password), nameof(HasLowercase));
            AddValidationDependency(nameof(Password), nameof(HasUppercase));
            AddValidationDependency(nameof(Password), nameof(HasBothCases));
            AddValidationDependency(nameof(Password), nameof(HasDigit));
            AddValidationDependency(nameof(Password), nameof(HasSpecialChar));
            AddValidationDependency(nameof(Password), nameof(RulesMetCount));
            AddValidationDependency(nameof(Password), nameof(PasswordStrength));
        }

        public bool HasContent => !string.IsNullOrEmpty(UnsecurePassword);

        /// <summary>
        /// A null password makes both comparisons false, so the result is false.
        /// </summary>
        public bool HasMinLength =>
            UnsecurePassword?.Length >= PasswordMinLength &&
            UnsecurePassword?.Length <= PasswordMaxLength;

        /// <summary>
        /// char.IsLower and char.IsUpper follow Unicode categories, so non-ASCII letters count,
        /// whereas HasDigit accepts only the ASCII digits 0 to 9.
        /// </summary>
        public bool HasLowercase => UnsecurePassword?.Any(char.IsLower) ?? false;

        public bool HasUppercase => UnsecurePassword?.Any(char.IsUpper) ?? false;

        public bool HasBothCases => HasLowercase && HasUppercase;

        public bool HasDigit => UnsecurePassword?.Any(c => c >= '0' && c <= '9') ?? false;

        public bool HasSpecialChar =>
            UnsecurePassword?.Any(c => SpecialChars.IndexOf(c) >= 0) ?? false;

        /// <summary>
        /// HasContent and HasBothCases are not counted, so the result runs from 0 to 5.
        /// </summary>
        public int RulesMetCount =>
            (HasMinLength ? 1 : 0) +
            (HasLowercase ? 1 : 0) +
            (HasUppercase ? 1 : 0) +
            (HasDigit ? 1 : 0) +
            (HasSpecialChar ? 1 : 0);

        public PasswordStrength PasswordStrength
        {
            get
            {
                if (string.IsNullOrEmpty(UnsecurePassword))
                {
                    return PasswordStrength.None;
                }

                var metCount = RulesMetCount;
                // Example: Password12 is 10 characters with lowercase, uppercase and a digit but
                // no special character, so 4 rules give Medium; Password12! meets all 5 and is
                // Strong.
                if (metCount <= 2)
                {
                    return PasswordStrength.Weak;
                }

                if (metCount <= 4)
                {
                    return PasswordStrength.Medium;
                }

                return PasswordStrength.Strong;
            }
        }

        protected override string ValidateProperty(string propertyName)
        {
            // This replaces LoginModel's length-only message for PasswordExtra: an empty password
            // gives no message, and anything short of Strong gives the too-weak message.
            if (propertyName == nameof(PasswordExtra))
            {
                if (string.IsNullOrEmpty(UnsecurePassword))
                {
                    return string.Empty;
                }

                if (PasswordStrength != PasswordStrength.Strong)
                {
                    return Resource.Password_TooWeak;
                }

                return string.Empty;
            }
            return base.ValidateProperty(propertyName);
        }
    }
}
