/*
 * Identifies each modal dialog by an explicit integer from 0 to 15, so the numbers stay fixed if
 * members are reordered. Members from About to TwoFactorAuth carry Description keys, and a key can
 * differ from its member name, as LanguageSelector maps to language.
 */
using System.ComponentModel;

namespace Obvabex.Application.Models
{
    public enum Modal
    {
        [Description("about")]
        About = 0,
        [Description("default-reader")]
        DefaultReader = 1,
        [Description("language")]
        LanguageSelector = 2,
        [Description("login")]
        Login = 3,
        [Description("register")]
        Register = 4,
        [Description("payment")]
        Payment = 5,
        [Description("logout")]
        Logout = 6,
        [Description("send-feedback")]
        SendFeedback = 7,
        [Description("nps")]
        Nps = 8,
        [Description("upsell")]
        Upsell = 9,
        [Description("update-available")]
        UpdateAvailable = 10,
        [Description("unprotect")]
        Unprotect = 11,
        [Description("twofactorauth")]
        TwoFactorAuth = 12,
        /// <summary>
        /// SaveDocument, CancelOperation and CloseSplit have no Description attribute, so a lookup
        /// for one on them finds none.
        /// </summary>
        SaveDocument = 13,
        CancelOperation = 14,
	    CloseSplit = 15
    }
}
