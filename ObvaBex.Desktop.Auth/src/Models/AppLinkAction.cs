/*
 * Names the in-app destinations or actions a link can open.
 */
namespace ObvaBex.Desktop.Auth.Models;

public enum AppLinkAction
{
    ShowBillingSubscription,
    ShowProfile,
    Support,
    About,
    Legal,
    ResetPassword,
    Payment
}
