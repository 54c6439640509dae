using TalroRel.RPC;
using Microsoft.Win32;
using MonitorTest;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace TalroRel.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static bool m_AllwaysInBackgroundMode = true;
        private WindowListManager WinList;
        private WindowListManager WinListsmall;
        private GmaVersionLister GmaList;
        private bool m_IsIotVersion;

        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);

        public MonitorList m_MonitorDetails;

        private IpcClientChannel m_ipcCh;
        public ISharedAssemblyInterface m_ipcObj;

        Style custombuttonsstyle;
        Style menubuttonsstyle;

        private delegate void WindowStyleInvoker(WindowStyle arg);

        #region NativeMethods
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd,
            IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);


        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        #endregion NativeMethods

        Rectangle toolMenuSeperator;

        StartWindow autostart = new StartWindow();

        /// <summary>Uses the custom automation peer for this window.</summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomWindowAutomationPeer(this);
        }

        #region constructor
        /// <summary>
        /// constructor of the main window
        /// </summary>
        /// <param name="BackgroundMode"></param>
        /// <param name="ipcCh"></param>
        /// <param name="ipcObj"></param>
        /// <param name="monitorDetail"></param>
        public MainWindow(bool BackgroundMode, IpcClientChannel ipcCh, ISharedAssemblyInterface ipcObj, MonitorList monitorDetail)
        {
            InitializeComponent();

            // The XAML holds one template control per panel so the designer shows something; they
            // are removed here so only generated items appear.
            openpanelbottom.Children.Remove(openvorlage);
            opensmallpanel.Children.Remove(opensmallvorlage);
            grandMAboxsection.Children.Remove(comboboxvorlage);

            GmaList = new GmaVersionLister(FindResource("ComboBoxst") as Style, FindResource("Comboboxitemst") as Style);
            GmaList.UpdateVersions(grandMAboxsection);

            WinList = new WindowListManager(FindResource("bottomButtonsst") as Style);
            WinListsmall = new WindowListManager(FindResource("menuButtonsst") as Style);

            custombuttonsstyle = FindResource("leftbuttonst") as Style;
            menubuttonsstyle = FindResource("menuButtonsst") as Style;

            // Disabling registers an empty autostart path and then runs the same path as cancel.
            autostart.disableBTN.Click += (a, e) => { Program.StartAutostart(true); GmaVersion.RegisterAutostart(""); };
            autostart.cancelBTN.Click += (a, e) => { Program.StartAutostart(true); };
            // The power window is shown again and again, so its handlers are attached once, here.
            shutdownwindow.yesBTN.Click += (a, s) => { StartProcessWithLauncherInBack("shutdown", "/s /t 0", false); };
            shutdownwindow.noBTN.Click += (a, x) => { shutdownwindow.Hide(); };
            // The constructor argument is inverted: passing true turns the keep-in-background
            // behaviour off, false keeps the launcher pushed to the bottom of the z-order.
            m_AllwaysInBackgroundMode = !BackgroundMode;
            m_IsIotVersion = Program.m_windowsIOT;
            m_ipcCh = ipcCh;
            m_ipcObj = ipcObj;

            headerlabel.Text = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\OEMInformation", "Model", "").ToString();
            if (headerlabel.Text.Length == 0)
            {
                headerlabel.Text = "grandMA3 onPC";
            }

            // A missing Shell value reads as "-", so only an explicit "explorer.exe" shell counts
            // as the normal desktop; in that case the window gets a border and the desktop is
            // marked as already started.
            if (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", "Shell", "-").ToString() == "explorer.exe")
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                Program.m_WindowsGuiStarted = true;
            }
            else
            {
                WindowStyle = WindowStyle.None;
            }
            SetAutostart();
            Activated += (s, a) => { Launcher_Activated(); };
            m_MonitorDetails = monitorDetail;
            if (m_MonitorDetails != null)
            {
                SetToPosition(m_MonitorDetails);
            }
        }
        #endregion constructor

        /// <summary> Changes the Window Style to "WindowStyle.SingleBorderWindow" in the GUI thread </summary>
        public void WindowsGuiHasStarted()
        {
            // Called from other threads; marshals the whole call to the GUI thread because
            // WindowStyle can only be changed there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)WindowsGuiHasStarted);
                return;
            }
            WindowStyle = WindowStyle.SingleBorderWindow;
            m_AllwaysInBackgroundMode = false;
        }

        /// <summary>Sets the Awindow to the specified monitor</summary>
        public void SetToPosition(MonitorList MonitorDetails)
        {
            if (MonitorDetails != null)
            {
                System.Windows.Forms.Screen screen = MonitorDetails.m_screen;
                Left = screen.WorkingArea.Left;
                Top = screen.WorkingArea.Top;
                Width = screen.WorkingArea.Width;
                Height = screen.WorkingArea.Height;
                Show();
            }
        }
        public void CheckWindowPosition()
        {
            if (WindowStyle != WindowStyle.SingleBorderWindow)
            {
                // Only a borderless window is snapped back to the monitor's working area; with a
                // border the user may move it. Requires m_MonitorDetails to be set.
                if (Left != m_MonitorDetails.m_screen.WorkingArea.Left || Top != m_MonitorDetails.m_screen.WorkingArea.Top)
                {
                    SetToPosition(m_MonitorDetails);
                }
            }
        }
        /// <summary>Looks if there is an autostart link and starts up the autostart window.</summary>
        private void SetAutostart()
        {
            // "-" and an empty string both mean no autostart link; the file must also exist,
            // otherwise the countdown window stays hidden.
            if (Program.HasAutostartLink())
            {
                autostart.labelversion.Content = Path.GetFileNameWithoutExtension(Program.m_AutostartLink);
                autostart.startBTN.Click += (a, e) => { Program.StartAutostart(false); };
            }
            else
            {
                autostart.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>Updates the autostart window, because of the big ass autostart button.</summary>
        public void UpdateAutostart()
        {
            // A delay of zero hides the countdown window but the label is still updated to "0".
            if (Program.m_AutostartDelay == 0)
            {
                autostart.Visibility = Visibility.Hidden;
            }
            autostart.countdown.Content = Program.m_AutostartDelay.ToString();
        }
        /// <summary>Checks if the launcher is in background, if it is: push it back to keep it in background.</summary>
        void Launcher_Activated()
        {
            // Runs on every activation, so while background mode is on a click on the launcher
            // never leaves it in front of other windows.
            SendMyselfToBack();
        }
        /// <summary>Checks if the keep at background mode is still active. Then pushes the window back in the background.</summary>
        private void SendMyselfToBack()
        {
            if (m_AllwaysInBackgroundMode)
            {
                SendWpfWindowBack(this);
            }
        }
        /// <summary>Pushes the specified Wpf Window to the bottom stack.</summary>
        private static void SendWpfWindowBack(Window window)
        {
            WindowInteropHelper wih = new WindowInteropHelper(window);

            // HWND_BOTTOM with SWP_NOSIZE and SWP_NOMOVE only changes the z-order; the zero
            // position and size arguments are ignored.
            SetWindowPos(wih.Handle, HWND_BOTTOM,
                0, 0, 0, 0,
                SWP_NOSIZE | SWP_NOMOVE);
        }
        /// <summary>Sets the Style of the window. allows multithreading</summary>
        public void SetWindowStyle(WindowStyle style)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Re-enters this method on the GUI thread with the same argument, then returns so
                // the style is not set from the calling thread.
                Dispatcher.Invoke(new WindowStyleInvoker(SetWindowStyle), new object[] { style });
                return;
            }
            WindowStyle = style;
        }
        /// <summary>executes custom shell, walls out open shell</summary>
        public void OpenWindowsGui()
        {
            // Does nothing once the desktop is marked as started, so repeated clicks do not kill
            // explorer again.
            if (!Program.m_WindowsGuiStarted)
            {
                // Every running explorer process is ended before the shell value is switched, so
                // the restarted explorer reads the standard shell setting.
                foreach (Process p in Process.GetProcessesByName("explorer"))
                {
                    p.Kill();
                }

                try
                {
                    m_ipcObj.SetStandartShell();
                }
                catch
                {
                    MessageBox.Show("Could not change shell.\nPlease check TalroRel Service.");
                }
                // Explorer is started while the standard shell is set; the 4000 ms wait gives it
                // time to come up before the custom shell is set back.
                Process.Start(Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe"));
                Thread.Sleep(4000);
                Program.m_WindowsGuiStarted = true;
                SetWindowStyle(WindowStyle.SingleBorderWindow);
                try
                {
                    // The custom shell is restored after the wait so later logins still start the
                    // launcher; a failing service only shows a message and does not stop the
                    // sequence.
                    m_ipcObj.SetCustomShell();
                }
                catch
                {
                    MessageBox.Show("Could not change shell.\nPlease check TalroRel Service.");
                }

                Thread.Sleep(100);          //timeout to make sure that explorer popped up
            }
        }
        /// <summary>calls for the updates in the open section.</summary>
        public void updateOpenWindowButtons()
        {
            // Both lists get this window's handle, presumably so the launcher itself is left out
            // of the open windows list.
            WinList.UpdateWindow(openpanelbottom, new WindowInteropHelper(this).Handle);
            WinListsmall.UpdateWindow(opensmallpanel, new WindowInteropHelper(this).Handle);
        }
        /// <summary>Updates the custom tool section of the launcher.</summary>
        public void updatecustomButtons()
        {
            // Elements are first collected and then removed, because removing from Children while
            // enumerating it would throw.
            var children = new List<FrameworkElement>();
            foreach (FrameworkElement element in toolspanel.Children)
            {
                if (string.Equals(element.Tag as string, "custom"))
                {
                    children.Add(element);
                }
            }
            foreach (FrameworkElement element in children)
            {
                toolspanel.Children.Remove(element);
            }
            children.Clear();
            foreach (FrameworkElement element in toolspanelsmall.Children)
            {
                if (string.Equals(element.Tag as string, "custom"))
                {
                    children.Add(element);
                }
            }
            foreach (FrameworkElement element in children)
            {
                toolspanelsmall.Children.Remove(element);
            }

            int count = 0;

            foreach (string name in Program.custombuttonpath)
            {
                string path;
                string btnname;

                // An entry of the form "name@path" sets its own caption; only the first two parts
                // of the split are used, so for "Tool@C:\a.exe" the caption is "Tool" and the path
                // "C:\a.exe".
                if (name.Contains("@"))
                {
                    btnname = name.Split('@')[0];
                    path = name.Split('@')[1];
                }
                else
                {
                    path = name;
                    btnname = Path.GetFileNameWithoutExtension(name);
                }
                //normal (bigger) button
                Button newbutton = new Button();
                newbutton.Content = btnname;
                // Long captions are cut to 20 characters plus "...", so a 25-character name shows
                // its first 20 characters then the dots; the small button cuts at 10.
                if (newbutton.Content.ToString().Count() > 20)
                {
                    newbutton.Content = newbutton.Content.ToString().Substring(0, 20) + "...";
                }
                newbutton.Style = custombuttonsstyle;
                newbutton.Tag = "custom";

                //small button
                Button newsmallbutton = new Button();
                newsmallbutton.Content = btnname;
                if (newsmallbutton.Content.ToString().Count() > 10)
                {
                    newsmallbutton.Content = newsmallbutton.Content.ToString().Substring(0, 10) + "...";
                }
                newsmallbutton.Style = menubuttonsstyle;
                newsmallbutton.Tag = "custom";

                // Inserting at count puts custom buttons ahead of the built-in tools in list
                // order.
                toolspanelsmall.Children.Insert(count, newsmallbutton);
                toolspanel.Children.Insert(count, newbutton);
                // The path is checked at click time, so a file removed after startup shows a
                // message instead of throwing.
                newbutton.Click += (a, e) => {
                    if (File.Exists(path))
                    {
                        StartProcessWithLauncherInBack(path);
                    }
                    else
                    {
                        MessageBox.Show("File could not be found!");
                    }
                };
                newsmallbutton.Click += (a, e) => {
                    if (File.Exists(path))
                    {
                        StartProcessWithLauncherInBack(path);
                    }
                    else
                    {
                        MessageBox.Show("File could not be found!");
                    }
                };
                count++;
            }

            // The separator only appears when at least one custom button exists and is inserted
            // after the last one, at index count.
            if (count > 0)
            {
                //normal seperator
                Rectangle menuseperator = new Rectangle();
                menuseperator.Height = 2;
                menuseperator.Margin = new Thickness(5, 15, 5, 5);
                menuseperator.Fill = new SolidColorBrush(Color.FromRgb(103, 103, 110));
                menuseperator.Tag = "custom";
                toolspanel.Children.Insert(count, menuseperator);

                //small seperator
                toolMenuSeperator = new Rectangle();
                toolMenuSeperator.Height = 2;
                toolMenuSeperator.Margin = new Thickness(5, 5, 5, 5);
                toolMenuSeperator.Fill = new SolidColorBrush(Color.FromRgb(103, 103, 110));
                toolMenuSeperator.Tag = "custom";
                // The small separator takes the window width; the size handler keeps it in step.
                toolMenuSeperator.Width = Width;
                toolspanelsmall.Children.Insert(count, toolMenuSeperator);
            }
        }

        /// <summary>Starts process, when not on IOT it does not start it inter mon, and has no need to call the windows Gui, when on IOT the WindowsShellRequired needs to be set once to start the Gui on startup. 
        /// otherwise the shell would not be able to create file processes because the TalroRel is calling it.</summary>
        private void StartProcessWithLauncherInBack(string fileName, string arguments = null, bool WindowsShellRequired = false)
        {
            // Only calls that need the desktop open it first, and only once, since the flag is set
            // afterwards.
            if (WindowsShellRequired && !Program.m_WindowsGuiStarted)
            {
                //only required when on ma Iot
                OpenWindowsGui();
                Program.WindowsGuiHasStarted();
            }
            // A null or empty argument uses the single-argument overload so no empty argument
            // string is passed.
            if (string.IsNullOrEmpty(arguments))
            {
                Process.Start(fileName);
            }
            else
            {
                Process.Start(fileName, arguments);
            }

            SendMyselfToBack();
        }
        /// <summary>Checks the width and height of the Launcher and resizes the menu to fit into the screen.</summary>
        private void g_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Below 1000 wide the open section switches from the single line bottom panel to the
            // multi line panel by overriding the two DynamicResource keys.
            if (e.NewSize.Width < 1000)
            {
                ResourceDictionary newMenuState = new ResourceDictionary();
                newMenuState.Add("menuSingleLineVis", Visibility.Collapsed);
                newMenuState.Add("menuMultiLineVis", Visibility.Visible);
                // A new dictionary is merged on every size change; later merged dictionaries win,
                // so the most recent entry decides the visibility.
                Resources.MergedDictionaries.Add(newMenuState);
            }
            else
            {
                ResourceDictionary newMenuState = new ResourceDictionary();
                newMenuState.Add("menuMultiLineVis", Visibility.Collapsed);
                newMenuState.Add("menuSingleLineVis", Visibility.Visible);
                Resources.MergedDictionaries.Add(newMenuState);
            }
            //changes the separator in custom tools section
            if (toolMenuSeperator != null)
            {
                toolMenuSeperator.Width = Width;
            }

            // Below 550 high the menu row is hidden and the narrow right-side power column
            // replaces the wide left column.
            if (e.NewSize.Height < 550)
            {
                g.RowDefinitions[2].Height = new GridLength(0);    //menubar
                g.ColumnDefinitions[1].Width = new GridLength(30, GridUnitType.Star);
                g.ColumnDefinitions[0].Width = new GridLength(0);
                headerlabelbox.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                g.RowDefinitions[2].Height = new GridLength(38.2, GridUnitType.Star);
                g.ColumnDefinitions[0].Width = new GridLength(30, GridUnitType.Star);
                g.ColumnDefinitions[1].Width = new GridLength(0);
                //prevents a sectionswitch when entering when resizing
                headerlabelbox.VerticalAlignment = VerticalAlignment.Bottom;
                // When the tall layout returns, the grandMA3 section is selected, because the menu
                // row was hidden and another section may still be showing. Later size changes in
                // the tall layout keep the chosen section.
                if (e.PreviousSize.Height < 550)
                {
                    ButtonMenu1_Click(null, null);
                }
            }
        }

        /// <summary> Menu Click ma section. </summary>
        private void ButtonMenu1_Click(object sender, RoutedEventArgs e)
        {
            grandmaSection.Visibility = Visibility.Visible;
            toolsSection.Visibility = Visibility.Collapsed;
            openSection.Visibility = Visibility.Collapsed;
            MaBTN.Background = new SolidColorBrush(Color.FromRgb(189, 160, 17));
            ToolsBTN.Background = new SolidColorBrush(Color.FromRgb(57, 57, 64));
            OpenBTN.Background = new SolidColorBrush(Color.FromRgb(57, 57, 64));
        }
        /// <summary> Menu Click tools section. </summary>
        private void ButtonMenu2_Click(object sender, RoutedEventArgs e)
        {
            grandmaSection.Visibility = Visibility.Collapsed;
            toolsSection.Visibility = Visibility.Visible;
            openSection.Visibility = Visibility.Collapsed;
            MaBTN.Background = new SolidColorBrush(Color.FromRgb(57, 57, 64));
            OpenBTN.Background = new SolidColorBrush(Color.FromRgb(57, 57, 64));
            ToolsBTN.Background = new SolidColorBrush(Color.FromRgb(189, 160, 17));
        }
        /// <summary> Menu Click open section. </summary>
        private void ButtonMenu3_Click(object sender, RoutedEventArgs e)
        {
            grandmaSection.Visibility = Visibility.Collapsed;
            toolsSection.Visibility = Visibility.Collapsed;
            openSection.Visibility = Visibility.Visible;
            MaBTN.Background = new SolidColorBrush(Color.FromRgb(57, 57, 64));
            ToolsBTN.Background = new SolidColorBrush(Color.FromRgb(57, 57, 64));
            OpenBTN.Background = new SolidColorBrush(Color.FromRgb(189, 160, 17));
        }

        /// <summary> Starts the autostart window. </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            autostart.Owner = this;
            // The countdown only shows with a valid autostart file and a delay above zero.
            if (Program.HasAutostartLink() && Program.m_AutostartDelay > 0)
            {
                autostart.Show();
            }


            if (m_MonitorDetails != null)
            {
                var screen = m_MonitorDetails.m_screen;
                // Centres the countdown window on the chosen monitor: working area 1920 wide and a
                // 400 wide window gives Left = area.Left + 760.
                autostart.Left = screen.WorkingArea.Left + (screen.WorkingArea.Width / 2 - autostart.Width / 2);
                autostart.Top = screen.WorkingArea.Top + (screen.WorkingArea.Height / 2 - autostart.Height / 2);
                autostart.Topmost = true;

                // Manual placement is set only before the window is loaded; after loading,
                // maximizing keeps it on the chosen monitor.
                if (!IsLoaded)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                }
                System.Drawing.Rectangle workingArea = screen.WorkingArea;
                Left = workingArea.Left;
                Top = workingArea.Top;
                Width = workingArea.Width;
                Height = workingArea.Height;
                if (IsLoaded)
                {
                    WindowState = WindowState.Maximized;
                }
            }

            updatecustomButtons();
        }

        /// <summary>Removes the bouncy effect on the tool overlay.</summary>
        private void ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>Opens "ncpa.cpl" in background mode, to make it show up.</summary>
        private void networksettingsBTN1_Click(object sender, RoutedEventArgs e)
        {
            StartProcessWithLauncherInBack("ncpa.cpl");
        }
        /// <summary>Opens "explorer.exe", "shell:::{80F3F1D5-FECA-45F3-BC32-752C152E456E}" in background mode, to make it show up.</summary>
        private void touchsettingsBTN1_Click(object sender, RoutedEventArgs e)
        {
            StartProcessWithLauncherInBack("explorer.exe", "shell:::{80F3F1D5-FECA-45F3-BC32-752C152E456E}");
        }
        /// <summary>Opens "control.exe", "desk.cpl,Settings,@Settings" in background mode, to make it show up.</summary>
        private void displaysettingsBTN1_Click(object sender, RoutedEventArgs e)
        {
            StartProcessWithLauncherInBack("control.exe", "desk.cpl,Settings,@Settings", true);
        }
        /// <summary>Opens "explorer.exe", "/E,::{20D04FE0-3AEA-1069-A2D8-08002B30309D}" in background mode, to make it show up.</summary>
        private void explorerBTN1_Click(object sender, RoutedEventArgs e)
        {
            StartProcessWithLauncherInBack("explorer.exe", @"/E,::{20D04FE0-3AEA-1069-A2D8-08002B30309D}");
        }
        /// <summary>Opens "ms-settings:" in background mode, to make it show up.</summary>
        private void windowssettingsBTN1_Click(object sender, RoutedEventArgs e)
        {
            StartProcessWithLauncherInBack("ms-settings:", null, true);
        }
        /// <summary>Callsa the shutdown window.</summary>
        private void powerBTN_Click(object sender, RoutedEventArgs e)
        {
            shutdownwindow.Owner = this;
            shutdownwindow.Show();
        }
        /// <summary>Opens "control.exe", "/name Microsoft.WindowsUpdate" in background mode, to make it show up.</summary>
        private void windowsupdateBTN1_Click(object sender, RoutedEventArgs e)
        {
            StartProcessWithLauncherInBack("control.exe", "/name Microsoft.WindowsUpdate", true);
        }
        /// <summary>Starts the Custom Shell Gui on a seperate Thread.</summary>
        private void gotowindowsBTN1_Click(object sender, RoutedEventArgs e)
        {
            // Runs on a separate thread because OpenWindowsGui sleeps for several seconds and
            // would otherwise freeze the UI.
            Thread OpenWindowsThread = new Thread(OpenWindowsGui);
            OpenWindowsThread.Start();
            Program.WindowsGuiHasStarted();
        }

        SettingsWindow settingswindow = new SettingsWindow();
        /// <summary> Starts the settings windows. </summary>
        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            settingswindow.Owner = this;
            settingswindow.UpdateWindow();
            settingswindow.Show();
        }

        ShutdownWindow shutdownwindow = new ShutdownWindow();

        /// <summary> prevents the window above from closing on ma Iot, when its the last window. </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Reason: on ma Iot its not possible to better kill wm_noshell, therefore a system crash would happen when exiting.
            if (Program.g_WindowList.Count == 1 && Program.m_windowsIOT)
            {
                e.Cancel = true;
            }
        }
    }
}
