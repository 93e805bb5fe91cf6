using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PowersavingTray.Tests
{
    public class SettingsTests
    {
        private static SettingsForm OpenSettings(TrayApp app)
        {
            app.Click("Settings");
            app.Click("Settings");
            return app.Ui(() => Application.OpenForms.OfType<SettingsForm>().Single());
        }

        /// <summary>Waits for a dialog that the UI thread opens, e.g. while a handler shows it modally.</summary>
        private static Form WaitForForm(TrayApp app, System.Func<Form, bool> match)
        {
            Form form = null;
            TrayApp.WaitFor(() => (form = app.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(match))) != null);
            return form;
        }

        [Fact]
        public void SettingsOpensOnceFilledFromFilesAndSaveAppliesAtOnce()
        {
            using (var app = new TrayApp(TrayApp.Configuration(monitoring: false), "alpha\nbeta"))
            {
                SettingsForm form = OpenSettings(app);
                Assert.Equal(new[] { TrayApp.HighPerformance, TrayApp.PowerSaver, "1", "False", "alpha\nbeta" }, app.Ui(() => new[]
                {
                    TrayApp.Find<TextBox>(form, "performancePlanTextBox").Text,
                    TrayApp.Find<TextBox>(form, "energySavingPlanTextBox").Text,
                    TrayApp.Find<TextBox>(form, "monitoringIntervalTextBox").Text,
                    TrayApp.Find<CheckBox>(form, "monitoringCheckBox").Checked.ToString(),
                    TrayApp.Find<TextBox>(form, "processListTextBox").Text
                }));

                // an interval that is no whole number above 0 saves nothing and keeps the window open
                foreach (string interval in new[] { "", "0" })
                {
                    app.Ui(() => TrayApp.Find<TextBox>(form, "monitoringIntervalTextBox").Text = interval);
                    app.BeginUi(() => TrayApp.Find<Button>(form, "saveButton").PerformClick());
                    Form message = WaitForForm(app, f => !(f is SettingsForm));
                    app.Ui(() => { message.Close(); return 0; });
                    TrayApp.WaitFor(() => !app.Ui(() => Application.OpenForms.Cast<Form>().Contains(message))); // else the next wait finds it
                    Assert.Equal(TrayApp.Configuration(monitoring: false), app.ReadFile("Konfiguration.txt"));
                    Assert.False(app.Ui(() => form.IsDisposed));
                }

                app.Ui(() =>
                {
                    TrayApp.Find<TextBox>(form, "monitoringIntervalTextBox").Text = "1";
                    TrayApp.Find<TextBox>(form, "performancePlanTextBox").Text = TrayApp.Balanced;
                    TrayApp.Find<CheckBox>(form, "foregroundMonitoringCheckBox").Checked = true;
                    TrayApp.Find<TextBox>(form, "processListTextBox").Text = "gamma";
                    TrayApp.Find<Button>(form, "saveButton").PerformClick();
                    return 0;
                });
                Assert.Equal(TrayApp.Configuration(monitoring: false, foreground: true, performance: TrayApp.Balanced),
                    app.ReadFile("Konfiguration.txt").Trim());
                Assert.Equal("gamma", app.ReadFile("ProzessListe.txt").Trim());
                Assert.Equal("Performance", app.TrayText);
                Assert.Contains("Foreground Monitoring ✓", app.MenuTexts);

                // monitoring switched on in the window starts the timer that the menu stopped, at the new interval
                app.Click("Monitoring");
                app.Click("Monitoring");
                form = OpenSettings(app);
                app.Ui(() =>
                {
                    TrayApp.Find<CheckBox>(form, "monitoringCheckBox").Checked = true;
                    TrayApp.Find<TextBox>(form, "monitoringIntervalTextBox").Text = "2";
                    TrayApp.Find<Button>(form, "saveButton").PerformClick();
                    return 0;
                });
                Assert.Equal(2000, app.Ui(() => app.Field<Timer>("timerMonitoring").Interval));
                TrayApp.WaitFor(() => app.ActiveScheme == TrayApp.PowerSaver);
            }
        }

        [Fact]
        public void GetPlansStartsCmdWithPowercfgList()
        {
            using (var app = new TrayApp(TrayApp.Configuration(monitoring: false), ""))
            {
                app.Record("cmd.exe");
                SettingsForm form = OpenSettings(app);
                app.Ui(() => { TrayApp.Find<Button>(form, "getPlansButton").PerformClick(); return 0; });
                TrayApp.WaitFor(() => app.Recorded("cmd.exe") == "/k powercfg /list");
            }
        }

        [Fact]
        public void ChooseAppendsSelectedNamesOnceAndCancelAppendsNothing()
        {
            using (var app = new TrayApp(TrayApp.Configuration(monitoring: false), "alpha"))
            {
                SettingsForm form = OpenSettings(app);
                Pick(app, form, "OK", "alpha", "beta");
                Pick(app, form, "Cancel", "gamma");
                Assert.Equal(new[] { "alpha", "beta" }, app.Ui(() => TrayApp.Find<TextBox>(form, "processListTextBox").Lines));
            }
        }

        /// <summary>
        /// Opens the picker, puts the names into its list (under Mono it lists no process), selects
        /// them and closes the picker with the button.
        /// </summary>
        private static void Pick(TrayApp app, SettingsForm form, string button, params string[] names)
        {
            app.BeginUi(() => form.Controls.OfType<Button>().First(b => b.Text == "choose").PerformClick());
            Form picker = WaitForForm(app, f => f.Text == "Select Processes");
            app.Ui(() =>
            {
                ListBox list = picker.Controls.OfType<ListBox>().Single();
                list.Items.AddRange(names);
                for (int i = 0; i < names.Length; i++) list.SetSelected(i, true);
                picker.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                return 0;
            });
            // the picker is disposed once the handler has taken the selection, so the next call finds a new one
            TrayApp.WaitFor(() => app.Ui(() => picker.IsDisposed));
        }
    }
}
