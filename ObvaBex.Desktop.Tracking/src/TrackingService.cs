/*
 * Sends analytics events as a one-element JSON array through the named TrackingAnalytics HTTP
 * client, in async and blocking forms that follow the same steps. Repeated crash events within a
 * second are dropped, the local token and a geo-IP country are stamped onto the event, and then
 * the post is made. The country is looked up once, from saved settings or the pro service, and
 * shared by callers waiting at the same time. Failures of the post itself are logged with the
 * NotACrash id rather than thrown.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ObvaBex.Desktop.Auth.Services;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Tracking.Interfaces;

namespace ObvaBex.Desktop.Tracking
{
    public class TrackingService : ITrackingService
    {
        private string _localToken;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<TrackingService> _logger;
        private readonly JsonSerializerSettings _serializerSettings;

        private readonly IProService _proService;
        private readonly ApplicationSettingsBase _configuration;
        private readonly IEventLogger _eventLogger;
        /// <summary>
        /// The last crash seen by the debounce check; the time starts at MinValue so the first
        /// crash always passes.
        /// </summary>
        private AnalyticsEvent _lastCrashedEvent;

        private const string CRASHED_EVENT_ID = "desktop.app.crashed";
        private const double CRASHED_WAIT_INTERVAL = 1000;
        private DateTime _lastCrashedTime = DateTime.MinValue;

        /// <summary>
        /// Callers arriving during a lookup await this source's task, and _country caches a found
        /// country.
        /// </summary>
        private TaskCompletionSource<string> _countryLock;
        private string _country;

        public TrackingService(string localToken,
            ILogger<TrackingService> logger,
            IHttpClientFactory httpClientFactory,
            IProService proService,
            ApplicationSettingsBase configuration,
            IEventLogger eventLogger)
        {
            // Empty or whitespace tokens are replaced by a fixed marker, so events always carry
            // some token.
            _localToken = !string.IsNullOrWhiteSpace(localToken) ? localToken : "failedToPassLocalTokenToTracking";
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            _proService = proService;
            _configuration = configuration;
            _eventLogger = eventLogger;
        }

        public async Task TrackAsync(AnalyticsEvent analyticsEvent)
        {
            if (IsDebouncedEvent(analyticsEvent)) return;

            await PostToAnalyticsAsync(analyticsEvent);
        }

        public void Track(AnalyticsEvent analyticsEvent)
        {
            if (IsDebouncedEvent(analyticsEvent)) return;

            PostToAnalytics(analyticsEvent);
        }

        private async Task PostToAnalyticsAsync(AnalyticsEvent message)
        {
            // The token and country are written onto the caller's event object itself, and null
            // fields are left out of the JSON.
            message.local_token = _localToken;
            message.country_geo_ip = await GetCountryAsync();

            try
            {
                var client = _httpClientFactory.CreateClient("TrackingAnalytics");
                var json = JsonConvert.SerializeObject(new[] { message }, _serializerSettings);
                var trackingData = new StringContent(json, Encoding.UTF8, "application/json");
                // An empty relative URI posts to the client's BaseAddress, which is also what the
                // event logger records on success.
                var response = await client.PostAsync("", trackingData);
                if (!response.IsSuccessStatusCode)
                {
                    // A non-success status becomes an exception, so it reaches the same logging
                    // path as transport errors.
                    throw new HttpRequestException(response.HttpRequestExceptionErrorMessage());
                }
                _eventLogger.Log(message, client.BaseAddress.ToString());
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        private void PostToAnalytics(AnalyticsEvent message)
        {
            message.local_token = _localToken;
            message.country_geo_ip = GetCountryAsync().Result;

            try
            {
                var client = _httpClientFactory.CreateClient("TrackingAnalytics");
                var json = JsonConvert.SerializeObject(new[] { message }, _serializerSettings);
                var trackingData = new StringContent(json, Encoding.UTF8, "application/json");
                var response = client.PostAsync("", trackingData);
                if (!response.Result.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(response.Result.HttpRequestExceptionErrorMessage());
                }
                _eventLogger.Log(message, client.BaseAddress.ToString());
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// Only crash events are debounced, keyed by custom_string3. A repeat within 1000 ms is
        /// dropped and also moves the timer forward: identical crashes at 0, 800 and 1600 ms send
        /// only the first. A crash with a different value is sent and becomes the new reference.
        /// </summary>
        private bool IsDebouncedEvent(AnalyticsEvent message)
        {
            //Debouncing when double fired. But doesn't work with async tasks.
            if (message.@event == CRASHED_EVENT_ID)
            {
                if (message.custom_string3 == _lastCrashedEvent?.custom_string3)
                {
                    if ((DateTime.Now - _lastCrashedTime).TotalMilliseconds < CRASHED_WAIT_INTERVAL)
                    {
                        _lastCrashedTime = DateTime.Now;

                        return true;
                    }
                }

                _lastCrashedTime = DateTime.Now;
                _lastCrashedEvent = message;
            }

            return false;
        }

        private async Task<string> GetCountryAsync()
        {
            // The first caller creates the completion source and does the lookup. Others await its
            // task, so they get null too if it fails. A null result then clears the lock so a
            // later call retries.
            if (_country != null)
                return _country;
            var tsc = _countryLock;
            if (tsc != null)
                return await tsc.Task;
            tsc = _countryLock = new TaskCompletionSource<string>();
            var country = await GetCountryOrCachedAsync();
            tsc.TrySetResult(country);
            if (country == null)
                _countryLock = null;
            return country;
        }

        private async Task<string> GetCountryOrCachedAsync()
        {
            // A country saved in settings is used first. The pro service is asked only when that
            // is empty, and a non-default answer is saved for later runs.
            var country = _configuration["GeoIpCountry"] as string;
            if (string.IsNullOrEmpty(country))
            {
                try
                {
                    var geoIp = await _proService.GetApiGeoIpAsync();
                    if (geoIp != default)
                    {
                        // Successful
                        _configuration["GeoIpCountry"] = geoIp?.Country;
                        _configuration.Save();

                        country = geoIp?.Country;
                    }
                }
                catch
                {
                    // Not important enough to handle
                }
            }
            return _country = country;
        }

        private void Log(Exception ex)
        {
            // TrackingLogger ignores entries with this id, so a failed post doesn't send another
            // crash event.
            _logger.LogError(TrackingLogger.NotACrash, ex, "Failed to post to analytics");
        }
    }
}
