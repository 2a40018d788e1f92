// Stand-in for DalvoRoMgr.exe, the signature pad's manager program that ObsaLia starts. It drives
// no pad, reads no pen and shows no web page: it answers each of ObsaLia's requests with success
// through the window messages and shared memory that ObsaLia's MainWindow uses, and writes blank
// versions of the files that ObsaLia then reads.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalvoRoMgr
{
    static class Program
    {
        /// <summary>
        /// Started as "DalvoRoMgr.exe Initial &lt;ObsaLia's window handle&gt; &lt;dump log&gt;".
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 2 || args[0] != "Initial" || !long.TryParse(args[1], out long nObsaLiaWnd))
                return;

            ManagerWindow window = new ManagerWindow(new IntPtr(nObsaLiaWnd));
            Application.Run();
            window.DestroyHandle();
        }
    }

    /// <summary>
    /// Message-only window that receives ObsaLia's requests.
    /// </summary>
    class ManagerWindow : NativeWindow
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private const int HWND_MESSAGE = -3;
        private const int RESPONSE_CMD_ID_INITIAL_DEVICE = 1;
        private const int REQUEST_CMD_ID_SAVEASPDF = 101;
        private const int REQUEST_CMD_ID_SHUTDOWN = 105;
        private const int REQUEST_CMD_ID_GET_SIGNPAD_ID = 106;
        private const int REQUEST_CMD_ID_UPDATE_SIGN_CANVAS_RECT = 107;
        private const int REQUEST_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA = 111;
        private const int REQUEST_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA = 112;
        private const int REQUEST_CMD_ID_GET_FINAL_SIGN_IMAGE_BASE64_DATA = 113;
        private const int REQUEST_CMD_ID_GET_FINAL_MULTI_SIGN_IMAGE_BASE64_DATA = 114;
        private const string SIGNPAD_ID = "STAND-IN";

        // Each REQUEST_CMD_ID_* of ObsaLia's MainWindow, with the RESPONSE_CMD_ID_* that answers it.
        private static readonly Dictionary<int, int> m_responseIds = new Dictionary<int, int>
        {
            { 100, 3 }, { 101, 4 }, { 102, 5 }, { 103, 6 }, { 104, 7 }, { 105, 8 }, { 106, 9 }, { 107, 10 },
            { 108, 11 }, { 109, 12 }, { 110, 13 }, { 111, 18 }, { 112, 19 }, { 113, 16 }, { 114, 17 },
        };

        private readonly IntPtr m_hObsaLiaWnd;
        private readonly uint RWM_REQUEST_CMD_TO_DALVOROMGR = RegisterWindowMessage("REQUEST_CMD_TO_DALVOROMGR");
        private readonly uint RESPONSE_CMD_FROM_DALVOROMGR = RegisterWindowMessage("RESPONSE_CMD_FROM_DALVOROMGR");
        private readonly uint RWM_DALVOROMGR_INITIAL_DEVICE = RegisterWindowMessage("DALVOROMGR_INITIAL_DEVICE");
        private readonly MemoryMappedFile m_MMF_ResponseCmdResults = MemoryMappedFile.CreateOrOpen("DalvoRoMgr_ResponseCmdResults", 1024);
        private int m_nSignCanvasWidth = 1;
        private int m_nSignCanvasHeight = 1;

        public ManagerWindow(IntPtr hObsaLiaWnd)
        {
            m_hObsaLiaWnd = hObsaLiaWnd;
            CreateHandle(new CreateParams { Parent = (IntPtr)HWND_MESSAGE });
            Respond(RESPONSE_CMD_ID_INITIAL_DEVICE);
        }

        protected override void WndProc(ref Message m)
        {
            int nRequestId = m.WParam.ToInt32();
            if ((uint)m.Msg == RWM_DALVOROMGR_INITIAL_DEVICE)
            {
                Respond(RESPONSE_CMD_ID_INITIAL_DEVICE);
            }
            else if (((uint)m.Msg == RWM_REQUEST_CMD_TO_DALVOROMGR) && m_responseIds.TryGetValue(nRequestId, out int nResponseId))
            {
                WriteResults(nRequestId, CarryOut(nRequestId));
                Respond(nResponseId);
                if (nRequestId == REQUEST_CMD_ID_SHUTDOWN)
                    Application.ExitThread();
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Does the request's work and gives its first result.
        /// </summary>
        private string CarryOut(int nRequestId)
        {
            switch (nRequestId)
            {
                case REQUEST_CMD_ID_GET_SIGNPAD_ID:
                    return SIGNPAD_ID;
                case REQUEST_CMD_ID_UPDATE_SIGN_CANVAS_RECT:
                    {
                        JObject parameters = ReadRequestParameters();
                        m_nSignCanvasWidth = Math.Max(1, (int)parameters["nSignCanvasRectWidth"]);
                        m_nSignCanvasHeight = Math.Max(1, (int)parameters["nSignCanvasRectHeight"]);
                    }
                    break;
                case REQUEST_CMD_ID_SAVEASPDF:
                    WriteBlankPdf((string)ReadRequestParameters()["strParameter1"]);
                    break;
                case REQUEST_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA:
                    WriteBlankPdf((string)ReadRequestParameters()["strParameter1"]);
                    WriteBlankSignFiles();
                    break;
                case REQUEST_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA:
                case REQUEST_CMD_ID_GET_FINAL_SIGN_IMAGE_BASE64_DATA:
                case REQUEST_CMD_ID_GET_FINAL_MULTI_SIGN_IMAGE_BASE64_DATA:
                    WriteBlankSignFiles();
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Answers with the response id in the high word of lParam and error 0 in the low word.
        /// </summary>
        private void Respond(int nResponseId)
        {
            PostMessage(m_hObsaLiaWnd, RESPONSE_CMD_FROM_DALVOROMGR, Handle, (IntPtr)(nResponseId << 16));
        }

        /// <summary>
        /// The request's parameters: a UInt16 length, then the UTF-8 JSON.
        /// </summary>
        private static JObject ReadRequestParameters()
        {
            using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting("DalvoRoMgr_RequestCmdParameters"))
            using (MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor())
            {
                byte[] dataBytes = new byte[accessor.ReadUInt16(0)];
                accessor.ReadArray(2, dataBytes, 0, dataBytes.Length);
                return JObject.Parse(Encoding.UTF8.GetString(dataBytes));
            }
        }

        private void WriteResults(int nRequestId, string strResult1)
        {
            string strData = JsonConvert.SerializeObject(new { nCmdID = nRequestId, strResult1 });
            byte[] dataBytes = Encoding.UTF8.GetBytes(strData);
            using (MemoryMappedViewAccessor accessor = m_MMF_ResponseCmdResults.CreateViewAccessor())
            {
                accessor.Write(0, (ushort)dataBytes.Length);
                accessor.WriteArray(2, dataBytes, 0, dataBytes.Length);
            }
        }

        /// <summary>
        /// Blank sign images, with and without the date, and a blank SVG, of the canvas' size.
        /// </summary>
        private void WriteBlankSignFiles()
        {
            string strFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            using (Bitmap bitmap = new Bitmap(m_nSignCanvasWidth, m_nSignCanvasHeight, PixelFormat.Format32bppArgb))
            {
                bitmap.Save(Path.Combine(strFolder, "pptempfsi.png"), ImageFormat.Png);
                bitmap.Save(Path.Combine(strFolder, "pptempsignwithdt.png"), ImageFormat.Png);
            }
            File.WriteAllText(Path.Combine(strFolder, "pptempsign.svg"), string.Format(
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{1}\"/>", m_nSignCanvasWidth, m_nSignCanvasHeight));
        }

        /// <summary>
        /// A PDF of one blank A4 page; nothing when no path is given.
        /// </summary>
        private static void WriteBlankPdf(string strPath)
        {
            if (string.IsNullOrEmpty(strPath))
                return;

            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>",
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int nXrefOffset = pdf.Length;
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Length + 1);
            foreach (int nOffset in offsets)
                pdf.AppendFormat("{0:D10} 00000 n \n", nOffset);
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Length + 1, nXrefOffset);
            File.WriteAllText(strPath, pdf.ToString(), Encoding.ASCII);
        }
    }
}
