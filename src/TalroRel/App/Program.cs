/*
 * Starts the launcher: the application that holds the styles, the link to the shell service over
 * .NET Remoting IPC, the launcher's settings and one MainWindow for each monitor. A one-second
 * timer then refreshes the open-windows lists, keeps the windows on their monitors and counts the
 * autostart down.
 */
using Microsoft.Win32;
using MonitorTest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows;
using System.Windows.Threading;
using TalroRel.RPC;

namespace TalroRel.App
{
    public static class Program
    {
        /// <summary>Address of the shell service's object: IPC port TalroRel, object ShellService.</summary>
        public const string ServiceUrl = "ipc://TalroRel/ShellService";
        /// <summary>
        /// Command-line switch that passes BackgroundMode = true to every MainWindow, which turns
        /// the keep-in-background behaviour off.
        /// </summary>
        public const string NoBackgroundSwitch = "/nobackground";
        /// <summary>The launcher's own settings, beside the key that GmaVersion.RegisterAutostart writes.</summary>
        public const string SettingsKey = "HKEY_CURRENT_USER\\SOFTWARE\\GarraRa\\TalroRel";
        public const int DefaultAutostartDelay = 10;

        /// <summary>Shortcut that the autostart starts; "-" when there is none.</summary>
        public static string m_AutostartLink = "-";
        /// <summary>Seconds left before the autostart link starts; 0 once the countdown has ended.</summary>
        public static int m_AutostartDelay;
        /// <summary>Custom tool entries, each "path" or "name@path".</summary>
        public static string[] custombuttonpath = new string[0];
        public static bool m_windowsIOT;
        public static bool m_WindowsGuiStarted;
        /// <summary>The open launcher windows, one for each monitor.</summary>
        public static List<MainWindow> g_WindowList = new List<MainWindow>();

        [STAThread]
        public static void Main(string[] args)
        {
            // The hidden autostart, power and settings windows stay open, so the program ends
            // explicitly with the last launcher window.
            Application app = new Application();
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            app.Resources = (ResourceDictionary)Application.LoadComponent(new Uri("/TalroRel;component/App/Styles.xaml", UriKind.Relative));

            // The proxy only connects at its first call, so a missing service shows up in
            // OpenWindowsGui's message, not here.
            IpcClientChannel ipcCh = new IpcClientChannel();
            ChannelServices.RegisterChannel(ipcCh, false);
            ISharedAssemblyInterface ipcObj = (ISharedAssemblyInterface)Activator.GetObject(typeof(ISharedAssemblyInterface), ServiceUrl);

            m_AutostartLink = (Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\GarraRa\\grandMA3", "LatestSelection", "-") ?? "-").ToString();
            m_AutostartDelay = ReadAutostartDelay();
            ReadCustomButtons();
            m_windowsIOT = (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "EditionID", "") ?? "").ToString().Contains("IoT");

            bool backgroundMode = args.Contains(NoBackgroundSwitch);
            foreach (MonitorList monitor in EnumDisplayDevicesTest.GetMonitorList())
            {
                MainWindow window = new MainWindow(backgroundMode, ipcCh, ipcObj, monitor);
                window.Closed += (s, e) =>
                {
                    g_WindowList.Remove(window);
                    if (g_WindowList.Count == 0)
                    {
                        app.Shutdown();
                    }
                };
                g_WindowList.Add(window);
                // Shows the whole delay on the countdown until the first tick lowers it.
                window.UpdateAutostart();
            }

            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (s, e) => { Tick(); };
            timer.Start();
            app.Run();
        }

        /// <summary>
        /// Runs every second: refreshes each window, and while a valid autostart link waits, lowers
        /// the delay by one and starts the link at 0.
        /// </summary>
        private static void Tick()
        {
            foreach (MainWindow window in g_WindowList)
            {
                window.updateOpenWindowButtons();
                window.CheckWindowPosition();
            }
            // The delay is checked first, so the file is not looked up every second once the
            // countdown has ended.
            if (m_AutostartDelay > 0 && HasAutostartLink())
            {
                m_AutostartDelay--;
                foreach (MainWindow window in g_WindowList)
                {
                    window.UpdateAutostart();
                }
                if (m_AutostartDelay == 0)
                {
                    StartAutostart(false);
                }
            }
        }

        /// <summary>True when the autostart link is set ("-" and "" mean none) and its file exists.</summary>
        public static bool HasAutostartLink()
        {
            return m_AutostartLink != "-" && m_AutostartLink != "" && File.Exists(m_AutostartLink);
        }

        /// <summary>Ends the countdown and hides the countdown windows; without cancel it then starts the link.</summary>
        public static void StartAutostart(bool cancel)
        {
            m_AutostartDelay = 0;
            foreach (MainWindow window in g_WindowList)
            {
                window.UpdateAutostart();
            }
            if (!cancel)
            {
                Process.Start(m_AutostartLink);
            }
        }

        /// <summary>Gives every launcher window a border and ends its keep-in-background mode.</summary>
        public static void WindowsGuiHasStarted()
        {
            foreach (MainWindow window in g_WindowList)
            {
                window.WindowsGuiHasStarted();
            }
        }

        /// <summary>Reads the stored autostart delay in seconds, DefaultAutostartDelay when none is stored.</summary>
        public static int ReadAutostartDelay()
        {
            return Convert.ToInt32(Registry.GetValue(SettingsKey, "AutostartDelay", DefaultAutostartDelay) ?? DefaultAutostartDelay);
        }

        /// <summary>Reads the stored custom tool entries into custombuttonpath.</summary>
        public static void ReadCustomButtons()
        {
            custombuttonpath = Registry.GetValue(SettingsKey, "CustomButtons", null) as string[] ?? new string[0];
        }
    }
}
