/*
 * Checks that the command removes the old sync client's settings tree and its uninstall entry, and
 * reports each step. Each test gets a fresh instance, so the constructor seeds the user registry
 * before each test and Dispose removes the seeds after it. The second test shows that the command
 * changes nothing without a metrics service.
 */
using System;
using System.Linq;
using CloudDrive.Installer.Win.Commands;
using CloudDrive.Installer.Win.Services;
using Microsoft.Win32;
using Xunit;

namespace CloudDrive.Installer.Win.Tests
{
    public class ClearOldSyncClientSystemEntriesCommandTests : IDisposable
    {
        private const string SettingsTree = @"Software\Amazon\AmazonCloudDrive";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string OldClientEntry = UninstallKey + "InstallerTestsOldClient";
        private const string OtherPublisherEntry = UninstallKey + "InstallerTestsOtherPublisher";

        public ClearOldSyncClientSystemEntriesCommandTests()
        {
            // The Settings subkey is created so that the whole tree exists for the command to
            // find.
            Registry.CurrentUser.CreateSubKey(SettingsTree + @"\Settings").Close();
            // Both entries share a display name and differ only in publisher, so the command's
            // choice rests on the publisher.
            Seed(OldClientEntry, "Amazon");
            Seed(OtherPublisherEntry, "Someone Else");
        }

        /// <summary>
        /// With false, deleting doesn't throw when the command has already removed a key.
        /// </summary>
        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsTree, false);
            Registry.CurrentUser.DeleteSubKeyTree(OldClientEntry, false);
            Registry.CurrentUser.DeleteSubKeyTree(OtherPublisherEntry, false);
        }

        [Fact]
        public void Execute_RemovesTheOldClientsKeysAndReportsEachStep()
        {
            string url;
            using (var receiver = Peer.Start(out url))
            {
                using (var service = new InstallerMetricsService(url + "business", url + "health", "serial", new AppArguments(new string[0])))
                {
                    new ClearOldSyncClientSystemEntriesCommand().Execute(service);
                }

                // The matching entry and the settings tree are gone, while the entry from another
                // publisher stays.
                Assert.Null(Registry.CurrentUser.OpenSubKey(SettingsTree));
                Assert.Null(Registry.CurrentUser.OpenSubKey(OldClientEntry));
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(OtherPublisherEntry));
                // Uploads run side by side, so they arrive in any order.
                Assert.Equal(
                    new[] { "SyncClientRegKeysFound", "SyncClientRegKeysRemoved", "SyncClientUninstRegKeysFound", "SyncClientUninstRegKeysRemoved" },
                    Peer.BusinessEvents(receiver).OrderBy(e => e));
                // Of the four steps, only the Found step for the settings keys reaches the health
                // channel.
                Assert.Equal(new[] { "CloudDriveDesktop:StubInstaller:SyncClientRegKeysFound=1" }, Peer.HealthEvents(receiver));
            }
        }

        [Fact]
        public void Execute_WithoutMetricsServiceLeavesEverything()
        {
            // Execute accepts any object. Passed a string, it removes nothing.
            new ClearOldSyncClientSystemEntriesCommand().Execute("not a metrics service");

            Assert.NotNull(Registry.CurrentUser.OpenSubKey(SettingsTree));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(OldClientEntry));
        }

        /// <summary>
        /// The publisher is the only value that differs between the seeded entries.
        /// </summary>
        private static void Seed(string entry, string publisher)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(entry))
            {
                key.SetValue("DisplayName", "Amazon Cloud Drive");
                key.SetValue("Publisher", publisher);
            }
        }
    }
}
