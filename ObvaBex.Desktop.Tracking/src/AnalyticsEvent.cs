/*
 * Holds one analytics event. Callers set the event name and any optional custom fields, and the
 * token and country are filled in before sending. The remaining read-only properties compute
 * agent, app version, user and OS data each time they are read, so serialization captures the
 * values current at that moment.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using ObvaBex.Desktop.Auth.Models;
using ObvaBex.Desktop.Extensions;

namespace ObvaBex.Desktop.Tracking;

public class AnalyticsEvent
{
    public AnalyticsEvent(string @event)
    {
        this.@event = @event;
    }
    
    public string @event { get; set; }

    public bool? custom_boolean1 { get; set; }
    public int? custom_int1 { get; set; }
    public int? custom_int2 { get; set; }
    public int? custom_int3 { get; set; }

    public string custom_string1 { get; set; }
    public string custom_string2 { get; set; }
    public string custom_string3 { get; set; }
    
    public string local_token { get; set; }
    public string country_geo_ip { get; set; }
    
    public string agent => GetAgent();
    public string agent_version => GetAppVersion();
    public string user_id => GetUserIdentity()?.Id;
    /// <summary>
    /// Without a UserIdentity principal on the current thread, user_id is null and active_pro is
    /// false.
    /// </summary>
    public bool active_pro => GetUserIdentity()?.IsPro ?? false;
    public bool default_app => FileAssociationManager.IsUserChoice;
    public int os_major => Environment.OSVersion.Version.Major;
    public int os_minor => Environment.OSVersion.Version.Build;

    private string GetAgent()
    {
        return AppModelManager.IsWine() ? "desktop-mac" : "desktop-windows";
    }
    
    private string GetAppVersion()
    {
        return Assembly.GetEntryAssembly()?.GetName().Version.ToString();
    }
    
    private UserIdentity GetUserIdentity()
    {
        if (Thread.CurrentPrincipal.Identity is UserIdentity identity)
        {
            return identity;
        }

        return null;
    }
}
