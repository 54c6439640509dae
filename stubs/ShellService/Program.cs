/*
 * Stand-in for the TalroRel shell service, the Windows service that is not in this repository.
 * It opens the IPC server channel that the launcher connects to (ipc://TalroRel/ShellService) and
 * serves one object that switches the shell that Windows starts at logon: the Shell value under
 * HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon, which MainWindow reads.
 * Start: mono ShellService.exe PATH-OF-TalroRel.exe
 */
using Microsoft.Win32;
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using TalroRel.RPC;

namespace ShellService
{
    /// <summary>Writes the Shell value: explorer.exe for the desktop, the launcher path for the custom shell.</summary>
    public class ShellSwitcher : MarshalByRefObject, ISharedAssemblyInterface
    {
        private const string WinlogonKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
        private string m_LauncherPath;

        public ShellSwitcher(string launcherPath)
        {
            m_LauncherPath = launcherPath;
        }

        public void SetStandartShell()
        {
            Registry.SetValue(WinlogonKey, "Shell", "explorer.exe", RegistryValueKind.String);
            Console.WriteLine("Shell: explorer.exe");
        }

        public void SetCustomShell()
        {
            Registry.SetValue(WinlogonKey, "Shell", m_LauncherPath, RegistryValueKind.String);
            Console.WriteLine("Shell: " + m_LauncherPath);
        }

        /// <summary>The object lives as long as the service, not for the default lease.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ShellService.exe PATH-OF-TalroRel.exe");
                return 2;
            }
            ChannelServices.RegisterChannel(new IpcServerChannel("TalroRel"), false);
            RemotingServices.Marshal(new ShellSwitcher(args[0]), "ShellService");
            Console.WriteLine("Serving ipc://TalroRel/ShellService");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
