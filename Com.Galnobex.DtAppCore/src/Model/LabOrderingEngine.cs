using System.Diagnostics;
using System.Text.RegularExpressions;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Model;

namespace Com.Galnobex.DtAppCore.Model
{
    /// <summary>
    /// The lab ordering engine.
    /// </summary>
    /// <remarks>Inits. LoEngine.</remarks>
    /// <param name="maxInstances">The maximum instances of the browser to allow at one time.</param>
    public class LabOrderingEngine(int maxInstances = 5) : ILabOrderingEngine
    {
        #region Members

        /// <summary>
        /// The process name.
        /// </summary>
        private const string ExternalProcessName = "com.galnobex.lo-integration.exe";

        /// <summary>
        /// Maximum instances allowed.
        /// </summary>
        private int _maxInstances = maxInstances;

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the integration browser application.
        /// </summary>
        public LabOrderingResult Run(ILaunchLegacyAppInfo launchInfo)
        {
            LabOrderingResult result = LabOrderingResult.NonSpecificFailure;

            // The check and the start are not atomic, so launches close together can go over the
            // limit.
            int instanceCount = GetRunningInstances();
            if (instanceCount >= _maxInstances)
            {
                result = LabOrderingResult.TooManyInstances;
            }
            else
            {
                if (StartBrowserInstance(launchInfo))
                {
                    result = LabOrderingResult.Ok;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the number of running instances.
        /// </summary>
        /// <returns>The number of running instances.</returns>
        public int GetRunningInstances() => ProcessUtilities.GetInstanceCount(ExternalProcessName);


        /// <summary>
        /// Closes all application instances.
        /// </summary>
        /// <returns>"True" if successful, "false" otherwise.</returns>
        public bool CloseAll()
        {
            // Kill one at a time until they are all gone or any issue is found.
            int instances = GetRunningInstances();
            // The count is taken once; instances started during the loop are not stopped.
            for (int i = 0; i < instances; i++)
            {
                // Each stop waits up to 4000 ms, and the first failure ends the loop with some
                // instances still running.
                if (!ProcessUtilities.TryStopProcess(ExternalProcessName, 4000))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Starts a browser instance.
        /// </summary>
        /// <param name="li">The launch information.</param>
        /// <returns>"True" if the browser were in a running instance, "false" otherwise. Note that if "false" it is also very likely that
        /// the browser window has not opened for some reason.</returns>
        private bool StartBrowserInstance(ILaunchLegacyAppInfo li)
        {
            string args = $"-u \"{EscapeArg(li.LaunchUrl)}\" -c \"{EscapeArg(li.CallbackUrl)}\"";
            if (li.ShowControls)
            {
                args += " -f";
            }

            // An empty title is still passed as an empty -t argument; only null leaves it out.
            if (li.WindowTitle != null)
            {
                args += $" -t \"{EscapeArg(li.WindowTitle)}\"";
            }

            return ProcessUtilities.RunProcess(ExternalProcessName, args, true, ProcessWindowStyle.Normal, true);
        }

        /// <summary>
        /// Escapes a value so that it stays a single quoted command line argument.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeArg(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Backslashes before a quote are doubled and the quote escaped, so the process sees a
            // literal quote; for example a\" becomes a\\\".
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote added
            // around the value.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        #endregion
    }
}
