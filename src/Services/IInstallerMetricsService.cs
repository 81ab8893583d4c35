/*
 * Reports each installer event through one method, and none of the methods return a result, so
 * callers neither wait for a send nor see whether it failed.
 */
using System;
using CloudDrive.Installer.Win.Enums;

namespace CloudDrive.Installer.Win.Services
{
    public interface IInstallerMetricsService
    {
        void OnInstallerOpenedAsync();
        void OnInstallerCancelledAsync();
        void OnInstallCompleteAsync();
        void OnInstallValidationFailedAsync();
        void OnInstallerErrorAsync(Exception error);
        void OnRetry();
        void OnDownloadTimeAsync(TimeSpan duration);
        void OnTimeAsync(TimeSpan duration);
        void OnUserTypeDetected(string userType);
        void OnUacPolicyDetected(string policy);
        void OnUacBehaviorDetected(string behavior);
        /// <summary>
        /// The two deprecation methods take the same SyncDeprecationMetric, so the caller picks the
        /// business or health channel for each step.
        /// </summary>
        void SendSyncClientDeprecationBusinessMetric(SyncDeprecationMetric syncDeprecationMetric);
        void SendSyncClientDeprecationHealthMetric(SyncDeprecationMetric syncDeprecationMetric);
    }
}
