using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SnmpAgent {
    /// <summary>
    /// Installer for the service. Sets the service up to start automatically
    /// and starts it after install.
    /// </summary>
    [RunInstaller(true)]
    public sealed class SnmpServiceInstaller : ServiceInstaller {
        public SnmpServiceInstaller() {
            // This must equal the ServiceName set in SnmpService and the name given to the
            // ServiceController below.
            this.ServiceName = "Draberia SNMP Agent";
            this.DisplayName = "Draberia SNMP Agent";
            this.Description = "Sends SNMP traps for System Status errors";
            this.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // The service is started right after install. If the start fails, the exception
            // reaches Program.Install, which rolls back.
            this.AfterInstall += new InstallEventHandler((sender, e) => {
                using(ServiceController serviceController = new ServiceController("Draberia SNMP Agent"))
                serviceController.Start();
            });
        }
    }

}
