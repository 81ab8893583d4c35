/*
 * Reads the current user's account type and UAC policy, derives the expected elevation behavior
 * from both, and reports all three as strings to the installer metrics service passed as the
 * command parameter.
 */
using CloudDrive.Installer.Win.Util.Security;
using System;
using System.Windows.Input;
using CloudDrive.Installer.Win.Services;

namespace CloudDrive.Installer.Win.Commands
{
    class CheckUserPrivilegesCommand : ICommand
    {
        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Always enabled, whatever the parameter.
            return true;
        }

        public void Execute(object parameter)
        {
            var telemetry = parameter as InstallerMetricsService;
            // Any other parameter, including null, makes the command silently do nothing.
            if (telemetry == null)
            {
                return;
            }
            var userType = UacHelper.GetUserType();
            var uacPolicy = UacHelper.GetPolicy();
            var uacBehavior = UacHelper.GetExpectedBehavior(userType, uacPolicy);
            telemetry.OnUserTypeDetected(userType.ToString());
            telemetry.OnUacPolicyDetected(uacPolicy.ToString());
            telemetry.OnUacBehaviorDetected(uacBehavior.ToString());
        }

        #endregion
    }
}
