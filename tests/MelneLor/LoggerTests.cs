/*
 * Tests Logger's log levels: WriteLevel rejects the values 0 and 5, and a stored level of 9 counts
 * as not set and reads back as LL_NORMAL_ERROR. With LL_SUB_FUNC set, a serious-error line reaches
 * the day's log file and a trace line does not. Both tests change the same per-user registry
 * value, so running them in parallel is turned off.
 */
using System;
using System.Globalization;
using System.IO;
using MelneLor;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.MelneLor
{
    public class LoggerTests
    {
        [Fact]
        public void LevelOutsideTheRangeIsRefusedAndDefaulted()
        {
            Assert.False(Logger.WriteLevel((LOG_LEVEL)5));
            Assert.False(Logger.WriteLevel((LOG_LEVEL)0));

            // Writing 9 directly skips WriteLevel's check, which is the only way to test how an
            // invalid stored value is read back.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SollaNo\PdfSdk"))
                key.SetValue("LogLevel", 9, RegistryValueKind.DWord);
            Assert.False(Logger.IsLogLevelSet());
            Assert.Equal(LOG_LEVEL.LL_NORMAL_ERROR, Logger.GetLogLevel());
        }

        [Fact]
        public void OnlyLevelsUpToTheSetOneAreWritten()
        {
            // The unique name keeps lines from earlier runs out of this file.
            string name = "LoggerTest" + Guid.NewGuid().ToString("N");
            // The expected file is this name plus today's local date as yyyyMMdd and ".log".
            string file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\PenPower\PdfSdk\"
                + name + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";

            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC));
            Assert.True(Logger.IsLogLevelSet());
            Assert.Equal(LOG_LEVEL.LL_SUB_FUNC, Logger.GetLogLevel());
            Logger.WriteLog(name, LOG_LEVEL.LL_TRACE_LOG, "trace line");
            Logger.WriteLog(name, LOG_LEVEL.LL_SERIOUS_ERROR, "error line");

            string log = File.ReadAllText(file);
            // Deleted before the asserts, so a failed assert leaves no file behind.
            File.Delete(file);
            Assert.Contains("error line", log);
            Assert.DoesNotContain("trace line", log);
        }
    }
}
