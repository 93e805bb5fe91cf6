/*
 * Builds the settings window, with a settings tab and a process list tab, and copies values
 * between its controls, the shared AppSettings instance and the process list file. Opening the
 * window loads both files. Saving checks the interval, writes the configuration (which also
 * refreshes the tray) and the process list, then closes the window. A picker dialog lists named
 * processes that own a window in a user session and appends the chosen names to the list. Another
 * button opens a console that prints the available power plans.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PowersavingTray.Properties;

namespace PowersavingTray
{
    public class SettingsForm : Form
    {
        private TabControl tabControl;
        private TabPage settingsPage;
        private TabPage processPage;

        private Label performancePlanLabel;
        private TextBox performancePlanTextBox;
        private Label energySavingPlanlabel;
        private TextBox energySavingPlanTextBox;
        private Label monitoringIntervalLabel;
        private TextBox monitoringIntervalTextBox;
        TextBox processListTextBox;

        private Button getPlansButton;

        private CheckBox monitoringCheckBox;
        private CheckBox foregroundMonitoringCheckBox;
        private Button saveButton;
        private Button chooseProcessButton;

        /// <summary>
        /// Points at the shared AppSettings object that Program's tray handlers also use, so saved
        /// values reach the running monitor without a restart.
        /// </summary>
        AppSettings settings = AppSettings.Instance;

        public SettingsForm()
        {
            InitializeComponent();
            LoadSettings();
        }

        // Load the current settings when the form is opened
        private void LoadSettings()
        {
            // ReadConfiguration re-reads the file into the same shared instance and returns it, so
            // this reassignment keeps that link.
            settings = AppSettings.ReadConfiguration();

            monitoringCheckBox.Checked = settings.MonitoringEnabled;
            foregroundMonitoringCheckBox.Checked = settings.ForegroundMonitoringEnabled;
            performancePlanTextBox.Text = settings.PerformancePlanGuid;
            energySavingPlanTextBox.Text = settings.EnergySavingPlanGuid;
            monitoringIntervalTextBox.Text = settings.MonitoringIntervalSeconds.ToString();

            // Throws if the process list file is missing; Program creates it at startup.
            string[] processList = File.ReadAllLines(settings.ProcessListFile);
            processListTextBox.Lines = processList;
        }

        // Save the settings to the configuration and process list files
        private void SaveSettings()
        {
            settings.MonitoringEnabled = monitoringCheckBox.Checked;
            settings.ForegroundMonitoringEnabled = foregroundMonitoringCheckBox.Checked;
            settings.PerformancePlanGuid = performancePlanTextBox.Text;
            settings.EnergySavingPlanGuid = energySavingPlanTextBox.Text;
            // int.Parse throws on non-numeric text, so callers validate the box first, as
            // SaveButton_Click does.
            settings.MonitoringIntervalSeconds = int.Parse(monitoringIntervalTextBox.Text);

            AppSettings.WriteConfiguration(settings);
            File.WriteAllLines(settings.ProcessListFile, processListTextBox.Lines);
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // An interval that is no whole number above 0 would make SaveSettings throw, or the timer
            // at the next start; the window stays open so that it can be corrected.
            if (!int.TryParse(monitoringIntervalTextBox.Text, out int interval) || interval < 1)
            {
                // The form's own title serves as the message box caption.
                MessageBox.Show("The monitoring interval must be a whole number of seconds above 0.", Text);
                return;
            }

            SaveSettings();

            Close();
        }

        // start a visible command line session and execute "powercfg /list" to show a list of the current powerplan GUIDs
        private void GetPlans()
        {
            Process process = new Process();
            // /k keeps the console open after powercfg prints, so the GUIDs can be copied into the
            // text boxes.
            process.StartInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/k powercfg /list",
                CreateNoWindow = false,
                UseShellExecute = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Normal
            };
            process.Start();
            // Dispose only releases the Process handle; the console window keeps running.
            process.Dispose();
        }

        private void GetPlansButton_Click(object sender, EventArgs e)
        {
            GetPlans();
        }

        private void ChooseButton_Click(object sender, EventArgs e)
        {
            ShowProcessPicker();
        }

        private void ShowProcessPicker()
        {
            // Modal picker built in code; OK and Cancel set DialogResult, which closes the dialog
            // and is what ShowDialog returns.
            var pickerForm = new Form()
            {
                Text = "Select Processes",
                Width = 300,
                Height = 300,
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };

            var searchBox = new TextBox()
            {
                Width = 219,
                Left = 55,
                Top = 10
            };

            var searchLabel = new Label()
            {
                Text = "Search:",
                Left = 10,
                Top = 13,
                Width = 45
            };

            var processListBox = new ListBox()
            {
                SelectionMode = SelectionMode.MultiExtended,
                Width = 264,
                Height = 190,
                Left = 10,
                Top = 40,
                ScrollAlwaysVisible = true
            };

            var okButton = new Button()
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Left = 115,
                Width = 75,
                Top = 232
            };

            var cancelButton = new Button()
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Left = 200,
                Width = 75,
                Top = 232
            };

            pickerForm.Controls.Add(searchLabel);
            pickerForm.Controls.Add(searchBox);
            pickerForm.Controls.Add(processListBox);
            pickerForm.Controls.Add(okButton);
            pickerForm.Controls.Add(cancelButton);


            Process[] allProcesses = Process.GetProcesses();
            // Keeps only processes with a window title outside session 0, the services session.
            // Reading these properties can throw for processes that have exited or can't be
            // queried, and those are dropped instead of failing the whole list.
            var processes = allProcesses
            .Where(p =>
            {
                try
                {
                    return !string.IsNullOrEmpty(p.MainWindowTitle) && p.SessionId != 0;
                }
                catch
                {
                    return false;
                }
            })
            .OrderBy(p => p.ProcessName)
            .ToList();

            // Several processes can share a name, such as multiple windows of one browser, so
            // names are de-duplicated after sorting.
            processListBox.Items.AddRange(processes.Select(p => p.ProcessName).Distinct().ToArray());

            searchBox.TextChanged += (s, e) =>
            {
                // An empty filter matches every name because IndexOf with an empty string returns
                // 0, so clearing the box restores the full list.
                string filter = searchBox.Text.Trim();

                var filtered = processes
                .Where(p => p.ProcessName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(p => p.ProcessName)
                .Select(p => p.ProcessName)
                .Distinct()
                .ToArray();

                processListBox.Items.Clear();
                processListBox.Items.AddRange(filtered);
            };

            // Only items selected in the list as currently filtered are added.
            if (pickerForm.ShowDialog() == DialogResult.OK)
            {
                foreach (var selectedItem in processListBox.SelectedItems)
                {
                    // The duplicate check compares whole lines exactly and case-sensitively. A new
                    // name gets a line break before it only when the box already has text, so
                    // "chrome" plus "notepad" becomes "chrome", newline, "notepad".
                    if (!processListTextBox.Lines.Contains(selectedItem.ToString()))
                    {
                        processListTextBox.AppendText((processListTextBox.TextLength > 0 ? Environment.NewLine : "") + selectedItem);
                    }
                }
                
            }

            // The search filter needs the processes until the picker is closed.
            Array.ForEach(allProcesses, process => process.Dispose());
            pickerForm.Dispose();
        }

        // init
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.SuspendLayout();

            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabControl.SuspendLayout();

            // init settings tab
            this.settingsPage = new System.Windows.Forms.TabPage()
            {
                Location = new System.Drawing.Point(4, 22),
                Name = "settingsPage",
                Padding = new System.Windows.Forms.Padding(3),
                Size = new System.Drawing.Size(252, 192),
                TabIndex = 0,
                Text = "Settings",
                UseVisualStyleBackColor = true
            };
            this.settingsPage.SuspendLayout();

            // monitoring
            this.monitoringCheckBox = new System.Windows.Forms.CheckBox()
            {
                AutoSize = true,
                Location = new System.Drawing.Point(7, 158),
                Name = "monitoringCheckBox",
                Size = new System.Drawing.Size(75, 17),
                TabIndex = 6,
                Text = "Monitoring",
                UseVisualStyleBackColor = true
            };
            this.foregroundMonitoringCheckBox = new System.Windows.Forms.CheckBox()
            {
                AutoSize = true,
                Location = new System.Drawing.Point(131, 158),
                Name = "foregroundMonitoringCheckBox",
                Size = new System.Drawing.Size(114, 17),
                TabIndex = 7,
                Text = "Foreground Check",
                UseVisualStyleBackColor = true
            };

            // monitoring interval
            this.monitoringIntervalLabel = new System.Windows.Forms.Label()
            {
                AutoSize = true,
                Location = new System.Drawing.Point(6, 115),
                Name = "monitoringIntervalLabel",
                Size = new System.Drawing.Size(111, 13),
                TabIndex = 5,
                Text = "Monitoring Interval (s):"               
            };

            this.monitoringIntervalTextBox = new System.Windows.Forms.TextBox()
            {
                Location = new System.Drawing.Point(6, 131),
                Name = "monitoringIntervalTextBox",
                Size = new System.Drawing.Size(239, 20),
                TabIndex = 4,
                Text = "Monitoring Interval (s):"
            };

            // performance plan label
            this.performancePlanLabel = new System.Windows.Forms.Label()
            {
                AutoSize = true,
                Location = new System.Drawing.Point(6, 7),
                Name = "performancePlanLabel",
                Size = new System.Drawing.Size(124, 13),
                TabIndex = 1,
                Text = "Performance Plan GUID:"
            };

            // performance plan textbox
            this.performancePlanTextBox = new System.Windows.Forms.TextBox()
            {
                Location = new System.Drawing.Point(6, 23),
                Name = "performancePlanTextBox",
                Size = new System.Drawing.Size(239, 20),
                TabIndex = 0,
                Text = "Performance Plan GUID:"
            };

            // energy saving plan label
            this.energySavingPlanlabel = new System.Windows.Forms.Label()
            {
                AutoSize = true,
                Location = new System.Drawing.Point(6, 61),
                Name = "energySavingPlanlabel",
                Size = new System.Drawing.Size(133, 13),
                TabIndex = 3,
                Text = "Energy Saving Plan GUID:"
            };

            // energy saving plan textbox
            this.energySavingPlanTextBox = new System.Windows.Forms.TextBox()
            {
                Location = new System.Drawing.Point(6, 77),
                Name = "energySavingPlanTextBox",
                Size = new System.Drawing.Size(239, 20),
                TabIndex = 2,
                Text = "Energy Saving Plan GUID:"
            };

            this.settingsPage.Controls.Add(this.foregroundMonitoringCheckBox);
            this.settingsPage.Controls.Add(this.monitoringCheckBox);
            this.settingsPage.Controls.Add(this.monitoringIntervalLabel);
            this.settingsPage.Controls.Add(this.monitoringIntervalTextBox);
            this.settingsPage.Controls.Add(this.energySavingPlanlabel);
            this.settingsPage.Controls.Add(this.energySavingPlanTextBox);
            this.settingsPage.Controls.Add(this.performancePlanLabel);
            this.settingsPage.Controls.Add(this.performancePlanTextBox);

            // init process list tab
            this.processPage = new System.Windows.Forms.TabPage()
            {
                Location = new System.Drawing.Point(4, 22),
                Name = "processPage",
                Padding = new System.Windows.Forms.Padding(3),
                Size = new System.Drawing.Size(252, 192),
                TabIndex = 1,
                Text = "Processes",
                UseVisualStyleBackColor = true
            };
            this.processPage.SuspendLayout();

            // process list textbox
            this.processListTextBox = new TextBox()
            {
                Location = new System.Drawing.Point(6, 6),
                Multiline = true,
                Name = "processListTextBox",
                ScrollBars = ScrollBars.Both,
                ShortcutsEnabled = false,
                Size = new System.Drawing.Size(240, 180),
                TabIndex = 0,
                WordWrap = false
            };

            // choose button
            this.chooseProcessButton = new Button()
            {
                Location = new System.Drawing.Point(103, 232),
                Size = new System.Drawing.Size(75, 23),
                Text = "choose"
            };
            this.chooseProcessButton.Click += new System.EventHandler(this.ChooseButton_Click);

            // tab control
            this.tabControl.Controls.Add(this.settingsPage);
            this.tabControl.Controls.Add(this.processPage);
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(260, 218);
            this.tabControl.TabIndex = 0;           

            this.processPage.Controls.Add(this.processListTextBox);
            this.processPage.Controls.Add(this.chooseProcessButton);

            // main form buttons
            this.saveButton = new System.Windows.Forms.Button();
            this.saveButton.Location = new System.Drawing.Point(190, 232);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 1;
            this.saveButton.Text = "save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
            this.getPlansButton = new Button()
            {
                Location = new System.Drawing.Point(16, 232),
                Name = "getPlansButton",
                Size = new System.Drawing.Size(75, 23),
                TabIndex = 2,
                Text = "get plans",
                UseVisualStyleBackColor = true
            };
            this.getPlansButton.Click += new System.EventHandler(this.GetPlansButton_Click);

            // main form
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.getPlansButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.chooseProcessButton);

            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SettingsForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Settings";

            this.tabControl.ResumeLayout(false);
            this.settingsPage.ResumeLayout(false);
            this.settingsPage.PerformLayout();
            this.processPage.ResumeLayout(false);
            this.processPage.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
