/*
 * Names the profile page sections a link can target.
 */
namespace ObvaBex.Desktop.Auth.Models;

public enum ProfileAppLinkSection
{
    Password,
    BillingSubscription,
    CompanyInfo,
    Invoices,
    Team,
    EmailNotifications,
    ProOptions,
    Profile
}
