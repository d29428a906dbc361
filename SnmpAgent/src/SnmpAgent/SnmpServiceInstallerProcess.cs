using System.ComponentModel;
using System.ServiceProcess;

namespace SnmpAgent {
    /// <summary>
    /// Process installer for the service. Runs the service under the
    /// LocalSystem account.
    /// </summary>
    [RunInstaller(true)]
    public sealed class SnmpServiceInstallerProcess : ServiceProcessInstaller {
        public SnmpServiceInstallerProcess() {
            // The service and the Java agent it starts as a child run as LocalSystem, with no
            // stored credentials.
            this.Account = ServiceAccount.LocalSystem;
        }
    }
}
