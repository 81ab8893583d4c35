/*
 * Sends one health event built from counter-name and value pairs.
 */
using System.Collections.Generic;

namespace CloudDrive.Installer.Win.Services
{
    public interface IHealthMetricsService
    {
        void SendHealthMetricAsync(IEnumerable<KeyValuePair<string, string>> counterValuePairs);
    }
}
