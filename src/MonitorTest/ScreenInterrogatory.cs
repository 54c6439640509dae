/*
 * Finds the friendly name of the monitor that shows a screen. It asks the Win32 display
 * configuration for the active paths, then for each path's source GDI device name and target
 * monitor name, and returns the monitor name of the path whose source is the screen's device.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MonitorTest
{
    public static class ScreenInterrogatory
    {
        private const uint QDC_ONLY_ACTIVE_PATHS = 0x2;
        private const int ERROR_SUCCESS = 0;

        private enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
        {
            GetSourceName = 1,
            GetTargetName = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        /// <summary>
        /// DISPLAYCONFIG_PATH_INFO, 72 bytes: only the adapter and id of its source and target are
        /// read.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 72)]
        private struct DISPLAYCONFIG_PATH_INFO
        {
            [FieldOffset(0)]
            public LUID sourceAdapterId;
            [FieldOffset(8)]
            public uint sourceId;
            [FieldOffset(20)]
            public LUID targetAdapterId;
            [FieldOffset(28)]
            public uint targetId;
        }

        /// <summary>DISPLAYCONFIG_MODE_INFO, 64 bytes: QueryDisplayConfig fills it, nothing reads it.</summary>
        [StructLayout(LayoutKind.Explicit, Size = 64)]
        private struct DISPLAYCONFIG_MODE_INFO
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
            public int size;
            public LUID adapterId;
            public uint id;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string viewGdiDeviceName;
        }

        /// <summary>
        /// DISPLAYCONFIG_TARGET_DEVICE_NAME, 420 bytes: the monitor device path after the friendly
        /// name is left out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Size = 420)]
        private struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public uint flags;
            public uint outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;
        }

        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
            ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME requestPacket);

        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME requestPacket);

        /// <summary>
        /// Returns the friendly name of the monitor on the active path whose source GDI device name
        /// equals screen.DeviceName, and "" when no path matches.
        /// </summary>
        public static string DeviceFriendlyName(Screen screen)
        {
            uint pathCount, modeCount;
            if (GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out pathCount, out modeCount) != ERROR_SUCCESS)
            {
                return "";
            }
            DISPLAYCONFIG_PATH_INFO[] paths = new DISPLAYCONFIG_PATH_INFO[pathCount];
            DISPLAYCONFIG_MODE_INFO[] modes = new DISPLAYCONFIG_MODE_INFO[modeCount];
            if (QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero) != ERROR_SUCCESS)
            {
                return "";
            }

            for (int i = 0; i < pathCount; i++)
            {
                DISPLAYCONFIG_SOURCE_DEVICE_NAME source = new DISPLAYCONFIG_SOURCE_DEVICE_NAME();
                source.header.type = DISPLAYCONFIG_DEVICE_INFO_TYPE.GetSourceName;
                source.header.size = Marshal.SizeOf(source);
                source.header.adapterId = paths[i].sourceAdapterId;
                source.header.id = paths[i].sourceId;
                if (DisplayConfigGetDeviceInfo(ref source) != ERROR_SUCCESS || source.viewGdiDeviceName != screen.DeviceName)
                {
                    continue;
                }

                DISPLAYCONFIG_TARGET_DEVICE_NAME target = new DISPLAYCONFIG_TARGET_DEVICE_NAME();
                target.header.type = DISPLAYCONFIG_DEVICE_INFO_TYPE.GetTargetName;
                target.header.size = Marshal.SizeOf(target);
                target.header.adapterId = paths[i].targetAdapterId;
                target.header.id = paths[i].targetId;
                if (DisplayConfigGetDeviceInfo(ref target) == ERROR_SUCCESS)
                {
                    return target.monitorFriendlyDeviceName;
                }
            }
            return "";
        }
    }
}
