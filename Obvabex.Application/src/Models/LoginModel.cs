/*
 * Login form model whose email and password are checked through the FormValidation base, with
 * password length bounds supplied by the caller. The password is held as a SecureString, and
 * UnsecurePassword copies it into a plain string whenever a check needs its characters. Length
 * checks are reported under the name PasswordExtra instead of Password.
 */
using Obvabex.Application.Helpers;
using Obvabex.Translations;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;

namespace Obvabex.Application.Models
{
    public class LoginModel : FormValidation
    {
        private readonly int _passwordMinLength;
        private readonly int _passwordMaxLength;

        /// <summary>
        /// With the defaults 0 and int.MaxValue, a password of any length passes.
        /// </summary>
        public LoginModel(int passwordMinLength = 0, int passwordMaxLength = int.MaxValue)
        {
            _passwordMinLength = passwordMinLength;
            _passwordMaxLength = passwordMaxLength;

            InvalidProperties.Add(nameof(Email));
            InvalidProperties.Add(nameof(PasswordExtra));
        }

        string _email;
        [EmailAddress]
        [Required(AllowEmptyStrings = false)]
        public string Email
        {
            get => _email;
            set => Set(ref _email, value);
        }

        SecureString _password;
        [Required(AllowEmptyStrings = false)]
        public SecureString Password
        {
            get => _password;
            set
            {
                Set(ref _password, value);
                // Password has no case of its own in ValidateProperty, so each set also announces
                // PasswordExtra, the name its length check runs under.
                RaisePropertyChanged(nameof(PasswordExtra));
            }
        }

        public bool PasswordExtra => false;

        public string UnsecurePassword
        {
            [SecurityCritical]
            get
            {
                // Null and empty both yield null, and the length checks below treat null as
                // passing.
                if (Password == null || Password.Length < 1)
                {
                    return null;
                }

                var ptr = Marshal.SecureStringToBSTR(Password);

                try
                {
                    return Marshal.PtrToStringBSTR(ptr);
                }
                finally
                {
                    // ZeroFreeBSTR clears the unmanaged copy before freeing it, even if the
                    // conversion throws.
                    Marshal.ZeroFreeBSTR(ptr);
                }
            }
        }

        protected override string ValidateProperty(string propertyName)
        {
            var message = string.Empty;
            switch (propertyName)
            {
                case "Email":
                    // A blank email gives no message here; only a non-blank value that fails the
                    // pattern does.
                    if (!string.IsNullOrWhiteSpace(Email) && !new Regex(@"\b[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}\b", RegexOptions.IgnoreCase).IsMatch(Email))
                    {
                        message = Resource.Validation_EmailInvalid;
                    }
                    break;
                case "PasswordExtra":
                    // Comparisons on a null length are false, so no password means no message.
                    // With a minimum of 10, a 7-character password gives 7 < 10 and the too-short
                    // message.
                    if (UnsecurePassword?.Length < _passwordMinLength || UnsecurePassword?.Length > _passwordMaxLength)
                    {
                        message = string.Format(Resource.Validation_PasswordTooShort, _passwordMinLength);
                    }
                    break;
            }
            return message;
        }
    }
}
