using System;
using System.Configuration;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Draberia.Tests
{
    /// <summary>
    /// Reading Form1's private state and waiting on its message loop, for the tests that drive it.
    /// </summary>
    internal static class FormReflection
    {
        internal const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>ProgramUpdater's Properties.Settings.Default.</summary>
        internal static ApplicationSettingsBase Settings
        {
            get { return (ApplicationSettingsBase)typeof(Draberia.ProgramUpdater.Form1).Assembly.GetType("Draberia.ProgramUpdater.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        internal static object Get(object target, string field)
        {
            return target.GetType().GetField(field, Private).GetValue(target);
        }

        /// <summary>
        /// Runs the message loop until condition holds; fails naming what after seconds.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, string what, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
