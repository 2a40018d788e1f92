/*
 * Appends timestamped lines to per-day log files under the local application data folder. Messages
 * whose level is above a threshold are dropped; the threshold is a DWORD named LogLevel under a
 * current-user registry key. The threshold is read lazily on the first WriteLog call and cached in
 * _log_level. WriteLevel writes the registry and updates that cache, while GetLogLevel and
 * IsLogLevelSet read the registry directly. Writes from all threads of the process are serialized
 * by one static lock.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace MelneLor
{
    internal class Logger
    {
        /// <summary>
        /// Shared by every WriteLog call so that concurrent appends to the same daily file do not
        /// interleave.
        /// </summary>
        private static readonly object m_sLockFlag = new object();
        private const string LOGPATH = @"\PenPower\PdfSdk\";
        private const string SUBKEY_PATH = @"SOFTWARE\SollaNo\PdfSdk";
        /// <summary>
        /// Cached threshold; 0 means not loaded yet and makes IsNeedWritelog read the registry.
        /// </summary>
        private static int _log_level = 0;

        public static void WriteLog(string FileName, LOG_LEVEL llLogLevel, string LogStr)
        {
            if (IsNeedWritelog(llLogLevel) == false)
            {
                return;
            }

            // A name without an extension gets ".log", and the date goes before the extension, so
            // "WebSocket" becomes WebSocket plus yyyyMMdd plus ".log", one file per name per day.
            string sExtension = Path.GetExtension(FileName);
            if (string.IsNullOrEmpty(sExtension))
            {
                sExtension = ".log";
            }
            string sFileName = Path.GetFileNameWithoutExtension(FileName);
 
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + LOGPATH;
            string sWorkDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            string sFileFullName = String.Format("{0}{1}{2}{3}", sPath, sFileName, sWorkDate, sExtension);


            // Runs before the lock and outside the try, so an exception here reaches the caller;
            // it does nothing when the folder already exists.
            Directory.CreateDirectory(sPath);

            lock (m_sLockFlag)
            {
                try
                {
                    using (StreamWriter sw = File.AppendText(sFileFullName))
                    {
                        string log_level_str = "(str)";
                        // The "G" format gives the enum member name, so the tag reads like
                        // "(LL_TRACE_LOG)".
                        log_level_str = log_level_str.Replace("str", llLogLevel.ToString("G"));

                        // Time is taken again inside the lock so the stamp reflects when the line
                        // was written; each line has the form [yyyy/MM/dd HH:mm:ss:fff] (LEVEL)
                        // text.
                        sWorkDate = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                        string sTime = "[" + sWorkDate + " " + DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.InvariantCulture) + "]";
                        sw.WriteLine("{0} {1} {2}", sTime, log_level_str, LogStr);

                        sw.Flush();
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Write failures are printed to the console and swallowed, so a failed append
                    // does not throw out of WriteLog.
                    Console.WriteLine(ex);
                }  
            }
        }
        private static bool IsNeedWritelog(LOG_LEVEL iLevel)
        {
            if (_log_level == 0)
            {
                _log_level = (int)GetLogLevel();
            }

            // A message passes when its numeric level is at most the threshold; since the
            // threshold never exceeds LL_TRACE_LOG, an LL_TRACE_LOG message passes only when the
            // threshold is LL_TRACE_LOG itself.
            return ((int)iLevel > _log_level) ? false : true;
        }

        public static LOG_LEVEL GetLogLevel()
        {
            int level = 0;
            try
            {
                RegistryKey hkcu = Registry.CurrentUser.OpenSubKey(SUBKEY_PATH);    // register only in current user
                if (hkcu != null)
                {
                    var o = hkcu.GetValue("LogLevel");
                    if (o != null)
                    {
                        var valueKind = hkcu.GetValueKind("LogLevel");
                        // A value of any other kind is treated like a missing one and falls back
                        // to the default below.
                        level = (valueKind == RegistryValueKind.DWord) ? (Convert.ToInt32(o)) : 0;
                    }
                    else
                    {
                        level = 0;
                    }
                    hkcu.Close();
                    hkcu.Dispose();
                }
            }
            catch (Exception)
            { }

            // A missing key, a missing or non-DWORD value, or a registry exception all leave level
            // at 0, which maps to LL_NORMAL_ERROR; a DWORD outside the LL_SERIOUS_ERROR to
            // LL_TRACE_LOG range is reset to LL_NORMAL_ERROR as well.
            level = (level == 0) ? (int)LOG_LEVEL.LL_NORMAL_ERROR : level;
            if (level > (int)LOG_LEVEL.LL_TRACE_LOG || level < (int)LOG_LEVEL.LL_SERIOUS_ERROR)
            {
                level = (int)LOG_LEVEL.LL_NORMAL_ERROR;
            }

            return (LOG_LEVEL)level;
        }

        public static bool WriteLevel(LOG_LEVEL level)
        {
            if (level > LOG_LEVEL.LL_TRACE_LOG || level < LOG_LEVEL.LL_SERIOUS_ERROR)
            {
                return false;
            }
            var level_i = (int)level;
            try
            {
                RegistryKey hkcu = Registry.CurrentUser.OpenSubKey(SUBKEY_PATH, writable: true);    // register only in current user
                if (hkcu != null)
                {
                    hkcu.SetValue("LogLevel", level_i);              // registry key is DWORD type
                    hkcu.Close();
                    hkcu.Dispose();
                }
                else
                {
                    // The key is created only when it does not exist yet; a null result is
                    // reported as failure.
                    hkcu = Registry.CurrentUser.CreateSubKey(SUBKEY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (hkcu != null)
                    {
                        hkcu.SetValue("LogLevel", level_i, RegistryValueKind.DWord);
                        hkcu.Close();
                        hkcu.Dispose();
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            // The cache changes only after the registry write succeeded, so later WriteLog calls
            // use the new threshold without rereading the registry.
            _log_level = level_i;
            return true;
        }

        /// <summary>
        /// True only when the value exists, is a DWORD and equals a defined LOG_LEVEL member, which
        /// is stricter than GetLogLevel's range check; any exception is printed and yields false.
        /// </summary>
        public static bool IsLogLevelSet()
        {
            try
            {
                using RegistryKey hkcu = Registry.CurrentUser.OpenSubKey(SUBKEY_PATH, writable: true);    // register only in current user
                if (hkcu != null)
                {
                    var o = hkcu.GetValue("LogLevel");
                    if (o != null)
                    {
                        if (hkcu.GetValueKind("LogLevel") == RegistryValueKind.DWord)
                        {
                            int level = Convert.ToInt32(o);
                            if (Enum.IsDefined(typeof(LOG_LEVEL), level))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return false;
        }
    }
}
