/*
 * Sends one business event by name, with an optional tag and optional caller key-value pairs,
 * without the caller waiting.
 */
using System.Collections.Generic;

namespace CloudDrive.Installer.Win.Services
{
    public interface IBusinessMetricsService
    {
        void SendBusinessMetricAsync(
            string eventName,
            string eventTag = null,
            IEnumerable<KeyValuePair<string, string>> userParameters = null);
    }
}
