using System;
using System.Diagnostics;

namespace Draberia.Diagnostics
{
    public enum LogLevel
    {
        Debug,
        INFO,
        ERROR,
    }

    /// <summary>
    /// Writes timestamped log lines, each naming the method that logged it, to the console and to the trace
    /// listeners.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// Writes one line.
        /// </summary>
        /// <param name="level">Severity of the line.</param>
        /// <param name="message">Text of the line.</param>
        /// <param name="callerDepth">How many frames above this one the method named in the line is.</param>
        public static void WriteLine(LogLevel level, string message, int callerDepth = 1)
        {
            StackFrame frame = new StackFrame(callerDepth);
            string caller = frame.GetMethod() == null ? String.Empty : frame.GetMethod().Name;
            string line = String.Format("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, caller, message);
            Console.WriteLine(line);
            Trace.WriteLine(line);
        }
    }
}
