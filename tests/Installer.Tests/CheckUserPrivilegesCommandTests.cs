/*
 * Checks the privilege report in two ways. One test runs the command against a local receiver and
 * looks for the user type, policy and behavior on both channels. The other rewrites the machine's
 * policy key for each case and checks GetPolicy and GetExpectedBehavior against the table. The
 * second test writes under HKEY_LOCAL_MACHINE, so it needs rights to change that key.
 */
using CloudDrive.Installer.Win.Commands;
using CloudDrive.Installer.Win.Services;
using CloudDrive.Installer.Win.Util.Security;
using Microsoft.Win32;
using Xunit;

namespace CloudDrive.Installer.Win.Tests
{
    public class CheckUserPrivilegesCommandTests
    {
        private const string PolicyKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        [Fact]
        public void Execute_ReportsUserTypePolicyAndBehaviorOnBothChannels()
        {
            string url;
            // Peer.Start binds the receiver to a free loopback port and returns its base URL.
            using (var receiver = Peer.Start(out url))
            {
                // The user type is read through the same helper the command uses, so the
                // expectation fits whichever account runs the tests.
                var userType = UacHelper.GetUserType().ToString();
                // Empty arguments make the events report under the StubInstaller prefix.
                using (var service = new InstallerMetricsService(url + "business", url + "health", "serial", new AppArguments(new string[0])))
                {
                    new CheckUserPrivilegesCommand().Execute(service);
                }

                // Posts are read only after the service is disposed, because Dispose waits for the
                // uploads still open.
                var business = Peer.BusinessEvents(receiver);
                Assert.Contains("StubInstallerUserType:" + userType, business);
                // Policy and behavior depend on the machine, so only their event names are
                // checked, not their values.
                Assert.Contains(business, e => e.StartsWith("StubInstallerUacPolicy:"));
                Assert.Contains(business, e => e.StartsWith("StubInstallerUacBehavior:"));
                var health = Peer.HealthEvents(receiver);
                // A health event reads source:name:key=value, for example UserType=Administrator.
                Assert.Contains("CloudDriveDesktop:StubInstaller:UserType=" + userType, health);
                Assert.Contains(health, e => e.StartsWith("CloudDriveDesktop:StubInstaller:UacPolicy="));
                Assert.Contains(health, e => e.StartsWith("CloudDriveDesktop:StubInstaller:UacBehavior="));
            }
        }

        // keyExists false: no policy key at all. A null value: none written.
        [Theory]
        [InlineData(false, null, null, UserType.Administrator, UacPolicy.Unknown, UacBehavior.Unknown)]
        [InlineData(true, 0, 2, UserType.Administrator, UacPolicy.Disabled, UacBehavior.NoPrompt)]
        [InlineData(true, 0, 2, UserType.Standard, UacPolicy.Disabled, UacBehavior.NoElevation)]
        [InlineData(true, 1, 0, UserType.Administrator, UacPolicy.ElevateWithoutPrompt, UacBehavior.NoPrompt)]
        [InlineData(true, 1, 0, UserType.Standard, UacPolicy.ElevateWithoutPrompt, UacBehavior.CredentialPrompt)]
        [InlineData(true, 1, 1, UserType.Administrator, UacPolicy.PromptForCredentials, UacBehavior.CredentialPrompt)]
        [InlineData(true, 1, 4, UserType.Administrator, UacPolicy.PromptForConsent, UacBehavior.ConsentPrompt)]
        [InlineData(true, null, null, UserType.Administrator, UacPolicy.PromptForConsent, UacBehavior.ConsentPrompt)]
        [InlineData(true, 1, 7, UserType.Standard, UacPolicy.Unknown, UacBehavior.Unknown)]
        public void PolicyAndBehaviorFollowTheRegistry(bool keyExists, int? enableLua, int? consent,
                                                       UserType userType, UacPolicy policy, UacBehavior behavior)
        {
            // The current values are saved before the key is deleted, so that the finally block
            // can put them back.
            var saved = Registry.LocalMachine.OpenSubKey(PolicyKey);
            var savedLua = saved?.GetValue("EnableLUA");
            var savedConsent = saved?.GetValue("ConsentPromptBehaviorAdmin");
            saved?.Close();
            try
            {
                // With false, DeleteSubKeyTree doesn't throw when the key is absent, so every case
                // starts from no key at all.
                Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
                if (keyExists)
                {
                    // Write skips null values, so a null in the table means that value is absent.
                    // For example, true, null, null leaves an empty key: EnableLUA isn't 0,
                    // consent defaults to 5, and the result is PromptForConsent, then
                    // ConsentPrompt.
                    Write(enableLua, consent);
                }

                Assert.Equal(policy, UacHelper.GetPolicy());
                // The table's policy is passed in rather than GetPolicy's result, so each behavior
                // row is checked on its own.
                Assert.Equal(behavior, UacHelper.GetExpectedBehavior(userType, policy));
            }
            finally
            {
                // The key is deleted again and only recreated when it existed before the test,
                // holding the two saved values.
                Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
                if (saved != null)
                {
                    Write(savedLua, savedConsent);
                }
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or makes it, and an int from the table is stored as a DWORD.
        /// </summary>
        private static void Write(object enableLua, object consent)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(PolicyKey))
            {
                if (enableLua != null)
                {
                    key.SetValue("EnableLUA", enableLua);
                }

                if (consent != null)
                {
                    key.SetValue("ConsentPromptBehaviorAdmin", consent);
                }
            }
        }
    }
}
