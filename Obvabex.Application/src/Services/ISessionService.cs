/*
 * Exposes the current user's authentication state and profile fields and raises a status-change
 * notice on demand. It also refreshes the state asynchronously, optionally with a network check.
 */
using Obvabex.Desktop.Services.Interfaces;
using System.Threading.Tasks;

namespace Obvabex.Application.Services
{
    public interface ISessionService
    {
        public void RaiseAuthenticationStatusChanged ();
        public bool IsAuthenticated { get; }
        public bool IsProUser { get; }
        public bool IsAnonymous { get; }
        public string UserId { get; }
        public string Name { get; }
        public string Email { get; }
        public string ProfileLetter { get; }
        public bool EmailVerified { get; }
        Task UpdateAuthenticationStateAsync(bool checkNetwork = false);
    }
}
