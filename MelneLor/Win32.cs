/*
 * Declares the user32 calls, constants and structures that let a window be made message-only, be
 * moved or re-parented, list display adapters with their modes, and hear power and device-change
 * broadcasts. RegisterDeviceBroadcast is the one method with a body. It fills a device-interface
 * filter, copies it into unmanaged memory for RegisterDeviceNotification, and frees that copy
 * before returning. The handle it gives back is later passed to UnregisterDeviceNotification to
 * end those broadcasts.
 */
using System;
using System.Runtime.InteropServices;

namespace MelneLor
{
    static class Win32
    {
        /// <summary>
        /// Used as the parent handle, it makes the window message-only: the window receives sent
        /// and posted messages but is never shown.
        /// </summary>
        public const int HWND_MESSAGE = -3;
        /// <summary>
        /// WM_POWERBROADCAST carries its event in wParam: PBT_APMSUSPEND comes before the system
        /// sleeps, and PBT_APMRESUMEAUTOMATIC comes on each resume.
        /// </summary>
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_APMSUSPEND = 0x0004;
        public const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        /// <summary>
        /// WM_DEVICECHANGE carries DBT_DEVICEREMOVECOMPLETE in wParam and, in lParam, a pointer to
        /// a DEV_BROADCAST_HDR whose dbch_devicetype says which larger structure sits at that
        /// pointer.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x0;
        /// <summary>
        /// With this flag the filter's ClassGuid is ignored, and notifications come for every
        /// device interface class.
        /// </summary>
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x4;

        public enum DbtDeviceType : int
        {
            /// <summary>
            /// Only the device-interface type is declared, so a header with any other
            /// dbch_devicetype must not be read as DevBroadcastDeviceinterface.
            /// </summary>
            DBT_DEVTYP_DEVICEINTERFACE = 5,
        }

        [Flags]
        public enum DisplayDeviceStateFlags : int
        {
            AttachedToDesktop = 0x1,
        }

        /// <summary>
        /// The common head of every device broadcast: read it first, then marshal the same pointer
        /// again as the type it names.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public DbtDeviceType dbch_devicetype;
            public int dbch_reserved;
        }

        /// <summary>
        /// Name is a fixed buffer of 255 characters, so Marshal.SizeOf counts the fixed fields plus
        /// 255 UTF-16 characters, and RegisterDeviceBroadcast puts that size in Size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DevBroadcastDeviceinterface
        {
            public int Size;
            public DbtDeviceType DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string Name;
        }

        /// <summary>
        /// EnumDisplayDevices expects cb to hold Marshal.SizeOf(typeof(DISPLAY_DEVICE)) before the
        /// call, and that size stays right only while the string lengths stay as declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// This is the display form of DEVMODE, where the position, orientation and fixed-output
        /// fields take the place of the printer fields; dmSize must hold
        /// Marshal.SizeOf(typeof(DEVMODE)) before EnumDisplaySettings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            /// <summary>
            /// These give the monitor's top-left corner on the virtual desktop: the primary monitor
            /// is at 0,0, and monitors left of or above it get negative values.
            /// </summary>
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// Every process that registers the same string in a session gets the same message number,
        /// which lets two programs share a private message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// A child window's coordinates are relative to its parent's client area, and a top-level
        /// window's are screen coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// iDevNum counts up from 0 until the call returns false. Passing an adapter's DeviceName
        /// as lpDevice lists the monitors on that adapter.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        /// <summary>
        /// iModeNum -1 gives the mode now in use, while 0, 1, 2 and so on walk the supported modes
        /// until the call returns false.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        /// <summary>
        /// A failed call gives IntPtr.Zero, and SetLastError keeps the reason for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("user32.dll")]
        public static extern bool UnregisterDeviceNotification(IntPtr Handle);

        /// <summary>
        /// Registers the window for the arrival and removal of every device interface; gives the
        /// handle that UnregisterDeviceNotification takes.
        /// </summary>
        public static IntPtr RegisterDeviceBroadcast(IntPtr hWnd)
        {
            // Only Size and DeviceType are set: ClassGuid stays empty, which the all-classes flag
            // below lets the system ignore.
            DevBroadcastDeviceinterface filter = new DevBroadcastDeviceinterface
            {
                Size = Marshal.SizeOf(typeof(DevBroadcastDeviceinterface)),
                DeviceType = DbtDeviceType.DBT_DEVTYP_DEVICEINTERFACE,
            };
            IntPtr buffer = Marshal.AllocHGlobal(filter.Size);
            try
            {
                // false, because the new buffer holds no earlier structure whose strings would
                // need freeing first.
                Marshal.StructureToPtr(filter, buffer, false);
                // The combined flags are 0x4: hWnd is a window that will receive WM_DEVICECHANGE
                // for all interface classes.
                return RegisterDeviceNotification(hWnd, buffer, DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
            }
            finally
            {
                // The buffer is freed in finally, so it is released whether registration succeeds,
                // fails or throws.
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
