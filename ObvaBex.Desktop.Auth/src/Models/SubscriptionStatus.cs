/*
 * Lists the seven states that ApiUser.SubscriptionStatus can return.
 */
namespace ObvaBex.Desktop.Auth.Models;

public enum SubscriptionStatus
{
    Canceled,
    FreePro,
    Pro,
    InTrial,
    GracePeriod,
    Expired,
    None
}
