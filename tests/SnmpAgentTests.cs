/*
 * Tests that run SnmpAgent.exe under mono-service and check what it writes to its event log, plus
 * its install and uninstall options. Start launches the service through unshare in a new network
 * namespace. When asked, it first creates a veth interface with a fixed MAC and the address
 * 10.1.18.52. It also sends the event log into a per-test folder. Entries parses the log files
 * there, WaitFor polls them for about ten seconds, and Stop sends SIGTERM and waits for the exit.
 * Dispose stops a service that is still running and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using SnmpAgent;
using Xunit;

namespace Draberia.Tests
{
    /// <summary>
    /// One test sets PATH in this process: the collection runs alone.
    /// </summary>
    [CollectionDefinition("SnmpAgent", DisableParallelization = true)]
    public class SnmpAgentCollection
    {
    }

    /// <summary>
    /// SnmpService run as mono-service runs it, in a network namespace of its own (unshare -n, as root)
    /// that holds the console interface when a test asks for it and disappears with the service.
    /// </summary>
    [Collection("SnmpAgent")]
    public class SnmpAgentTests : IDisposable
    {
        /// <summary>
        /// These commands go in front of the exec in Start. The trailing &amp;&amp; chains them to
        /// mono-service, so the service starts only if every interface step succeeded.
        /// </summary>
        private const string ConsoleInterface = "ip link add drcon type veth peer name drcon1 && ip link set drcon address 00:0d:07:00:12:34"
            + " && ip addr add 10.1.18.52/24 dev drcon && ip link set drcon up && ";

        // The build output (not xunit's shadow copy) holds the System.Management stand-in beside the exe.
        private static readonly string Agent = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SnmpAgent.exe");

        // SnmpService splits PATH on ';': the stand-ins' folder comes before it, Linux's PATH after it.
        private static readonly string JavaPath = DeviceStandIn.RepoFile("stubs/bin") + ";:" + Environment.GetEnvironmentVariable("PATH");

        /// <summary>
        /// Each test gets its own folder for the mono-service lock file and the event log, so tests
        /// never read each other's entries.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "snmpagent-" + Guid.NewGuid().ToString("N"));
        private Process mService;

        public void Dispose()
        {
            if (mService != null && !mService.HasExited)
            {
                Stop();
            }
            if (Directory.Exists(mDir))
            {
                Directory.Delete(mDir, true);
            }
        }

        private void Start(string path, bool withInterface)
        {
            Directory.CreateDirectory(mDir);
            // exec replaces the shell with mono-service, and --no-daemon keeps it in the
            // foreground. This lets Stop signal mService.Id and lets the Java child be found by
            // that parent ID.
            ProcessStartInfo info = new ProcessStartInfo("unshare", string.Format("-n sh -c \"{0}exec mono-service --no-daemon -l:{1}/lock {2}\"",
                withInterface ? ConsoleInterface : "", mDir, Agent));
            info.UseShellExecute = false;
            info.WorkingDirectory = Path.GetDirectoryName(Agent);
            // The PATH each test passes decides whether the service can find java.
            info.EnvironmentVariables["PATH"] = path;
            // MONO_IOMAP=all lets Mono resolve Windows-style paths regardless of case and
            // separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The service's EventLog writes go to files under mDir, and Entries reads them back
            // from eventlog/Application.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + mDir + "/eventlog";
            mService = Process.Start(info);
        }

        private void Stop()
        {
            // SIGTERM lets mono-service call the service's OnStop before it exits. The assert
            // fails the test if the process is still alive after ten seconds.
            Process.Start("kill", "-TERM " + mService.Id).WaitForExit();
            Assert.True(mService.WaitForExit(10000));
        }

        /// <summary>
        /// The entries written so far: (event ID, message).
        /// </summary>
        private List<Tuple<int, string>> Entries()
        {
            string folder = mDir + "/eventlog/Application";
            if (!Directory.Exists(folder))
            {
                return new List<Tuple<int, string>>();
            }
            // Each entry is one .log file that has a ReplacementStrings section. The ID comes from
            // the first line after its "InstanceID: " prefix. The message is the text after the
            // line holding ReplacementStrings, with NUL, space and newline trimmed.
            return Directory.GetFiles(folder, "*.log").Select(file => File.ReadAllText(file)).Where(text => text.Contains("ReplacementStrings"))
                .Select(text => Tuple.Create(int.Parse(text.Split('\n')[0].Substring("InstanceID: ".Length)),
                    text.Substring(text.IndexOf('\n', text.IndexOf("ReplacementStrings")) + 1).Trim('\0', ' ', '\n'))).ToList();
        }

        private List<Tuple<int, string>> WaitFor(params string[] messages)
        {
            // This polls up to 100 times at 100 ms, about ten seconds, until every message is a
            // substring of some entry. It returns the entries either way, so the caller's asserts
            // show what is missing.
            for (int i = 0; i < 100 && !messages.All(m => Entries().Any(e => e.Item2.Contains(m))); i++)
            {
                Thread.Sleep(100);
            }
            return Entries();
        }

        [Fact]
        public void Start_RunsJavaWithConsoleAddress_LogsItsStdoutAs100AndStderrAs200()
        {
            Start(JavaPath, true);

            List<Tuple<int, string>> log = WaitFor("Service OnStart complete", "java -jar", "console address");

            Assert.Contains(Tuple.Create(1000, "Service OnStart complete"), log);
            // Event ID 1000 marks the service's own lifecycle lines, and 100 and 200 carry the
            // child's output. The address is the one ConsoleInterface gave drcon.
            Assert.Contains(Tuple.Create(100, "java -jar SnmpAgent-jar-with-dependencies.jar 10.1.18.52"), log);
            Assert.Contains(Tuple.Create(100, "working directory " + Path.GetDirectoryName(Agent)), log);
            Assert.Contains(Tuple.Create(200, "console address 10.1.18.52"), log);
        }

        [Fact]
        public void Start_NoJavaOnPath_LogsNotFound()
        {
            // Without the stubs/bin folder on its PATH, the service finds no java.
            Start(Environment.GetEnvironmentVariable("PATH"), false);

            Assert.Contains("java.exe not found in system PATH", WaitFor("java.exe not found").Select(e => e.Item2));
        }

        // mono-service reports a failed start only to syslog, so OnStart is called here directly.
        [Fact]
        public void Start_NoConsoleInterface_Fails()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", JavaPath);
            try
            {
                MethodInfo onStart = typeof(SnmpService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
                // Invoking through reflection wraps the exception OnStart throws in
                // TargetInvocationException, so the message is read from InnerException.
                TargetInvocationException failure = Assert.Throws<TargetInvocationException>(() => onStart.Invoke(new SnmpService(), new object[] { new string[0] }));
                Assert.Equal("Failed to find a valid Draberia IPAddress", failure.InnerException.Message);
            }
            finally
            {
                // PATH is restored in finally, so later tests see the original value even when the
                // asserts fail.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void Stop_KillsJava_LogsOnStopComplete()
        {
            Start(JavaPath, true);
            WaitFor("java -jar");
            // The service's one child is the Java process.
            ManagementBaseObject java = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessId=" + mService.Id)
                .Get().Cast<ManagementBaseObject>().Single();

            Stop();

            Assert.Contains("Service OnStop complete", Entries().Select(e => e.Item2));
            // Java can outlive the service briefly, so its /proc folder is polled for up to five
            // seconds before asserting it is gone.
            for (int i = 0; i < 50 && Directory.Exists("/proc/" + java["ProcessId"]); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(Directory.Exists("/proc/" + java["ProcessId"]));
        }

        // Mono's AssemblyInstaller runs none of the installers: nothing is installed, nothing is reported.
        [Theory]
        [InlineData("-i")]
        [InlineData("-u")]
        public void InstallAndUninstall_ExitZeroWithNothingOnStderr(string option)
        {
            // The exe is run with plain mono, with the option as its only argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Agent + "\" " + option);
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            Process program = Process.Start(info);
            // Reading stderr to the end before WaitForExit keeps the child from blocking on a full
            // pipe.
            string stderr = program.StandardError.ReadToEnd();
            program.WaitForExit();

            Assert.Equal("", stderr);
            Assert.Equal(0, program.ExitCode);
        }
    }
}
