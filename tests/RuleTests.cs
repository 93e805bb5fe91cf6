using System;
using System.IO;
using Xunit;

namespace PowersavingTray.Tests
{
    public class RuleTests
    {
        private static string GetActivePowerPlan() =>
            (string)typeof(AppSettings).Assembly.GetType("PowersavingTray.PowerPlanHelper")
                .GetMethod("GetActivePowerPlan").Invoke(null, null);

        /// <summary>Runs GetActivePowerPlan with a powercfg.exe of the test's own first on PATH.</summary>
        private static string GetActivePowerPlanFrom(string output)
        {
            string folder = TrayApp.NewFolder("powercfg-");
            TrayApp.WriteScript(Path.Combine(folder, "powercfg.exe"), "printf '" + output + "'");
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                return GetActivePowerPlan();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ActivePlanIsReadFromGermanOrEnglishOutputAndNullWithoutMatch()
        {
            string state = Path.GetTempFileName();
            File.WriteAllText(state, TrayApp.PowerSaver);
            Environment.SetEnvironmentVariable("POWERCFG_STATE", state);
            Assert.Equal(TrayApp.PowerSaver, GetActivePowerPlan());

            Assert.Equal(TrayApp.HighPerformance, GetActivePowerPlanFrom(
                "GUID des Energieschemas: " + TrayApp.HighPerformance + "  (Hoechstleistung)\\n" +
                "    Index der aktuellen Wechselstromeinstellung: 0x00000708\\n"));
            Assert.Null(GetActivePowerPlanFrom("Ungueltige Parameter\\n"));
        }

        [Fact]
        public void ConfigurationIgnoresUnknownLinesKeepsMissingKeysAndRejectsBadValues()
        {
            Directory.SetCurrentDirectory(TrayApp.NewFolder("config-"));
            File.WriteAllText("Konfiguration.txt", TrayApp.Configuration());
            AppSettings.ReadConfiguration();

            File.WriteAllText("Konfiguration.txt", "Unknown=1\nPerformancePlan " + TrayApp.Balanced + "\nMonitoringIntervalSeconds=5");
            AppSettings settings = AppSettings.ReadConfiguration();
            Assert.Equal(TrayApp.HighPerformance, settings.PerformancePlanGuid);
            Assert.Equal(5, settings.MonitoringIntervalSeconds);

            File.WriteAllText("Konfiguration.txt", "MonitoringEnabled=yes");
            Assert.Throws<FormatException>(() => AppSettings.ReadConfiguration());
            File.WriteAllText("Konfiguration.txt", "MonitoringIntervalSeconds=ten");
            Assert.Throws<FormatException>(() => AppSettings.ReadConfiguration());
        }
    }
}
