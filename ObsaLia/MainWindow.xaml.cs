/*
 * Runs as a hidden tray application that hosts a local WCF web HTTP endpoint and relays sign-pad
 * commands between that endpoint and a separately launched helper process. Requests reach WndProc
 * as posted window messages. UDM_REQUEST_FROM_HTTP and
 * UDM_REQUEST_FROM_HTTP_AND_BACK_TO_CONSOLE_WEB_PAGE are answered in this process. The
 * _NEED_TO_REQUEST_DALVOROMGR ones are forwarded by posting a registered message to the helper,
 * with larger parameters passed as length-prefixed JSON in a shared memory-mapped file; replies,
 * ink points and render triggers come back as other registered messages. Ink is stored per canvas
 * UID in m_SignCanvasObjList, which CMDID_UPDATE_SIGN_CANVAS_INFO must fill before points for that
 * UID are kept. That list, the fingerprint image path and the two crop rectangles are the shared
 * state from which PNG, SVG and fingerprint composites are built, and results go back through
 * SignObjManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using ObsaLia.Class;
using WFC = System.Windows.Forms;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using DashCap = System.Drawing.Drawing2D.DashCap;
using Environment = System.Environment;
using Image = System.Drawing.Image;
using LineCap = System.Drawing.Drawing2D.LineCap;
using LineJoin = System.Drawing.Drawing2D.LineJoin;
using Path = System.IO.Path;
using Pen = System.Windows.Media.Pen;
using PenLineCap = System.Windows.Media.PenLineCap;
using PenLineJoin = System.Windows.Media.PenLineJoin;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using SmoothingMode = System.Drawing.Drawing2D.SmoothingMode;

namespace ObsaLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // boolean variable for Whether device connected or not
        private bool m_bPPLD1000F_DeviceConnected = false;
        /// <summary>
        /// Written as SVGMaxP into the converter settings file by GetSignCanvasSVGImageBase64Data;
        /// nothing else in this class reads it.
        /// </summary>
        private const int SVG_MAX_PRESSURE = 20; // Fixed to this value, do not change

        /// <summary>
        /// Holds at most one WCF host. StartService and StartServiceWithSSL assign a new host here,
        /// StopService closes it and sets it back to null, and the tray handlers call StopService
        /// before starting the other kind.
        /// </summary>
        private ServiceHost serviceHost = null;
        /// <summary>
        /// The tray icon and its menu are the controls a user sees, because MainWindow_Loaded turns
        /// the window itself into a message-only window. Both shutdown paths set Visible to false
        /// before calling Close.
        /// </summary>
        private WFC.NotifyIcon ni = new WFC.NotifyIcon();
        private WFC.ContextMenu trayIconMenu = new WFC.ContextMenu();

        /// <summary>
        /// These items get their text, check state and click handlers in TrayIconInitial.
        /// trayIconMenu_Click tells them apart by comparing the sender reference with each field.
        /// </summary>
        private WFC.MenuItem startServiceMenuItem = new WFC.MenuItem();
        private WFC.MenuItem startServiceSSLMenuItem = new WFC.MenuItem();
        private WFC.MenuItem setAutoLaunchOnStartupMenuItem = new WFC.MenuItem();
        private WFC.MenuItem exitMenuItem = new WFC.MenuItem();

        //存放scripts回傳的handler指標
        private IntPtr m_MainWndHandle = IntPtr.Zero;
        /// <summary>
        /// Window handle of the helper process, taken from wParam of the
        /// RESPONSE_CMD_ID_INITIAL_DEVICE reply and reset to zero on RESPONSE_CMD_ID_SHUTDOWN. Zero
        /// means no helper is known. CMDID_INITIAL uses it, together with a process-name check, to
        /// choose between re-initialising a running helper and launching a new one.
        /// </summary>
        private IntPtr m_DalvoRoMgrMainWndHandle = IntPtr.Zero;

        /// <summary>
        /// RegisterWindowMessage returns the same message number for the same string in every
        /// process of the desktop session. That is how this process and the helper agree on the
        /// registered IDs below without sharing constants.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hwnd, IntPtr hwndNewParent);
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// A registered message rather than a WM_USER value, so any process that knows the string
        /// can post it. WndProc answers it by hiding the tray icon, stopping the service and
        /// closing the window.
        /// </summary>
        private uint RWM_FORCIBLY_SHUTDOWN = RegisterWindowMessage("PPLD1000_Uninstall");

        /// <summary>
        /// Passed to SetParent in MainWindow_Loaded. A window whose parent is HWND_MESSAGE becomes
        /// message-only: it is never shown and is left out of window enumeration, but it still
        /// receives posted messages.
        /// </summary>
        private const int HWND_MESSAGE = -3;

        //WM_USER宣告
        public const uint WM_USER = 0x0400;
        /// <summary>
        /// Private message numbers in the WM_USER range, used only for this window. wParam carries
        /// a CMDIDList value. This class also posts
        /// UDM_REQUEST_FROM_HTTP_AND_NEED_TO_REQUEST_DALVOROMGR to itself, to chain a PDF save
        /// after an earlier step.
        /// </summary>
        public const uint UDM_REQUEST_FROM_HTTP = WM_USER + 100;
        public const uint UDM_REQUEST_FROM_HTTP_AND_NEED_TO_REQUEST_DALVOROMGR = WM_USER + 101;
        public const uint UDM_REQUEST_FROM_HTTP_AND_BACK_TO_CONSOLE_WEB_PAGE = WM_USER + 102;

        /// <summary>
        /// Set from wParam at the top of ProcessRequestFromHttpAndRequestDalvoRoMgr, before its
        /// switch, so it holds the last forwarded command even when no case matches.
        /// </summary>
        private int m_nLastCommandID = (int)CMDIDList.CMDID_UNKNOWN;

        //REQUEST CMD ID for DalvoRoMgr.exe
        private const int REQUEST_CMD_ID_NAVIGATE = 100;
        private const int REQUEST_CMD_ID_SAVEASPDF = 101;
        private const int REQUEST_CMD_ID_ZOOMIN = 102;
        private const int REQUEST_CMD_ID_ZOOMOUT = 103;
        private const int REQUEST_CMD_ID_ZOOMRESET = 104;
        private const int REQUEST_CMD_ID_SHUTDOWN = 105;
        private const int REQUEST_CMD_ID_GET_SIGNPAD_ID = 106;
        private const int REQUEST_CMD_ID_UPDATE_SIGN_CANVAS_RECT = 107;
        private const int REQUEST_CMD_ID_HIDE_WEB_PAGE = 108;
        private const int REQUEST_CMD_ID_ENABLE_SIGNPAD_MOUSE = 109;
        private const int REQUEST_CMD_ID_CLEAR_SIGN_CANVAS_OBJ_DATA = 110;
        private const int REQUEST_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA = 111;
        private const int REQUEST_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA = 112;
        private const int REQUEST_CMD_ID_GET_FINAL_SIGN_IMAGE_BASE64_DATA = 113;
        private const int REQUEST_CMD_ID_GET_FINAL_MULTI_SIGN_IMAGE_BASE64_DATA = 114;

        /// <summary>
        /// Instance fields registered while the window object is built. They are not compile-time
        /// constants, so WndProc compares them with an if/else chain; a switch statement cannot use
        /// them as case labels.
        /// </summary>
        uint RWM_REQUEST_CMD_TO_DALVOROMGR = RegisterWindowMessage("REQUEST_CMD_TO_DALVOROMGR");
        uint RESPONSE_CMD_FROM_DALVOROMGR = RegisterWindowMessage("RESPONSE_CMD_FROM_DALVOROMGR");
        uint SIGN_DATA_FROM_DALVOROMGR = RegisterWindowMessage("SIGN_DATA_FROM_DALVOROMGR");
        uint START_RENDER_SIGN_DATA_ON_OBSALIA = RegisterWindowMessage("START_RENDER_SIGN_DATA_ON_OBSALIA");
        uint RWM_DALVOROMGR_INITIAL_DEVICE = RegisterWindowMessage("DALVOROMGR_INITIAL_DEVICE");

        //RESPONSE CMD ID and PARAMETERS(only support 1 parameter currently) from DalvoRoMgr.exe
        private const int RESPONSE_CMD_ID_INITIAL_DEVICE = 1;
        private const int RESPONSE_CMD_ID_DEVICE_PRESSURE_INFO = 2;
        private const int RESPONSE_CMD_ID_NAVIGATE = 3;
        private const int RESPONSE_CMD_ID_SAVEASPDF = 4;
        private const int RESPONSE_CMD_ID_ZOOMIN = 5;
        private const int RESPONSE_CMD_ID_ZOOMOUT = 6;
        private const int RESPONSE_CMD_ID_ZOOMRESET = 7;
        private const int RESPONSE_CMD_ID_SHUTDOWN = 8;
        private const int RESPONSE_CMD_ID_GET_SIGNPAD_ID = 9;
        private const int RESPONSE_CMD_ID_UPDATE_SIGN_CANVAS_RECT = 10;
        private const int RESPONSE_CMD_ID_HIDE_WEB_PAGE = 11;
        private const int RESPONSE_CMD_ID_ENABLE_SIGNPAD_MOUSE = 12;
        private const int RESPONSE_CMD_ID_CLEAR_SIGN_CANVAS_OBJ_DATA = 13;
        private const int RESPONSE_CMD_ID_PPLD1000F_DEVICE_CONNECTED = 14;
        private const int RESPONSE_CMD_ID_GET_FP_IMAGE = 15;
        private const int RESPONSE_CMD_ID_GET_FINAL_SIGN_IMAGE_BASE64_DATA = 16;
        private const int RESPONSE_CMD_ID_GET_FINAL_MULTI_SIGN_IMAGE_BASE64_DATA = 17;
        private const int RESPONSE_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA = 18;
        private const int RESPONSE_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA = 19;

        //MMF parameters definition
        private const int MMF_REQUEST_CMD_PARAMETERS_MAX_SIZE = 1024;
        private MemoryMappedFile m_MMF_RequestCmdParameters = null;
        private MemoryMappedViewAccessor m_MMVAccessor_RequestCmdParameters = null;
        private MemoryMappedFile m_MMF_ResponseCmdResults = null;
        private MemoryMappedViewAccessor m_MMVAccessor_ResponseCmdResults = null;

        // Error ID definition
        public const int ERRID_NO_ERROR = 0;
        public const int ERRID_INPUT_PARAMETER = -1;
        public const int ERRID_EXCEPTION = -2;
        public const int ERRID_LD1000_SignPad_Not_Found = -3;
        public const int ERRID_LD1000_FailedToOpenDevice = -4;
        public const int ERRID_LD1000_SignPad_Not_Connected = -5;
        public const int ERRID_LD1000_FailedToSaveAsPDF = -6;
        public const int ERRID_LD1000F_FailedToOpenFPDevice = -7;
        public const int ERRID_LD1000_INVALID_URL = -8;
        public const int ERRID_NO_SIGN_OR_FP_DATA = -9;

        // Sign Canvas information list
        private const int MAX_SIGN_CANVAS_OBJS = 10;
        /// <summary>
        /// Canvas position and size in the sign pad's screen pixel space, after the optional DPI
        /// division in CMDID_UPDATE_SIGN_CANVAS_INFO. Ink is scaled from pad units into this space
        /// and then shifted by nLeft and nTop to become canvas-local.
        /// </summary>
        public struct SignCanvasRect
        {
            public int nLeft;
            public int nTop;
            public int nWidth;
            public int nHeight;
        }

        /// <summary>
        /// One ink sample as unpacked by ProcessSignDataFromDalvoRoMgr: raw pad coordinates, raw
        /// pressure, and a state compared against the TELRARIX_LD1000_PEN* codes (1 down, 2 move, 3
        /// up).
        /// </summary>
        public struct _SignInkData
        {
            public int nX;
            public int nY;
            public int nPressure;
            public int nState;
        }

        /// <summary>
        /// A struct, so reading m_SignCanvasObjList[i] yields a copy; every method that changes an
        /// entry writes it back by index. signDataList is a reference, so Add or Clear through a
        /// copy still changes the stored list. A newly created list has to be written back, though,
        /// or it is lost. The nLast* fields carry the previous point while ink is walked, and
        /// nLastRenderSignDataIndex is where StartRenderSignData resumes.
        /// </summary>
        public struct _SignCanvasObj
        {
            public int nUID;
            public int nPenWidthLevel;
            public int nPenStyle;
            public uint nPenColor;
            public int nLastRawX;
            public int nLastRawY;
            public int nLastPressure;
            public int nLastRenderSignDataIndex;
            public List<_SignInkData> signDataList;
            public SignCanvasRect signCanvasRect;
        }

        /// <summary>
        /// Looked up by nUID with a linear scan in GetIndexInSignCanvasObjList, where the first
        /// match wins. Entries are added only in CMDID_UPDATE_SIGN_CANVAS_INFO. Ink for a UID with
        /// no entry is dropped.
        /// </summary>
        public List<_SignCanvasObj> m_SignCanvasObjList = new List<_SignCanvasObj>(MAX_SIGN_CANVAS_OBJS);
        /// <summary>
        /// Divisor in the pressure-based pen width. It stays 1024 until a
        /// RESPONSE_CMD_ID_DEVICE_PRESSURE_INFO reply overwrites it, and it is also written as
        /// HWPtMaxP into the SVG converter's settings.
        /// </summary>
        private int m_nSignPadMaxPressure = 1024;

        // LD1000 Signature Panel Definition
        private const int LD1000_SCREEN_WIDTH = 1280;
        private const int LD1000_SCREEN_HEIGHT = 800;
        private const int LD1000_PAD_WIDTH = 21692;
        private const int LD1000_PAD_HEIGHT = 13564;

        // Ink data state definition
        private byte TELRARIX_LD1000_PENDOWN = 0x01;
        private byte TELRARIX_LD1000_PENMOVE = 0x02;
        private byte TELRARIX_LD1000_PENUP = 0x03;

        /// <summary>
        /// Values stored under UILangID in the settings file, or derived from the UI culture by
        /// GetUILangId. They pick the tray text in TrayIconInitial, where any other value falls
        /// through to English.
        /// </summary>
        private const int UILangID_CHT = 1;
        private const int UILangID_CHS = 2;
        private const int UILangID_ENG = 3;

        // boolean variable for SignPad answer whether connected or not
        private bool m_bSignPadConnected = false; // for checking LD1000 SDK Service is existed !

        // boolean variable for Whether to dump log file or not ?
        private bool m_bDumpLog = false;

        // Pen width level & pen style definition
        public const int MIN_PEN_WIDTH_LEVEL = 1;
        public const int MAX_PEN_WIDTH_LEVEL = 10;
        public const int MIN_PEN_STYLE = 1;
        public const int MAX_PEN_STYLE = 2;
        public const int PEN_STYLE_WITH_PRESSURE = 1;
        public const int PEN_STYLE_FIX = 2;

        // variable for recording PPWebSignDriver version
        private string m_strPPWebSignDrverVersion = "V1.0.3";

        // path variables for SignaturePanel LD1000's image & signature file
        private string m_strOutputSignCanvasImageFilePath = string.Empty;
        private string m_strSignImageBase64Data = string.Empty;
        private string m_strPDFBase64Data = string.Empty;
        private string m_strOutputSignPDFFilePath = string.Empty;
        /// <summary>
        /// Bounding box of drawn ink in canvas-local pixels. The 9999/-1 values mean empty: the
        /// first point always lowers left and top and raises right and bottom. A right value below
        /// zero is how SaveSignCanvasImage recognises that no ink was recorded.
        /// </summary>
        private MyRect m_rcCropSignImage = new MyRect(9999, 9999, -1, -1);

        // FP image resolution definition
        private int FP_IMAGE_X = 256;
        private int FP_IMAGE_Y = 288;
        private float TARGET_RATIO_OF_FPIMAGEHEIGHT_ON_SIGN_CANVAS_HEIGHT = 0.55f;

        // variable for current fp red image path
        private string m_strFPRedImageFilePath = string.Empty;

        // variable for current fp red image's base64 data
        private string m_strFPFeatureBase64Data = string.Empty;

        // Rectangle object to hold the boundary of current cropped fp image on sign canvas
        private MyRect m_rcCropFPImage = new MyRect(9999, 9999, -1, -1);

        /// <summary>
        /// Records which command asked for the PDF save, so the RESPONSE_CMD_ID_SAVEASPDF handler
        /// knows which result method to call: CMDID_MULTI_SIGN_COMPLETED or
        /// CMDID_GET_SIGN_IMAGE_BASE64_DATA.
        /// </summary>
        private int m_nCMDID_SaveWebPageAsPDFFile = (int)CMDIDList.CMDID_UNKNOWN;
        private string m_strSignSVGImageBase64Data = string.Empty;
        private string m_strSignImageWithDateTimeStringFilePath = string.Empty;
        // ---------------------------------------------------------------------
        public MainWindow()
        {
            // The log switch is read first so that every later WriteLog call, including the
            // constructor's own, follows the setting.
            bool bDumpLog = GetDumpLogState();
            m_bDumpLog = bDumpLog;
            if (bDumpLog == true)
            {
                DebugWriter.DebugOn();
            }
            else
            {
                DebugWriter.DebugOff();
            }

            DebugWriter.WriteLog("MainWindow() enter...");

            InitializeComponent();

            // The count includes this process, so more than one means another copy with the same
            // process name is running. Environment.Exit ends the process at once, and the return
            // after it is never reached.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                DebugWriter.WriteLog("MainWindow(), Application is already running, exit now !!!");
                this.Close();
                Environment.Exit(0);
                return;
            }

            // Register for window closing event
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            // Loaded is needed because the window handle used for message hooking only exists once
            // the window is loaded. Closing shuts down the helper and releases the shared memory.
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);

            DebugWriter.WriteLog("MainWindow() - leave !");
        }
        /// <summary>
        /// Posts the shutdown request without waiting for a reply, then disposes each view accessor
        /// before its memory-mapped file. It finally empties the canvas list together with the ink
        /// lists of all entries.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DebugWriter.WriteLog("MainWindow_Closing() enter...");

            if (m_DalvoRoMgrMainWndHandle != IntPtr.Zero)
            {
                PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_SHUTDOWN, IntPtr.Zero);
            }

            if (m_MMVAccessor_RequestCmdParameters != null)
            {
                m_MMVAccessor_RequestCmdParameters.Dispose();
                m_MMVAccessor_RequestCmdParameters = null;
            }
            if (m_MMF_RequestCmdParameters != null)
            {
                m_MMF_RequestCmdParameters.Dispose();
                m_MMF_RequestCmdParameters = null;
            }

            if (m_MMVAccessor_ResponseCmdResults != null)
            {
                m_MMVAccessor_ResponseCmdResults.Dispose();
                m_MMVAccessor_ResponseCmdResults = null;
            }
            if (m_MMF_ResponseCmdResults != null)
            {
                m_MMF_ResponseCmdResults.Dispose();
                m_MMF_ResponseCmdResults = null;
            }

            ClearSignCanvasObjData();

            DebugWriter.WriteLog("MainWindow_Closing() - leave !");
        }
        /// <summary>
        /// The order matters here. DPI ratios are read before any canvas update can divide by them.
        /// The handle is taken and made message-only, then given to SignObjManager. The hook is
        /// added before the tray is built, because TrayIconInitial may start the web service, whose
        /// requests arrive as posted messages.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DebugWriter.WriteLog("Window_Loaded() enter...");

            DebugWriter.WriteLog("Window_Loaded(), App File Path = " + System.Reflection.Assembly.GetExecutingAssembly().Location.ToString());

            // Get current DPI ratio
            Util.GetDpiSetting(this);

            // Get Window for forcibly shutting down !
            m_MainWndHandle = new WindowInteropHelper(this).Handle;
            // Makes the window message-only so it never appears on screen, while the posted UDM_*
            // and registered messages still reach it.
            SetParent(m_MainWndHandle, new IntPtr(HWND_MESSAGE));

            // Set Windows parent, for message handling on JavaScript !
            SignObjManager.SetWindowHandle(m_MainWndHandle);

            DebugWriter.WriteLog("Window_Loaded(), uiRWM_FORCIBLY_SHUTDOWN  == " + RWM_FORCIBLY_SHUTDOWN.ToString("X"));

            DebugWriter.WriteLog("Window_Loaded(), IsVisible=" + this.IsVisible.ToString());

            // Without this hook, registered and UDM_* messages would reach only WPF's own handling
            // and none of the handlers below.
            HwndSource source = HwndSource.FromHwnd(m_MainWndHandle);
            source.AddHook(WndProc);

            TrayIconInitial();

            DebugWriter.WriteLog("Window_Loaded...done");
        }

        /// <summary>
        /// Central dispatcher. Each recognised message calls one handler and returns 1; anything
        /// else returns zero. All work here runs on the UI thread, so a handler that blocks (the
        /// SVG converter wait, the helper exit wait) delays every later request.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == RWM_FORCIBLY_SHUTDOWN)
            {
                DebugWriter.WriteLog("WndProc(), Rx msg == RWM_FORCIBLY_SHUTDOWN !");

                ni.Visible = false;
                StopService();
                Close();

                DebugWriter.WriteLog("WndProc() - leave, after call this.Close() !");
                return (IntPtr)1;
            }
            else if (msg == RESPONSE_CMD_FROM_DALVOROMGR)
            {
                DebugWriter.WriteLog("WndProc(), Rx RESPONSE_CMD_FROM_DALVOROMGR !");
                ProcessResponseCmdFromDalvoRoMgr(wParam, lParam);

                return (IntPtr)1;
            }
            else if (msg == SIGN_DATA_FROM_DALVOROMGR)
            {
                DebugWriter.WriteLog("WndProc(), Rx SIGN_DATA_FROM_DALVOROMGR !");
                ProcessSignDataFromDalvoRoMgr(wParam, lParam);

                return (IntPtr)1;
            }
            else if (msg == START_RENDER_SIGN_DATA_ON_OBSALIA)
            {
                DebugWriter.WriteLog("WndProc(), Rx START_RENDER_SIGN_DATA_ON_OBSALIA !");
                // For this message, wParam carries only the canvas UID whose newly arrived ink
                // should be folded into the crop bounds.
                int nSignCanvasUID = wParam.ToInt32();
                StartRenderSignData(nSignCanvasUID);

                return (IntPtr)1;
            }
            else if (msg == UDM_REQUEST_FROM_HTTP)
            {
                ProcessRequestFromHttp(wParam, lParam);

                return (IntPtr)1;
            }
            else if (msg == UDM_REQUEST_FROM_HTTP_AND_NEED_TO_REQUEST_DALVOROMGR)
            {
                ProcessRequestFromHttpAndRequestDalvoRoMgr(wParam, lParam);

                return (IntPtr)1;
            }
            else if (msg == UDM_REQUEST_FROM_HTTP_AND_BACK_TO_CONSOLE_WEB_PAGE)
            {
                ProcessRequestFromHttpAndBackToConsoleWebPage(wParam, lParam);

                return (IntPtr)1;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Builds the tray icon and menu from the settings file and starts the web service the file
        /// asks for. The settings file in the roaming application-data folder is created with
        /// defaults when it is missing, so the reads below find values on the first run.
        /// </summary>
        private void TrayIconInitial()
        {
            DebugWriter.WriteLog("TrayIconInitial...");
            #region 設定 ni
            // The icon comes from a relative resource URI inside the application package;
            // GetResourceStream finds it without any file on disk.
            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("Images/ObsaLia.ico", UriKind.Relative)).Stream;
            ni.Icon = new System.Drawing.Icon(iconStream);
            ni.Visible = true;
            #endregion

            startServiceMenuItem.DefaultItem = true;

            // Defaults written on first run: auto-launch on, plain HTTP service on, SSL off, ports
            // 7089 and 7090, logging off. GetDumpLogState only accepts "yes", so the default
            // "false" keeps logging disabled.
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            if (!File.Exists(strIniFilePath))
            {
                IniFile ObsaLia_ini = new IniFile(strIniFilePath);
                ObsaLia_ini.Write("AutoLaunch", "yes", "Settings");
                ObsaLia_ini.Write("StartWebService", "yes", "Settings");
                ObsaLia_ini.Write("StartWebServiceWithSSL", "no", "Settings");
                ObsaLia_ini.Write("HTTP Port", "7089", "Settings");
                ObsaLia_ini.Write("HTTPS Port", "7090", "Settings");
                ObsaLia_ini.Write("DumpLog", "false", "Settings");
            }

            // Tray and menu text by language ID. Any ID other than the two Chinese ones, including
            // unknown numbers, gets the English text through the default label.
            int nUILangId = GetUILangId();
            switch (nUILangId)
            {
                case UILangID_CHT:
                    ni.Text = "蒙恬LD1000 HTTP 網頁簽名驅動程式";
                    startServiceMenuItem.Text = "開啟服務程式";
                    startServiceSSLMenuItem.Text = "開啟服務程式(使用SSL認證)";
                    setAutoLaunchOnStartupMenuItem.Text = "於Windows每次開機時自動啟動";
                    exitMenuItem.Text = "離開服務程式";
                    break;
                case UILangID_CHS:
                    ni.Text = "蒙恬LD1000 HTTP 网页签名驱动程序";
                    startServiceMenuItem.Text = "开启服务程序";
                    startServiceSSLMenuItem.Text = "开启服务程序(使用SSL认证)";
                    setAutoLaunchOnStartupMenuItem.Text = "于Windows每次开机时自动启动";
                    exitMenuItem.Text = "离开服务程序";
                    break;
                case UILangID_ENG:
                default:
                    ni.Text = "SollaNo LD1000 HTTP WebSign Driver";
                    startServiceMenuItem.Text = "Start Service";
                    startServiceSSLMenuItem.Text = "Start Service (SSL)";
                    setAutoLaunchOnStartupMenuItem.Text = "Auto Launch at Startup";
                    exitMenuItem.Text = "Exit Service";
                    break;
            }

            // The check mark mirrors the settings file only. The Run registry value is not read
            // back here.
            setAutoLaunchOnStartupMenuItem.Checked = GetAutoLaunchState();
            startServiceMenuItem.Click += new EventHandler(trayIconMenu_Click);
            startServiceSSLMenuItem.Click += new EventHandler(trayIconMenu_Click);

            // Ports must be loaded before StartService or StartServiceWithSSL builds its base
            // address from them.
            GetHTTPPortsState();

            bool bStartService = false;
            bool bStartServiceWithSSL = false;
            // GetStartServiceState never returns both flags as true, so at most one service kind
            // starts here. A menu item is checked and the choice saved only when its start
            // succeeds.
            GetStartServiceState(ref bStartService, ref bStartServiceWithSSL);

            startServiceMenuItem.Checked = false;
            startServiceSSLMenuItem.Checked = false;
            if (bStartService == true)
            {
                if (StartService() == true)
                {
                    startServiceMenuItem.Checked = true;
                    startServiceSSLMenuItem.Checked = false;
                    UpdateStartServiceState(true, false);
                }
            }
            else if (bStartServiceWithSSL == true)
            {
                if (StartServiceWithSSL() == true)
                {
                    startServiceMenuItem.Checked = false;
                    startServiceSSLMenuItem.Checked = true;
                    UpdateStartServiceState(false, true);
                }
            }

            setAutoLaunchOnStartupMenuItem.Click += new EventHandler(trayIconMenu_Click);
            exitMenuItem.Click += new EventHandler(trayIconMenu_Click);

            // A "-" entry adds a separator line, so the menu reads: two start options, a
            // separator, auto-launch, a separator, exit.
            trayIconMenu.MenuItems.Add(startServiceMenuItem);
            trayIconMenu.MenuItems.Add(startServiceSSLMenuItem);
            trayIconMenu.MenuItems.Add("-");
            trayIconMenu.MenuItems.Add(setAutoLaunchOnStartupMenuItem);
            trayIconMenu.MenuItems.Add("-");
            trayIconMenu.MenuItems.Add(exitMenuItem);

            ni.ContextMenu = trayIconMenu;

            // The right-button case is handled in ni_MouseClick, which opens the context menu on
            // mouse-down.
            ni.MouseDown += new WFC.MouseEventHandler(ni_MouseClick);
            DebugWriter.WriteLog("TrayIconInitial...done");
        }

        /// <summary>
        /// Only "yes", in any letter case, turns logging on. Any other value, including the default
        /// "false", leaves it off.
        /// </summary>
        private bool GetDumpLogState()
        {
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            IniFile ObsaLia_ini = new IniFile(strIniFilePath);
            string strDumpLog = ObsaLia_ini.Read("DumpLog", "Settings");
            if (strDumpLog.Equals("yes", StringComparison.OrdinalIgnoreCase) == true)
                return true;

            return false;
        }

        /// <summary>
        /// A numeric UILangID from the settings file wins. int.Parse throws for a value that is
        /// present but not a number. When the value is empty, the UI culture decides: zh-TW gives
        /// 1, zh-CN gives 2, and anything else gives 3.
        /// </summary>
        private int GetUILangId()
        {
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            IniFile ObsaLia_ini = new IniFile(strIniFilePath);
            string strUILand = ObsaLia_ini.Read("UILangID", "Settings");
            if (string.IsNullOrEmpty(strUILand) == true)
            {
                CultureInfo info = CultureInfo.CurrentUICulture;
                if (info.Name == "zh-TW")
                    return UILangID_CHT;
                else if (info.Name == "zh-CN")
                    return UILangID_CHS;
                else
                    return UILangID_ENG;
            }

            return int.Parse(strUILand);
        }
        /// <summary>
        /// Reads the auto-launch flag the same way: only "yes", in any case, counts as true.
        /// </summary>
        private bool GetAutoLaunchState()
        {
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            IniFile ObsaLia_ini = new IniFile(strIniFilePath);
            string strAutoLaunch = ObsaLia_ini.Read("AutoLaunch", "Settings");
            if (strAutoLaunch.Equals("yes", StringComparison.OrdinalIgnoreCase) == true)
                return true;

            return false;
        }
        /// <summary>
        /// Plain HTTP takes precedence. With both entries set to "yes", bStartService is true and
        /// bStartServiceWithSSL is false, so TrayIconInitial never tries to open both.
        /// </summary>
        private void GetStartServiceState(ref bool bStartService, ref bool bStartServiceWithSSL)
        {
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            IniFile ObsaLia_ini = new IniFile(strIniFilePath);
            string strStartWebService = ObsaLia_ini.Read("StartWebService", "Settings");
            if (strStartWebService.Equals("yes", StringComparison.OrdinalIgnoreCase) == true)
                bStartService = true;
            else
                bStartService = false;

            string strStartWebServiceWithSSL = ObsaLia_ini.Read("StartWebServiceWithSSL", "Settings");
            if (strStartWebServiceWithSSL.Equals("yes", StringComparison.OrdinalIgnoreCase) == true)
            {
                if (bStartService == true)
                    bStartServiceWithSSL = false;
                else
                    bStartServiceWithSSL = true;
            }
            else
                bStartServiceWithSSL = false;
        }
        /// <summary>
        /// Writes both flags every time. The tray handlers pass the current check state of the
        /// other item, so disabling one service leaves the other's saved state unchanged.
        /// </summary>
        private void UpdateStartServiceState(bool bStartService, bool bStartServiceWithSSL)
        {
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            IniFile ObsaLia_ini = new IniFile(strIniFilePath);
            if (bStartService == true)
                ObsaLia_ini.Write("StartWebService", "yes", "Settings");
            else
                ObsaLia_ini.Write("StartWebService", "no", "Settings");

            if (bStartServiceWithSSL == true)
                ObsaLia_ini.Write("StartWebServiceWithSSL", "yes", "Settings");
            else
                ObsaLia_ini.Write("StartWebServiceWithSSL", "no", "Settings");
        }
        /// <summary>
        /// Defaults used when the settings file has no port or one that does not parse.
        /// ushort.TryParse rejects anything outside 0 to 65535, so "70000" keeps 7089.
        /// </summary>
        private ushort g_HttpPort = 7089;
        private ushort g_HttpsPort = 7090;
        private void GetHTTPPortsState()
        {
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            IniFile ObsaLia_ini = new IniFile(strIniFilePath);
            string strHTTPPort = ObsaLia_ini.Read("HTTP Port", "Settings");
            ushort tempPortNumber;
            if (ushort.TryParse(strHTTPPort, out tempPortNumber))
                g_HttpPort = tempPortNumber;

            string strHTTPSPort = ObsaLia_ini.Read("HTTPS Port", "Settings");
            if (ushort.TryParse(strHTTPSPort, out tempPortNumber))
                g_HttpsPort = tempPortNumber;
        }

        /// <summary>
        /// Stores only the settings-file flag. The Run registry value is changed separately by
        /// SetAutoLaunchOnStartup, and the click handler calls both.
        /// </summary>
        private void SetAutoLaunchState(bool bAutoLaunch)
        {
            string strIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strIniFilePath += @"\ObsaLia.ini";
            IniFile ObsaLia_ini = new IniFile(strIniFilePath);
            if (bAutoLaunch == true)
                ObsaLia_ini.Write("AutoLaunch", "yes", "Settings");
            else
                ObsaLia_ini.Write("AutoLaunch", "no", "Settings");
        }

        /// <summary>
        /// Each start item is toggled first and then acted on. Turning one on stops the other if it
        /// is checked, then starts its own host and saves the choice on success. Turning it off
        /// stops the host and saves the new state. Any sender that is not one of the first three
        /// items, which here means exitMenuItem, shuts the application down.
        /// </summary>
        private void trayIconMenu_Click(object Sender, EventArgs e)
        {
            DebugWriter.WriteLog("trayIconMenu_Click()...");
            // Plain HTTP item: the SSL host has to be stopped first because serviceHost holds one
            // host at a time.
            if (Sender == startServiceMenuItem)
            {
                (Sender as WFC.MenuItem).Checked = !(Sender as WFC.MenuItem).Checked;
                if ((Sender as WFC.MenuItem).Checked == true)
                {
                    if (startServiceSSLMenuItem.Checked == true)
                    {
                        if (StopService() == true)
                            startServiceSSLMenuItem.Checked = false;
                    }
                    if (StartService() == true)
                    {
                        startServiceMenuItem.Checked = true;
                        UpdateStartServiceState(true, false);
                    }
                }
                else
                {
                    // When turned off, the SSL flag is saved with its current check state, so the
                    // other service's saved state is not changed.
                    if (StopService() == true)
                    {
                        startServiceMenuItem.Checked = false;
                        UpdateStartServiceState(false, startServiceSSLMenuItem.Checked);
                    }
                }
            }
            else if (Sender == startServiceSSLMenuItem)
            {
                (Sender as WFC.MenuItem).Checked = !(Sender as WFC.MenuItem).Checked;
                // SSL item, mirroring the plain branch: the plain host is stopped before the HTTPS
                // host is created.
                if ((Sender as WFC.MenuItem).Checked == true)
                {
                    if (startServiceMenuItem.Checked == true)
                    {
                        if (StopService() == true)
                            startServiceMenuItem.Checked = false;
                    }
                    if (StartServiceWithSSL() == true)
                    {
                        startServiceSSLMenuItem.Checked = true;
                        UpdateStartServiceState(false, true);
                    }
                }
                else
                {
                    if (StopService() == true)
                    {
                        startServiceSSLMenuItem.Checked = false;
                        UpdateStartServiceState(startServiceMenuItem.Checked, false);
                    }
                }
            }
            else if (Sender == setAutoLaunchOnStartupMenuItem)
            {
                // The check mark flips before being used, so its new value is what goes to both
                // the registry and the settings file.
                WFC.MenuItem menuItem = (Sender as WFC.MenuItem);
                menuItem.Checked = !menuItem.Checked;

                DebugWriter.WriteLog("Click setAutoLaunchOnStartupMenuItem !");
                SetAutoLaunchOnStartup(menuItem.Checked);
                SetAutoLaunchState(menuItem.Checked);
            }
            else
            {
                // Exit path: the icon is hidden before the host stops and the window closes.
                ni.Visible = false;
                StopService();
                Close();
            }

            DebugWriter.WriteLog("trayIconMenu_Click()...done");
        }

        /// <summary>
        /// A NotifyIcon normally opens its ContextMenu on mouse-up. This handler opens it on right
        /// mouse-down by calling the non-public ShowContextMenu method through reflection. If that
        /// method cannot be found, mi is null and the resulting exception is caught and only
        /// logged.
        /// </summary>
        private void ni_MouseClick(object sender, WFC.MouseEventArgs e)
        {
            DebugWriter.WriteLog("ni_MouseClick()...");
            try
            {
                // let mouse right key can be work
                if (e.Button == WFC.MouseButtons.Right)
                {
                    MethodInfo mi = typeof(WFC.NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                    mi.Invoke(ni, null);
                }
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("Eexception : " + ex.Message);
            }
            DebugWriter.WriteLog("ni_MouseClick()...done");
        }

        /// <summary>
        /// Creates the host on localhost at g_HttpPort, adds the endpoint through
        /// InkServiceInitial, and opens it. Opening fails, for example, when the port is in use;
        /// the host is then aborted and false is returned, so callers leave the menu state and
        /// settings unchanged.
        /// </summary>
        private bool StartService()
        {
            DebugWriter.WriteLog("StartService()...");
            bool openSuccess = false;
            try
            {
                serviceHost = new ServiceHost(typeof(InkService), new Uri("http://localhost:" + g_HttpPort.ToString() + "/"));
                InkServiceInitial();
                serviceHost.Open();
                openSuccess = true;
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("Exception : " + ex.Message);
            }
            finally
            {
                // Abort drops the half-built host immediately instead of trying a graceful Close
                // on a host that never opened.
                if (!openSuccess)
                {
                    serviceHost.Abort();
                }
            }

            DebugWriter.WriteLog("openSuccess : " + openSuccess.ToString());
            DebugWriter.WriteLog("StartService()...done");
            return openSuccess;
        }
        private bool StartServiceWithSSL()
        {
            DebugWriter.WriteLog("StartServiceWithSSL()...");
            bool openSuccess = false;
            try
            {
                // Same as StartService but with an https base address on g_HttpsPort, and endpoint
                // security configured by InkServiceInitialWithSSL.
                serviceHost = new ServiceHost(typeof(InkService), new Uri("https://localhost:" + g_HttpsPort.ToString() + "/"));
                InkServiceInitialWithSSL();
                serviceHost.Open();
                openSuccess = true;
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("Exception : " + ex.Message);
            }
            finally
            {
                if (!openSuccess)
                {
                    serviceHost.Abort();
                }
            }

            DebugWriter.WriteLog("openSuccess : " + openSuccess.ToString());
            DebugWriter.WriteLog("StartService()...done");
            return openSuccess;
        }
        /// <summary>
        /// Closes the running host and clears the field. Having no host at all counts as success.
        /// If Close throws, the host is aborted and false is returned.
        /// </summary>
        private bool StopService()
        {
            DebugWriter.WriteLog("StopService()...");
            bool closeSucess = false;
            try
            {
                if (serviceHost != null)
                {
                    serviceHost.Close();
                    serviceHost = null;
                }
                closeSucess = true;
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("Exception : " + ex.Message);
            }
            finally
            {
                if (!closeSucess && serviceHost != null)
                {
                    serviceHost.Abort();
                }
            }
            DebugWriter.WriteLog("closeSuccess : " + closeSucess.ToString());
            DebugWriter.WriteLog("StopService()...done");
            return closeSucess;
        }
        /// <summary>
        /// Adds or removes this application's value under the current user's Run key, which Windows
        /// reads at sign-in. The stored path is not this executable but the launcher next to it.
        /// Deleting passes false for throwOnMissingValue, so removing an absent value raises no
        /// error.
        /// </summary>
        private void SetAutoLaunchOnStartup(bool bAutoReboot)
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            if (bAutoReboot == true)
            {
                string strAppFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                string strAppFilePath2 = string.Empty;
                // Swaps the file name in the assembly path, so that <folder>\ObsaLia.exe becomes
                // <folder>\HttpWSPDrvLauncher.exe. If the path does not contain "ObsaLia.exe",
                // Replace leaves it unchanged.
                strAppFilePath2 = strAppFilePath.Replace("ObsaLia.exe", "HttpWSPDrvLauncher.exe");
                regKey.SetValue("SollaNo LD1000 HTTP Web SignPad Driver", strAppFilePath2);
            }
            else
            {
                regKey.DeleteValue("SollaNo LD1000 HTTP Web SignPad Driver", false);
            }

            regKey.Close();
        }

        /// <summary>
        /// Configures the plain-HTTP endpoint: the relative address PPLD1000WebSignSDK under the
        /// host's base address, with no size limit beyond Int32.MaxValue for incoming messages, so
        /// large base64 payloads fit.
        /// </summary>
        void InkServiceInitial()
        {
            WebHttpBinding binding = new WebHttpBinding();
            binding.MaxReceivedMessageSize = Int32.MaxValue;

            ServiceEndpoint ep = serviceHost.AddServiceEndpoint(typeof(InkService), binding, "PPLD1000WebSignSDK");

            WebHttpBehavior behavior = new WebHttpBehavior();
            // Bare body style means request and response bodies are the raw JSON values, not
            // wrapped in an object named after the operation. HelpEnabled serves the generated
            // help page for the operations.
            behavior.DefaultBodyStyle = WebMessageBodyStyle.Bare;
            behavior.HelpEnabled = true;
            behavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
            behavior.DefaultOutgoingRequestFormat = WebMessageFormat.Json;
            ep.Behaviors.Add(behavior);

            // The CORS behaviour is added after the web HTTP behaviour on the same endpoint.
            ep.Behaviors.Add(new EnableCorsEndpointBehavior());
        }


        /// <summary>
        /// Same endpoint setup as InkServiceInitial, with transport security, so the endpoint
        /// speaks HTTPS. No client credentials are requested.
        /// </summary>
        void InkServiceInitialWithSSL()
        {
            WebHttpBinding binding = new WebHttpBinding();
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.Security.Mode = WebHttpSecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

            ServiceEndpoint ep = serviceHost.AddServiceEndpoint(typeof(InkService), binding, "PPLD1000WebSignSDK");

            WebHttpBehavior behavior = new WebHttpBehavior();
            behavior.DefaultBodyStyle = WebMessageBodyStyle.Bare;
            behavior.HelpEnabled = true;
            behavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
            behavior.DefaultOutgoingRequestFormat = WebMessageFormat.Json;
            ep.Behaviors.Add(behavior);

            ep.Behaviors.Add(new EnableCorsEndpointBehavior());
        }

        /// <summary>
        /// Handles commands that need the helper. Most cases post RWM_REQUEST_CMD_TO_DALVOROMGR
        /// with a REQUEST_CMD_ID_* value, and some first write JSON parameters into the request
        /// map. The answer comes later as RESPONSE_CMD_FROM_DALVOROMGR and is finished in
        /// ProcessResponseCmdFromDalvoRoMgr, so this method only sends requests. The exception is
        /// the CMDID_UNINITIAL fallback, which answers at once.
        /// </summary>
        private void ProcessRequestFromHttpAndRequestDalvoRoMgr(IntPtr wParam, IntPtr lParam)
        {
            m_nLastCommandID = wParam.ToInt32();
            switch (m_nLastCommandID)
            {
                case (int)CMDIDList.CMDID_INITIAL:
                    {
                        bool bNeedToLaunchDalvoRoMgr = true;
                        // An existing helper is re-initialised only when a handle is already known
                        // and a process with that name is running. Otherwise, for example after
                        // RESPONSE_CMD_ID_SHUTDOWN zeroed the handle, a new helper is launched,
                        // and it announces its handle in its init reply.
                        if ((m_DalvoRoMgrMainWndHandle != IntPtr.Zero) && (Process.GetProcessesByName("DalvoRoMgr").Length != 0))
                        {
                            DebugWriter.WriteLog("ProcessRequestFromHttpAndRequestDalvoRoMgr(), b4 call PostMessage(...RWM_DALVOROMGR_INITIAL_DEVICE...)...");
                            PostMessage(m_DalvoRoMgrMainWndHandle, RWM_DALVOROMGR_INITIAL_DEVICE, IntPtr.Zero, IntPtr.Zero);
                            bNeedToLaunchDalvoRoMgr = false;
                        }
                        if (bNeedToLaunchDalvoRoMgr)
                        {
                            DebugWriter.WriteLog("ProcessRequestFromHttpAndRequestDalvoRoMgr(), b4 call LaunchDalvoRoMgrExe()...");
                            LaunchDalvoRoMgrExe();
                        }
                    }
                    break;
                case (int)CMDIDList.CMDID_GET_SIGNPAD_ID:
                    {
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_GET_SIGNPAD_ID, IntPtr.Zero);
                    }
                    break;
                // Sending a new page resets both crop rectangles, so bounds from an earlier page
                // do not widen the next crop. The URL travels as JSON in the request map, written
                // before the post so the data is already there when the message is posted.
                case (int)CMDIDList.CMDID_PUSH_WEBPAGE_TO_SIGNPAD:
                    {
                        ResetCropSignAndFPImageRectInfo();

                        DalvoRoMgr_RequestParameters webSignMgrParams = new DalvoRoMgr_RequestParameters();
                        webSignMgrParams.nCmdID = REQUEST_CMD_ID_NAVIGATE;
                        webSignMgrParams.strParameter1 = SignObjManager.m_strURL;
                        string strParameter = JsonConvert.SerializeObject(webSignMgrParams);
                        MMFWriteRequestCmdParameters(strParameter);
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_NAVIGATE, IntPtr.Zero);
                    }
                    break;
                case (int)CMDIDList.CMDID_UNINITIAL:
                    {
                        // The page is hidden only when the device reported connected; otherwise
                        // the console is answered directly and the helper gets no message. When
                        // the hide request is sent, the reply RESPONSE_CMD_ID_HIDE_WEB_PAGE
                        // triggers the same console call.
                        if ((m_DalvoRoMgrMainWndHandle != IntPtr.Zero) && (m_bSignPadConnected == true))
                            PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_HIDE_WEB_PAGE, IntPtr.Zero);
                        else
                            SignObjManager.Console_UpdateCommandResult_CMDID_UNINITIAL();
                    }
                    break;
                case (int)CMDIDList.CMDID_ENABLE_SIGNPAD_MOUSE:
                    {
                        // The flag travels in lParam as 1 or 0 (Convert.ToInt32 on a bool); no
                        // JSON is used for this request.
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_ENABLE_SIGNPAD_MOUSE, (IntPtr)Convert.ToInt32(SignObjManager.m_bEnableSignPadMouse));
                    }
                    break;
                case (int)CMDIDList.CMDID_UPDATE_SIGN_CANVAS_INFO:
                    {
                        int nSignCanvasUID = SignObjManager.m_currentUpdateSignCanvasInfo.Data.ID;
                        // Pen values are clamped before use: width level into 1 to 10, style into
                        // 1 to 2. The colour is always opaque black (ARGB 0xFF000000).
                        int nPenWidthLevel = Math.Max(MIN_PEN_WIDTH_LEVEL, Math.Min(MAX_PEN_WIDTH_LEVEL, SignObjManager.m_currentUpdateSignCanvasInfo.Data.PenWidthLevel));
                        int nPenStyle = Math.Max(MIN_PEN_STYLE, Math.Min(MAX_PEN_STYLE, SignObjManager.m_currentUpdateSignCanvasInfo.Data.PenStyle));

                        Point leftTopPosition = SignObjManager.m_currentUpdateSignCanvasInfo.Data.LeftTopPosition;
                        int nSignCanvasRectLeft = (int)leftTopPosition.X;
                        int nSignCanvasRectTop = (int)leftTopPosition.Y;
                        int nSignCanvasRectWidth = SignObjManager.m_currentUpdateSignCanvasInfo.Data.Width;
                        int nSignCanvasRectHeight = SignObjManager.m_currentUpdateSignCanvasInfo.Data.Height;

                        // OSVersion reports major 10, minor 0 for Windows 10 and later.
                        var osVersion = Environment.OSVersion;
                        bool bIsWindows10 = (osVersion.Version.Major == 10) && (osVersion.Version.Minor == 0);
                        // The canvas rectangle is divided by the DPI ratios from Util only on a
                        // Windows 10 check, and only when all four values are positive; a canvas
                        // at left 0 or top 0 is left unscaled. Example with dpiXRatio 1.25: left
                        // 250 becomes 200 and width 500 becomes 400; the int cast truncates any
                        // fraction.
                        if ((nSignCanvasRectLeft > 0) && (nSignCanvasRectTop > 0) && (nSignCanvasRectWidth > 0) && (nSignCanvasRectHeight > 0))
                        {
                            if (bIsWindows10)
                            {
                                nSignCanvasRectLeft = (int)(nSignCanvasRectLeft / Util.dpiXRatio);
                                nSignCanvasRectTop = (int)(nSignCanvasRectTop / Util.dpiYRatio);
                                nSignCanvasRectWidth = (int)(nSignCanvasRectWidth / Util.dpiXRatio);
                                nSignCanvasRectHeight = (int)(nSignCanvasRectHeight / Util.dpiYRatio);
                            }
                        }

                        DalvoRoMgr_RequestParameters webSignMgrParams = new DalvoRoMgr_RequestParameters();
                        webSignMgrParams.nCmdID = REQUEST_CMD_ID_UPDATE_SIGN_CANVAS_RECT;
                        webSignMgrParams.nSignCanvasRectLeft = nSignCanvasRectLeft;
                        webSignMgrParams.nSignCanvasRectTop = nSignCanvasRectTop;
                        webSignMgrParams.nSignCanvasRectWidth = nSignCanvasRectWidth;
                        webSignMgrParams.nSignCanvasRectHeight = nSignCanvasRectHeight;
                        webSignMgrParams.nSignCanvasPenWidthLevel = nPenWidthLevel;
                        webSignMgrParams.nSignCanvasPenColor = 0xFF000000;
                        webSignMgrParams.nSignCanvasPenStyle = nPenStyle;
                        // An existing entry keeps its ink list and nLastRenderSignDataIndex and
                        // only gets new pen settings and rectangle. A new entry starts with no ink
                        // list, which ProcessSignDataFromDalvoRoMgr creates on the first point.
                        int nIndex = GetIndexInSignCanvasObjList(nSignCanvasUID);
                        if (nIndex >= 0)
                        {
                            _SignCanvasObj currentSignCanvasObj = m_SignCanvasObjList[nIndex];

                            currentSignCanvasObj.nUID = nSignCanvasUID;
                            currentSignCanvasObj.nPenColor = 0xFF000000;
                            currentSignCanvasObj.nPenWidthLevel = nPenWidthLevel;
                            currentSignCanvasObj.nPenStyle = nPenStyle;
                            currentSignCanvasObj.signCanvasRect.nLeft = nSignCanvasRectLeft;
                            currentSignCanvasObj.signCanvasRect.nTop = nSignCanvasRectTop;
                            currentSignCanvasObj.signCanvasRect.nWidth = nSignCanvasRectWidth;
                            currentSignCanvasObj.signCanvasRect.nHeight = nSignCanvasRectHeight;
                            // Written back by index because _SignCanvasObj is a struct; the
                            // changes above went to a local copy.
                            m_SignCanvasObjList[nIndex] = currentSignCanvasObj;
                        }
                        else
                        {
                            _SignCanvasObj currentSignCanvasObj = new _SignCanvasObj();
                            currentSignCanvasObj.nUID = nSignCanvasUID;
                            currentSignCanvasObj.nPenColor = 0xFF000000;
                            currentSignCanvasObj.nPenWidthLevel = nPenWidthLevel;
                            currentSignCanvasObj.nPenStyle = nPenStyle;
                            currentSignCanvasObj.signCanvasRect.nLeft = nSignCanvasRectLeft;
                            currentSignCanvasObj.signCanvasRect.nTop = nSignCanvasRectTop;
                            currentSignCanvasObj.signCanvasRect.nWidth = nSignCanvasRectWidth;
                            currentSignCanvasObj.signCanvasRect.nHeight = nSignCanvasRectHeight;
                            currentSignCanvasObj.nLastRenderSignDataIndex = 0;
                            m_SignCanvasObjList.Add(currentSignCanvasObj);
                        }

                        string strParameter = JsonConvert.SerializeObject(webSignMgrParams);
                        MMFWriteRequestCmdParameters(strParameter);

                        // The UID goes in lParam so the helper can tie the new rectangle to a
                        // canvas. The reply RESPONSE_CMD_ID_UPDATE_SIGN_CANVAS_RECT only reports
                        // success or failure.
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_UPDATE_SIGN_CANVAS_RECT, (IntPtr)nSignCanvasUID);
                    }
                    break;
                case (int)CMDIDList.CMDID_CLEAR_SIGN_CANVAS_DATA:
                    {
                        // The fingerprint file is removed and its path cleared before the crop
                        // rectangles are reset, so later composites no longer draw the old
                        // fingerprint.
                        if (File.Exists(m_strFPRedImageFilePath))
                        {
                            File.Delete(m_strFPRedImageFilePath);
                            m_strFPRedImageFilePath = string.Empty;
                        }
                        ResetCropSignAndFPImageRectInfo();
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_CLEAR_SIGN_CANVAS_OBJ_DATA, IntPtr.Zero);
                        // Passing true empties only the ink lists and keeps the canvas entries, so
                        // rectangles and pen settings survive a clear. The local clear happens
                        // without waiting for the helper's reply.
                        ClearSignCanvasObjData(true);
                    }
                    break;
                // The output path is the one set by the caller that chained this request:
                // ProcessRequestFromHttp, ProcessRequestFromHttpAndBackToConsoleWebPage or the
                // sign-image case below. The reply is finished in the RESPONSE_CMD_ID_SAVEASPDF
                // handler.
                case (int)CMDIDList.CMDID_SAVE_WEBPAGE_AS_PDF_FILE:
                    {
                        DalvoRoMgr_RequestParameters webSignMgrParams = new DalvoRoMgr_RequestParameters();
                        webSignMgrParams.nCmdID = REQUEST_CMD_ID_SAVEASPDF;
                        webSignMgrParams.strParameter1 = m_strOutputSignPDFFilePath;
                        string strParameter = JsonConvert.SerializeObject(webSignMgrParams);
                        MMFWriteRequestCmdParameters(strParameter);
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_SAVEASPDF, IntPtr.Zero);
                    }
                    break;
                case (int)CMDIDList.CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA:
                    {
                        // Only the date-time flag is sent, as 1 or 0 in lParam. The reply handler
                        // picks the matching temporary PNG name from the same flag.
                        int nEnableDateTimeInfo = SignObjManager.m_bEnableDateTimeInfo == true ? 1 : 0;
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_GET_FINAL_SIGN_IMAGE_BASE64_DATA, (IntPtr)nEnableDateTimeInfo);
                    }
                    break;
                case (int)CMDIDList.CMDID_GET_SIGN_IMAGE_BASE64_DATA:
                    {
                        DalvoRoMgr_RequestParameters webSignMgrParams = new DalvoRoMgr_RequestParameters();
                        webSignMgrParams.nCmdID = REQUEST_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA;
                        // When a PDF of the current page is wanted, the output path goes into the
                        // common application-data folder and into strParameter1. An empty
                        // parameter tells the helper no PDF is needed, and the path field keeps
                        // its earlier value.
                        if (SignObjManager.m_bEnableCurrentWebPageSavedAsPDFBase64Data == true)
                        {
                            m_strOutputSignPDFFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            m_strOutputSignPDFFilePath += @"\pptempsign.pdf";
                            webSignMgrParams.strParameter1 = m_strOutputSignPDFFilePath;
                        }
                        else
                            webSignMgrParams.strParameter1 = string.Empty;
                        // The crop margins come from SignObjManager and are passed through
                        // unchanged in the JSON.
                        webSignMgrParams.nCropImageHorizontalMargin = SignObjManager.m_nCropImageHorizontalMargin;
                        webSignMgrParams.nCropImageVerticalMargin = SignObjManager.m_nCropImageVerticalMargin;
                        string strParameter = JsonConvert.SerializeObject(webSignMgrParams);
                        MMFWriteRequestCmdParameters(strParameter);
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA, IntPtr.Zero);
                    }
                    break;
                case (int)CMDIDList.CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA:
                    {
                        DalvoRoMgr_RequestParameters webSignMgrParams = new DalvoRoMgr_RequestParameters();
                        webSignMgrParams.nCmdID = REQUEST_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA;
                        webSignMgrParams.nCropImageHorizontalMargin = SignObjManager.m_nCropImageHorizontalMargin;
                        webSignMgrParams.nCropImageVerticalMargin = SignObjManager.m_nCropImageVerticalMargin;
                        string strParameter = JsonConvert.SerializeObject(webSignMgrParams);
                        MMFWriteRequestCmdParameters(strParameter);
                        // Unlike the single-image request, this one carries no PDF path; only the
                        // margins go in JSON, and the date-time flag goes in lParam.
                        int nEnableDateTimeInfo = SignObjManager.m_bEnableDateTimeInfo == true ? 1 : 0;
                        PostMessage(m_DalvoRoMgrMainWndHandle, RWM_REQUEST_CMD_TO_DALVOROMGR, (IntPtr)REQUEST_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA, (IntPtr)nEnableDateTimeInfo);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Starts the helper from this executable's folder with the arguments "Initial", this
        /// window's handle in decimal and the log flag as True or False, for example "Initial
        /// 526738 False". The handle tells the helper where to post its replies.
        /// </summary>
        private void LaunchDalvoRoMgrExe()
        {
            DebugWriter.WriteLog("LaunchDalvoRoMgrExe() enter...");

            string strCommand = string.Empty;
            strCommand = string.Format("{0} {1} {2}", "Initial", m_MainWndHandle.ToString(), m_bDumpLog);

            string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // LastIndexOf("\\") + 1 keeps the trailing backslash, so the helper's file name can be
            // appended directly.
            string strDalvoRoMgrPath = location.Substring(0, location.LastIndexOf("\\") + 1) + "DalvoRoMgr.exe";
            Process.Start(strDalvoRoMgrPath, strCommand);
            DebugWriter.WriteLog("LaunchDalvoRoMgrExe(), filepath=" + strDalvoRoMgrPath + ", strCommand=" + strCommand);
            DebugWriter.WriteLog("LaunchDalvoRoMgrExe() - leave !");
        }

        /// <summary>
        /// Unpacks a reply: the high 16 bits of lParam hold the RESPONSE_CMD_ID_* value and the low
        /// 16 bits a signed error code. Example: lParam 0x0009FFFB gives reply 9
        /// (RESPONSE_CMD_ID_GET_SIGNPAD_ID) and error -5, because 0xFFFB cast to short is -5.
        /// wParam carries an extra value for some replies, such as the helper's handle or the
        /// maximum pressure.
        /// </summary>
        private void ProcessResponseCmdFromDalvoRoMgr(IntPtr wParam, IntPtr lParam)
        {
            int nLParam = lParam.ToInt32();
            short sResponseCmdID = (short)(nLParam >> 16);
            short sErrorID = (short)(nLParam & 0x0000FFFF);

            string strLParam = string.Format("sResponseCmdID={0}, sErrorID={1}", sResponseCmdID, sErrorID);
            DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr() enter, " + strLParam);

            switch (sResponseCmdID)
            {
                case RESPONSE_CMD_ID_INITIAL_DEVICE:
                    // The init reply is how the helper's window handle becomes known; every later
                    // request is posted to it.
                    m_DalvoRoMgrMainWndHandle = wParam;
                    // A fresh init wipes all per-session state: the fingerprint file, both crop
                    // rectangles and the whole canvas list, not only the ink. Canvases therefore
                    // have to be registered again after each init.
                    if (File.Exists(m_strFPRedImageFilePath))
                    {
                        File.Delete(m_strFPRedImageFilePath);
                        m_strFPRedImageFilePath = string.Empty;
                    }
                    ResetCropSignAndFPImageRectInfo();
                    ClearSignCanvasObjData();
                    if (sErrorID == 0)
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_INITIAL_DEVICE, m_bSignPadConnected = true");
                        m_bSignPadConnected = true;
                    }
                    else
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_INITIAL_DEVICE, m_bSignPadConnected = false");
                        m_bSignPadConnected = false;
                    }
                    // The console always gets an answer, true or false, so a failed device open is
                    // reported instead of leaving the request waiting.
                    SignObjManager.Console_UpdateCommandResult_CMDID_INITIAL(m_bSignPadConnected);
                    DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_INITIAL_DEVICE, m_bSignPadConnected=" + m_bSignPadConnected.ToString());
                    break;
                case RESPONSE_CMD_ID_DEVICE_PRESSURE_INFO:
                    {
                        // Replaces the default pressure range used in pen-width and SVG
                        // calculations with the device's reported value from wParam.
                        m_nSignPadMaxPressure = wParam.ToInt32();
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_DEVICE_PRESSURE_INFO, m_nSignPadMaxPressure=" + m_nSignPadMaxPressure.ToString());
                    }
                    break;
                case RESPONSE_CMD_ID_PPLD1000F_DEVICE_CONNECTED:
                    {
                        m_bPPLD1000F_DeviceConnected = true;
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_PPLD1000F_DEVICE_CONNECTED, m_bPPLD1000F_DeviceConnected=" + m_bPPLD1000F_DeviceConnected.ToString());
                    }
                    break;
                case RESPONSE_CMD_ID_NAVIGATE:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_NAVIGATE");
                        SignObjManager.Console_UpdateCommandResult_CMDID_PUSH_WEBPAGE_TO_SIGNPAD(sErrorID);
                    }
                    break;
                // Sends the PDF result to whichever command asked for it, recorded in
                // m_nCMDID_SaveWebPageAsPDFFile. On failure the same result method is called with
                // an empty PDF, so the caller still gets its image data.
                case RESPONSE_CMD_ID_SAVEASPDF:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_SAVEASPDF");
                        DebugWriter.WriteLog(string.Format("sErrorID={0}, m_nCMDID_SaveWebPageAsPDFFile={1}, m_strOutputSignPDFFilePath={2}", sErrorID, m_nCMDID_SaveWebPageAsPDFFile, m_strOutputSignPDFFilePath));
                        if (sErrorID == 0)
                        {
                            m_strPDFBase64Data = GetBase64DataFromFilePath(m_strOutputSignPDFFilePath);
                            if (m_nCMDID_SaveWebPageAsPDFFile == (int)CMDIDList.CMDID_MULTI_SIGN_COMPLETED)
                                SignObjManager.SignPad_UpdateCommandResult_CMDID_MULTI_SIGN_COMPLETED(m_strPDFBase64Data);
                            else if (m_nCMDID_SaveWebPageAsPDFFile == (int)CMDIDList.CMDID_GET_SIGN_IMAGE_BASE64_DATA)
                                SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(m_strSignImageBase64Data, m_strPDFBase64Data, m_strSignSVGImageBase64Data, m_strFPFeatureBase64Data);
                        }
                        else
                        {
                            if (m_nCMDID_SaveWebPageAsPDFFile == (int)CMDIDList.CMDID_MULTI_SIGN_COMPLETED)
                                SignObjManager.SignPad_UpdateCommandResult_CMDID_MULTI_SIGN_COMPLETED(string.Empty);
                            else if (m_nCMDID_SaveWebPageAsPDFFile == (int)CMDIDList.CMDID_GET_SIGN_IMAGE_BASE64_DATA)
                                SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(m_strSignImageBase64Data, string.Empty, m_strSignSVGImageBase64Data, m_strFPFeatureBase64Data);
                        }
                        // The PDF file is deleted and the sign strings cleared after every reply,
                        // success or failure, so stale data cannot ride along with the next
                        // request.
                        File.Delete(m_strOutputSignPDFFilePath);
                        m_strSignImageBase64Data = string.Empty;
                        m_strSignSVGImageBase64Data = string.Empty;
                        m_strFPFeatureBase64Data = string.Empty;
                    }
                    break;
                case RESPONSE_CMD_ID_SHUTDOWN:
                    DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_SHUTDOWN");
                    // The response map is released here, so the next MMFReadResponseCmdResults
                    // opens it again, which requires a new helper to have created it.
                    if (m_MMVAccessor_ResponseCmdResults != null)
                    {
                        m_MMVAccessor_ResponseCmdResults.Dispose();
                        m_MMVAccessor_ResponseCmdResults = null;
                    }
                    if (m_MMF_ResponseCmdResults != null)
                    {
                        m_MMF_ResponseCmdResults.Dispose();
                        m_MMF_ResponseCmdResults = null;
                    }
                    // Waits for the helper to leave the process list before the handle is zeroed,
                    // so a CMDID_INITIAL that follows is more likely to launch a fresh helper than
                    // to target the dying one.
                    CheckAndWaitDalvoRoMgrExeIsOutOfMemory();
                    m_DalvoRoMgrMainWndHandle = IntPtr.Zero;
                    m_bSignPadConnected = false;
                    SignObjManager.Console_UpdateCommandResult_SignPadDeviceError();
                    break;
                case RESPONSE_CMD_ID_GET_SIGNPAD_ID:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_GET_SIGNPAD_ID");
                        string strSignPadID = string.Empty;
                        if (sErrorID == 0)
                        {
                            // The pad ID is read from the response map only on success; otherwise
                            // the console receives an empty string.
                            DalvoRoMgr_ResponseResults webSignMgrResults = JsonConvert.DeserializeObject<DalvoRoMgr_ResponseResults>(MMFReadResponseCmdResults());
                            strSignPadID = webSignMgrResults.strResult1;
                        }

                        SignObjManager.Console_UpdateCommandResult_CMDID_GET_SIGNPAD_ID(strSignPadID);
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_GET_SIGNPAD_ID, strSignPadID=" + strSignPadID);
                    }
                    break;
                case RESPONSE_CMD_ID_UPDATE_SIGN_CANVAS_RECT:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_UPDATE_SIGN_CANVAS_RECT");
                        bool bSuccess = false;
                        if (sErrorID == 0)
                            bSuccess = true;
                        SignObjManager.SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO(bSuccess);
                    }
                    break;
                case RESPONSE_CMD_ID_HIDE_WEB_PAGE:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_HIDE_WEB_PAGE");
                        SignObjManager.Console_UpdateCommandResult_CMDID_UNINITIAL();
                    }
                    break;
                case RESPONSE_CMD_ID_ENABLE_SIGNPAD_MOUSE:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_ENABLE_SIGNPAD_MOUSE");
                        bool bSuccess = false;
                        if (sErrorID == 0)
                            bSuccess = true;
                        SignObjManager.SignPad_UpdateCommandResult_CMDID_ENABLE_SIGNPAD_MOUSE(bSuccess);
                    }
                    break;
                case RESPONSE_CMD_ID_CLEAR_SIGN_CANVAS_OBJ_DATA:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_CLEAR_SIGN_CANVAS_OBJ_DATA");
                        SignObjManager.SignPad_UpdateCommandResult_CMDID_CLEAR_SIGN_CANVAS_DATA(sErrorID);
                        // The sign results are cleared after the helper confirms the clear; the
                        // fingerprint path was already dropped when the request was sent.
                        m_strSignImageBase64Data = string.Empty;
                        m_strSignSVGImageBase64Data = string.Empty;
                        m_strFPFeatureBase64Data = string.Empty;
                    }
                    break;
                case RESPONSE_CMD_ID_GET_FP_IMAGE:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_GET_FP_IMAGE");
                        // The composite needs the current canvas info. The check uses the
                        // undivided rectangle from that info, and every value must be positive
                        // together with a zero error code. A canvas at left 0 is skipped here.
                        if (SignObjManager.m_currentUpdateSignCanvasInfo != null)
                        {
                            Point leftTopPosition = SignObjManager.m_currentUpdateSignCanvasInfo.Data.LeftTopPosition;
                            int nSignCanvasRectLeft = (int)leftTopPosition.X;
                            int nSignCanvasRectTop = (int)leftTopPosition.Y;
                            int nSignCanvasRectWidth = SignObjManager.m_currentUpdateSignCanvasInfo.Data.Width;
                            int nSignCanvasRectHeight = SignObjManager.m_currentUpdateSignCanvasInfo.Data.Height;
                            if ((nSignCanvasRectLeft > 0) && (nSignCanvasRectTop > 0) && (nSignCanvasRectWidth > 0) && (nSignCanvasRectHeight > 0) && (sErrorID == 0))
                            {
                                // The previous fingerprint file is removed first, because the
                                // reply carries a new path that replaces the field.
                                if (File.Exists(m_strFPRedImageFilePath))
                                    File.Delete(m_strFPRedImageFilePath);

                                // In this reply, strResult1 is the fingerprint image path and
                                // strResult2 the feature data, whereas the sign-image replies put
                                // the feature in strResult1.
                                DalvoRoMgr_ResponseResults webSignMgrResults = JsonConvert.DeserializeObject<DalvoRoMgr_ResponseResults>(MMFReadResponseCmdResults());
                                m_strFPRedImageFilePath = webSignMgrResults.strResult1;
                                m_strFPFeatureBase64Data = webSignMgrResults.strResult2;

                                // Draws fingerprint and ink into one PNG and sends it to the page;
                                // this also places m_rcCropFPImage, which later crops depend on.
                                ProcessCurrentFPImageAndSignData(m_strFPRedImageFilePath);
                            }
                        }
                    }
                    break;
                case RESPONSE_CMD_ID_GET_FINAL_SIGN_IMAGE_BASE64_DATA:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_GET_FINAL_SIGN_IMAGE_BASE64_DATA");
                        if (sErrorID == 0)
                        {
                            string strOutputSignCanvasImageFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            // The file name depends on the same date-time flag sent with the
                            // request: the date-time version when it is enabled, the plain one
                            // otherwise.
                            if (SignObjManager.m_bEnableDateTimeInfo == true)
                                strOutputSignCanvasImageFilePath += @"\pptempsignwithdt.png";
                            else
                                strOutputSignCanvasImageFilePath += @"\pptempfsi.png";
                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA(GetBase64DataFromFilePath(strOutputSignCanvasImageFilePath));
                        }
                        else
                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA(string.Empty);
                    }
                    break;
                case RESPONSE_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_GET_SIGN_IMAGE_BASE64_DATA");
                        string strOutputSignCanvasImageFilePath = string.Empty;
                        string strPPSVGMgrSVGFilePath = string.Empty;
                        string strOutputSignImageFilePath = string.Empty;
                        if (sErrorID == 0)
                        {
                            strOutputSignCanvasImageFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            // With date-time enabled, two temporary PNGs exist: the date-time
                            // image, which is sent, and the plain image, which is only tracked so
                            // both can be deleted.
                            if (SignObjManager.m_bEnableDateTimeInfo == true)
                            {
                                strOutputSignImageFilePath = strOutputSignCanvasImageFilePath + @"\pptempfsi.png";
                                strOutputSignCanvasImageFilePath += @"\pptempsignwithdt.png";
                            }
                            else
                                strOutputSignCanvasImageFilePath += @"\pptempfsi.png";

                            // All files are read as base64 before the response map is read. A
                            // missing file gives an empty string instead of an exception, so a
                            // partial result is still sent.
                            m_strSignImageBase64Data = GetBase64DataFromFilePath(strOutputSignCanvasImageFilePath);
                            m_strPDFBase64Data = GetBase64DataFromFilePath(m_strOutputSignPDFFilePath);
                            strPPSVGMgrSVGFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            strPPSVGMgrSVGFilePath += @"\pptempsign.svg";
                            m_strSignSVGImageBase64Data = GetBase64DataFromFilePath(strPPSVGMgrSVGFilePath);
                            DalvoRoMgr_ResponseResults webSignMgrResults = JsonConvert.DeserializeObject<DalvoRoMgr_ResponseResults>(MMFReadResponseCmdResults());
                            m_strFPFeatureBase64Data = webSignMgrResults.strResult1;

                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(m_strSignImageBase64Data, m_strPDFBase64Data, m_strSignSVGImageBase64Data, m_strFPFeatureBase64Data);
                        }
                        else
                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(string.Empty, string.Empty, string.Empty, string.Empty);

                        // Each temporary file is deleted only when its path was set, which happens
                        // only on success; the PDF path field is deleted whenever it is non-empty.
                        if (!string.IsNullOrEmpty(strOutputSignCanvasImageFilePath))
                            File.Delete(strOutputSignCanvasImageFilePath);
                        if (!string.IsNullOrEmpty(m_strOutputSignPDFFilePath))
                            File.Delete(m_strOutputSignPDFFilePath);
                        if (!string.IsNullOrEmpty(strPPSVGMgrSVGFilePath))
                            File.Delete(strPPSVGMgrSVGFilePath);
                        if (!string.IsNullOrEmpty(strOutputSignImageFilePath))
                            File.Delete(strOutputSignImageFilePath);
                        m_strSignImageBase64Data = string.Empty;
                        m_strSignSVGImageBase64Data = string.Empty;
                        m_strFPFeatureBase64Data = string.Empty;
                    }
                    break;
                case RESPONSE_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA:
                    {
                        DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr(), Rx RESPONSE_CMD_ID_GET_MULTI_SIGN_IMAGE_BASE64_DATA");
                        string strOutputSignCanvasImageFilePath = string.Empty;
                        string strPPSVGMgrSVGFilePath = string.Empty;
                        string strOutputSignImageFilePath = string.Empty;
                        if (sErrorID == 0)
                        {
                            strOutputSignCanvasImageFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            if (SignObjManager.m_bEnableDateTimeInfo == true)
                            {
                                strOutputSignImageFilePath = strOutputSignCanvasImageFilePath + @"\pptempfsi.png";
                                strOutputSignCanvasImageFilePath += @"\pptempsignwithdt.png";
                            }
                            else
                                strOutputSignCanvasImageFilePath += @"\pptempfsi.png";

                            // Same as the single-image reply but without the PDF: image, SVG and
                            // fingerprint feature are read, sent and their files removed.
                            m_strSignImageBase64Data = GetBase64DataFromFilePath(strOutputSignCanvasImageFilePath);
                            strPPSVGMgrSVGFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            strPPSVGMgrSVGFilePath += @"\pptempsign.svg";
                            m_strSignSVGImageBase64Data = GetBase64DataFromFilePath(strPPSVGMgrSVGFilePath);
                            DalvoRoMgr_ResponseResults webSignMgrResults = JsonConvert.DeserializeObject<DalvoRoMgr_ResponseResults>(MMFReadResponseCmdResults());
                            m_strFPFeatureBase64Data = webSignMgrResults.strResult1;

                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA(m_strSignImageBase64Data, m_strSignSVGImageBase64Data, m_strFPFeatureBase64Data);
                        }
                        else
                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA(string.Empty, string.Empty, string.Empty);

                        if (!string.IsNullOrEmpty(strOutputSignCanvasImageFilePath))
                            File.Delete(strOutputSignCanvasImageFilePath);
                        if (!string.IsNullOrEmpty(strPPSVGMgrSVGFilePath))
                            File.Delete(strPPSVGMgrSVGFilePath);
                        if (!string.IsNullOrEmpty(strOutputSignImageFilePath))
                            File.Delete(strOutputSignImageFilePath);
                        m_strSignImageBase64Data = string.Empty;
                        m_strSignSVGImageBase64Data = string.Empty;
                        m_strFPFeatureBase64Data = string.Empty;
                    }
                    break;
                default:
                    break;
            }

            DebugWriter.WriteLog("ProcessResponseCmdFromDalvoRoMgr() - leave !");
        }

        /// <summary>
        /// Creates the request map and its view on first use and keeps them until shutdown. Each
        /// call overwrites from offset 0: two bytes of length, then the UTF-8 JSON. A shorter
        /// payload leaves older bytes behind it, which a reader using the length prefix ignores.
        /// Example: 120 bytes of JSON fill offsets 2 to 121 and store 120 at offset 0.
        /// </summary>
        private void MMFWriteRequestCmdParameters(string strData)
        {
            if (m_MMF_RequestCmdParameters == null)
                m_MMF_RequestCmdParameters = MemoryMappedFile.CreateNew("DalvoRoMgr_RequestCmdParameters", MMF_REQUEST_CMD_PARAMETERS_MAX_SIZE);
            if (m_MMVAccessor_RequestCmdParameters == null)
                m_MMVAccessor_RequestCmdParameters = m_MMF_RequestCmdParameters.CreateViewAccessor();
            if ((m_MMF_RequestCmdParameters != null) && (m_MMVAccessor_RequestCmdParameters != null))
            {
                byte[] dataBytes = Encoding.UTF8.GetBytes(strData);
                // The cast to UInt16 matches the two-byte prefix; the payload must fit in the map
                // after those two bytes.
                m_MMVAccessor_RequestCmdParameters.Write(0, (UInt16)dataBytes.Length);
                m_MMVAccessor_RequestCmdParameters.WriteArray(2, dataBytes, 0, dataBytes.Length);
            }
        }
        private string MMFReadResponseCmdResults()
        {
            // OpenExisting throws when no map of that name exists, so this must only run after the
            // helper has created it. In the shown code it is reached only from reply handlers.
            if (m_MMF_ResponseCmdResults == null)
                m_MMF_ResponseCmdResults = MemoryMappedFile.OpenExisting("DalvoRoMgr_ResponseCmdResults");
            if (m_MMVAccessor_ResponseCmdResults == null)
                m_MMVAccessor_ResponseCmdResults = m_MMF_ResponseCmdResults.CreateViewAccessor();

            string strData = string.Empty;
            if ((m_MMF_ResponseCmdResults != null) && (m_MMVAccessor_ResponseCmdResults != null))
            {
                // Reads exactly the prefixed number of bytes from offset 2 and decodes them as
                // UTF-8; any bytes after them are ignored.
                ushort dataSize = m_MMVAccessor_ResponseCmdResults.ReadUInt16(0);
                byte[] readBytes = new byte[dataSize];
                m_MMVAccessor_ResponseCmdResults.ReadArray(2, readBytes, 0, readBytes.Length);
                strData = Encoding.UTF8.GetString(readBytes);
            }
            return strData;
        }

        /// <summary>
        /// Returns the position of the first entry with the given UID, or -1. Callers treat -1 as
        /// "canvas not registered" and return without doing anything.
        /// </summary>
        private int GetIndexInSignCanvasObjList(int nUID)
        {
            int nIndex = -1;
            for (int i = 0; i < m_SignCanvasObjList.Count(); i++)
            {
                if (m_SignCanvasObjList[i].nUID == nUID)
                {
                    nIndex = i;
                    break;
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Reads the whole stream from position 0 into one array and encodes it as base64, so it
        /// works for streams that were just written and left at their end. Any exception is logged
        /// and an empty string returned, which callers treat as "no data".
        /// </summary>
        public string ConvertToBase64(Stream stream)
        {
            DebugWriter.WriteLog("ConvertToBase64() enter, stream.Length=" + stream.Length.ToString());
            string strBase64 = string.Empty;
            try
            {
                Byte[] bytes = new Byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(bytes, 0, (int)stream.Length);
                strBase64 = Convert.ToBase64String(bytes);
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("ConvertToBase64(), exception, msg=" + ex.Message);
            }
            if (string.IsNullOrEmpty(strBase64))
                DebugWriter.WriteLog("ConvertToBase64() - leave with empty string !");
            else
                DebugWriter.WriteLog("ConvertToBase64() - leave with strBase64.Length=" + strBase64.Length.ToString());
            return strBase64;
        }

        /// <summary>
        /// Puts both crop rectangles back to the empty sentinel: left and top 9999, right and
        /// bottom -1.
        /// </summary>
        private void ResetCropSignAndFPImageRectInfo()
        {
            m_rcCropSignImage.dblLeft = 9999;
            m_rcCropSignImage.dblTop = 9999;
            m_rcCropSignImage.dblRight = -1;
            m_rcCropSignImage.dblBottom = -1;

            m_rcCropFPImage.dblLeft = 9999;
            m_rcCropFPImage.dblTop = 9999;
            m_rcCropFPImage.dblRight = -1;
            m_rcCropFPImage.dblBottom = -1;
        }

        /// <summary>
        /// Ink lists are cleared through the struct copies, which works because each list is a
        /// shared reference. With bClearSignDataListOnly false, the entries themselves are removed
        /// as well, so canvases must be registered again.
        /// </summary>
        private void ClearSignCanvasObjData(bool bClearSignDataListOnly = false)
        {
            foreach (_SignCanvasObj currentSignCanvasObj in m_SignCanvasObjList)
            {
                if ((currentSignCanvasObj.signDataList != null) && (currentSignCanvasObj.signDataList.Count() > 0))
                    currentSignCanvasObj.signDataList.Clear();
            }

            if (bClearSignDataListOnly == false)
                m_SignCanvasObjList.Clear();
        }

        /// <summary>
        /// Composites the fingerprint image and all ink of the current canvas into a transparent
        /// GDI+ bitmap the size of the canvas, and sends it as base64 PNG. Example for a 400×200
        /// canvas: the fingerprint height is 0.55 × 200 = 110 and its width 110 × 256 / 288 ≈ 97.8,
        /// centred at left ≈ 151.1 and top 45, so m_rcCropFPImage runs to about 247.9 × 154.
        /// </summary>
        private void ProcessCurrentFPImageAndSignData(string strFPRedImageFilePath)
        {
            DebugWriter.WriteLog(string.Format("ProcessCurrentFPImageAndSignData() enter, strFPRedImageFilePath={0}", strFPRedImageFilePath));

            int nSignCanvasUID = SignObjManager.m_currentUpdateSignCanvasInfo.Data.ID;
            int nIndex = GetIndexInSignCanvasObjList(nSignCanvasUID);
            // Nothing is drawn or sent when the current UID has no entry or the stored size is
            // negative; the page then gets no canvas update from this reply.
            if (nIndex < 0)
                return;

            _SignCanvasObj currentSignCanvasObj = m_SignCanvasObjList[nIndex];
            int nSignCanvasRectLeft = currentSignCanvasObj.signCanvasRect.nLeft;
            int nSignCanvasRectTop = currentSignCanvasObj.signCanvasRect.nTop;
            int nSignCanvasRectWidth = currentSignCanvasObj.signCanvasRect.nWidth;
            int nSignCanvasRectHeight = currentSignCanvasObj.signCanvasRect.nHeight;

            int nPenWidthLevel = currentSignCanvasObj.nPenWidthLevel;
            int nPenStyle = currentSignCanvasObj.nPenStyle;

            if ((nSignCanvasRectWidth < 0) || (nSignCanvasRectHeight < 0))
                return;

            // On little-endian Windows, byte 3 of the uint is alpha and byte 0 is blue; 0xFF000000
            // therefore gives opaque black.
            Byte[] aryPenColorBytes = BitConverter.GetBytes(currentSignCanvasObj.nPenColor);

            System.Drawing.Brush fontBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(aryPenColorBytes[3], aryPenColorBytes[2], aryPenColorBytes[1], aryPenColorBytes[0]));
            double dblCurrentPenWidth = 0.0f;

            double nTargetFPImageH = TARGET_RATIO_OF_FPIMAGEHEIGHT_ON_SIGN_CANVAS_HEIGHT * (double)nSignCanvasRectHeight;
            double nTargetFPImageW = nTargetFPImageH * FP_IMAGE_X / FP_IMAGE_Y;
            double nLeft = (nSignCanvasRectWidth - nTargetFPImageW) / 2;
            double nTop = (nSignCanvasRectHeight - nTargetFPImageH) / 2;
            m_rcCropFPImage.dblLeft = nLeft;
            m_rcCropFPImage.dblTop = nTop;
            m_rcCropFPImage.dblRight = nLeft + nTargetFPImageW - 1;
            m_rcCropFPImage.dblBottom = nTop + nTargetFPImageH - 1;
            System.Windows.Rect targetFPRect = new System.Windows.Rect(nLeft, nTop, nTargetFPImageW, nTargetFPImageH);

            // 32-bit ARGB is needed for transparency; the fingerprint and the strokes are drawn
            // over a transparent background.
            using (Bitmap newBmp = new Bitmap(nSignCanvasRectWidth, nSignCanvasRectHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(newBmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    newBmp.MakeTransparent();

                    // The fingerprint is loaded from the file and disposed right after drawing,
                    // which releases the file so it can be deleted later.
                    using (System.Drawing.Image imgFP = System.Drawing.Image.FromFile(strFPRedImageFilePath))
                    {
                        g.DrawImage(imgFP, (float)targetFPRect.Left, (float)targetFPRect.Top, (float)targetFPRect.Width, (float)targetFPRect.Height);
                    }

                    // The nLast* updates below change only the local copy, which is never written
                    // back; they just carry the previous point from one segment to the next.
                    if (currentSignCanvasObj.signDataList != null)
                    {
                        int nTotalSignInkDataCount = currentSignCanvasObj.signDataList.Count();

                        DebugWriter.WriteLog(string.Format("ProcessCurrentFPImageAndSignData(), nTotalSignInkDataCount={0}", nTotalSignInkDataCount));

                        for (int i = 0; i < nTotalSignInkDataCount; i++)
                        {
                            _SignInkData signInkData = currentSignCanvasObj.signDataList[i];
                            if (signInkData.nState == TELRARIX_LD1000_PENDOWN)
                            {
                                currentSignCanvasObj.nLastRawX = signInkData.nX;
                                currentSignCanvasObj.nLastRawY = signInkData.nY;
                                currentSignCanvasObj.nLastPressure = signInkData.nPressure;
                            }
                            else if (signInkData.nState == TELRARIX_LD1000_PENMOVE)
                            {
                                // Fixed style gives level × 2.5 (level 3 gives 7.5 px). Pressure
                                // style gives (previous + current pressure) × 1.5 × level /
                                // maximum pressure; with level 3, pressures 500 and 524 and
                                // maximum 1024 that is 1024 × 1.5 × 3 / 1024 = 4.5 px.
                                if (nPenStyle == PEN_STYLE_FIX)
                                    dblCurrentPenWidth = nPenWidthLevel * 2.5;
                                else
                                    dblCurrentPenWidth = ((currentSignCanvasObj.nLastPressure + signInkData.nPressure) * 1.5 * nPenWidthLevel) / m_nSignPadMaxPressure;

                                // Both ends of the segment are scaled from pad units to screen
                                // pixels and then shifted to canvas-local coordinates. Example:
                                // raw (10846, 6782) gives screen (640, 400); with the canvas at
                                // (500, 300) it becomes (140, 100).
                                double realLastRawX = (double)currentSignCanvasObj.nLastRawX * LD1000_SCREEN_WIDTH / LD1000_PAD_WIDTH;
                                double realLastRawY = (double)currentSignCanvasObj.nLastRawY * LD1000_SCREEN_HEIGHT / LD1000_PAD_HEIGHT;
                                realLastRawX -= nSignCanvasRectLeft;
                                realLastRawY -= nSignCanvasRectTop;

                                double realX = (double)signInkData.nX * LD1000_SCREEN_WIDTH / LD1000_PAD_WIDTH;
                                double realY = (double)signInkData.nY * LD1000_SCREEN_HEIGHT / LD1000_PAD_HEIGHT;
                                realX -= nSignCanvasRectLeft;
                                realY -= nSignCanvasRectTop;

                                // Round caps and joins let consecutive segments blend into a
                                // smooth stroke; the pen is disposed after each segment.
                                System.Drawing.Pen blackPen = new System.Drawing.Pen(fontBrush, (float)dblCurrentPenWidth);
                                blackPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                                blackPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                                blackPen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
                                blackPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                                g.DrawLine(blackPen, new System.Drawing.PointF((float)realLastRawX, (float)realLastRawY), new System.Drawing.PointF((float)realX, (float)realY));
                                blackPen.Dispose();

                                currentSignCanvasObj.nLastRawX = signInkData.nX;
                                currentSignCanvasObj.nLastRawY = signInkData.nY;
                                currentSignCanvasObj.nLastPressure = signInkData.nPressure;
                            }
                        }
                    }
                }
                // The bitmap is saved as PNG into memory and sent without touching the disk.
                using (var stream = new MemoryStream())
                {
                    newBmp.Save(stream, ImageFormat.Png);
                    DebugWriter.WriteLog("ProcessCurrentFPImageAndSignData(), after call bmpImage.Save(stream, png)");
                    string strPNGBase64Data = ConvertToBase64(stream);
                    ResponseSignCanvas(strPNGBase64Data);
                }
            }
            DebugWriter.WriteLog("ProcessCurrentFPImageAndSignData() - leave !");
        }

        private void ResponseSignCanvas(string strPNGBase64Data)
        {
            SignObjManager.SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO(strPNGBase64Data);
        }

        /// <summary>
        /// Draws nothing. It folds the ink that arrived since the last call into m_rcCropSignImage,
        /// the crop bounds used later by SaveSignCanvasImage and the SVG export, and records how
        /// far it got.
        /// </summary>
        private void StartRenderSignData(int nSignCanvasUID)
        {
            DebugWriter.WriteLog(string.Format("StartRenderSignData() enter, nSignCanvasUID={0}", nSignCanvasUID));

            int nIndex = GetIndexInSignCanvasObjList(nSignCanvasUID);
            if (nIndex < 0)
                return;
            _SignCanvasObj currentSignCanvasObj = m_SignCanvasObjList[nIndex];

            int nSignCanvasRectLeft = currentSignCanvasObj.signCanvasRect.nLeft;
            int nSignCanvasRectTop = currentSignCanvasObj.signCanvasRect.nTop;

            int nPenWidthLevel = currentSignCanvasObj.nPenWidthLevel;
            int nPenStyle = currentSignCanvasObj.nPenStyle;

            // A missing ink list counts as zero points. The two log branches below only report
            // whether new points exist.
            int nTotalSignInkDataCount = (currentSignCanvasObj.signDataList != null) ? currentSignCanvasObj.signDataList.Count() : 0;
            int nIndexOfLastRenderedSignData = currentSignCanvasObj.nLastRenderSignDataIndex;
            DebugWriter.WriteLog(string.Format("StartRenderSignData(), nLastRenderSignDataIndex={0}, nTotalSignInkDataCount={1}", nIndexOfLastRenderedSignData, nTotalSignInkDataCount));
            if (nIndexOfLastRenderedSignData == (nTotalSignInkDataCount - 1))
            {
                DebugWriter.WriteLog("StartRenderSignData(), nLastRenderSignDataIndex == nTotalSignInkDataCount - 1");
            }
            else
            {
                DebugWriter.WriteLog("StartRenderSignData(), nLastRenderSignDataIndex < nTotalSignInkDataCount, need to render sign data...");
            }

            if (currentSignCanvasObj.signDataList != null)
            {
                // Resumes at the index saved by the last call, which is the last point already
                // processed. Reprocessing it is harmless: a PENDOWN sets the same start again, and
                // a PENMOVE adds a zero-length segment that cannot widen the bounds.
                for (int i = nIndexOfLastRenderedSignData; i < nTotalSignInkDataCount; i++)
                {
                    _SignInkData signInkData = currentSignCanvasObj.signDataList[i];
                    if (signInkData.nState == TELRARIX_LD1000_PENDOWN)
                    {
                        currentSignCanvasObj.nLastRawX = signInkData.nX;
                        currentSignCanvasObj.nLastRawY = signInkData.nY;
                        currentSignCanvasObj.nLastPressure = signInkData.nPressure;
                    }
                    else if (signInkData.nState == TELRARIX_LD1000_PENMOVE)
                    {
                        // 計算實際真正的座標值 ( = 須轉換 Raw data 且減去景片位移 )
                        double realLastRawX = (double)currentSignCanvasObj.nLastRawX * LD1000_SCREEN_WIDTH / LD1000_PAD_WIDTH;
                        double realLastRawY = (double)currentSignCanvasObj.nLastRawY * LD1000_SCREEN_HEIGHT / LD1000_PAD_HEIGHT;
                        realLastRawX -= nSignCanvasRectLeft;
                        realLastRawY -= nSignCanvasRectTop;

                        // 計算實際真正的座標值 ( = 須轉換 Raw data 且減去景片位移 )
                        double realX = (double)signInkData.nX * LD1000_SCREEN_WIDTH / LD1000_PAD_WIDTH;
                        double realY = (double)signInkData.nY * LD1000_SCREEN_HEIGHT / LD1000_PAD_HEIGHT;
                        realX -= nSignCanvasRectLeft;
                        realY -= nSignCanvasRectTop;

                        // The start point is updated before the bounds check, but the check uses
                        // the realLast* values already computed, so both segment ends are
                        // included.
                        currentSignCanvasObj.nLastRawX = signInkData.nX;
                        currentSignCanvasObj.nLastRawY = signInkData.nY;
                        currentSignCanvasObj.nLastPressure = signInkData.nPressure;

                        // Each segment end can only widen the box. Example: from the empty state,
                        // a first segment from (140, 100) to (150, 90) leaves left 140, right 150,
                        // top 90, bottom 100.
                        if (realLastRawX < m_rcCropSignImage.dblLeft)
                            m_rcCropSignImage.dblLeft = realLastRawX;
                        if (realLastRawX > m_rcCropSignImage.dblRight)
                            m_rcCropSignImage.dblRight = realLastRawX;
                        if (realLastRawY < m_rcCropSignImage.dblTop)
                            m_rcCropSignImage.dblTop = realLastRawY;
                        if (realLastRawY > m_rcCropSignImage.dblBottom)
                            m_rcCropSignImage.dblBottom = realLastRawY;

                        if (realX < m_rcCropSignImage.dblLeft)
                            m_rcCropSignImage.dblLeft = realX;
                        if (realX > m_rcCropSignImage.dblRight)
                            m_rcCropSignImage.dblRight = realX;
                        if (realY < m_rcCropSignImage.dblTop)
                            m_rcCropSignImage.dblTop = realY;
                        if (realY > m_rcCropSignImage.dblBottom)
                            m_rcCropSignImage.dblBottom = realY;
                    }
                }

                // Saves count - 1, or 0 for an empty list, so the next call resumes at the last
                // point. The entry is written back because the struct copy holds the changes.
                currentSignCanvasObj.nLastRenderSignDataIndex = Math.Max(0, nTotalSignInkDataCount - 1);
                m_SignCanvasObjList[nIndex] = currentSignCanvasObj;
                DebugWriter.WriteLog(string.Format("StartRenderSignData(), currentSignCanvasObj.nLastRenderSignDataIndex={0}", currentSignCanvasObj.nLastRenderSignDataIndex));
            }

            DebugWriter.WriteLog("StartRenderSignData() - leave !");
        }
        /// <summary>
        /// Unpacks one ink point. wParam holds X in its low 16 bits and Y above them. lParam holds
        /// pressure in its low 16 bits, and in its high 16 bits the canvas UID (upper byte) and the
        /// state (lower byte). Example: wParam 0x01F40064 gives X 100, Y 500; lParam 0x03020190
        /// gives UID 3, state 2 (move), pressure 400.
        /// </summary>
        private void ProcessSignDataFromDalvoRoMgr(IntPtr wParam, IntPtr lParam)
        {
            int nX = wParam.ToInt32();
            int nY = nX >> 16;
            nX = nX & 0x0000FFFF;

            int nLParam = lParam.ToInt32();
            int nUIDAndState = nLParam >> 16;

            int nSignCanvasUID = nUIDAndState >> 8;
            int nState = nUIDAndState & 0x000000FF;

            int nPressure = nLParam & 0x0000FFFF;

            // Points for a UID with no registered canvas are silently dropped.
            int nIndex = GetIndexInSignCanvasObjList(nSignCanvasUID);
            if (nIndex >= 0)
            {
                _SignCanvasObj currentSignCanvasObj = m_SignCanvasObjList[nIndex];
                if (currentSignCanvasObj.signDataList == null)
                    currentSignCanvasObj.signDataList = new List<_SignInkData>();
                currentSignCanvasObj.signDataList.Add(new _SignInkData { nX = nX, nY = nY, nPressure = nPressure, nState = nState });
                m_SignCanvasObjList[nIndex] = currentSignCanvasObj;
            }
        }

        /// <summary>
        /// Commands answered in this process without contacting the helper, except when a PDF is
        /// wanted: then a save request is posted to this same window and the answer is completed in
        /// the PDF reply.
        /// </summary>
        private void ProcessRequestFromHttp(IntPtr wParam, IntPtr lParam)
        {
            int nCommandID = wParam.ToInt32();
            DebugWriter.WriteLog(string.Format("ProcessRequestFromHttp() enter, nCommandID={0}", nCommandID));

            switch (nCommandID)
            {
                case (int)CMDIDList.CMDID_GET_VERSION:
                    {
                        SignObjManager.Console_UpdateCommandResult_CMDID_GET_VERSION(m_strPPWebSignDrverVersion);
                    }
                    break;
                case (int)CMDIDList.CMDID_GET_SIGN_IMAGE_BASE64_DATA:
                    {
                        DebugWriter.WriteLog("ProcessRequestFromHttp(), Rx CMDID_GET_SIGN_IMAGE_BASE64_DATA...");

                        // Renders and saves the canvas to a fixed temporary PNG in the roaming
                        // application-data folder, crops it with SignObjManager's margins, then
                        // reads it back as base64 and builds the SVG from the same ink.
                        m_strOutputSignCanvasImageFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        m_strOutputSignCanvasImageFilePath += @"\pptempsign.png";
                        bool bRet = SaveSignCanvasImage(m_strOutputSignCanvasImageFilePath, SignObjManager.m_nCropImageHorizontalMargin, SignObjManager.m_nCropImageVerticalMargin);
                        if (bRet)
                        {
                            DebugWriter.WriteLog("ProcessRequestFromHttp(), after call SaveSignCanvasImage(), bRet == true");
                            m_strSignImageBase64Data = GetBase64DataFromFilePath(m_strOutputSignCanvasImageFilePath);
                            m_strSignSVGImageBase64Data = GetSignCanvasSVGImageBase64Data();

                            // With PDF output enabled, the answer is held back. The image and SVG
                            // stay in the fields, the requesting command is recorded, and a PDF
                            // save request is posted to this window; it runs after this handler
                            // returns, and the SAVEASPDF reply sends everything together.
                            if (SignObjManager.m_bEnableCurrentWebPageSavedAsPDFBase64Data == true)
                            {
                                DebugWriter.WriteLog("ProcessRequestFromHttp(), m_bEnableCurrentWebPageSavedAsPDFBase64Data == true");
                                m_strOutputSignPDFFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                                m_strOutputSignPDFFilePath += @"\pptempsign.pdf";
                                m_nCMDID_SaveWebPageAsPDFFile = (int)CMDIDList.CMDID_GET_SIGN_IMAGE_BASE64_DATA;
                                PostMessage(m_MainWndHandle, UDM_REQUEST_FROM_HTTP_AND_NEED_TO_REQUEST_DALVOROMGR, (IntPtr)CMDIDList.CMDID_SAVE_WEBPAGE_AS_PDF_FILE, IntPtr.Zero);
                            }
                            else
                            {
                                // Without PDF, the answer goes out immediately with an empty PDF
                                // and whatever fingerprint feature the last fingerprint reply
                                // left. The PNG is then deleted and the fields cleared.
                                SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(m_strSignImageBase64Data, string.Empty, m_strSignSVGImageBase64Data, m_strFPFeatureBase64Data);
                                File.Delete(m_strOutputSignCanvasImageFilePath);
                                m_strSignImageBase64Data = string.Empty;
                                m_strSignSVGImageBase64Data = string.Empty;
                                m_strFPFeatureBase64Data = string.Empty;
                            }
                        }
                        else
                        {
                            // When rendering failed, for example with an unknown canvas or nothing
                            // drawn, all four results are sent empty.
                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(string.Empty, string.Empty, string.Empty, string.Empty);
                            File.Delete(m_strOutputSignCanvasImageFilePath);
                            m_strSignImageBase64Data = string.Empty;
                            m_strSignSVGImageBase64Data = string.Empty;
                            m_strFPFeatureBase64Data = string.Empty;
                        }
                    }
                    break;
                // Same local render as the single-image case, without any PDF step, so the answer
                // and the cleanup always happen here.
                case (int)CMDIDList.CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA:
                    {
                        m_strOutputSignCanvasImageFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        m_strOutputSignCanvasImageFilePath += @"\pptempsign.png";
                        bool bRet = SaveSignCanvasImage(m_strOutputSignCanvasImageFilePath, SignObjManager.m_nCropImageHorizontalMargin, SignObjManager.m_nCropImageVerticalMargin);
                        if (bRet)
                        {
                            m_strSignImageBase64Data = GetBase64DataFromFilePath(m_strOutputSignCanvasImageFilePath);
                            m_strSignSVGImageBase64Data = GetSignCanvasSVGImageBase64Data();

                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA(m_strSignImageBase64Data, m_strSignSVGImageBase64Data, m_strFPFeatureBase64Data);
                        }
                        else
                            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA(string.Empty, string.Empty, string.Empty);
                        File.Delete(m_strOutputSignCanvasImageFilePath);
                        m_strSignImageBase64Data = string.Empty;
                        m_strSignSVGImageBase64Data = string.Empty;
                        m_strFPFeatureBase64Data = string.Empty;
                    }
                    break;
                // The path comes from SignObjManager; DeleteLocalFile reports the outcome itself.
                case (int)CMDIDList.CMDID_DELETE_LOCAL_FILE:
                    {
                        DeleteLocalFile(SignObjManager.m_strToBeDeletedLocalFilePath);
                    }
                    break;
                case (int)CMDIDList.CMDID_CLEAR_SIGN_CANVAS_DATA:
                    break;
                default:
                    break;
            }

            DebugWriter.WriteLog("ProcessRequestFromHttp() - leave !");
        }
        /// <summary>
        /// Completion commands from the page. Two of them are passed straight to SignObjManager;
        /// multi-sign completion may first need a PDF of the current page.
        /// </summary>
        private void ProcessRequestFromHttpAndBackToConsoleWebPage(IntPtr wParam, IntPtr lParam)
        {
            int nCommandID = wParam.ToInt32();
            DebugWriter.WriteLog("ProcessRequestFromHttp() enter, nCommandID=" + nCommandID.ToString());

            switch (nCommandID)
            {
                case (int)CMDIDList.CMDID_SERVICE_REVIEWS_COMPLETED:
                    {
                        DebugWriter.WriteLog("ProcessRequestFromHttp(), Rx CMDID_SERVICE_REVIEWS_COMPLETED...");
                        SignObjManager.SignPad_UpdateCommandResult_CMDID_SERVICE_REVIEWS_COMPLETED();
                    }
                    break;
                case (int)CMDIDList.CMDID_SIGN_COMPLETED:
                    {
                        DebugWriter.WriteLog("ProcessRequestFromHttp(), Rx CMDID_SIGN_COMPLETED...");
                        SignObjManager.SignPad_UpdateCommandResult_CMDID_SIGN_COMPLETED();
                    }
                    break;
                case (int)CMDIDList.CMDID_MULTI_SIGN_COMPLETED:
                    {
                        DebugWriter.WriteLog("ProcessRequestFromHttp(), Rx CMDID_MULTI_SIGN_COMPLETED...");
                        // With PDF output enabled, the save is chained through the helper by
                        // posting to this window, and the result is sent from the SAVEASPDF reply;
                        // otherwise an empty PDF string is sent at once.
                        if (SignObjManager.m_bEnableCurrentWebPageSavedAsPDFBase64Data == true)
                        {
                            DebugWriter.WriteLog("ProcessRequestFromHttp(), going to save web page as pdf file...");
                            m_strOutputSignPDFFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            m_strOutputSignPDFFilePath += @"\pptempsign.pdf";
                            m_nCMDID_SaveWebPageAsPDFFile = (int)CMDIDList.CMDID_MULTI_SIGN_COMPLETED;
                            PostMessage(m_MainWndHandle, UDM_REQUEST_FROM_HTTP_AND_NEED_TO_REQUEST_DALVOROMGR, (IntPtr)CMDIDList.CMDID_SAVE_WEBPAGE_AS_PDF_FILE, IntPtr.Zero);
                        }
                        else
                            SignObjManager.SignPad_UpdateCommandResult_CMDID_MULTI_SIGN_COMPLETED(string.Empty);
                    }
                    break;
                default:
                    break;
            }

        }

        private string CombineImages(string strLastPNGBase64, string strCurrentPNGBase64)
        {
            string strMergedPNGBase64 = string.Empty;
            if (string.IsNullOrEmpty(strLastPNGBase64))
                strMergedPNGBase64 = strCurrentPNGBase64;
            else
            {
                byte[] lastImageByte = Convert.FromBase64String(strLastPNGBase64);
                byte[] curImageByte = Convert.FromBase64String(strCurrentPNGBase64);

                BitmapImage lastImage = GetImageFromBytes(lastImageByte);
                BitmapImage curImage = GetImageFromBytes(curImageByte);
                System.Windows.Rect lastRectangle = new System.Windows.Rect(0, 0, lastImage.PixelWidth, lastImage.PixelHeight);
                System.Windows.Rect curRectangle = new System.Windows.Rect(0, 0, curImage.PixelWidth, curImage.PixelHeight);

                DrawingVisual drawingVisual = new DrawingVisual();
                RenderOptions.SetBitmapScalingMode(drawingVisual, System.Windows.Media.BitmapScalingMode.HighQuality);
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, curRectangle);
                    dc.DrawImage(lastImage, lastRectangle);
                    dc.DrawImage(curImage, curRectangle);
                }
                lastImage = null;
                curImage = null;

                var bounds = drawingVisual.ContentBounds;
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                rtb.Render(drawingVisual);
                using (MemoryStream stream = new MemoryStream())
                {
                    PngBitmapEncoder pngImage = new PngBitmapEncoder();
                    pngImage.Frames.Add(BitmapFrame.Create(rtb));
                    pngImage.Save(stream);
                    strMergedPNGBase64 = ConvertToBase64(stream);
                }
                rtb = null;
                drawingVisual = null;
            }
            return strMergedPNGBase64;
        }

        /// <summary>
        /// OnLoad makes the image decode fully during EndInit, which is why the stream can be
        /// disposed by the using block as soon as the method returns.
        /// </summary>
        private BitmapImage GetImageFromBytes(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// Renders the current canvas, optionally crops it around the ink and fingerprint, and
        /// writes it as PNG to the given path, returning true only once the file was written. Any
        /// file left at that path from earlier is deleted first, so a failed render cannot leave an
        /// old image to be read back.
        /// </summary>
        private bool SaveSignCanvasImage(string strOutputImageFilePath, int nHorMargin, int nVerMargin)
        {
            string strLog = string.Format("strOutputImageFilePath = {0}, nHorMargin={1}, nVerMargin={2}", strOutputImageFilePath, nHorMargin, nVerMargin);
            DebugWriter.WriteLog("SaveSignCanvasImage() enter, " + strLog);

            if (File.Exists(strOutputImageFilePath))
            {
                File.Delete(strOutputImageFilePath);
            }

            int nVisualWidth = SignObjManager.m_currentUpdateSignCanvasInfo.Data.Width;
            int nVisualHeight = SignObjManager.m_currentUpdateSignCanvasInfo.Data.Height;
            strLog = string.Format("nVisualWidth = {0}, nVisualHeight={1}", nVisualWidth, nVisualHeight);
            DebugWriter.WriteLog("SaveSignCanvasImage(), " + strLog);

            // The size check uses the canvas info from SignObjManager, while the render itself
            // uses the stored canvas entry; zero passes this check.
            if ((nVisualWidth < 0) || (nVisualHeight < 0))
            {
                DebugWriter.WriteLog("SaveSignCanvasImage() - leave false due to (nVisualWidth < 0) || (nVisualHeight < 0) !");
                return false;
            }
            bool bRet = false;
            try
            {
                // Null means the canvas is unknown, its size is negative, nothing was drawn (no
                // fingerprint file and no pen move), or rendering threw.
                RenderTargetBitmap rtb = RenderAllSignAndFPData(nVisualWidth, nVisualHeight);
                if (rtb == null)
                {
                    DebugWriter.WriteLog("SaveSignCanvasImage() - leave false due to (rtb == null) !");
                    return false;
                }

                CroppedBitmap currentCrop = null;

                // When both margins are negative, the whole rendered image is saved with no crop.
                // When only one is negative, it is raised to 5 below, like any margin under 5.
                if ((nHorMargin < 0) && (nVerMargin < 0))
                {
                    DebugWriter.WriteLog("SaveSignCanvasImage(), if ((nHorMargin < 0) && (nVerMargin < 0)), save whole image...");
                }
                else
                {
                    // All four edge values negative means neither ink nor fingerprint placed
                    // anything, so again the whole image is saved.
                    if ((m_rcCropSignImage.dblRight < 0) && (m_rcCropSignImage.dblBottom < 0) && (m_rcCropFPImage.dblRight < 0) && (m_rcCropFPImage.dblBottom < 0))
                    {
                        DebugWriter.WriteLog("SaveSignCanvasImage(), m_rcCropSignImage_m_rcCropFPImage.dblRight_dblBottom < 0, save whole image...");
                    }
                    else
                    {
                        int nLeft = 0, nTop = 0, nRight = 0, nBottom = 0;
                        // With both boxes set, the crop is their union. Example: ink box 50.4,
                        // 30.2 to 200.9, 90.6 and fingerprint box 151.1, 45 to 247.9, 154 give
                        // left 50, top 30, right 247, bottom 154 after truncation.
                        if ((m_rcCropSignImage.dblRight > 0) && (m_rcCropFPImage.dblRight > 0))
                        {
                            DebugWriter.WriteLog("SaveSignCanvasImage(), m_rcCropSignImage.dblRight > 0 && m_rcCropFPImage.dblRight > 0");
                            strLog = string.Format("m_rcCropSignImage.dblLeft = {0}, dblTop={1}, dblRight={2}, dblBottom={3}", m_rcCropSignImage.dblLeft, m_rcCropSignImage.dblTop, m_rcCropSignImage.dblRight, m_rcCropSignImage.dblBottom);
                            DebugWriter.WriteLog("SaveSignCanvasImage(), " + strLog);
                            strLog = string.Format("m_rcCropFPImage.dblLeft = {0}, dblTop={1}, dblRight={2}, dblBottom={3}", m_rcCropFPImage.dblLeft, m_rcCropFPImage.dblTop, m_rcCropFPImage.dblRight, m_rcCropFPImage.dblBottom);
                            DebugWriter.WriteLog("SaveSignCanvasImage(), " + strLog);

                            nLeft = (int)Math.Min(m_rcCropSignImage.dblLeft, m_rcCropFPImage.dblLeft);
                            DebugWriter.WriteLog("SaveSignCanvasImage(), nLeft = " + nLeft.ToString());
                            nTop = (int)Math.Min(m_rcCropSignImage.dblTop, m_rcCropFPImage.dblTop);
                            DebugWriter.WriteLog("SaveSignCanvasImage(), nTop = " + nTop.ToString());
                            nRight = (int)Math.Max(m_rcCropSignImage.dblRight, m_rcCropFPImage.dblRight);
                            DebugWriter.WriteLog("SaveSignCanvasImage(), nRight = " + nRight.ToString());
                            nBottom = (int)Math.Max(m_rcCropSignImage.dblBottom, m_rcCropFPImage.dblBottom);
                            DebugWriter.WriteLog("SaveSignCanvasImage(), nBottom = " + nBottom.ToString());
                        }
                        else if (m_rcCropSignImage.dblRight > 0)
                        {
                            DebugWriter.WriteLog("SaveSignCanvasImage(), m_rcCropSignImage.dblRight > 0");
                            nLeft = (int)m_rcCropSignImage.dblLeft;
                            nTop = (int)m_rcCropSignImage.dblTop;
                            nRight = (int)m_rcCropSignImage.dblRight;
                            nBottom = (int)m_rcCropSignImage.dblBottom;
                        }
                        else
                        {
                            DebugWriter.WriteLog("SaveSignCanvasImage(), else case...");
                            nLeft = (int)m_rcCropFPImage.dblLeft;
                            nTop = (int)m_rcCropFPImage.dblTop;
                            nRight = (int)m_rcCropFPImage.dblRight;
                            nBottom = (int)m_rcCropFPImage.dblBottom;
                        }

                        DebugWriter.WriteLog("SaveSignCanvasImage(), b4 call Math.Max(nHorMargin, 5)");
                        // Margins below 5 pixels are raised to 5, so the crop never hugs the
                        // strokes exactly.
                        int nNewHorMargin = Math.Max(nHorMargin, 5);
                        DebugWriter.WriteLog("SaveSignCanvasImage(), nNewHorMargin = " + nNewHorMargin.ToString());
                        int nNewVerMargin = Math.Max(nVerMargin, 5);
                        DebugWriter.WriteLog("SaveSignCanvasImage(), nNewVerMargin = " + nNewVerMargin.ToString());
                        strLog = string.Format("nNewHorMargin = {0}, nNewVerMargin={1}", nNewHorMargin, nNewVerMargin);
                        DebugWriter.WriteLog("SaveSignCanvasImage(), " + strLog);

                        // Margins are applied and clamped to the bitmap. Continuing the example
                        // with margins 10 and 8 on a 400×200 bitmap: left 40, right 257, top 22,
                        // bottom 162.
                        nLeft = Math.Max(0, nLeft - nNewHorMargin);
                        nRight = Math.Min(nRight + nNewHorMargin, (int)rtb.PixelWidth - 1);
                        nTop = Math.Max(0, nTop - nNewVerMargin);
                        nBottom = Math.Min(nBottom + nNewVerMargin, (int)rtb.PixelHeight - 1);

                        // Edges are inclusive, hence the +1: 257 - 40 + 1 = 218 wide and 162 - 22
                        // + 1 = 141 high.
                        int nWidth = nRight - nLeft + 1;
                        int nHeight = nBottom - nTop + 1;

                        strLog = string.Format("nLeft = {0}, nTop={1}, nWidth={2}, nHeight={3}", nLeft, nTop, nWidth, nHeight);
                        DebugWriter.WriteLog("SaveSignCanvasImage(), " + strLog);

                        System.Windows.Int32Rect rcCropImage = new System.Windows.Int32Rect(nLeft, nTop, nWidth, nHeight);

                        strLog = string.Format("rtb.PixelWidth = {0}, PixelHeight={1}", rtb.PixelWidth, rtb.PixelHeight);
                        DebugWriter.WriteLog("SaveSignCanvasImage(), " + strLog);

                        DebugWriter.WriteLog("SaveSignCanvasImage(), b4 call new CroppedBitmap(rtb, rcCropImage)...");
                        currentCrop = new CroppedBitmap(rtb, rcCropImage);
                        DebugWriter.WriteLog("SaveSignCanvasImage(), after call new CroppedBitmap(rtb, rcCropImage)...");
                    }
                }

                DebugWriter.WriteLog("SaveSignCanvasImage(), b4 call new FileStream(strOutputImageFilePath, FileMode.Create)");
                // FileMode.Create overwrites or creates the file; the encoder takes the cropped
                // frame when one was made, otherwise the full bitmap.
                using (FileStream writeStream = new FileStream(strOutputImageFilePath, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    if (currentCrop != null)
                        encoder.Frames.Add(BitmapFrame.Create(currentCrop));
                    else
                        encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(writeStream);
                    encoder = null;

                    bRet = true;
                }
                // Masking the sign bit keeps tick counts non-negative. The loop waits up to 100
                // ms, checking every millisecond, until the file exists and can be opened for
                // exclusive access. It stops early on the first success and otherwise continues
                // after the timeout; the result stays true either way.
                int nTickCount = Environment.TickCount & Int32.MaxValue;
                DebugWriter.WriteLog("SaveSignCanvasImage(), nTickCount=" + nTickCount.ToString());
                while (((Environment.TickCount & Int32.MaxValue) - nTickCount) < 100)
                {
                    if (File.Exists(strOutputImageFilePath) == true)
                    {
                        DebugWriter.WriteLog("SaveSignCanvasImage(), strOutputImageFilePath existed !");
                        bool bCanBeExecuted = false;
                        try
                        {
                            using (FileStream fs = File.Open(strOutputImageFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                            {
                                DebugWriter.WriteLog("SaveSignCanvasImage(), File.Open(...FileShare.None...) succeeded...");
                                bCanBeExecuted = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugWriter.WriteLog("SaveSignCanvasImage(), File.Open(...FileShare.None...) exception, msg=" + ex.Message);
                        }
                        if (bCanBeExecuted)
                        {
                            DebugWriter.WriteLog("SaveSignCanvasImage(), the output image file can be executed Now !");
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                DebugWriter.WriteLog("SaveSignCanvasImage() - leave false due to exception : strErrMsg=" + strErrMsg);

            }
            return bRet;
        }

        /// <summary>
        /// Draws the current canvas's fingerprint, if its file exists, and all of its ink into a
        /// WPF DrawingVisual, then renders it to a 96-DPI bitmap, where one drawing unit is one
        /// pixel. Coordinates are canvas-local, matching the crop rectangles. The pen-width factors
        /// here are 2 and 1.25, against 2.5 and 1.5 in the GDI+ composite, so the saved image has
        /// thinner strokes than the canvas preview.
        /// </summary>
        private RenderTargetBitmap RenderAllSignAndFPData(int nVisualWidth, int nVisualHeight)
        {
            string strLog = string.Format("nVisualWidth = {0}, nVisualHeight={1}", nVisualWidth, nVisualHeight);
            DebugWriter.WriteLog("RenderAllSignAndFPData(), " + strLog);

            int nSignCanvasUID = SignObjManager.m_currentUpdateSignCanvasInfo.Data.ID;
            int nIndex = GetIndexInSignCanvasObjList(nSignCanvasUID);
            if (nIndex < 0)
            {
                DebugWriter.WriteLog("RenderAllSignAndFPData() - leave null due to (nIndex < 0) !");
                return null;
            }
            DebugWriter.WriteLog("RenderAllSignAndFPData(), nIndex=" + nIndex.ToString());

            _SignCanvasObj currentSignCanvasObj = m_SignCanvasObjList[nIndex];
            int nSignCanvasRectLeft = currentSignCanvasObj.signCanvasRect.nLeft;
            int nSignCanvasRectTop = currentSignCanvasObj.signCanvasRect.nTop;
            int nSignCanvasRectWidth = currentSignCanvasObj.signCanvasRect.nWidth;
            int nSignCanvasRectHeight = currentSignCanvasObj.signCanvasRect.nHeight;

            int nPenWidthLevel = currentSignCanvasObj.nPenWidthLevel;
            int nPenStyle = currentSignCanvasObj.nPenStyle;

            if ((nSignCanvasRectWidth < 0) || (nSignCanvasRectHeight < 0))
            {
                DebugWriter.WriteLog("RenderAllSignAndFPData() - leave null due to (nSignCanvasRectWidth < 0) || (nSignCanvasRectHeight < 0)!");
                return null;
            }

            // Same byte order as in the GDI+ path: byte 3 alpha down to byte 0 blue.
            Byte[] aryPenColorBytes = BitConverter.GetBytes(currentSignCanvasObj.nPenColor);
            System.Windows.Media.Brush fontBrush = new SolidColorBrush(Color.FromArgb(aryPenColorBytes[3], aryPenColorBytes[2], aryPenColorBytes[1], aryPenColorBytes[0]));
            double dblCurrentPenWidth = 0.0f;

            // The fingerprint placement uses the same formula as ProcessCurrentFPImageAndSignData,
            // so the drawn image matches m_rcCropFPImage for the same canvas size.
            double nTargetFPImageH = TARGET_RATIO_OF_FPIMAGEHEIGHT_ON_SIGN_CANVAS_HEIGHT * (double)nSignCanvasRectHeight;
            double nTargetFPImageW = nTargetFPImageH * FP_IMAGE_X / FP_IMAGE_Y;
            double nLeft = (nSignCanvasRectWidth - nTargetFPImageW) / 2;
            double nTop = (nSignCanvasRectHeight - nTargetFPImageH) / 2;
            System.Windows.Rect targetFPRect = new System.Windows.Rect(nLeft, nTop, nTargetFPImageW, nTargetFPImageH);

            // The fingerprint is drawn only while its file exists. Deleting it on clear or init is
            // what removes it from later renders.
            bool bActualRenderOnTargetBitmap = false;
            if (File.Exists(m_strFPRedImageFilePath))
                bActualRenderOnTargetBitmap = true;

            DebugWriter.WriteLog("RenderAllSignAndFPData(), b4 call new DrawingVisual() !");
            RenderTargetBitmap rtb = null;
            bool bIsRendered = false;
            try
            {
                DrawingVisual dv = new DrawingVisual();
                RenderOptions.SetBitmapScalingMode(dv, System.Windows.Media.BitmapScalingMode.HighQuality);
                using (DrawingContext dc = dv.RenderOpen())
                {
                    // A transparent rectangle over the whole canvas gives the drawing the canvas's
                    // extent, so the rendered size covers the canvas and not only the strokes.
                    dc.DrawRectangle(Brushes.Transparent, null, new System.Windows.Rect(0, 0, nSignCanvasRectWidth, nSignCanvasRectHeight));

                    if (bActualRenderOnTargetBitmap)
                    {
                        BitmapImage imgFP = new BitmapImage();
                        imgFP.BeginInit();
                        // OnLoad reads the file completely during EndInit and does not keep it
                        // open, so the fingerprint file can still be deleted afterwards.
                        imgFP.CacheOption = BitmapCacheOption.OnLoad;
                        imgFP.UriSource = new Uri(m_strFPRedImageFilePath);
                        imgFP.EndInit();
                        dc.DrawImage(imgFP, targetFPRect);
                        bIsRendered = true;
                    }

                    // As in the GDI+ path, the nLast* fields change only on the local copy and are
                    // used just to link consecutive points.
                    if (currentSignCanvasObj.signDataList != null)
                    {
                        int nTotalSignInkDataCount = currentSignCanvasObj.signDataList.Count();
                        DebugWriter.WriteLog("RenderAllSignAndFPData(), nTotalSignInkDataCount=" + nTotalSignInkDataCount.ToString());

                        for (int i = 0; i < nTotalSignInkDataCount; i++)
                        {
                            _SignInkData signInkData = currentSignCanvasObj.signDataList[i];
                            if (signInkData.nState == TELRARIX_LD1000_PENDOWN)
                            {
                                currentSignCanvasObj.nLastRawX = signInkData.nX;
                                currentSignCanvasObj.nLastRawY = signInkData.nY;
                                currentSignCanvasObj.nLastPressure = signInkData.nPressure;
                            }
                            else if (signInkData.nState == TELRARIX_LD1000_PENMOVE)
                            {
                                // Fixed style gives level × 2 (level 3 gives 6). Pressure style
                                // gives (previous + current) × 1.25 × level / maximum; with
                                // pressures 500 and 524, level 3 and maximum 1024 that is 3.75.
                                if (nPenStyle == PEN_STYLE_FIX)
                                    dblCurrentPenWidth = nPenWidthLevel * 2;
                                else
                                    dblCurrentPenWidth = ((currentSignCanvasObj.nLastPressure + signInkData.nPressure) * 1.25 * nPenWidthLevel) / m_nSignPadMaxPressure;

                                double realLastRawX = (double)currentSignCanvasObj.nLastRawX * LD1000_SCREEN_WIDTH / LD1000_PAD_WIDTH;
                                double realLastRawY = (double)currentSignCanvasObj.nLastRawY * LD1000_SCREEN_HEIGHT / LD1000_PAD_HEIGHT;
                                realLastRawX -= nSignCanvasRectLeft;
                                realLastRawY -= nSignCanvasRectTop;

                                double realX = (double)signInkData.nX * LD1000_SCREEN_WIDTH / LD1000_PAD_WIDTH;
                                double realY = (double)signInkData.nY * LD1000_SCREEN_HEIGHT / LD1000_PAD_HEIGHT;
                                realX -= nSignCanvasRectLeft;
                                realY -= nSignCanvasRectTop;

                                // A new pen for each segment, because the width changes with
                                // pressure; round caps and joins give smooth joints between
                                // segments.
                                Pen myPen = new Pen(fontBrush, dblCurrentPenWidth);
                                myPen.StartLineCap = PenLineCap.Round;
                                myPen.EndLineCap = PenLineCap.Round;
                                myPen.DashCap = PenLineCap.Round;
                                myPen.LineJoin = PenLineJoin.Round;
                                dc.DrawLine(myPen, new Point(realLastRawX, realLastRawY), new Point(realX, realY));
                                bIsRendered = true;

                                currentSignCanvasObj.nLastRawX = signInkData.nX;
                                currentSignCanvasObj.nLastRawY = signInkData.nY;
                                currentSignCanvasObj.nLastPressure = signInkData.nPressure;
                            }
                        }
                        DebugWriter.WriteLog("RenderAllSignAndFPData(), after for(int i = 0; i < nTotalSignInkDataCount; i++)...");
                    }
                    else
                        DebugWriter.WriteLog("RenderAllSignAndFPData(), currentSignCanvasObj.signDataList == null !!!");
                }
                var bounds = dv.ContentBounds;
                strLog = string.Format("bounds.Width = {0}, bounds.Height={1}", bounds.Width, bounds.Height);
                DebugWriter.WriteLog("RenderAllSignAndFPData(), " + strLog);

                // A bitmap is made only when something was actually drawn; a transparent
                // background alone yields null, so callers report no data instead of an empty
                // image.
                if (bIsRendered)
                {
                    // The bitmap size comes from the content bounds, which include the transparent
                    // canvas rectangle and any stroke caps that reach past it.
                    rtb = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    DebugWriter.WriteLog("RenderAllSignAndFPData(), b4 call rtb.Render(dv)...");
                    rtb.Render(dv);
                    DebugWriter.WriteLog("RenderAllSignAndFPData(), after call rtb.Render(dv)...");
                }
                else
                {
                    DebugWriter.WriteLog("RenderAllSignAndFPData(), bActualRenderOnTargetBitmap == false, none of rendering action happened !!!");
                }
                dv = null;
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                DebugWriter.WriteLog("RenderAllSignAndFPData(), exception with strErrMsg=" + strErrMsg);
            }

            if (rtb == null)
                DebugWriter.WriteLog("RenderAllSignAndFPData() - leave with null rtb !");
            else
                DebugWriter.WriteLog("RenderAllSignAndFPData() - leave with correct rtb...");

            return rtb;
        }
        /// <summary>
        /// Opens the file, converts its full contents to base64 and closes it. A missing or locked
        /// file throws inside the try block and gives an empty string, which callers pass on as "no
        /// data".
        /// </summary>
        private string GetBase64DataFromFilePath(string strInputFilePath)
        {
            DebugWriter.WriteLog("GetBase64DataFromFilePath() enter, strInputFilePath=" + strInputFilePath);
            string strBase64Data = string.Empty;
            try
            {
                using (FileStream fStream = new FileStream(strInputFilePath, FileMode.Open))
                {
                    strBase64Data = ConvertToBase64(fStream);
                }
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("GetBase64DataFromFilePath(), new FileStream(...) exception, msg=" + ex.Message);
            }
            if (string.IsNullOrEmpty(strBase64Data))
                DebugWriter.WriteLog("GetBase64DataFromFilePath() - leave with empty string !");
            else
                DebugWriter.WriteLog("GetBase64DataFromFilePath() - leave with strBase64Data.Length=" + strBase64Data.Length.ToString());
            return strBase64Data;
        }
        /// <summary>
        /// Reports false only when File.Delete throws. Deleting a file that does not exist does not
        /// throw, so that case is reported as true.
        /// </summary>
        private void DeleteLocalFile(string strToBeDeletedLocalFilePath)
        {
            bool bResult = true;
            try
            {
                File.Delete(strToBeDeletedLocalFilePath);
            }
            catch (Exception)
            {
                bResult = false;
            }
            SignObjManager.SignPad_UpdateCommandResult_CMDID_DELETE_LOCAL_FILE(bResult);
        }

        /// <summary>
        /// Builds an SVG by writing every ink point of the current canvas into a settings file for
        /// the converter next to this executable, running it, waiting for the SVG file, and
        /// returning it as base64. An empty string comes back when the canvas is unknown, has a
        /// negative size, has no ink list, or no readable SVG appears.
        /// </summary>
        private string GetSignCanvasSVGImageBase64Data()
        {
            DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data() enter...");
            string strSVGBase64Data = string.Empty;

            int nSignCanvasUID = SignObjManager.m_currentUpdateSignCanvasInfo.Data.ID;
            int nIndex = GetIndexInSignCanvasObjList(nSignCanvasUID);
            if (nIndex < 0)
            {
                DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data() - leave string.Empty due to (nIndex < 0) !");
                return strSVGBase64Data;
            }
            DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), nIndex=" + nIndex.ToString());

            _SignCanvasObj currentSignCanvasObj = m_SignCanvasObjList[nIndex];
            int nSignCanvasRectLeft = currentSignCanvasObj.signCanvasRect.nLeft;
            int nSignCanvasRectTop = currentSignCanvasObj.signCanvasRect.nTop;
            int nSignCanvasRectWidth = currentSignCanvasObj.signCanvasRect.nWidth;
            int nSignCanvasRectHeight = currentSignCanvasObj.signCanvasRect.nHeight;

            int nPenWidthLevel = currentSignCanvasObj.nPenWidthLevel;
            int nPenStyle = currentSignCanvasObj.nPenStyle;

            if ((nSignCanvasRectWidth < 0) || (nSignCanvasRectHeight < 0))
            {
                DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data() - leave string.Empty due to (nSignCanvasRectWidth < 0) || (nSignCanvasRectHeight < 0) !");
                return strSVGBase64Data;
            }

            if (currentSignCanvasObj.signDataList != null)
            {
                int nTotalSignInkDataCount = currentSignCanvasObj.signDataList.Count();
                DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), nTotalSignInkDataCount=" + nTotalSignInkDataCount.ToString());

                string strPPSVGMgrIniFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                strPPSVGMgrIniFilePath += @"\ppsvgmgr.ini";
                DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), strPPSVGMgrIniFilePath=" + strPPSVGMgrIniFilePath);

                string strIniData = string.Empty;
                // StreamWriter with only a path overwrites the file, so each export starts from a
                // fresh file.
                using (StreamWriter writeStream = new StreamWriter(strPPSVGMgrIniFilePath))
                {
                    strIniData = "[Settings]";
                    writeStream.WriteLine(strIniData);

                    // The pen style is written zero-based: style 1 (pressure) becomes 0 and style
                    // 2 (fixed) becomes 1.
                    strIniData = string.Format("PenStyle={0}", (nPenStyle - 1));
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("PenWidth={0}", nPenWidthLevel);
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("PenWidthLevels={0}", MAX_PEN_WIDTH_LEVEL);
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("SVGMaxP={0}", SVG_MAX_PRESSURE);
                    writeStream.WriteLine(strIniData);

                    // The UI area starts 10 pixels above and to the left of the ink's crop corner,
                    // in screen coordinates, never below 0. Example: canvas left 100 plus crop
                    // left 50.7 gives 150 after truncation, minus 10 gives 140.
                    strIniData = string.Format("UIArea_Left={0}", Math.Max(0, (int)(nSignCanvasRectLeft + m_rcCropSignImage.dblLeft) - 10));
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("UIArea_Top={0}", Math.Max(0, (int)(nSignCanvasRectTop + m_rcCropSignImage.dblTop) - 10));
                    writeStream.WriteLine(strIniData);

                    // The UI area spans the full pad screen and the hardware area the full raw pad
                    // range; from the two, pad points can be mapped to screen pixels.
                    strIniData = string.Format("UIArea_Width={0}", LD1000_SCREEN_WIDTH);
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("UIArea_Height={0}", LD1000_SCREEN_HEIGHT);
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("HWArea_Left={0}", 0);
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("HWArea_Top={0}", 0);
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("HWArea_Width={0}", LD1000_PAD_WIDTH);
                    writeStream.WriteLine(strIniData);

                    strIniData = string.Format("HWArea_Height={0}", LD1000_PAD_HEIGHT);
                    writeStream.WriteLine(strIniData);

                    // The converter gets the device's real pressure range and SVGMaxP, both
                    // written as plain numbers.
                    strIniData = string.Format("HWPtMaxP={0}", m_nSignPadMaxPressure);
                    writeStream.WriteLine(strIniData);

                    // The count includes pen-up records, because every sample gets an entry,
                    // numbered from 1.
                    strIniData = string.Format("HWTotalPts={0}", nTotalSignInkDataCount);
                    writeStream.WriteLine(strIniData);

                    int nLastX = 0;
                    int nLastY = 0;
                    int nLastP = 0;
                    for (int i = 0; i < nTotalSignInkDataCount; i++)
                    {
                        _SignInkData signInkData = currentSignCanvasObj.signDataList[i];
                        int nX = signInkData.nX;
                        int nY = signInkData.nY;
                        int nP = signInkData.nPressure;
                        // A pen-up record repeats the previous sample's position and pressure and
                        // sets Up to 1. Example: down (10, 20, 300), move (15, 25, 400), up gives
                        // point 3 written as 15, 25, 400 with HWPtUp3=1.
                        if (signInkData.nState == TELRARIX_LD1000_PENUP)
                        {
                            strIniData = string.Format("HWPtX{0}={1}", i + 1, nLastX);
                            writeStream.WriteLine(strIniData);

                            strIniData = string.Format("HWPtY{0}={1}", i + 1, nLastY);
                            writeStream.WriteLine(strIniData);

                            strIniData = string.Format("HWPtP{0}={1}", i + 1, nLastP);
                            writeStream.WriteLine(strIniData);

                            strIniData = string.Format("HWPtUp{0}=1", i + 1);
                        }
                        else
                        {
                            strIniData = string.Format("HWPtX{0}={1}", i + 1, nX);
                            writeStream.WriteLine(strIniData);

                            strIniData = string.Format("HWPtY{0}={1}", i + 1, nY);
                            writeStream.WriteLine(strIniData);

                            strIniData = string.Format("HWPtP{0}={1}", i + 1, nP);
                            writeStream.WriteLine(strIniData);

                            strIniData = string.Format("HWPtUp{0}=0", i + 1);
                        }

                        writeStream.WriteLine(strIniData);

                        // The previous values are taken from every sample, including a pen-up. A
                        // pen-up right after another pen-up therefore repeats the first one's own
                        // raw values, not the last drawn point.
                        nLastX = nX;
                        nLastY = nY;
                        nLastP = nP;
                    }
                }
            }
            else
            {
                DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data() - leave string.Empty due to (currentSignCanvasObj.signDataList == null) !");
                return strSVGBase64Data;
            }

            string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string strPPSVGMgrExeFilePath = location.Substring(0, location.LastIndexOf("\\") + 1) + "ppsvgmgr.exe";
            DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), strPPSVGMgrExeFilePath=" + strPPSVGMgrExeFilePath);

            string strOutputSVGFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strOutputSVGFilePath += @"\pptempsign.svg";

            // The output path is quoted so that a folder name with spaces stays one argument.
            string strArg = string.Format("\"{0}\"", strOutputSVGFilePath);
            DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), strArg=" + strArg);

            Process processTmp = new Process();
            processTmp.StartInfo.FileName = strPPSVGMgrExeFilePath;
            processTmp.StartInfo.Arguments = strArg;
            processTmp.Start();
            // Blocks the UI thread until the converter exits, so no other posted message is
            // handled meanwhile.
            processTmp.WaitForExit();
            processTmp.Close();
            processTmp.Dispose();

            int nTickCount = Environment.TickCount & Int32.MaxValue;
            DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), nTickCount=" + nTickCount.ToString());
            // After the process has exited, the loop polls for up to 3000 ms until the SVG can be
            // opened exclusively; it is read afterwards whether or not the wait succeeded.
            while (((Environment.TickCount & Int32.MaxValue) - nTickCount) < 3000)
            {
                if (File.Exists(strOutputSVGFilePath) == true)
                {
                    DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), strOutputSVGFilePath existed !");
                    bool bCanBeExecuted = false;
                    try
                    {
                        using (FileStream fs = File.Open(strOutputSVGFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                        {
                            DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), File.Open(...FileShare.None...) succeeded...");
                            bCanBeExecuted = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), File.Open(...FileShare.None...) exception, msg=" + ex.Message);
                    }
                    if (bCanBeExecuted)
                    {
                        DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data(), the output SVG file can be executed Now !");
                        break;
                    }
                }
                Thread.Sleep(1);
            }
            strSVGBase64Data = GetBase64DataFromFilePath(strOutputSVGFilePath);
            if (string.IsNullOrEmpty(strSVGBase64Data))
                DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data() - leave with empty string !");
            else
            {
                // The SVG is deleted only after a non-empty read, so a failed read leaves the file
                // in place.
                File.Delete(strOutputSVGFilePath);
                DebugWriter.WriteLog("GetSignCanvasSVGImageBase64Data() - leave with strSVGBase64Data.Length=" + strSVGBase64Data.Length.ToString());
            }
            return strSVGBase64Data;
        }

        /// <summary>
        /// Polls the process list until no process named DalvoRoMgr remains or 5000 ms pass. The
        /// loop has no sleep and runs on the UI thread, so message handling pauses while it waits.
        /// Both outcomes only log, and the caller goes on in either case.
        /// </summary>
        private void CheckAndWaitDalvoRoMgrExeIsOutOfMemory()
        {
            DebugWriter.WriteLog("CheckAndWaitDalvoRoMgrExeIsOutOfMemory() enter...");
            int nTickCount = Environment.TickCount & Int32.MaxValue;
            DebugWriter.WriteLog("CheckAndWaitDalvoRoMgrExeIsOutOfMemory(), nTickCount=" + nTickCount.ToString());
            bool bOutOfMemory = false;
            while (((Environment.TickCount & Int32.MaxValue) - nTickCount) < 5000)
            {
                if (Process.GetProcessesByName("DalvoRoMgr").Length == 0)
                {
                    bOutOfMemory = true;
                    break;
                }
            }
            if (bOutOfMemory)
            {
                DebugWriter.WriteLog("CheckAndWaitDalvoRoMgrExeIsOutOfMemory() - leave since it is out of memory !");
                return;
            }

            DebugWriter.WriteLog("CheckAndWaitDalvoRoMgrExeIsOutOfMemory() - leave since it is STILL in memory !");
        }

        private string GetBinaryDataFromFilePath(string strInputFilePath)
        {
            DebugWriter.WriteLog("GetBinaryDataFromFilePath() enter, strInputFilePath=" + strInputFilePath);
            string strBinaryData = string.Empty;
            try
            {
                using (System.IO.FileStream fStream = new System.IO.FileStream(strInputFilePath, FileMode.Open))
                {
                    strBinaryData = fStream.ToString();
                }
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("GetBinaryDataFromFilePath(), new FileStream(...) exception, msg=" + ex.Message);
            }
            if (string.IsNullOrEmpty(strBinaryData))
                DebugWriter.WriteLog("GetBinaryDataFromFilePath() - leave with empty string !");
            else
                DebugWriter.WriteLog("GetBinaryDataFromFilePath() - leave with strBinaryData.Length=" + strBinaryData.Length.ToString());
            return strBinaryData;
        }

        /// <summary>
        /// Command IDs carried in wParam of the UDM_* messages. The shown handlers act only on
        /// positive values, so the negative ones fall through each switch to its default case and
        /// do nothing.
        /// </summary>
        public enum CMDIDList : int
        {
            CMDID_UNKNOWN = -9999,
            CMDID_INVALID_URL_PATH = -1,
            CMDID_OUT_OF_COMMAND_RANGE = -2,
            CMDID_INITIAL = 1,
            CMDID_GET_VERSION = 2,
            CMDID_GET_SIGNPAD_ID = 3,
            CMDID_UNINITIAL = 4,
            CMDID_SIGN_COMPLETED = 5,
            CMDID_SERVICE_REVIEWS_COMPLETED = 6,
            CMDID_UPDATE_SIGN_CANVAS_INFO = 7,
            CMDID_PUSH_WEBPAGE_TO_SIGNPAD = 8,
            CMDID_ENABLE_SIGNPAD_MOUSE = 9,
            CMDID_CLEAR_SIGN_CANVAS_DATA = 10,
            CMDID_GET_SIGN_IMAGE_BASE64_DATA = 11,
            CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA = 12,
            CMDID_MULTI_SIGN_COMPLETED = 13,
            CMDID_DELETE_LOCAL_FILE = 14,
            CMDID_SAVE_WEBPAGE_AS_PDF_FILE = 15,
            CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA = 16,
            CMDID_GET_FINAL_MULTI_SIGN_IMAGE_BASE64_DATA = 17,
        }

        public enum PUSH_WEBPAGE_TYPE_LIST : int
        {
            PUSH_WEBPAGE_TYPE_AD = 1,
            PUSH_WEBPAGE_TYPE_SIGN = 2,
            PUSH_WEBPAGE_TYPE_MULTI_SIGN = 3,
            PUSH_WEBPAGE_TYPE_SERVICE_REVIEWS = 4,
        }
    }
}
