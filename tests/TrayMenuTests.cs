using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PowersavingTray.Tests
{
    public class TrayMenuTests
    {
        [Fact]
        public void SetPerformanceAndSetEnergySavingSwitchPlanAndTray()
        {
            using (var app = new TrayApp(TrayApp.Configuration(monitoring: false), ""))
            {
                // a powercfg that takes its time still shows the plan it set
                TrayApp.WriteScript(app.Folder + "/powercfg", "sleep 0.5; PATH=${PATH#*:} exec powercfg \"$@\"");
                app.Click("Set Performance");
                Assert.Equal(TrayApp.HighPerformance, app.ActiveScheme);
                Assert.Equal("Performance", app.TrayText);
                Assert.Equal(new[] { "Set Performance ✓", "Set Energy Saving" }, app.MenuTexts.Take(2));

                app.Click("Set Energy Saving");
                Assert.Equal(TrayApp.PowerSaver, app.ActiveScheme);
                Assert.Equal("Powersaving", app.TrayText);
                Assert.Equal(new[] { "Set Performance", "Set Energy Saving ✓" }, app.MenuTexts.Take(2));
            }
        }

        [Fact]
        public void MonitoringTogglesAndSavesAndOffSwitchesNothing()
        {
            using (var app = new TrayApp(TrayApp.Configuration(), "monsleep"))
            {
                app.Click("Monitoring");
                Assert.Contains("MonitoringEnabled=False", app.ReadFile("Konfiguration.txt"));
                Assert.Contains("Monitoring ✖", app.MenuTexts);

                app.Run("/bin/sleep", "monsleep", "60");
                Thread.Sleep(3000);
                Assert.Equal(TrayApp.Balanced, app.ActiveScheme);

                app.Click("Monitoring");
                Assert.Contains("MonitoringEnabled=True", app.ReadFile("Konfiguration.txt"));
                Assert.Contains("Monitoring ✓", app.MenuTexts);
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.HighPerformance);
            }
        }

        [Fact]
        public void ForegroundMonitoringTogglesAndSaves()
        {
            using (var app = new TrayApp(TrayApp.Configuration(monitoring: false), ""))
            {
                app.Click("Foreground Monitoring");
                Assert.Contains("ForegroundMonitoringEnabled=True", app.ReadFile("Konfiguration.txt"));
                Assert.Contains("Foreground Monitoring ✓", app.MenuTexts);

                app.Click("Foreground Monitoring");
                Assert.Contains("ForegroundMonitoringEnabled=False", app.ReadFile("Konfiguration.txt"));
                Assert.Contains("Foreground Monitoring ✖", app.MenuTexts);
            }
        }

        [Fact]
        public void DoubleClickTogglesMonitoringAndSetsPerformance()
        {
            using (var app = new TrayApp(TrayApp.Configuration(), ""))
            {
                app.Ui(() => typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(app.Field<NotifyIcon>("notifyIcon"), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) }));
                Assert.Contains("MonitoringEnabled=False", app.ReadFile("Konfiguration.txt"));
                Assert.Equal(TrayApp.HighPerformance, app.ActiveScheme);
                Assert.Equal("Performance", app.TrayText);
            }
        }

        [Fact]
        public void ExitHidesIconAndEndsMessageLoop()
        {
            using (var app = new TrayApp(TrayApp.Configuration(), ""))
            {
                var notifyIcon = app.Field<NotifyIcon>("notifyIcon");
                app.Click("Exit");
                Assert.True(app.Exited);
                Assert.False(notifyIcon.Visible);
            }
        }

        /// <summary>An empty plan or one with a space starts no powercfg, but the tray is refreshed.</summary>
        [Theory]
        [InlineData("")]
        [InlineData(TrayApp.HighPerformance + " x")]
        public void RejectedPlanStartsNoPowercfgAndRefreshesTray(string plan)
        {
            using (var app = new TrayApp(TrayApp.Configuration(monitoring: false, performance: plan), ""))
            {
                app.Record("powercfg");
                app.WriteFile("scheme", TrayApp.PowerSaver);
                app.Click("Set Performance");
                Assert.Null(app.Recorded("powercfg"));
                Assert.Equal("Set Energy Saving ✓", app.MenuTexts[1]);
            }
        }
    }
}
