/*
 * Backs a password form with a typed and a retyped password, both held as SecureString, and
 * validates them through the FormValidation base. Each setter re-raises change notices for the
 * matching Extra keys, and ValidateProperty answers for those keys with a required-field or
 * mismatch message. PasswordsEqual compares the two entries through unmanaged BSTR copies, and
 * UnsecurePassword returns the password as UTF-8 bytes.
 */
using System;
using System.Security;
using System.Text;
using Obvabex.Translations;
using System.Runtime.InteropServices;
using Obvabex.Application.Helpers;

namespace Obvabex.Application.Modules.EditingTools
{
    public class ProtectionModel : FormValidation
    {
        private SecureString _password, _passwordReTyped;

        public ProtectionModel()
        {
            
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                // Set returns true only when the reference changed, and only then are the Extra
                // keys re-raised. The retyped key is re-raised only once that field has text,
                // because its mismatch rule compares both entries.
                if (Set(() => Password, ref _password, value))
                {
                    RaisePropertyChanged(nameof(PasswordExtra));
                    if (PasswordReTyped != null && PasswordReTyped.Length > 0)
                    {
                        RaisePropertyChanged(nameof(PasswordReTypedExtra));
                    }
                }
            }
        }

        /// <summary>
        /// Always false; its name is the key ValidateProperty checks for the first password field.
        /// </summary>
        public bool PasswordExtra => false;

        public SecureString PasswordReTyped
        {
            get => _passwordReTyped;
            set
            {
                // This mirrors the Password setter: the first field's key is re-raised only when
                // Password has text, so a mismatch message there follows edits made here.
                if (Set(() => PasswordReTyped, ref _passwordReTyped, value))
                {
                    RaisePropertyChanged(nameof(PasswordReTypedExtra));
                    if (Password != null && Password.Length > 0)
                    {
                        RaisePropertyChanged(nameof(PasswordExtra));
                    }
                }
            }
        }

        public bool PasswordReTypedExtra => false;

        public byte[] UnsecurePassword
        {
            [System.Security.SecurityCritical]
            get
            {
                if (Password == null)
                    return Array.Empty<byte>();

                // SecureStringToBSTR makes an unmanaged copy; the finally block zeroes and frees
                // it even when conversion throws.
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

        protected override void AddInvalidProperties()
        {
            InvalidProperties.Add(nameof(PasswordExtra));
            InvalidProperties.Add(nameof(PasswordReTypedExtra));
        }

        protected override string ValidateProperty(string propertyName)
        {
            var result = string.Empty;

            switch (propertyName)
            {
                case nameof(PasswordExtra):
                    if (Password == null || Password.Length < 1)
                    {
                        result = Resource.Validation_FieldRequired;
                    }
                    else if (PasswordReTyped?.Length > 0 && !PasswordsEqual())
                    {
                        result = Resource.Validation_PasswordsMatch;
                    }

                    break;
                case nameof(PasswordReTypedExtra):
                    if (PasswordReTyped == null || PasswordReTyped.Length < 1)
                    {
                        result = Resource.Validation_FieldRequired;
                    }

                    else if (Password?.Length > 0 && !PasswordsEqual())
                    {
                        result = Resource.Validation_PasswordsMatch;
                    }
                    break;
            }

            return result;
        }

        private bool PasswordsEqual()
        {
            // Null on either side, or a differing character count, counts as unequal before any
            // unmanaged copy is made.
            if (Password == null || PasswordReTyped == null)
                return false;

            if (Password.Length != PasswordReTyped.Length)
                return false;

            var bstr1 = Marshal.SecureStringToBSTR(Password);
            var bstr2 = Marshal.SecureStringToBSTR(PasswordReTyped);
            try
            {
                // A BSTR stores its byte length in the four bytes before the pointer. For UTF-16
                // text this is twice the character count, so the loop walks every byte of both
                // strings.
                var len1 = Marshal.ReadInt32(bstr1, -4);
                var len2 = Marshal.ReadInt32(bstr2, -4);

                if (len1 != len2)
                    return false;

                // Each byte pair is XORed and ORed into result, with no early exit. Example: "ab"
                // and "ac" are four bytes each and only the third byte differs; 0x62 ^ 0x63 =
                // 0x01, so result ends as 1 and the method returns false.
                int result = 0;
                for (int i = 0; i < len1; i++)
                {
                    byte b1 = Marshal.ReadByte(bstr1 + i);
                    byte b2 = Marshal.ReadByte(bstr2 + i);
                    result |= b1 ^ b2;
                }
                return result == 0;
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr1);
                Marshal.ZeroFreeBSTR(bstr2);
            }
        }
    }
}
