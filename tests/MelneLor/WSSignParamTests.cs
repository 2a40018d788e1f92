/*
 * Checks how WSSignParam.ToPDFSignParam builds signing settings inside a given folder. The base64
 * input is decoded and written there, and the output name is derived from the input name. Names
 * that leave the folder yield no paths, and colour strings are parsed or defaulted. Each test
 * instance uses its own temporary folder, which Dispose removes.
 */
using System;
using System.Drawing;
using System.IO;
using MelneLor;
using PdfSign;
using Xunit;

namespace Tests.MelneLor
{
    public class WSSignParamTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named path for each test instance, so tests never see each other's files;
        /// xUnit builds a new instance for every test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public void Dispose()
        {
            // Checked first because Directory.Delete throws when the folder does not exist.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void OutputIsNamedSignedBesideTheWrittenInput()
        {
            WSSignParam wsParam = new WSSignParam { InputFileName = "Contract.PDF", InputFileData = Convert.ToBase64String(new byte[] { 1, 2, 3 }) };

            SignParam param = wsParam.ToPDFSignParam(folder);

            Assert.Equal(Path.Combine(folder, "Contract.PDF"), param.InputFile);
            // The output drops the extension and adds "-signed.pdf", so "Contract.PDF" becomes
            // "Contract-signed.pdf" with the extension lowercased.
            Assert.Equal(Path.Combine(folder, "Contract-signed.pdf"), param.OutputFile);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(param.InputFile));
        }

        [Fact]
        public void NameEscapingTheFolderGivesNoFiles()
        {
            WSSignParam wsParam = new WSSignParam { InputFileName = "../Contract.pdf", InputFileData = "AAAA" };

            SignParam param = wsParam.ToPDFSignParam(folder);

            // A name whose ".." resolves above the folder leaves both paths null rather than
            // throwing.
            Assert.Null(param.InputFile);
            Assert.Null(param.OutputFile);
            Assert.False(File.Exists(Path.Combine(folder, "..", "Contract.pdf")));
        }

        [Fact]
        public void ColoursAreParsedOrDefaulted()
        {
            SignParam defaults = new WSSignParam { InputFileName = "a.pdf", InputFileData = "" }.ToPDFSignParam(folder);
            Assert.Equal(Color.Black.ToArgb(), defaults.StrokeColor.ToArgb());
            // Colours are compared by ToArgb because Color equality also compares whether a colour
            // is named, not only its value.
            Assert.Equal(new[] { Color.Red.ToArgb() }, defaults.FingerprintColors.ConvertAll(c => c.ToArgb()));

            WSSignParam given = new WSSignParam { InputFileName = "a.pdf", InputFileData = "", StrokeColor = "#0000FF", FingerprintColors = new() { "Green", "#102030" } };
            SignParam param = given.ToPDFSignParam(folder);
            Assert.Equal(Color.Blue.ToArgb(), param.StrokeColor.ToArgb());
            Assert.Equal(new[] { Color.Green.ToArgb(), Color.FromArgb(0x10, 0x20, 0x30).ToArgb() }, param.FingerprintColors.ConvertAll(c => c.ToArgb()));

            // A list given as empty stays empty; only an unset list falls back to red.
            Assert.Empty(new WSSignParam { InputFileName = "a.pdf", InputFileData = "", FingerprintColors = new() }.ToPDFSignParam(folder).FingerprintColors);
            Assert.ThrowsAny<Exception>(() => new WSSignParam { InputFileName = "a.pdf", StrokeColor = "#nocolour" }.ToPDFSignParam(folder));
        }
    }
}
