/*
 * Asks powercfg for the active power scheme and pulls its GUID out of the printed text.
 */
using System.Diagnostics;

namespace PowersavingTray
{
    internal class PowerPlanHelper
    {
        public static string GetActivePowerPlan()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = "powercfg.exe",
                Arguments = "/query SCHEME_CURRENT SUB_SLEEP STANDBYIDLE",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            process.Start();

            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Dispose();

            // Parse the GUID from the "powercfg" result
            string[] lines = output.Split(new[] { '\n' });

            foreach (string line in lines)
            {
                // Matches the German or English label line. For example, "Power Scheme GUID:
                // <guid>  (Name)" yields "<guid>": the text after the first colon, trimmed, up to
                // the first space. If no line matches, the method returns null.
                if (line.Contains("GUID des Energieschemas") || line.Contains("Power Scheme GUID"))
                {
                    string[] parts = line.Split(new[] { ':' });
                    if (parts.Length > 1)
                    {
                        return parts[1].Trim().Split(new[] { ' ' })[0];  // Get the GUID
                    }
                }
            }

            return null;
        }
    }
}
