using System;

namespace CloudDrive.Installer.Win
{
    /// <summary>
    /// The setup program's command line: /unattended, /quiet and /source:NAME, matched ignoring case.
    /// </summary>
    public class AppArguments
    {
        private const string SourceSwitch = "/source:";

        public bool Unattended { get; private set; }
        public bool Quiet { get; private set; }

        /// <summary>
        /// Null when no /source: switch is given.
        /// </summary>
        public string ThirdPartyInstallationSource { get; private set; }

        public AppArguments(string[] args)
        {
            foreach (var arg in args)
            {
                if (string.Equals(arg, "/unattended", StringComparison.OrdinalIgnoreCase))
                {
                    Unattended = true;
                }
                else if (string.Equals(arg, "/quiet", StringComparison.OrdinalIgnoreCase))
                {
                    Quiet = true;
                }
                else if (arg.StartsWith(SourceSwitch, StringComparison.OrdinalIgnoreCase))
                {
                    ThirdPartyInstallationSource = arg.Substring(SourceSwitch.Length);
                }
            }
        }
    }
}
