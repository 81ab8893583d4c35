using System.Collections.Generic;
using System.Globalization;
using System.Net;
using CloudDrive.Installer.Win.Util;
using Newtonsoft.Json;

namespace CloudDrive.Installer.Win.Services
{
    /// <summary>
    /// Builds one JSON object per event from the fixed fields plus the caller's pairs and posts it
    /// without waiting. Dispose blocks until pending posts finish or stall.
    /// </summary>
    public abstract class BusinessMetricsService : System.IDisposable, IBusinessMetricsService
    {
        private readonly string _businessMetricUri;
        private readonly PostOffice _postOffice;
        private readonly string _sessionId;


        protected BusinessMetricsService(
            string businessMetricUri)
        {
            _businessMetricUri = businessMetricUri;
            _postOffice = new PostOffice();
            // A fresh id for each run, carried by every event from this process.
            _sessionId = System.Guid.NewGuid().ToString();
        }

        public void Dispose()
        {
            _postOffice.Dispose();
        }

        /// <summary>
        /// Sends business metrics to Windows metrics server.
        /// </summary>
        /// <param name="eventName">MUST NOT BE NULL, else the server rejects the metric.</param>
        /// <param name="userParameters">Optional user supplied parameters to go along with this metric.</param>
        public void SendBusinessMetricAsync(
            string eventName,
            string eventTag = null,
            IEnumerable<KeyValuePair<string, string>> userParameters = null)
        {
            // Caller pairs and the fixed fields go into one flat dictionary, serialized as a
            // single JSON object.
            var parameters = DictionaryExtensions.Merge(
                userParameters,
                CreateStaticBusinessMetricParameters(eventName, eventTag));

            PostJsonAsync(parameters);
        }

        protected abstract string ClientVersion { get; }
        protected abstract string CustomerId { get; }
        protected abstract string ClientId { get; }
        protected abstract string DeviceSerialNumber { get; }
        protected abstract string DevicePlatform { get; }
        protected abstract string DeviceVersion { get; }
        protected abstract string DeviceModel { get; }

        /// <summary>
        /// Create common parameters to be merged with user parameters and sent to server.
        /// </summary>
        /// <param name="eventName">MUST NOT BE NULL, else the server rejects the metric.</param>
        private Dictionary<string, string> CreateStaticBusinessMetricParameters(
            string eventName,
            string eventTag)
        {
            // One clock reading serves both the start and end fields, so the two are always equal.
            var dateTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd.HH:mm:ss", CultureInfo.InvariantCulture);

            // The key names are what the endpoint reads, including the differently cased
            // DeviceModel key. Renaming any of them changes what the server receives.
            return new Dictionary<string, string>
                {
					{ "CUSTOMER_ID", CustomerId },
					{ "SESSION_ID", _sessionId },
					{ "CLIENT_ID", ClientId },
					{ "CLIENT_VERSION", ClientVersion },
                    //total hack since the backend is not yet accepting start and end date separately
					{ "START_DATETIME_UTC", dateTime },
					{ "END_DATETIME_UTC", dateTime },
                    //these events are all singular in nature, thus count never changes
					{ "EVENT_COUNT", "1" },
					{ "EVENT_NAME", eventName},
                    //no operation in this business, no metric status
					{ "STATUS", "Complete" },
					{ "EVENT_TAG", eventTag ?? "" },

					{ "DEVICE_SERIAL_NUMBER", DeviceSerialNumber },
					{ "DEVICE_PLATFORM", DevicePlatform },
					{ "DEVICE_VERSION", DeviceVersion },
					{ "DeviceModel", DeviceModel }
                };
        }

        private void PostJsonAsync(object @object)
        {
            var json = JsonConvert.SerializeObject(@object);
            // Returns at once. The upload runs on a worker task, and its result is never reported
            // back to the caller.
            _postOffice.PostAsync(
                _businessMetricUri,
                json,
                headers => headers[HttpRequestHeader.ContentType] = "application/json");
        }
    }
}
