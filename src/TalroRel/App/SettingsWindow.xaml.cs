using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace TalroRel.App
{
    /// <summary>
    /// Edits the launcher's settings that Program reads: the custom tool entries and the autostart
    /// delay.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>Fills the window from the launcher's settings.</summary>
        public void UpdateWindow()
        {
            custombuttonsBox.Text = string.Join(Environment.NewLine, Program.custombuttonpath);
            delayBox.Text = Program.ReadAutostartDelay().ToString();
        }

        /// <summary>
        /// Writes the settings back where Program reads them and rebuilds the custom tool buttons
        /// of every launcher window. The delay counts from the next start.
        /// </summary>
        private void saveBTN_Click(object sender, RoutedEventArgs e)
        {
            int delay;
            if (!int.TryParse(delayBox.Text.Trim(), out delay) || delay < 0)
            {
                MessageBox.Show("The autostart delay must be a whole number of seconds.");
                return;
            }
            string[] entries = custombuttonsBox.Text.Split('\r', '\n')
                .Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
            Registry.SetValue(Program.SettingsKey, "CustomButtons", entries, RegistryValueKind.MultiString);
            Registry.SetValue(Program.SettingsKey, "AutostartDelay", delay, RegistryValueKind.DWord);
            Program.ReadCustomButtons();
            foreach (MainWindow window in Program.g_WindowList)
            {
                window.updatecustomButtons();
            }
        }

        private void closeBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>Hides instead of closing, since MainWindow shows the same instance again.</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
