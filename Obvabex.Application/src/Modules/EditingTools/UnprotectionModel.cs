/*
 * Backs a single-password form for removing protection, validated through FormValidation under the
 * PasswordExtra key. Setting CodeTriggeredError to true re-raises that key while the flag reads
 * true and then clears the flag, so ValidateProperty can report an incorrect password.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using Obvabex.Translations;
using Obvabex.Application.Helpers;

namespace Obvabex.Application.Modules.EditingTools
{
    public class UnprotectionModel : FormValidation
    {
        private SecureString _password;
        private bool _codeTriggeredError;

        public SecureString Password
        {
            get => _password;
            set
            {
                if (Set(() => Password, ref _password, value))
                {
                    RaisePropertyChanged(nameof(PasswordExtra));
                }
            }
        }

        public bool PasswordExtra => false;

        public bool CodeTriggeredError
        {
            get => _codeTriggeredError;
            set
            {
                // Order matters: the flag is set, the validation key is re-raised while it reads
                // true, and only then is the field cleared, without a change notice, so later
                // validations stop reporting the wrong password.
                Set(() => CodeTriggeredError, ref _codeTriggeredError, value);
                RaisePropertyChanged(nameof(PasswordExtra));
                _codeTriggeredError = false;
            }
        }

        public byte[] UnsecurePassword
        {
            [System.Security.SecurityCritical]
            get
            {
                if (Password == null)
                    return Array.Empty<byte>();

                var bstr = Marshal.SecureStringToBSTR(Password);
                try
                {
                    var managedString = Marshal.PtrToStringBSTR(bstr);
                    return Encoding.UTF8.GetBytes(managedString);
                }
                finally
                {
                    Marshal.ZeroFreeBSTR(bstr);
                }
            }
        }


        protected override string ValidateProperty(string propertyName)
        {
            var result = string.Empty;

            if (propertyName == nameof(PasswordExtra))
            {
                // With a null Password, the lifted comparison null < 1 is false, so no required
                // message appears; only an empty SecureString triggers it. The required message
                // takes priority over the incorrect-password one.
                if (Password?.Length < 1)
                {
                    result = Resource.Validation_FieldRequired;
                }
                else if (_codeTriggeredError)
                {
                    result = Resource.Password_Incorrect;
                }
            }

            return result;
        }
    }
}
