namespace Draberia.ProgramUpdater
{
  using System;
  using System.Diagnostics;
  using System.Windows.Forms;

  internal static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main()
    {
      // We can only have one instance of this application running on any PC.
      // Since this can be updating platform devices it is VERY VERY important
      // that the operator does not choose to run two copies of the application.
      // It is unlikely that this could EVER happen, but just in CASE !!!
      //
      bool result;

      // The named semaphore is system-wide. result is false when another process already created
      // it, and that is how a second copy is detected.
      var mutex = new System.Threading.Semaphore(1, 1, Application.ProductName, out result);

      // Open file "traceout.txt" for writing (automatically created if needed).
      using (var traceStreamWriter = new TextWriterTraceListener("traceout.txt"))
      using (var debugStreamWriter = new TextWriterTraceListener("debugout.txt"))
      {
        try
        {
          // The listener is added before anything else so that startup failures and the
          // duplicate-instance case are written to traceout.txt.
          Trace.Listeners.Add(traceStreamWriter);

          // Let unhandled exceptions reach the AppDomain handler, which traces them.
          Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

          // This handler only traces, so the exception still ends the process.
          AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
          {
            Trace.WriteLine(String.Format("{0} - IsTerminating = {1}", e.ExceptionObject.ToString(), e.IsTerminating));
          };

          // Define and configure switches for trace and debug output
          var ProgramTrace = new TraceSwitch("ProgramTrace", "Program flow");

          Trace.WriteLine("***************************");
          Trace.WriteLine(string.Format("Program started @ {0}", DateTime.Now));

          // Program already running ???
          if (!result)
          {
            Trace.WriteLine(Application.ProductName, "Application already running");
            MessageBox.Show("Application already running", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            // The finally block still runs and closes only this process's handle. The running copy
            // keeps its semaphore.
            return;
          }

          // The semaphore is opened again, and the first handle closed once the second holds it.
          System.Threading.Semaphore firstHandle = mutex;
          mutex = new System.Threading.Semaphore(1, 1, Application.ProductName);
          firstHandle.Close();

          // Let unhandled exceptions reach the AppDomain handler, which traces them.
          Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);

          // Blocks until the main form closes, so the semaphore is held for the whole session.
          Application.Run(new Form1());
        }
        catch (Exception e)
        {
          // For example: "Unexpected exception in <product>:", then a new line with
          // "(IOException)", then a new line with the message.
          string message = string.Format("Unexpected exception in {0}:{1}({2}){1}{3}", Application.ProductName, Environment.NewLine, e.GetType().Name, e.Message);

          Trace.WriteLine(message);

          // Add a message to EventLog
          EventLog.WriteEntry(Application.ProductName, message);
          MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
          if (mutex != null)
          {
            mutex.Close();
            mutex = null;
          }
        }

        Trace.WriteLine(string.Format("Program finished @ {0}", DateTime.Now));
        Trace.WriteLine("***************************");
      }
    }
  }
}
