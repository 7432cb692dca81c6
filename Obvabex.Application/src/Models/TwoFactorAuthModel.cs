using GalaSoft.MvvmLight;

namespace Obvabex.Application.Models
{
    /// <summary>
    /// The state of a sign-in that waits for its two-factor verification code.
    /// </summary>
    public class TwoFactorAuthModel : ObservableObject
    {
        private string _email;
        private string _token;
        private string _verificationCode;

        public string Email
        {
            get => _email;
            set => Set(ref _email, value);
        }

        public string Token
        {
            get => _token;
            set => Set(ref _token, value);
        }

        public string VerificationCode
        {
            get => _verificationCode;
            set => Set(ref _verificationCode, value);
        }
    }
}
