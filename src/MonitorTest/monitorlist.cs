/*
 * Builds a list of attached monitors, each with its device name, bounds, work area, primary flag
 * and friendly name. GetMonitorList first makes one MonitorList for each Screen.AllScreens entry.
 * It then walks the display adapters through the Win32 EnumDisplayDevices call and copies each
 * adapter's first monitor description onto the entry whose MonitorId equals the adapter name.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;


namespace MonitorTest
{
    /// <summary>
    /// Plain record of one monitor. Every string starts empty, so ToString never prints null for
    /// fields that GetMonitorList leaves unset, such as Port.
    /// </summary>
    public class MonitorList
    {
        public string MonitorId = "";
        public string MonitorName = "";
        public string FriendlyName = "";
        public string Port = "";
        public Rectangle Resolution = new Rectangle(0,0,0,0);
        public Rectangle WorkingArea = new Rectangle(0, 0, 0, 0);
        public bool isPrimary;
        public Screen m_screen;
        /// <summary>
        /// Joins the fields into one line. For example, a primary 1920x1080 screen at the origin
        /// prints size:{X=0,Y=0,Width=1920,Height=1080} with the same rectangle form for area.
        /// </summary>
        public override string ToString()
        {
            return "Monitor " + this.MonitorId + ": " + this.FriendlyName + " (" + this.MonitorName + ") size:" + this.Resolution.ToString() + " area:" + this.WorkingArea.ToString() + 
                " port:" + Port + " primary:" + this.isPrimary;
        }
    }

    public class EnumDisplayDevicesTest
    {

        /// <summary>
        /// Managed mirror of the Win32 DISPLAY_DEVICE structure. The fixed SizeConst lengths keep
        /// the marshaled layout equal to the native one, and cb must hold the structure size before
        /// the structure is passed in.
        /// </summary>
        public struct DISPLAY_DEVICE
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String DeviceString;
            [MarshalAs(UnmanagedType.U4)]
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String DeviceKey;
        }

        [Flags()]
        public enum DisplayDeviceStateFlags : int
        {
            /// <summary>The device is part of the desktop.</summary>
            AttachedToDesktop = 0x1,
            MultiDriver = 0x2,
            /// <summary>The primary desktop is on the device.</summary>
            PrimaryDevice = 0x4,
            /// <summary>Represents a pseudo device used to mirror application drawing for remoting or other purposes.</summary>
            MirroringDriver = 0x8,
            /// <summary>The device is VGA compatible.</summary>
            VGACompatible = 0x10,
            /// <summary>The device is removable; it cannot be the primary display.</summary>
            Removable = 0x20,
            /// <summary>The device has more display modes than its output devices support.</summary>
            ModesPruned = 0x8000000,
            Remote = 0x4000000,
            Disconnect = 0x2000000
        }

        /// <summary>
        /// With lpDevice null it lists adapters, and with an adapter name it lists that adapter's
        /// monitors. It returns false once iDevNum passes the last device, which ends the adapter
        /// loop below.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        public static MonitorList[] GetMonitorList()
        {
            // One slot per screen, filled in the order Screen.AllScreens reports them.
            MonitorList[] ret = new MonitorList[Screen.AllScreens.Count()];
            int i = 0;
            foreach (Screen scrn in Screen.AllScreens)
            {
                if (ret[i] == null) { ret[i] = new MonitorList(); }
                ret[i].MonitorId = scrn.DeviceName;
                ret[i].Resolution = scrn.Bounds;
                ret[i].WorkingArea = scrn.WorkingArea;
                ret[i].isPrimary = scrn.Primary;
                ret[i].FriendlyName = ScreenInterrogatory.DeviceFriendlyName(scrn);
                ret[i].m_screen = scrn;
                i++;
            }

            DISPLAY_DEVICE d = new DISPLAY_DEVICE();
            // Win32 reads cb to learn which structure it was given, so cb is set once before any
            // call.
            d.cb = Marshal.SizeOf(d);

            // enumerate display adapters
            for (uint id = 0; EnumDisplayDevices(null, id, ref d, 0); id++)
            {
                // Saved before the next call, because that call writes the monitor's data over the
                // same struct.
                var monitorID = d.DeviceName;

                // find out the monitor attached to this adapter
                EnumDisplayDevices(d.DeviceName, 0, ref d, 0);
                var monitorName = d.DeviceString;

                // Adapters with no matching screen are skipped, and screens that are never matched
                // keep an empty MonitorName.
                for (int j = 0; j < ret.Count(); j++)
                {
                    if (ret[j].MonitorId == monitorID)
                    {
                        ret[j].MonitorName = monitorName;
                    }
                }
            }

            return ret;
        }
    }
}
