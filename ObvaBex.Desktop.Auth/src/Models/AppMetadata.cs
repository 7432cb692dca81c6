/*
 * Carries the account service's subscription flags as Newtonsoft maps them from snake_case JSON
 * keys; a key missing from the body leaves its flag false.
 */
using System;
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// Subscription facts from the account service; ApiUser.SubscriptionStatus is derived from them.
/// </summary>
public class AppMetadata
{
    /// <summary>
    /// Nullable, so a body without an expiration date reads as null rather than DateTime.MinValue.
    /// </summary>
    [JsonProperty("expiration_date")]
    public DateTime? ExpirationDate { get; set; }

    [JsonProperty("free_account")]
    public bool FreeAccount { get; set; }

    [JsonProperty("is_b2b")]
    public bool IsB2B { get; set; }

    [JsonProperty("invited_user")]
    public bool InvitedUser { get; set; }

    [JsonProperty("last_payment_failed")]
    public bool LastPaymentFailed { get; set; }

    [JsonProperty("is_in_free_trial_period")]
    public bool IsInFreeTrialPeriod { get; set; }

    [JsonProperty("signed_up")]
    public bool SignedUp { get; set; }

    [JsonProperty("free_trial_user")]
    public bool FreeTrialUser { get; set; }

    [JsonProperty("canceled")]
    public bool Canceled { get; set; }
}
