/*
 * Maps a JSON user profile onto properties through Newtonsoft property names and derives a
 * subscription status from the app metadata. Also holds the request body for exchanging a
 * multi-factor token and one-time password for a grant.
 */
using System;
using Newtonsoft.Json;
using ObvaBex.Desktop.Extensions;

namespace ObvaBex.Desktop.Auth.Models;

public class ApiUser
{
    public const int GRACE_PERIOD_DAYS = 10;
        
    [JsonProperty("user_id")]
    public string Id { get; set; }
        
    [JsonProperty("email")]
    public string Email { get; set; }
        
    [JsonProperty("email_verified")]
    public bool EmailVerified { get; set; }
        
    [JsonProperty("user_metadata")]
    public UserMetadata UserMetadata { get; set; }
    
    [JsonProperty("app_metadata")]
    public AppMetadata AppMetadata { get; set; }

    public SubscriptionStatus SubscriptionStatus
    {
        get
        {
            if(AppMetadata == null)
        		return SubscriptionStatus.None;
            var expirationDate = AppMetadata.ExpirationDate;
            TimeSpan timeToExpiration = expirationDate.HasValue ? expirationDate.Value - DateTime.Now : TimeSpan.FromDays(-2);
            // A date counts as expired only after more than a full day has passed. At 0.5 days
            // past it is still active; at 1.5 days past (-1.5 + 1 < 0) it is expired.
            bool hasExpired = expirationDate.HasValue && timeToExpiration.TotalDays + 1 < 0;
            bool isFreePlusUser = AppMetadata.FreeAccount && !AppMetadata.IsB2B;
            // This is checked before expiry, so invited users and free non-B2B accounts stay
            // FreePro even after their expiration date.
            if (AppMetadata.InvitedUser || isFreePlusUser)
                return SubscriptionStatus.FreePro;
            if (hasExpired)
            {
                //grace period applies only to recently expired customers whose last payment failed
                if (AppMetadata.LastPaymentFailed && timeToExpiration.TotalDays + GRACE_PERIOD_DAYS >= 0)
                {
                    return SubscriptionStatus.GracePeriod;
                }
                return SubscriptionStatus.Expired;
            }
            if (!AppMetadata.IsInFreeTrialPeriod && AppMetadata.SignedUp)
                return SubscriptionStatus.Pro;
            if (AppMetadata.FreeTrialUser && AppMetadata.IsInFreeTrialPeriod)
                return SubscriptionStatus.InTrial;
            if (AppMetadata.Canceled)
                return SubscriptionStatus.Canceled;
            return SubscriptionStatus.None;
        }
    }
}
/// <summary>
/// The grant type defaults to a fixed URI, so callers set only the client, token and code.
/// </summary>
internal class TwoFactorGrantRequest
{
    [JsonProperty("client_id")]
    public string ClientId { get; set; }
    
    [JsonProperty("mfa_token")]
    public string Token { get; set; }
    
    [JsonProperty("otp")]
    public string Otp { get; set; }

    [JsonProperty("grant_type")]
    public string GrantType { get; set; } = "uri:smallcloak:mfa-otp";
}
