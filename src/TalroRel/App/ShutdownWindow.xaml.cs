using System.ComponentModel;
using System.Windows;

namespace TalroRel.App
{
    /// <summary>
    /// The power question: MainWindow wires its yes and no buttons.
    /// </summary>
    public partial class ShutdownWindow : Window
    {
        public ShutdownWindow()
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
