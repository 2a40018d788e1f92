/*
 * Shows and edits the application's options. On Loaded the controls are filled from the registry,
 * the logger and the stored settings, and on Closing every choice is written back, so the OK
 * button only closes the window. Auto start is a value in the current user's Run key holding this
 * executable's quoted path. The port box keeps the last valid port, and the log box switches
 * between two levels. The admin box can save the settings, start an elevated copy and shut this
 * instance down.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MelneLor.Properties;

namespace MelneLor
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow
    {

        private const string APP_NAME = "SollaNo LD1000 PDF SignPad Driver";
        private const string AUTOSTART_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Last accepted port, kept between 1 and 65535 by TbPort_OnTextChanged and saved on close.
        /// </summary>
        private int port;
        /// <summary>
        /// Read once in the constructor; it adds the admin suffix to the title and decides on close
        /// whether an elevated restart is needed.
        /// </summary>
        private readonly bool isAdminNow;

        public SettingWindow()
        {
            InitializeComponent();
            isAdminNow = Globals.IsCurrentAdmin();
            if (isAdminNow)
            {
                this.Title = this.Title + Properties.Resources.TitleAdmin;
            }
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {

        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {

        }

        private void TbPort_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text that is not a port number from 1 to 65535 is replaced by the last accepted
            // value, so port always holds the most recent valid entry. Setting Text here raises
            // this handler again, and the second pass parses.
            if (int.TryParse(tbPort.Text, out int p) && p >= 1 && p <= 65535)
            {
                if (p != Settings.Default.ListenPort)
                {
                    // The warning shows only while the entered port differs from the stored one:
                    // with 8080 stored, typing 9000 shows it and typing 8080 again hides it.
                    lbPortChangeWarning.Visibility = Visibility.Visible;
                    this.port = p;
                }
                else
                {
                    lbPortChangeWarning.Visibility = Visibility.Hidden;
                    this.port = p;
                }
            }
            else
            {
                tbPort.Text = port.ToString();
            }
        }

        private void SettingWindow_OnLoaded(object? sender, RoutedEventArgs e)
        {
            Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "SettingWindow opened.");
            chkAutoStart.IsChecked = IsAutoStart(APP_NAME);
            // The field is set before the text, so any fallback in the text handler restores the
            // stored port.
            this.port = Settings.Default.ListenPort;
            this.tbPort.Text = Settings.Default.ListenPort.ToString();

            LOG_LEVEL level = Logger.GetLogLevel();
            // The box is checked when the stored level compares above LL_SUB_FUNC. Closing writes
            // back LL_TRACE_LOG or LL_SUB_FUNC, so the box moves between just these two levels.
            chkLog.IsChecked = level > LOG_LEVEL.LL_SUB_FUNC;

            chkAdmin.IsChecked = Settings.Default.StartAsAdmin;
        }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SettingWindow_OnClosing(object? sender, CancelEventArgs e)
        {
            bool isAutoStart = chkAutoStart.IsChecked.GetValueOrDefault();
            // The registry is touched only when its current state differs from the checkbox, and
            // the read afterwards confirms that the write took effect.
            if (IsAutoStart(APP_NAME) != isAutoStart)
            {
                if (isAutoStart)
                {
                    AddStartup(APP_NAME);
                    if (!IsAutoStart(APP_NAME))
                    {
                        Logger.WriteLog("Setting", LOG_LEVEL.LL_SUB_FUNC, "Cannot find auto start key after AddStartup()!");
                    }
                }
                else
                {
                    RemoveStartup(APP_NAME);
                }
                Logger.WriteLog("Setting", LOG_LEVEL.LL_NORMAL_LOG, "Set auto start to: " + isAutoStart);
            }
            if (chkLog.IsChecked.GetValueOrDefault())
            {
                Logger.WriteLevel(LOG_LEVEL.LL_TRACE_LOG);
            }
            else
            {
                Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
            }
            // The port is stored unconditionally; it is the last valid value the text box
            // accepted.
            Settings.Default.ListenPort = port;
            Logger.WriteLog("Setting", LOG_LEVEL.LL_NORMAL_LOG, "Set port to: " + port);

            if (chkAdmin.IsChecked.GetValueOrDefault())
            {
                Settings.Default.StartAsAdmin = true;
                Logger.WriteLog("Setting", LOG_LEVEL.LL_NORMAL_LOG, "Set StartAsAdmin to true.");
                // An elevated restart is attempted only when the box is checked and this process
                // is not already elevated.
                if (!this.isAdminNow)
                {
                    Logger.WriteLog("Setting", LOG_LEVEL.LL_NORMAL_LOG, "Restarting as admin...");
                    try
                    {
                        // The settings are saved before the elevated copy starts, so it reads them.
                        // The mutex is released and Shutdown comes only after StartAdmin, so a
                        // failed or cancelled elevation leaves this instance running and holding it.
                        App app = Application.Current as App;
                        Settings.Default.Save();
                        Globals.StartAdmin();
                        app.ForceReleaseMutex();
                        app.Shutdown(0);
                    }
                    catch (Win32Exception ex)
                    {
                        // This error code is treated as the user declining the prompt and logged
                        // at a lower level; the window still closes and the settings are saved
                        // below.
                        if (ex.NativeErrorCode == 1223)
                        {
                            Logger.WriteLog("Setting", LOG_LEVEL.LL_SUB_FUNC, "User cancelled UAC prompt.");
                        }
                        else
                        {
                            Logger.WriteLog("Setting", LOG_LEVEL.LL_ERROR, "Start as admin Win32Exception: " + ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog("Setting", LOG_LEVEL.LL_ERROR, "Start as admin error: " + ex);
                    }
                }
            }
            else
            {
                Settings.Default.StartAsAdmin = false;
                Logger.WriteLog("Setting", LOG_LEVEL.LL_NORMAL_LOG, "Set StartAsAdmin to false.");
            }

            // This save runs on every close, including after a cancelled or failed elevation, so
            // the choices are kept either way.
            Settings.Default.Save();
            Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "SettingWindow closed.");
        }

        private static void AddStartup(string appName)
        {
            string strExePath = GetMyExePath();
            try
            {
                Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "AddStartup() key path = " + strExePath);
                using var rk = TryGetRegistry64().OpenSubKey(AUTOSTART_KEY, true);
                // If the Run key cannot be opened, rk is null; the exception this raises is caught
                // below, logged, and shown in a message box with the path.
                rk!.SetValue(appName, strExePath);
                Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "AddStartup() done.");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Setting", LOG_LEVEL.LL_SUB_FUNC, "AddStartup() error: " + ex);
                MessageBox.Show($"Failed to add auto start path:\n{strExePath}\nError:\n{ex}");
            }
        }

        private static void RemoveStartup(string appName)
        {
            try
            {
                using var rk = TryGetRegistry64().OpenSubKey(AUTOSTART_KEY, true);
                // Passing false makes deleting an absent value do nothing instead of throwing.
                rk?.DeleteValue(appName, false);
                Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "RemoveStartup() done.");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Setting", LOG_LEVEL.LL_SUB_FUNC, "RemoveStartup() error: " + ex);
            }
        }

        private static bool IsAutoStart(string appName)
        {
            try
            {
                using var rk = TryGetRegistry64().OpenSubKey(AUTOSTART_KEY, false);
                string startValue = rk?.GetValue(appName)?.ToString(); //注意：不要用(string)rk.GetValue(...)这样会报错
                Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "IsAutoStart() startup key path = " + startValue);
                string strExePath = GetMyExePath();
                Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "IsAutoStart() current exe path = " + strExePath);
                // The stored value is compared with the quoted path from GetMyExePath, ignoring
                // case, so a value written by AddStartup matches. A missing key or value gives
                // null and thus false, as does any exception.
                bool result = string.Equals(strExePath, startValue, StringComparison.InvariantCultureIgnoreCase);
                Logger.WriteLog("Setting", LOG_LEVEL.LL_TRACE_LOG, "IsAutoStart() returns: " + result);
                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Setting", LOG_LEVEL.LL_SUB_FUNC, "IsAutoStart() error: " + ex);
            }
            return false;
        }

        /// <summary>
        /// 在64位下，优先获取HKCU\Software下的64位注册表
        /// </summary>
        /// <returns></returns>
        private static RegistryKey TryGetRegistry64()
        {
            // On a 64-bit system the 64-bit view of HKEY_CURRENT_USER is opened explicitly;
            // otherwise the default current-user key is used.
            return Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64) : Registry.CurrentUser;
        }

        private static string GetMyExePath()
        {
            // The path is wrapped in double quotes, so C:\Apps\Tool.exe becomes "C:\Apps\Tool.exe"
            // with the quotes included; a null MainModule yields just the two quotes.
            return $"\"{Process.GetCurrentProcess().MainModule?.FileName}\"";
        }

    }
}
