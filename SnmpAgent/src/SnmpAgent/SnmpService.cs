using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Management; 
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace SnmpAgent {
    /// <summary>
    /// Implementation of a Windows service that sends SNMP Trap messages in response to
    /// system status changes. This runs the Java executable and captures the output and
    /// pushes that to the EventLog in Windows
    /// </summary>
    public class SnmpService : ServiceBase {
        #region Member Data
        private System.Diagnostics.EventLog eventLog;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SnmpService() {
            InitializeComponent();
            // ServiceBase writes no automatic start/stop entries; this class logs its own under
            // event ID 1000.
            this.AutoLog = false;

            // Setup event log
            this.eventLog = new System.Diagnostics.EventLog("Application");
            // This must run after InitializeComponent, which sets ServiceName; the event source
            // name has to match the installed service name.
            this.eventLog.Source = this.ServiceName;
        }
        #endregion

        #region ServiceBase Overrides
        /// <summary>
        /// Called when the windows service starts. Spawns the java executable in a new process
        /// to allow it to run with no user interaction.
        /// 
        /// Captures the stdout and stderr streams that it generates and re-writes it to the Event Log
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args) {
            // Locate the first Java executable in the system PATH
            string java = Environment
                .GetEnvironmentVariable("PATH")
                .Split(";".ToCharArray())
                .Where(path => Directory.Exists(path))
                .SelectMany(path => Directory.GetFiles(path))
                .Where(exe => exe.ToLower().EndsWith(@"\java.exe"))
                .FirstOrDefault();
			
	        // OnStart returns normally here, so the service is reported as running with no agent
	        // process.
	        if (java == null) {
		        eventLog.WriteEntry(
			        "java.exe not found in system PATH",
			        EventLogEntryType.Error
		        );
		        return;
	        }
	        
	        // The jar is named by a relative path, so the working directory is set to the folder
	        // of the service executable. Redirecting the output streams requires UseShellExecute
	        // to be false. If getDraberiaIpAddress throws, the exception leaves OnStart and the
	        // start fails.
	        ProcessStartInfo startInfo = new ProcessStartInfo {
		        FileName = java,
		        Arguments = "-jar SnmpAgent-jar-with-dependencies.jar " + getDraberiaIpAddress(),
		        WorkingDirectory = (new FileInfo(
			        Assembly
				        .GetEntryAssembly()
				        .Location
		        )).Directory.FullName,
		        UseShellExecute = false,
		        RedirectStandardOutput = true,
		        RedirectStandardError = true
	        };
	
	        // Not disposed: Mono closes the redirected streams on Dispose, ending the agent with a broken pipe.
	        Process process = Process.Start(startInfo);
	        process.OutputDataReceived += (sendingProcess, line) => {
		        // A null Data marks the end of the stream. Empty lines are dropped as well.
		        if (line.Data != null && line.Data.Length > 0) {
			        eventLog.WriteEntry(
				        line.Data,
				        EventLogEntryType.Information,
				        100
			        );
		        }
	        };
	
	        // stderr lines are logged as Information too, told apart from stdout only by event
	        // ID 200 against 100.
	        process.ErrorDataReceived += (sendingProcess, line) => {
		        if (line.Data != null && line.Data.Length > 0) {
			        eventLog.WriteEntry(
				        line.Data,
				        EventLogEntryType.Information,
				        200
			        );
		        }
	        };

	        // Asynchronous reading starts only after both handlers are attached, so no line
	        // reaches an unsubscribed event.
	        process.BeginOutputReadLine();
	        process.BeginErrorReadLine();
	
	        eventLog.WriteEntry(
			        "Service OnStart complete",
			        EventLogEntryType.Information,
			        1000
	        );
        }

        /// <summary>
        /// Called when the Windows service stops.
        /// Kills every process started by this service.
        /// </summary>
        protected override void OnStop() {
	        // Each child of this service process is found through WMI by parent process ID. This
	        // is how the Java agent started in OnStart is ended.
	        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
		        "Select * From Win32_Process Where ParentProcessID=" + Process.GetCurrentProcess().Id
	        ))
	        using (ManagementObjectCollection children = searcher.Get())
	        foreach (ManagementBaseObject jvmManagement in children) {
		        using (Process process = Process.GetProcessById(
			        Convert.ToInt32(jvmManagement["ProcessID"])
		        )) {
			        process.Kill();
		        }
	        }
            eventLog.WriteEntry(
		            "Service OnStop complete",
		            EventLogEntryType.Information,
		            1000
	            );
        }

	    /// <summary>
	    /// Manufacturer bytes (first three bytes) of the MAC address of the console network interface
	    /// </summary>
	    private static byte[] oui = new byte[] { 0x00, 0x0d , 0x07 };

	    /// <summary>
	    /// Finds the IP address of the console network interface: an Ethernet interface whose MAC
	    /// starts with the manufacturer bytes and that has an address whose last two bytes
	    /// equal the last two bytes of the MAC.
	    /// </summary>
	    /// <returns>The matching IP address</returns>
	    private string getDraberiaIpAddress() {
		    foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces()) {
			    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) {
				    System.Console.WriteLine(networkInterface.Name + " " + networkInterface.GetPhysicalAddress());
				    byte[] mac = networkInterface.GetPhysicalAddress().GetAddressBytes();
				    // The length check guards the mac[4] and mac[5] reads below. Only the first
				    // three bytes are compared with oui.
				    if (mac != null && mac.Length == 6 && mac[0] == oui[0] && mac[1] == oui[1] && mac[2] == oui[2]) {
					    UnicastIPAddressInformationCollection unicastIPAddresses = networkInterface.GetIPProperties().UnicastAddresses;
					    foreach (UnicastIPAddressInformation ip in unicastIPAddresses) {
						    byte[] ipAddress = ip.Address.GetAddressBytes();
						    // For example, a MAC ending in 0x12 0x34 matches an address ending in
						    // .18.52. The first matching address is returned.
						    if (ipAddress[2] == mac[4] && ipAddress[3] == mac[5]) {
							    return ip.Address.ToString();
						    }
					    }
				    }
			    }

		    }
		    // This is reached when no Ethernet interface has both the prefix and a matching
		    // address.
		    throw new System.ArgumentException("Failed to find a valid Draberia IPAddress");
	    }
        #region IDisposable Overrides
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer Assistance
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Draberia SNMP Agent";
        }
        #endregion
        #endregion
    }
}
