using GalaSoft.MvvmLight;

namespace Obvabex.Application.Models
{
    /// <summary>
    /// The state shown by the upsell window.
    /// </summary>
    public class UpsellModel : ObservableObject
    {
        private bool _isAuthenticated;

        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            set => Set(ref _isAuthenticated, value);
        }
    }
}
