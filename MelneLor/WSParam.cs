/*
 * Holds the data carried by websocket messages: a command with its data in each direction, an
 * error code on replies, device setup, and the request and reply of a signing session. WSSignParam
 * turns a request into a PdfSign.SignParam. It resolves the colours, writes the base64 input into
 * a working folder and refuses file names that resolve outside that folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace MelneLor
{
    class WSParam
    {
        public Command Command;
        public Object Data;

    }

    class WSRetunParam
    {
        public Command Command;

        public string ErrorCode;

        public Object Data;

    }

    class InitParam
    {
        public PdfSign.DeviceType DeviceType;

        public string Logo;
    }



    class WSSignParam
    {
        public string InputFileName;
        public string InputFileData;
        public string Password;
        /// <summary>
        /// Starts at 8, so the thickness stays 8 unless a value is assigned.
        /// </summary>
        public int StrokeThickness = 8;
        public string StrokeColor;

        public List<String> FingerprintColors;
        public Guid SessionId;

        public Boolean ShowSignRect;

        public PdfSign.InputFileType InputFileType;

        public Boolean EnableDateTimeInfo;
        public PdfSign.SignParam ToPDFSignParam(string baseDirectory)
        {
            // A null list gives a single red colour. Each entry is parsed by
            // ColorTranslator.FromHtml, for example "#00FF00" or "Blue", and a string it rejects
            // throws out of this method, since this parsing is outside the try.
            List<System.Drawing.Color> fingerprintColor = new();

            if (FingerprintColors != null)
            {
                foreach (string htmlColor in FingerprintColors)
                {
                    fingerprintColor.Add(System.Drawing.ColorTranslator.FromHtml(htmlColor));
                }
            }
            else
            {
                fingerprintColor.Add(Color.Red);
            }

            Color sc;
            // A null or empty stroke colour falls back to black.
            if (string.IsNullOrEmpty(StrokeColor))
            {
                sc = Color.Black;
            }
            else
            {
                sc = ColorTranslator.FromHtml(StrokeColor);
            }
            string outfile = null;
            string infile = null;
            // A failure to create the folder is only written to the console; the file writes below
            // then fail inside the try.
            if (!Directory.Exists(baseDirectory))
            {
                try
                {
                    Directory.CreateDirectory(baseDirectory);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            try
            {
                // For InputFileName "Scan.PDF" the input is Scan.PDF and the output
                // Scan-signed.pdf, both inside baseDirectory, since only the output name uses the
                // lowercased extension.
                string ext = Path.GetExtension(InputFileName).ToLower();
                string outPath = CombineInside(baseDirectory, Path.GetFileNameWithoutExtension(InputFileName) + "-signed" + ext);
                string inPath = CombineInside(baseDirectory, InputFileName);
                // Both paths are assigned only after both checks pass, so a name that escapes the
                // folder leaves both null in the returned param.
                outfile = outPath;
                if (File.Exists(outfile))
                {
                    File.Delete(outfile);
                }

                infile = inPath;
                if (File.Exists(infile))
                {
                    File.Delete(infile);
                }
                // Invalid base64 throws here, after both paths are set, so the param then names an
                // input file that was not written.
                byte[] pdfData = Convert.FromBase64String(InputFileData);
                File.WriteAllBytes(infile, pdfData);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("WebSocket", LOG_LEVEL.LL_SUB_FUNC, "ToPDFSignParam() error: " + ex);
                Console.WriteLine(ex);
            }

            var param = new PdfSign.SignParam
            {
                InputFile = infile, OutputFile = outfile, Password = this.Password,
                StrokeThickness = StrokeThickness, StrokeColor = sc,
                FingerprintColors = fingerprintColor, SessionId = SessionId,
                ShowSignRect = ShowSignRect, InputFileType = InputFileType,
                EnableDateTimeInfo = this.EnableDateTimeInfo
            };
            return param;
        }

        private static string CombineInside(string baseDirectory, string fileName)
        {
            string combined = Path.Combine(baseDirectory, fileName);
            // The base is made absolute and given a trailing separator. With base C:\work, a
            // sibling such as C:\work2\a.pdf is therefore rejected, and a name like ..\a.pdf
            // resolves to C:\a.pdf and throws.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("File name must refer to a file inside the working folder: " + fileName);
            }
            // The combined path is returned as built, not the full path used for the check.
            return combined;
        }
    }

    class WsSignReturnParam
    {
        public string PdfData;

        public Guid SessionId;

        public List<PdfSign.SignImage> Signatures;

        /// <summary>
        /// The session and signatures come from the sign-end arguments; the caller supplies the PDF
        /// data separately.
        /// </summary>
        public WsSignReturnParam(PdfSign.SignEndArgs args, string pdfData)
        {
            SessionId = args.SessionId;
            Signatures = args.Signatures;
            PdfData = pdfData;
        }
    }


}
