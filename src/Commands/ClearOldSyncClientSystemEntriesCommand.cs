/*
 * Removes what an old sync client left in the current user's Windows profile, when invoked as an
 * ICommand with an InstallerMetricsService as its parameter. Execute runs four cleanups in a fixed
 * order: a registry subtree under the per-user software key, a matching per-user uninstall entry,
 * a startup shortcut file, and a Start Menu folder. Each cleanup catches its own exceptions,
 * reports found, removed or exception metrics through the service stored in a field, and returns
 * whether it succeeded. The overall removal metric is sent only when all four return true.
 */
using System;
using System.IO;
using System.Linq;
using CloudDrive.Installer.Win.Services;
using Microsoft.Win32;

namespace CloudDrive.Installer.Win.Commands
{
    public class ClearOldSyncClientSystemEntriesCommand : System.Windows.Input.ICommand
    {
        /// <summary>
        /// Both registry paths are opened under Registry.CurrentUser, so only the per-user hive is
        /// touched.
        /// </summary>
        private const string OldSyncClientRegistryParentKey = @"Software\Amazon";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Matched against the parent key's subkey names without regard to case.
        /// </summary>
        private const string OldSyncClientRegistrySubKeyTree = "AmazonCloudDrive";

        private const string OldSyncClientStartupExecutableName = "Amazon Cloud Drive.appref-ms";
        private const string OldSyncClientStartMenuRelativePath = "Amazon\\Amazon Cloud";

        private const string DisplayNameKey = "DisplayName";
        /// <summary>
        /// An uninstall entry is deleted only if its display name and its publisher both equal
        /// these values exactly, with case counting.
        /// </summary>
        private const string UninstallKeyAppDisplayName = "Amazon Cloud Drive";
        private const string PublisherNameKey = "Publisher";
        private const string SyncClientPublisherKeyValue = "Amazon";

        /// <summary>
        /// Set by Execute and used by every cleanup method, including in their catch blocks, so it
        /// must be assigned before any cleanup runs.
        /// </summary>
        private InstallerMetricsService _metricsService;

        public void Execute(object parameter)
        {
            // A null parameter, or one of any other type, makes Execute return without cleaning
            // anything or sending any metric.
            _metricsService = parameter as InstallerMetricsService;
            if (_metricsService == null)
            {
                return;
            }

            // Each result is stored before the combined check, so all four cleanups run even when
            // an earlier one returns false.
            bool isRegistryRemoved = RemoveRegistryEntry();
            bool isUninstallKeyRemoved = RemoveUninstallKeyFromRegistry();

            bool isElementOnStartupRemoved = RemoveStartupItem();
            bool isElementOnStartMenuRemoved = RemoveStartMenuItem();

            // The registry subtree, the uninstall entry and the Start Menu folder each return
            // false when absent, but a missing startup file still counts as success. For example,
            // if only the startup file is missing, all four results are true and the metric is
            // sent.
            if (isRegistryRemoved && isUninstallKeyRemoved && isElementOnStartupRemoved && isElementOnStartMenuRemoved)
            {
                _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientWinAppRemoved);
                _metricsService.SendSyncClientDeprecationHealthMetric(Enums.SyncDeprecationMetric.SyncClientWinAppRemoved);
            }
        }

        private bool RemoveRegistryEntry()
        {
            try
            {
                // Opened writable because the subtree is deleted through this key. A missing
                // parent key yields null.
                using (var parentKey = Registry.CurrentUser.OpenSubKey(OldSyncClientRegistryParentKey, true))
                {
                    if (parentKey == null) { return false; }

                    bool hasCloudDriveRegSubKeyTree = parentKey.GetSubKeyNames().Any(subKey => String.Compare(subKey, OldSyncClientRegistrySubKeyTree, StringComparison.OrdinalIgnoreCase) == 0);
                    if (!hasCloudDriveRegSubKeyTree) { return false; }

                    _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientRegKeysFound);
                    _metricsService.SendSyncClientDeprecationHealthMetric(Enums.SyncDeprecationMetric.SyncClientRegKeysFound);

                    // Passing false means a subtree that vanished after the name check does not
                    // throw.
                    parentKey.DeleteSubKeyTree(OldSyncClientRegistrySubKeyTree, false);
                    parentKey.Close();

                    // Unlike the found metric, the removed metric is sent only to the business
                    // channel.
                    _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientRegKeysRemoved);
                    return true;
                }
            }
            catch (Exception)
            {
                _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientRegKeysExcptn);
                _metricsService.SendSyncClientDeprecationHealthMetric(Enums.SyncDeprecationMetric.SyncClientRegKeysExcptn);
                return false;
            }
        }

        private bool RemoveUninstallKeyFromRegistry()
        {
            try
            {
                string primarySubKey = null;

                // Opened writable because the matching entry is deleted from this key.
                using (RegistryKey uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallKey, true))
                {
                    if (uninstallKey == null) { return false; }

                    // The scan stops at the first matching entry, so at most one entry is deleted
                    // per run.
                    foreach (string subKey in uninstallKey.GetSubKeyNames())
                    {
                        // Opened read-only because only its values are read.
                        using (RegistryKey subKeyValues = uninstallKey.OpenSubKey(subKey, false))
                        {
                            if (IsOldSyncClientUninstallKey(subKeyValues))
                            {
                                _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientUninstRegKeysFound);

                                primarySubKey = subKey;
                                subKeyValues?.Close();
                                break;
                            }

                            subKeyValues?.Close();
                        }
                    }

                    // primarySubKey is still null when no entry matched.
                    if (!String.IsNullOrWhiteSpace(primarySubKey))
                    {
                        uninstallKey.DeleteSubKey(primarySubKey, false);
                        _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientUninstRegKeysRemoved);

                        uninstallKey.Close();
                        return true;
                    }

                    uninstallKey.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientUninstRegKeysExcptn);
                return false;
            }
        }

        private bool IsOldSyncClientUninstallKey(RegistryKey subKey)
        {
            if (subKey == null) { return false; }

            // A value stored as a non-string type, such as a DWORD, becomes null here and the
            // entry does not match.
            string appDisplayName = subKey.GetValue(DisplayNameKey) as string;
            string appPublisher = subKey.GetValue(PublisherNameKey) as string;

            if (appDisplayName != null && appDisplayName == UninstallKeyAppDisplayName &&
                appPublisher != null && appPublisher == SyncClientPublisherKeyValue)
            {
                return true;
            }

            return false;
        }

        private bool RemoveStartupItem()
        {
            try
            {
                // Startup resolves to the current user's startup folder.
                string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

                if (!Directory.Exists(startupFolderPath))
                {
                    return false;
                }

                string syncClientStartupFile = Path.Combine(startupFolderPath, OldSyncClientStartupExecutableName);
                if (File.Exists(syncClientStartupFile))
                {
                    _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientStartupItemFound);

                    File.Delete(syncClientStartupFile);

                    _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientStartupItemRemoved);
                }

                // Returns true whether or not the shortcut file was there to delete.
                return true;
            }
            catch (Exception)
            {
                _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientStartupItemExcptn);
                return false;
            }
        }

        private bool RemoveStartMenuItem()
        {
            try
            {
                bool isElementOnStartMenuRemoved = false;

                // Programs resolves to the current user's Start Menu programs folder.
                string startMenuFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);

                if (!Directory.Exists(startMenuFolderPath))
                {
                    return false;
                }

                // The relative path has two levels, and only the inner folder is deleted, along
                // with all of its contents.
                var syncClientStartMenuPath = Path.Combine(startMenuFolderPath, OldSyncClientStartMenuRelativePath);
                if (Directory.Exists(syncClientStartMenuPath))
                {
                    _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientStartMenuItemFound);

                    Directory.Delete(syncClientStartMenuPath, true);
                    _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientStartMenuItemRemoved);
                    isElementOnStartMenuRemoved = true;

                    // The outer folder is removed only when it is empty, so anything else stored
                    // in it is left in place.
                    DirectoryInfo parentDir = Directory.GetParent(syncClientStartMenuPath);
                    if ((parentDir != null) && (parentDir.GetFileSystemInfos().Length == 0))
                    {
                        parentDir.Delete();
                    }
                }

                // Returns false when the folder was absent, even though nothing failed.
                return isElementOnStartMenuRemoved;
            }
            catch (Exception)
            {

                // Reached also when the inner folder was already deleted but removing the parent
                // failed. In that case the method returns false after the removed metric has been
                // sent.
                _metricsService.SendSyncClientDeprecationBusinessMetric(Enums.SyncDeprecationMetric.SyncClientStartMenuItemExcptn);
                return false;
            }
        }

        /// <summary>
        /// Always executable. CanExecuteChanged is never raised in this class.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
