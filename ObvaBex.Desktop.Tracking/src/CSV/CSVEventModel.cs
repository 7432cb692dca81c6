/*
 * Flattens an analytics event and a base address into one CSV row, stamping it with the local time
 * when the row is built rather than a time taken from the event. The logger writes this type's
 * property names as the header, so renaming or adding a property changes the file's columns.
 */
using System;

namespace ObvaBex.Desktop.Tracking.CSV
{
  public class CSVEventModel
  {
    /// <summary>
    /// Lets the type be created without an event, and every property then keeps its default value.
    /// </summary>
    public CSVEventModel()
    {
    }

    public CSVEventModel(AnalyticsEvent analyticsEvent, string baseAddress)
    {
      this.BaseAddress = baseAddress;

      timestamp = DateTime.Now;
      this.@event = analyticsEvent.@event;
      this.custom_string1 = analyticsEvent.custom_string1;
      this.custom_string2 = analyticsEvent.custom_string2;
      this.custom_string3 = analyticsEvent.custom_string3;
      this.custom_int1 = analyticsEvent.custom_int1;
      this.custom_int2 = analyticsEvent.custom_int2;
      this.custom_int3 = analyticsEvent.custom_int3;
      this.custom_boolean1 = analyticsEvent.custom_boolean1;
      this.local_token = analyticsEvent.local_token;
      this.country_geo_ip = analyticsEvent.country_geo_ip;
      this.agent = analyticsEvent.agent;
      this.agent_version = analyticsEvent.agent_version;
      this.user_id = analyticsEvent.user_id;
      this.active_pro = analyticsEvent.active_pro;
      this.default_app = analyticsEvent.default_app;
      this.os_major = analyticsEvent.os_major;
      this.os_minor = analyticsEvent.os_minor;
    }

    public string BaseAddress { get; set; }
    public DateTime timestamp { get; set; }
    /// <summary>
    /// The @ only escapes the keyword, so the column header reads event.
    /// </summary>
    public string @event { get; set; }
    public string custom_string1 { get; set; }
    public string custom_string2 { get; set; }
    public string custom_string3 { get; set; }
    /// <summary>
    /// Null values in these nullable fields are written as empty CSV fields.
    /// </summary>
    public int? custom_int1 { get; set; }
    public int? custom_int2 { get; set; }
    public int? custom_int3 { get; set; }
    public bool? custom_boolean1 { get; set; }
    public string local_token { get; set; }
    public string country_geo_ip { get; set; }
    public string agent { get; set; }
    public string agent_version { get; set; }
    public string user_id { get; set; }
    public bool active_pro { get; set; }
    public bool default_app { get; set; }
    public int os_major { get; set; }
    public int os_minor { get; set; }
  }
}
