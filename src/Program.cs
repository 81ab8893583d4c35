/*
 * Runs one setup pass: it parses the command line, then opens the metrics service that every later
 * step reports through. The steps run in a fixed order: the opened event, the privilege check,
 * clearing the old sync client's entries, then the completed and total-time events.
 */
using System;
using System.Diagnostics;
using CloudDrive.Installer.Win.Commands;
using CloudDrive.Installer.Win.Configuration;
using CloudDrive.Installer.Win.Services;

namespace CloudDrive.Installer.Win
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Started before the arguments are parsed, so the time reported covers the whole run
            // up to the last event, but not Dispose's wait for uploads.
            var stopwatch = Stopwatch.StartNew();
            var appArguments = new AppArguments(args);

            // Dispose at the end of the block waits for the uploads still open.
            using (var metricsService = new InstallerMetricsService(
                Settings.BusinessMetricUri,
                Settings.HealthMetricUri,
                Environment.MachineName,
                appArguments))
            {
                metricsService.OnInstallerOpenedAsync();
                // Both commands get the same service, so all their events share this run's
                // session.
                new CheckUserPrivilegesCommand().Execute(metricsService);
                new ClearOldSyncClientSystemEntriesCommand().Execute(metricsService);
                metricsService.OnInstallCompleteAsync();
                metricsService.OnTimeAsync(stopwatch.Elapsed);
            }
        }
    }
}
