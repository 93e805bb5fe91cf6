/*
 * Runs the tray application that switches Windows power plans according to which listed processes
 * are running. Main creates missing settings files, loads the shared AppSettings instance, builds
 * the tray icon and context menu, and starts a timer. Each tick re-reads the process list and
 * chooses the performance or the energy-saving plan. Plan changes go through powercfg /s, after
 * which SetIconAndTexts syncs the icon, menu texts and timer with the settings and the active
 * plan; configuration writes call it too. All state lives in static fields used by these UI-thread
 * handlers.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PowersavingTray;
using PowersavingTray.Properties;
using System;

internal class Program
{
    /// <summary>
    /// Names from the process list seen running on recent ticks. The list carries across ticks and
    /// is pruned when a name leaves the list or stops running.
    /// </summary>
    private static List<string> activeProcesses = new List<string>();  // list to track active processes

    // status
    private static NotifyIcon notifyIcon;
    private static ContextMenuStrip contextMenuStrip;
    private static ToolStripMenuItem toggleMenuItemMonitor;
    private static ToolStripMenuItem toggleMenuItemForegroundMonitoring;
    private static ToolStripMenuItem setMenuItemPerformance;
    private static ToolStripMenuItem setMenuItemEnergySaving;
    private static ToolStripMenuItem settingsMenuItem;

    private static Timer timerMonitoring;

    private static SettingsForm settingsFormInstance = null; // settings window instance

    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        AppSettings settings = AppSettings.Instance;

        // if configfiles do not exist create them with default content
        if (!File.Exists(settings.ConfigFile))
        {
            AppSettings.WriteDefaultConfiguration();
        }

        if (!File.Exists(settings.ProcessListFile))
        {
            AppSettings.WriteDefaultProcesslist();
        }

        // Returns the shared instance, so the handlers below capture the same object that the
        // settings window edits.
        settings = AppSettings.ReadConfiguration();

        // context menu items
        setMenuItemPerformance = new ToolStripMenuItem("Set Performance");
        setMenuItemPerformance.Click += (sender, e) => SetPowerPlan(settings.PerformancePlanGuid, settings);

        setMenuItemEnergySaving = new ToolStripMenuItem("Set Energy Saving");
        setMenuItemEnergySaving.Click += (sender, e) => SetPowerPlan(settings.EnergySavingPlanGuid, settings);

        toggleMenuItemMonitor = new ToolStripMenuItem(settings.MonitoringEnabled ? "Monitoring ✓" : "Monitoring ✖");
        toggleMenuItemMonitor.Click += (sender, e) => ToggleMonitoring(settings);

        toggleMenuItemForegroundMonitoring = new ToolStripMenuItem(settings.ForegroundMonitoringEnabled ? "Foreground Monitoring ✓" : "Foreground Monitoring ✖");
        toggleMenuItemForegroundMonitoring.Click += (sender, e) => ToggleForegroundMonitoring(settings);

        settingsMenuItem = new ToolStripMenuItem("Settings");
        settingsMenuItem.Click += (sender, e) => OpenSettingsWindow();

        // NotifyIcon
        notifyIcon = new NotifyIcon();
        contextMenuStrip = new ContextMenuStrip();
        contextMenuStrip.Items.Add(setMenuItemPerformance);
        contextMenuStrip.Items.Add(setMenuItemEnergySaving);
        contextMenuStrip.Items.Add(toggleMenuItemMonitor);
        contextMenuStrip.Items.Add(toggleMenuItemForegroundMonitoring);
        contextMenuStrip.Items.Add(settingsMenuItem);
        contextMenuStrip.Items.Add("Exit", null, (sender, e) => ExitApplication());

        notifyIcon.Icon = PowersavingTray.Properties.Resources.Material_Leafx16;
        notifyIcon.ContextMenuStrip = contextMenuStrip;
        notifyIcon.Text = "Powersaving";
        notifyIcon.Visible = true;
        notifyIcon.MouseDoubleClick += (sender, e) => HandleTrayIconDoubleClick(settings);

        // timers
        timerMonitoring = new Timer { Interval = settings.MonitoringIntervalSeconds * 1000 };
        timerMonitoring.Tick += (sender, e) => CheckIfProcessesAreRunning(settings);
        // Started unconditionally; SetIconAndTexts right after sets Enabled from
        // MonitoringEnabled.
        timerMonitoring.Start();

        // initial status
        SetIconAndTexts(settings);

        // the message loop
        Application.Run();
    }

    private static void OpenSettingsWindow()
    {
        // At most one settings window exists: an open one is brought forward instead of opening
        // another.
        if (settingsFormInstance != null && !settingsFormInstance.IsDisposed)
        {
            settingsFormInstance.BringToFront();
            return;
        }

        settingsFormInstance = new SettingsForm();

        settingsFormInstance.FormClosed += (sender, e) => settingsFormInstance = null;

        settingsFormInstance.Show();
    }

    public static void SetIconAndTexts(AppSettings settings)
    {
        // Queries powercfg on each call. Matching is an exact string comparison, so the configured
        // GUIDs must equal powercfg's text. A null or unknown plan leaves both items unchecked and
        // shows the leaf icon with "Powersaving".
        string currentPlanGuid = PowerPlanHelper.GetActivePowerPlan();
        if (currentPlanGuid == settings.PerformancePlanGuid)
        {
            notifyIcon.Icon = PowersavingTray.Properties.Resources.Material_LeafOffx16;
            notifyIcon.Text = "Performance";
        }
        else
        {
            notifyIcon.Icon = PowersavingTray.Properties.Resources.Material_Leafx16;
            notifyIcon.Text = "Powersaving";
        }

        setMenuItemPerformance.Text = (currentPlanGuid == settings.PerformancePlanGuid ? "Set Performance ✓" : "Set Performance");
        setMenuItemEnergySaving.Text = (currentPlanGuid == settings.EnergySavingPlanGuid ? "Set Energy Saving ✓" : "Set Energy Saving");
        toggleMenuItemMonitor.Text = (settings.MonitoringEnabled ? "Monitoring ✓" : "Monitoring ✖");
        toggleMenuItemForegroundMonitoring.Text = (settings.ForegroundMonitoringEnabled ? "Foreground Monitoring ✓" : "Foreground Monitoring ✖");

        // The timer follows the settings as well, so values saved in the settings window apply at once.
        timerMonitoring.Interval = settings.MonitoringIntervalSeconds * 1000;
        timerMonitoring.Enabled = settings.MonitoringEnabled;
    }

    private static void CheckIfProcessesAreRunning(AppSettings settings)
    {
        if (!settings.MonitoringEnabled)
        {
            return;
        }

        bool foregrounded = false;
        // Re-read on every tick, so edits to the list apply without a restart; a missing file
        // makes this throw inside the tick handler.
        string[] processesToMonitor = File.ReadAllLines(settings.ProcessListFile);

        // Drops names that are no longer listed, so they can't keep the performance plan active.
        activeProcesses.RemoveAll(process => !processesToMonitor.Contains(process)); // clean up active process list

        foreach (string processName in processesToMonitor)
        {
            Process[] runningProcesses = Process.GetProcessesByName(processName);
            Array.ForEach(runningProcesses, runningProcess => runningProcess.Dispose()); // only the count is used
            if (runningProcesses.Length > 0 && !activeProcesses.Contains(processName))
            {
                activeProcesses.Add(processName); // add to active process list
            }

            var foregroundProcessName = GetForegroundProcessName();
            // Foreground mode counts only a listed process that is running and owns the foreground
            // window; names compare case-sensitively.
            if (runningProcesses.Length > 0 && settings.ForegroundMonitoringEnabled && foregroundProcessName == processName)
            {
                foregrounded = true;
            }

            // clean up the active process list
            if (runningProcesses.Length == 0)
            {
                activeProcesses.Remove(processName);  // remove from active process list
            }
        }

        string currentPlanGuid = PowerPlanHelper.GetActivePowerPlan();

        // The else-if condition is the exact complement of this one, so each tick picks one plan.
        // Without foreground mode, any running listed process selects performance and none selects
        // energy saving. With it, only a listed process in the foreground selects performance.
        // Example: chrome is listed and running but another app is in front, with foreground mode
        // on, so energy saving is chosen.
        if ((activeProcesses.Count > 0 && !settings.ForegroundMonitoringEnabled) || (settings.ForegroundMonitoringEnabled && foregrounded))
        {
            // Switching only on a change avoids running powercfg /s and a tray refresh on every
            // tick.
            if (currentPlanGuid != settings.PerformancePlanGuid)
            {
                SetPowerPlan(settings.PerformancePlanGuid, settings);
            }
        }
        else if ((activeProcesses.Count == 0 && !settings.ForegroundMonitoringEnabled) || (settings.ForegroundMonitoringEnabled && !foregrounded))
        {
            if (currentPlanGuid != settings.EnergySavingPlanGuid)
            {
                SetPowerPlan(settings.EnergySavingPlanGuid, settings);
            }
        }
    }

    /// <summary>
    /// Returns the owning process's name without extension, the same form as the process list
    /// entries.
    /// </summary>
    private static string GetForegroundProcessName()
    {
        IntPtr foregroundWindow = User32Interop.GetForegroundWindow();
        User32Interop.GetWindowThreadProcessId(foregroundWindow, out int foregroundProcessId);
        try
        {
            using (var foregroundProcess = Process.GetProcessById(foregroundProcessId))
            {
                return foregroundProcess.ProcessName;
            }
        }
        // The owner can exit between the two lookups; then no listed process owns the window.
        catch (ArgumentException)
        {
            return null;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// The timer is started or stopped here; WriteConfiguration then saves the flag and refreshes
    /// the menu text through SetIconAndTexts.
    /// </summary>
    private static void ToggleMonitoring(AppSettings settings)
    {
        settings.MonitoringEnabled = !settings.MonitoringEnabled;
        if (settings.MonitoringEnabled)
        {
            timerMonitoring.Start();
        }
        else
        {
            timerMonitoring?.Stop();
        }
        AppSettings.WriteConfiguration(settings);
    }

    private static void ToggleForegroundMonitoring(AppSettings settings)
    {
        settings.ForegroundMonitoringEnabled = !settings.ForegroundMonitoringEnabled;
        // No timer change is needed, because the next tick reads the flag from the shared
        // settings.
        AppSettings.WriteConfiguration(settings);
    }

    private static void SetPowerPlan(string planGuid, AppSettings settings)
    {
        // Runs powercfg only for a non-empty value that stays one token after trimming: " abc "
        // becomes "abc", while "abc def" is skipped. The tray refresh runs in every case.
        if (!string.IsNullOrEmpty(planGuid) && planGuid.Trim().IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
        {
            // Waiting for powercfg lets SetIconAndTexts read the plan that was just set.
            using (Process powercfg = Process.Start(new ProcessStartInfo
            {
                FileName = "powercfg",
                Arguments = "/s " + planGuid.Trim(), // set the Power Plan
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }))
            {
                powercfg.WaitForExit();
            }
        }

        SetIconAndTexts(settings);
    }

    /// <summary>
    /// Requests the performance plan whether monitoring was just turned on or off. If it was turned
    /// on, a later tick may switch back to energy saving when no listed process qualifies.
    /// </summary>
    private static void HandleTrayIconDoubleClick(AppSettings settings)
    {
        ToggleMonitoring(settings);
        SetPowerPlan(settings.PerformancePlanGuid, settings);
    }

    private static void ExitApplication()
    {
        // Hiding the icon first removes it from the tray before Application.Exit ends the message
        // loop started in Main.
        notifyIcon.Visible = false;
        timerMonitoring?.Stop();
        Application.Exit();
    }
}
