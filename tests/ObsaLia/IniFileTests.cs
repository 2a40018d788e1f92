/*
 * Checks IniFile against a temporary file. Reads of a missing file, section or key give an empty
 * string, and writes group keys under their section and replace an existing key whose name matches
 * regardless of case.
 */
using System;
using System.IO;
using ObsaLia;
using Xunit;

namespace Tests.ObsaLia
{
    public class IniFileTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public void Dispose()
        {
            // File.Delete does not throw when the file was never created.
            File.Delete(path);
        }

        [Fact]
        public void ReadGivesEmptyForMissingFileSectionOrKey()
        {
            IniFile ini = new IniFile(path);
            Assert.Equal("", ini.Read("DumpLog", "Settings"));

            File.WriteAllLines(path, new[] { "[Other]", "DumpLog=yes" });
            Assert.Equal("", ini.Read("DumpLog", "Settings"));
            Assert.Equal("", ini.Read("UILangID", "Other"));
        }

        [Fact]
        public void WriteAddsKeysToTheirSectionAndReplacesValues()
        {
            IniFile ini = new IniFile(path);
            ini.Write("HTTP Port", "7089", "Settings");
            ini.Write("Key", "other", "Other");
            ini.Write("HTTPS Port", "7090", "Settings");
            ini.Write("http port", "8089", "Settings");

            // Sections keep the order of their first write, and "http port" replaces "HTTP Port"
            // in place, taking the new spelling; section names in Read also match regardless of
            // case.
            Assert.Equal(new[] { "[Settings]", "http port=8089", "HTTPS Port=7090", "[Other]", "Key=other" }, File.ReadAllLines(path));
            Assert.Equal("8089", ini.Read("HTTP Port", "settings"));
            Assert.Equal("other", ini.Read("Key", "Other"));
            Assert.Equal("", ini.Read("Key", "Settings"));
        }
    }
}
