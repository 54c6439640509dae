using System.ComponentModel;
using System.Windows;

namespace TalroRel.App
{
    /// <summary>
    /// The autostart countdown: MainWindow wires its buttons and Program sets its labels.
    /// </summary>
    public partial class StartWindow : Window
    {
        public StartWindow()
        {
            InitializeComponent();
        }

        /// <summary>Hides instead of closing, since MainWindow shows the same instance again.</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
