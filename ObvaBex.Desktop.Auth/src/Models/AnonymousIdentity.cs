/*
 * Marks a signed-out session; logout sets this identity on the principal.
 */
namespace ObvaBex.Desktop.Auth.Models
{
    public class AnonymousIdentity : UserIdentity
    {
        public AnonymousIdentity() { }
    }
}
