using Xunit;

namespace PowersavingTray.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWritesDefaultFilesAndShowsActivePlan()
        {
            using (var app = new TrayApp())
            {
                Assert.Equal("MonitoringEnabled=true\nForegroundMonitoringEnabled=true\nPerformancePlan=1234567890abcd" +
                    "\nEnergySavingPlan=zyx98776612\nMonitoringIntervalSeconds=10", app.ReadFile("Konfiguration.txt"));
                Assert.Equal("chrome\nexample2", app.ReadFile("ProzessListe.txt"));
                Assert.Equal("Powersaving", app.TrayText);
                Assert.Equal(new[] { "Set Performance", "Set Energy Saving", "Monitoring ✓", "Foreground Monitoring ✓", "Settings", "Exit" },
                    app.MenuTexts);
            }

            using (var app = new TrayApp(TrayApp.Configuration(monitoring: false), "", TrayApp.HighPerformance))
            {
                Assert.Equal("Performance", app.TrayText);
                Assert.Equal("Set Performance ✓", app.MenuTexts[0]);
            }
        }
    }
}
