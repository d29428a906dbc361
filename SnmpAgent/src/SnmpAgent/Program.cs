using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SnmpAgent {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args) {
            // No command line argument, start as a service
            if (args.Length == 0) {
                // With no arguments the process runs under the service control manager. Arguments
                // other than -i and -u do nothing.
                ServiceBase.Run(new ServiceBase[] { new SnmpService() });
            } else {
                // Install this
                if (args[0] == "-i") {
                    Install(true, args);

                // Uninstall
                } else if (args[0] == "-u") {
                    Install(false, args);
                }
            }
        }

        /// <summary>
        /// Installs or uninstalls the service
        /// </summary>
        /// <param name="args">Command line parameters</param>
        static void Install(bool install, string[] args) {
            try {
                // Command line arguments are passed to the installer context as parameters.
                using (AssemblyInstaller installer = new AssemblyInstaller(typeof(Program).Assembly, args))
                {
					System.Collections.IDictionary state = new System.Collections.Hashtable();
					installer.UseNewContext = true;
					try
					{
						if (install)
						{
							installer.Install(state);
							// Commit uses the same state dictionary that Install filled.
							installer.Commit(state);
						}
						else
						{
							installer.Uninstall(state);
						}
					}
					catch
					{
						// A failure in Rollback is ignored, so the original exception is the one
						// rethrown.
						try
						{
							installer.Rollback(state);
						}
						catch
						{
						}
						throw;
					}
                }
            } catch (Exception e) {
                // Errors are written to stderr, and the process ends with exit code 1.
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
