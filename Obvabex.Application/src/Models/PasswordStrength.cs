/*
 * Password strength levels that rise from None (0) to Strong (3).
 */
namespace Obvabex.Application.Models
{
    public enum PasswordStrength
    {
        None,
        Weak,
        Medium,
        Strong
    }
}
