/*
 * Keeps the tray app's settings in one shared instance and moves them to and from a key=value text
 * file. ReadConfiguration fills that instance from the file and returns it, so every caller works
 * on the same object. WriteConfiguration saves the given settings and then has Program refresh the
 * tray icon, menu and timer. The two default writers create starting files, and Program calls them
 * only when a file is missing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PowersavingTray
{
    public class AppSettings
    {
        private static AppSettings instance = null;
        /// <summary>
        /// Relative names, so both files resolve against the process's current working directory.
        /// </summary>
        public string ConfigFile { get; set; } = "Konfiguration.txt";
        public string ProcessListFile { get; set; } = "ProzessListe.txt"; 

        private AppSettings() { }

        public static AppSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppSettings();
                }
                return instance;
            }
        }

        public bool MonitoringEnabled { get; set; }
        public bool ForegroundMonitoringEnabled { get; set; }
        public string PerformancePlanGuid { get; set; }
        public string EnergySavingPlanGuid { get; set; }
        public int MonitoringIntervalSeconds { get; set; }


        public static AppSettings ReadConfiguration()
        {
            var settings = AppSettings.Instance;

            // A missing file leaves the instance unchanged, so fields keep earlier values or their
            // defaults (false, null, 0).
            if (File.Exists(settings.ConfigFile))
            {
                string[] lines = File.ReadAllLines(settings.ConfigFile);
                foreach (string line in lines)
                {
                    // Keys match case-sensitively at the start of the line with no trimming, and
                    // unknown lines are skipped. A bad boolean or number makes Parse throw and
                    // stops the rest of the read; for example "MonitoringIntervalSeconds=10" gives
                    // 10, while "MonitoringIntervalSeconds=ten" throws.
                    if (line.StartsWith("MonitoringEnabled="))
                    {
                        settings.MonitoringEnabled = bool.Parse(line.Substring("MonitoringEnabled=".Length));
                    }
                    else if (line.StartsWith("ForegroundMonitoringEnabled="))
                    {
                        settings.ForegroundMonitoringEnabled = bool.Parse(line.Substring("ForegroundMonitoringEnabled=".Length));
                    }
                    else if (line.StartsWith("PerformancePlan="))
                    {
                        settings.PerformancePlanGuid = line.Substring("PerformancePlan=".Length);
                    }
                    else if (line.StartsWith("EnergySavingPlan="))
                    {
                        settings.EnergySavingPlanGuid = line.Substring("EnergySavingPlan=".Length);
                    }
                    else if (line.StartsWith("MonitoringIntervalSeconds="))
                    {
                        settings.MonitoringIntervalSeconds = int.Parse(line.Substring("MonitoringIntervalSeconds=".Length));
                    }
                }     
            }
            return settings;
        }

        public static void WriteConfiguration(AppSettings settings)
        {
            // Keys and order mirror the prefixes ReadConfiguration looks for; booleans come out as
            // True or False, which bool.Parse reads back.
            string[] lines =
            {
                $"MonitoringEnabled={settings.MonitoringEnabled}",
                $"ForegroundMonitoringEnabled={settings.ForegroundMonitoringEnabled}",
                $"PerformancePlan={settings.PerformancePlanGuid}",
                $"EnergySavingPlan={settings.EnergySavingPlanGuid}",
                $"MonitoringIntervalSeconds={settings.MonitoringIntervalSeconds}"
            };

            File.WriteAllLines(settings.ConfigFile, lines);
            // Needs Program's tray icon, menu items and timer to exist already, since the refresh
            // uses them.
            Program.SetIconAndTexts(settings);
        }

        public static void WriteDefaultConfiguration()
        {
            // Lines are joined with \n, which File.ReadAllLines also treats as a line break.
            string content = "MonitoringEnabled=true" +
                "\nForegroundMonitoringEnabled=true" +
                "\nPerformancePlan=1234567890abcd" +
                "\nEnergySavingPlan=zyx98776612" +
                "\nMonitoringIntervalSeconds=10";
            File.WriteAllText(AppSettings.Instance.ConfigFile, content);
        }

        public static void WriteDefaultProcesslist()
        {
            // One process name per line, in the form Process.GetProcessesByName expects.
            string content = "chrome" +
                "\nexample2";
            File.WriteAllText(AppSettings.Instance.ProcessListFile, content);
        }
    }
}
