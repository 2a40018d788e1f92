/*
 * Shows a rating window stretched over one particular attached display and records the star value
 * the user confirms. The constructor enumerates display devices to find that display's name before
 * the window source exists. RatingWindow_OnSourceInitialized later uses that name to size and
 * place the window, falling back to the first screen when nothing matched. Rating and Success stay
 * at their defaults unless OK is clicked, so ForceClose reports no rating.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Screen = System.Windows.Forms.Screen;

namespace MelneLor
{
    /// <summary>
    /// Interaction logic for RatingWindow.xaml
    /// </summary>
    public partial class RatingWindow
    {
        /// <summary>
        /// Matching strings for the target display: an adapter whose description equals LD700_NAME
        /// and whose id contains VID_NAME, or a monitor whose id contains DEVICE_ID.
        /// </summary>
        const string VID_NAME = "VID_17E9";
        const string LD700_NAME = "DisplayLink USB Device";
        const string DEVICE_ID = "REG1118";

        private string deviceName;
        private IntPtr windowHandle;

        public int Rating { get; private set; }
        public bool Success { get; private set; }

        public RatingWindow()
        {
            InitializeComponent();

            EnumDisplay();

            try
            {
                // The image is read from the search path or the base folder. OnLoad caching
                // decodes it fully before the using block closes the stream, and a missing file is
                // only logged, leaving the photo empty.
                using (var fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory, "employee.png"), FileMode.Open, FileAccess.Read))
                {
                    var src = new BitmapImage();
                    src.BeginInit();
                    src.CacheOption = BitmapCacheOption.OnLoad;
                    src.StreamSource = fs;
                    src.EndInit();
                    photo.Source = src;
                }
            }
            catch (Exception e)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_ERROR, "Error in RatingWindow: " + e);
            }
        }

        private void RatingWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            windowHandle = helper.Handle;

            // The window handle exists only from this event on; 0x80 is ORed into the extended
            // style read at index -20, keeping its other bits.
            int exStyle = Win32.GetWindowLong(windowHandle, -20);
            exStyle |= 0x80;
            Win32.SetWindowLong(windowHandle, -20, (IntPtr)exStyle);

            Screen ld700Screen = GetScreenByName(deviceName);
            // WPF bounds are set to the screen's working area, then the native window is moved to
            // the full Bounds, which also cover areas the working area excludes, such as a
            // taskbar.
            this.Left = ld700Screen.WorkingArea.Left;
            this.Top = ld700Screen.WorkingArea.Top;
            this.Width = ld700Screen.WorkingArea.Width;
            this.Height = ld700Screen.WorkingArea.Height;
            Win32.MoveWindow(windowHandle, ld700Screen.Bounds.Left, ld700Screen.Bounds.Top, ld700Screen.Bounds.Width,
                ld700Screen.Bounds.Height, false);
        }

        private static Screen GetScreenByName(string deviceName)
        {
            Screen[] screens = Screen.AllScreens;
            foreach (Screen screen in screens)
            {
                if (screen.DeviceName == deviceName)
                {
                    return screen;
                }
            }

            // With no match, including a null deviceName when enumeration found nothing, the first
            // screen is used.
            return screens[0];
        }

        private bool EnumDisplay()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "EnumDisplay()...");

            Win32.DISPLAY_DEVICE d;
            d = new Win32.DISPLAY_DEVICE();
            d.cb = Marshal.SizeOf(d);
            try
            {
                // Adapter indices are tried from 0 until EnumDisplayDevices returns false; only
                // adapters attached to the desktop are checked.
                for (uint id = 0; Win32.EnumDisplayDevices(null, id, ref d, 0); id++)
                {
                    if (d.StateFlags.HasFlag(Win32.DisplayDeviceStateFlags.AttachedToDesktop))
                    {
                        if (d.DeviceString == LD700_NAME && d.DeviceID.Contains(VID_NAME))
                        {
                            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found LD1000 at iDevNum=" + id + " name=" + d.DeviceName);
                            Win32.DEVMODE vDevMode = new Win32.DEVMODE();
                            // These settings are read only to log position and size.
                            Win32.EnumDisplaySettings(d.DeviceName, -1, ref vDevMode);
                            WriteLog(LOG_LEVEL.LL_TRACE_LOG,
                                $"x={vDevMode.dmPositionX} y={vDevMode.dmPositionY} w={vDevMode.dmPelsWidth} h={vDevMode.dmPelsHeight}");

                            deviceName = d.DeviceName;
                            break;
                        }

                        // The nested call below overwrites d with this adapter's first monitor, so
                        // the adapter name is saved first; that adapter name is what gets compared
                        // with Screen.DeviceName.
                        String strDevName = d.DeviceName;
                        if (Win32.EnumDisplayDevices(d.DeviceName, 0, ref d, 0))
                        {
                            WriteLog(LOG_LEVEL.LL_TRACE_LOG,
                                "d2: name=" + d.DeviceName + " id=" + d.DeviceID + " key=" + d.DeviceKey + " string=" +
                                d.DeviceString);
                            if (d.DeviceID.Contains(DEVICE_ID))
                            {
                                WriteLog(LOG_LEVEL.LL_TRACE_LOG,
                                    "Found LD1000 at iDevNum=" + id + " name=" + strDevName + " id=" + d.DeviceID);
                                deviceName = strDevName;
                                return true;
                            }
                        }
                    }
                    // cb is reset because d may have been reused by the nested call before the
                    // next adapter query.
                    d.cb = Marshal.SizeOf(d);
                }

                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "EnumDisplay()... done.");

                // True is returned whether or not a display matched; without a match deviceName
                // stays null.
                return true;
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "EnumDisplay() error: " + ex);
                return false;
            }
        }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            Success = true;
            // Only OK sets Success and copies the star value.
            Rating = stars.RatingValue;
            Close();
        }

        public void ForceClose()
        {
            Close();
        }

        private static void WriteLog(LOG_LEVEL level, string message)
        {
            Logger.WriteLog("RatingWindow", level, message);
        }
    }
}
