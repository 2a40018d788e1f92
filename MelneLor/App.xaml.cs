/*
 * Runs the application's startup. It sets a default log level, upgrades stored settings once, and
 * may relaunch itself elevated. It then allows one running instance per elevation level through a
 * named mutex. The main window is shown modally while the mutex is held, so the lock lasts for the
 * whole session; afterwards the mutex is released and the application shuts down.
 * ForceReleaseMutex lets other code free the lock early and clears the field, so the release after
 * the dialog is skipped.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using MelneLor.Properties;

namespace MelneLor
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App
    {

        /// <summary>
        /// Elevated and normal runs use different mutex names, so one instance of each kind can run
        /// at the same time.
        /// </summary>
        private const string MUTEX_NORMAL = @"{AA148A61-8EB8-411F-87BC-9807F079A188}";
        private const string MUTEX_ADMIN = @"{EDDFFEFF-AF3F-4CC7-B82C-16402547455C}";
        private Mutex mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A default level is written only when none is stored, so a level chosen in the
            // settings window survives restarts.
            if (!Logger.IsLogLevelSet())
            {
                Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
            }
            if (Settings.Default.IsNeedUpgrade)
            {
                try
                {
                    Settings.Default.Upgrade();
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Failed to upgrade setting: " + ex);
                }
                finally
                {
                    // Clearing and saving the flag in finally means the upgrade is tried only
                    // once, even when it throws.
                    Settings.Default.IsNeedUpgrade = false;
                    Settings.Default.Save();
                }
            }
            bool isAdmin = Globals.IsCurrentAdmin();
            if (!isAdmin && Settings.Default.StartAsAdmin)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "App try to start as admin.");
                try
                {
                    // On success this instance exits at once and the elevated copy takes over. On
                    // any failure the catches below log it and startup goes on unelevated.
                    Globals.StartAdmin();
                    Shutdown(0);
                    return;
                }
                catch (Win32Exception ex)
                {
                    if (ex.NativeErrorCode == 1223)
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "User cancelled UAC prompt.");
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_ERROR, "Start as admin Win32Exception: " + ex);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_ERROR, "Start as admin fail: " + ex);
                }
            }
            else
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "App try to start as user.");
            }

            string mutexName = isAdmin ? MUTEX_ADMIN : MUTEX_NORMAL;
            // The constructor asks for no initial ownership. WaitOne with zero timeout then takes
            // the mutex without blocking, so it is owned once and one release frees it.
            using (mutex = new Mutex(false, mutexName))
            {
                bool heldByAnotherInstance;
                try
                {
                    heldByAnotherInstance = !mutex.WaitOne(TimeSpan.Zero, true);
                }
                catch (AbandonedMutexException ex)
                {
                    WriteLog(LOG_LEVEL.LL_ERROR, "AbandonedMutexException: " + ex);
                    // The wait still acquires an abandoned mutex, so this instance proceeds as its
                    // owner.
                    heldByAnotherInstance = false;
                }

                if (heldByAnotherInstance)
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Cannot get mutex. App will close.");
                    this.Shutdown(-1);
                    return;
                }
                try
                {
                    MainWindow w = new MainWindow();
                    // ShowDialog blocks until the main window closes, which keeps the mutex owned
                    // for the whole session.
                    w.ShowDialog();
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_ERROR, "OnStartup() error: " + ex);
                }

                // The null-conditional skips the release when ForceReleaseMutex already ran; the
                // using block still disposes the mutex object it created.
                this.mutex?.ReleaseMutex();
                this.mutex = null;
            }

            Application.Current?.Shutdown();
        }

        /// <summary>
        /// Lets the settings window free the single-instance lock once it has started an elevated copy.
        /// It is called on the UI thread that acquired the mutex, which ReleaseMutex requires.
        /// </summary>
        public void ForceReleaseMutex()
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ForceReleaseMutex()...");
            this.mutex?.ReleaseMutex();
            this.mutex = null;
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ForceReleaseMutex()... done.");
        }

        private static void WriteLog(LOG_LEVEL level, string message)
        {
            Logger.WriteLog("Server", level, message);
        }
    }


}
