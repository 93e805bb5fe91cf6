using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace PowersavingTray.Tests
{
    public class MonitoringTests
    {
        private static void SetWindowPid(string window, int pid) =>
            Process.Start("xprop", $"-id {window} -f _NET_WM_PID 32c -set _NET_WM_PID {pid}").WaitForExit();

        [Fact]
        public void ListedProcessSelectsPerformanceWhileItRunsAndIsListed()
        {
            using (var app = new TrayApp(TrayApp.Configuration(), "other\nworksleep"))
            {
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.PowerSaver);
                Process process = app.Run("/bin/sleep", "worksleep", "60");
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.HighPerformance);

                // the plan is set only when it differs from the active one
                string scheme = Path.Combine(app.Folder, "scheme");
                DateTime changed = File.GetLastWriteTimeUtc(scheme);
                Thread.Sleep(2500);
                Assert.Equal(changed, File.GetLastWriteTimeUtc(scheme));

                app.WriteFile("ProzessListe.txt", "other");
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.PowerSaver);
                app.WriteFile("ProzessListe.txt", "worksleep");
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.HighPerformance);

                process.Kill();
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.PowerSaver);
            }
        }

        [Fact]
        public void ForegroundModeSelectsPerformanceOnlyWhileListedWindowHasFocus()
        {
            using (var app = new TrayApp(TrayApp.Configuration(foreground: true), "fgclock"))
            {
                Process clock = app.Run("/usr/bin/xclock", "fgclock", "");
                var search = Process.Start(new ProcessStartInfo("xdotool", "search --sync --pid " + clock.Id)
                    { RedirectStandardOutput = true, UseShellExecute = false });
                string window = search.StandardOutput.ReadLine();
                Thread.Sleep(2500);
                Assert.Equal(TrayApp.PowerSaver, app.ActiveScheme);

                Process.Start("xdotool", "windowfocus " + window).WaitForExit();
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.HighPerformance);

                // an owner that has exited meanwhile is no listed process in the foreground
                search.WaitForExit();
                SetWindowPid(window, search.Id);
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.PowerSaver);
                SetWindowPid(window, clock.Id);
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.HighPerformance);

                clock.Kill();
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.PowerSaver);
            }
        }
    }
}
