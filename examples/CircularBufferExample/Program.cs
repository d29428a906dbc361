using System;
using Draberia.Collections;

namespace Draberia.Examples
{
    /// <summary>
    /// Keeps the last few command lines, as the debug windows do, and browses them back and forward.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            CircularBuffer<string> history = new CircularBuffer<string>(3, CircularBuffer<string>.Options.StopAtInsert);
            foreach (string line in new string[] { "status", "version", "route show", "help" })
            {
                Console.WriteLine("typed:    {0}", line);
                history.AddItem(line);
            }

            // The buffer holds three lines, so "status" has been overwritten by "help".
            for (int i = 0; i < 3; i++)
            {
                Console.WriteLine("back:     {0}", history.GetPrevious());
            }
            for (int i = 0; i < 3; i++)
            {
                // StopAtInsert: past the newest line there is nothing (null) rather than a wrap.
                Console.WriteLine("forward:  {0}", history.GetNext() ?? "(none)");
            }
        }
    }
}
