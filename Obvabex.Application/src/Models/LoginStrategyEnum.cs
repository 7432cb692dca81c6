/*
 * Internal login methods. The default value 0 is Register, while None is 6.
 */
namespace Obvabex.Application.Models
{
    internal enum LoginStrategyEnum
    {
        Register,
        Password,
        Google,
        Facebook,
        Apple,
        TwoFactor,
        None
    }
}
