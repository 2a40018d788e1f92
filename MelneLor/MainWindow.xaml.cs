/*
 * Runs a hidden, message-only window that hosts a WebSocket server and relays client requests to a
 * signing-device client, then sends results back over the socket. On SourceInitialized it hooks
 * WndProc, registers for device broadcasts and a named window message, starts the server on the
 * configured port, and subscribes to the sign client's events. ServerInitializer builds one
 * session object per connection and points its delegates at the private operation methods, most of
 * which run the device call on the UI thread through Dispatcher.Invoke. workingState keeps signing
 * and rating from overlapping, and it returns to Free when signing ends, the rating window closes,
 * or Abort or UnInitial runs.
 */
using H.NotifyIcon;
using Newtonsoft.Json;
using PdfSign;
using MelneLor.Properties;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace MelneLor
{
	/// <summary>
	/// Tracks which exclusive activity is in progress: StartSign and ClearCurrentFingerprint refuse
	/// during RatingWindow, and ShowRating refuses during PdfViewer.
	/// </summary>
	enum WorkingState
	{
		Free,
		PdfViewer,
		RatingWindow,
	}

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// The message ID that RegisterWindowMessage returns for this name is compared in WndProc,
		/// so any process registering the same string can make this window shut down.
		/// </summary>
		const string CLOSE_MESSAGE = "PPLD1000_Uninstall";
		/// <summary>
		/// Clients must connect to this path on ListenPort to reach MyWSServer.
		/// </summary>
		const string WS_PATH = "/TelraRixDotNet";
		const bool IS_TRIAL_VERSION = false;
		readonly DateTime validateDate = new DateTime(2022, 6, 30);

		private uint closeMsg;
		private HwndSource hwndSource;
		private IntPtr myHandle;
		private IntPtr deviceNotification;
		private readonly PdfSignClient signClient;
		private WebSocketServer wssv;
		/// <summary>
		/// Holds only the most recent connection's session, so sign, fingerprint and rating results
		/// go only to the newest client.
		/// </summary>
		private MyWSServer myWsServer;
		/// <summary>
		/// Both are set by a successful StartSign and read when reporting SignEnd or a device
		/// removal.
		/// </summary>
		private string lastOutputFile;
		private Guid lastSession;
		/// <summary>
		/// Non-null while a rating window is open; ShowRating uses it to refuse a second window.
		/// </summary>
		private RatingWindow ratingWindow;
		private WorkingState workingState = WorkingState.Free;

		#region MainWindow

		public MainWindow()
		{
			InitializeComponent();

			this.SourceInitialized += MainWindow_SourceInitialized;
			this.Closing += MainWindow_Closing;
			signClient = new PdfSignClient();

			WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Created MainWindow, version={((LD1000Control)signClient).PPLD1000_GetVersion()}");
		}

		private void MainWindow_SourceInitialized(object sender, EventArgs e)
		{
			WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"MainWindow_SourceInitialized()...");

			//檢查此行程是否為管理者 (取代 Activation Context)
			if (Globals.IsCurrentAdmin())
			{
				// Appends to the tooltip text defined in XAML, so the title set on the next line
				// includes the admin suffix.
				taskBarIcon.ToolTipText += Properties.Resources.TitleAdmin;   //將系統匣圖示的提示改為包含管理員字眼
			}

			iconMenuHeader.Header = Title = taskBarIcon.ToolTipText;

			WindowInteropHelper wih = new WindowInteropHelper(this);
			// EnsureHandle creates the HWND even though the window is never shown; the message
			// hook and device registration both need it.
			myHandle = wih.EnsureHandle();
			hwndSource = HwndSource.FromHwnd(myHandle);
			if (hwndSource != null)
			{
				hwndSource.AddHook(new HwndSourceHook(WndProc));
				Win32.SetParent(myHandle, (IntPtr)Win32.HWND_MESSAGE);  //把本視窗放到 message-only 狀態（僅接受視窗訊息，不可見）
			}
			// If this returns zero, MainWindow_Closing skips unregistering.
			deviceNotification = Win32.RegisterDeviceBroadcast(myHandle);
			closeMsg = Win32.RegisterWindowMessage(CLOSE_MESSAGE);

			WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Starting server at port {Settings.Default.ListenPort}...");
			// The port is read once here, so a later change to ListenPort does not affect the
			// running server.
			wssv = new WebSocketServer(Settings.Default.ListenPort);
			// With KeepClean false, WebSocketSharp does not periodically drop sessions it
			// considers inactive.
			wssv.KeepClean = false;
			wssv.AddWebSocketService<MyWSServer>(WS_PATH, ServerInitializer);
			wssv.Start();
			if (wssv.IsListening)
			{
				Console.WriteLine($"Listening on port {wssv.Port}, and providing WebSocket services:");
				foreach (string path in wssv.WebSocketServices.Paths)
					Console.WriteLine("- {0}", path);
				WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Server is listenling.");
			}
			else
				WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Server is not listenling.");

			// Subscribed only after the server is started, so device events are forwarded only
			// from this point on.
			signClient.SignEnd += SignClient_SignEnd;
			signClient.FingerprintEvent += SignClient_FingerprintEvent;

			WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"MainWindow_SourceInitialized()... done.");
		}

		/// <summary>
		/// Drops the previous session reference and forces a full collection with finalizers before
		/// building the new session; because myWsServer is overwritten here, earlier connections
		/// stop receiving event callbacks.
		/// </summary>
		private MyWSServer ServerInitializer()   //每次用戶端連接都會呼叫一次
		{
			myWsServer = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();

			myWsServer = new MyWSServer();
			myWsServer.Initial = Initial;
			myWsServer.UnInitial = UnInitial;
			myWsServer.GetSerial = GetSerial;
			myWsServer.GetVersion = GetVersion;
			myWsServer.SetLogoImage = SetLogoImage;
			myWsServer.StartSign = StartSign;
			myWsServer.Abort = Abort;
			myWsServer.ClearCurrentFingerprint = ClearCurrentFingerprint;
			myWsServer.StartRating = ShowRating;

			return myWsServer;
		}

		private void SignClient_SignEnd(object sender, SignEndArgs e)
		{
			// Reports the result together with the output path recorded by the StartSign call that
			// succeeded.
			myWsServer?.SendSignResult(e, lastOutputFile);
			// The state returns to Free whatever the error code, so a new sign or rating request
			// is accepted.
			workingState = WorkingState.Free;
		}

		private void SignClient_FingerprintEvent(object sender, FingerprintEventArgs e)
		{
			myWsServer?.SendFingerprintEvent(e);
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			Console.WriteLine("MainWindow_Closing");
			WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"MainWindow_Closing()...");

			wssv?.Stop();
			// A new delegate over the same target and method compares equal to the one added, so
			// this removes the hook.
			hwndSource?.RemoveHook(new HwndSourceHook(WndProc));
			if (deviceNotification != IntPtr.Zero)
				Win32.UnregisterDeviceNotification(deviceNotification);

			WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"MainWindow_Closing()... done.");
		}

		/// <summary>
		/// Always returns zero and never sets handled, so WPF still processes every message after
		/// this hook sees it.
		/// </summary>
		private IntPtr WndProc(IntPtr hWindow, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == Win32.WM_POWERBROADCAST)
			{
				if (wParam.ToInt32() == Win32.PBT_APMSUSPEND)
					WriteLog(LOG_LEVEL.LL_SUB_FUNC, "PBT_APMSUSPEND, system is suspending.");
				else if (wParam.ToInt32() == Win32.PBT_APMRESUMEAUTOMATIC)
					WriteLog(LOG_LEVEL.LL_SUB_FUNC, "PBT_APMRESUMEAUTOMATIC, system is resuming.");
			}
			else if (msg == Win32.WM_DEVICECHANGE && wParam.ToInt32() == Win32.DBT_DEVICEREMOVECOMPLETE)
			{
				try
				{
					// Reads only the common header first, to check the device type before reading
					// the larger interface structure from the same pointer.
					Win32.DEV_BROADCAST_HDR hdr = (Win32.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(Win32.DEV_BROADCAST_HDR));
					if (hdr.dbch_devicetype == Win32.DbtDeviceType.DBT_DEVTYP_DEVICEINTERFACE)
					{
						Win32.DevBroadcastDeviceinterface detail = (Win32.DevBroadcastDeviceinterface)Marshal.PtrToStructure(lParam, typeof(Win32.DevBroadcastDeviceinterface));   //如果移除的是 Enclose，才作Uninitial
						// Only a removal whose device path contains one of these two ID fragments
						// triggers uninitialization; any other device is ignored.
						if (detail.Name.Contains("VID_2F52&PID_A626") || detail.Name.Contains("VID_17E9&PID_0406"))
						{
							WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"Device removed: {detail.Name}");
							UnInitial();

							//回覆簽署失敗
							SignEndArgs args = new SignEndArgs() { ErrorCode = ErrorCode.PPLD1000_ERR_USB_DEV_REMOVED, SessionId = lastSession };
							// Reports failure for the last started session with no output file,
							// after UnInitial has already reset the state.
							myWsServer?.SendSignResult(args, null);
						}
					}
				}
				catch (Exception ex)
				{
					// Marshalling errors are logged and swallowed so that message processing
					// continues.
					WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "DBT_DEVICEREMOVECOMPLETE error: " + ex);
				}
			}

			// Checked separately from the branches above, then uninitializes the device, saves
			// settings and closes the window in that order.
			if (msg == closeMsg)   //from uninstall.exe
			{
				WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Get uninstall message, will close...");
				UnInitial();
				Settings.Default.Save();
				Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC);
				WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Get uninstall message, will close... done.");
				Close();
			}

			return IntPtr.Zero;
		}
		#endregion

		/// <summary>
		/// Uses param.Logo if that file exists, otherwise "logo file.jpg" under RelativeSearchPath
		/// (or BaseDirectory when that is null), otherwise passes null; e.g. a missing param.Logo
		/// falls back to the file in the application folder.
		/// </summary>
		private ErrorCode Initial(InitParam param)
		{
			// Invoke is synchronous, so this default is returned only if the lambda never assigns
			// retCode.
			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;

			var path = param.Logo;
			if (!File.Exists(path))
			{
				path = AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory;
				path = Path.Combine(path, "logo file.jpg");
			}

			if (!File.Exists(path))
			{
				path = null;
			}

			this.Dispatcher.Invoke(() =>
			{
				retCode = signClient.PPLD1000_Initial(param.DeviceType, path);
			});
			return retCode;
		}

		/// <summary>
		/// Unlike the other operations, this and GetSerial call the device client on the caller's
		/// thread.
		/// </summary>
		private string GetVersion()
		{
			return ((LD1000Control)signClient).PPLD1000_GetVersion();
		}

		private string GetSerial()
		{
			return ((LD1000Control)signClient).PPLD1000_GetSerial();
		}

		private ErrorCode SetLogoImage(string logo)
		{
			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;
			this.Dispatcher.Invoke(() =>
			{
				retCode = signClient.PPLD1000_SetLogoImage(logo);
			});
			return retCode;
		}

		/// <summary>
		/// Refuses only during rating; on success it records the session and output file and enters
		/// PdfViewer, and on failure it clears both. It does not check for PdfViewer, so a second
		/// call still reaches the device client.
		/// </summary>
		private ErrorCode StartSign(SignParam param)
		{
			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;

			if (workingState == WorkingState.RatingWindow)
			{
				return ErrorCode.PPLD1000_ERR_NOT_READY;
			}

			this.Dispatcher.Invoke(() =>
			{
				retCode = signClient.PPLD1000_StartSign(param);
			});
			if (retCode == ErrorCode.PPLD1000_ERR_SUCCESS)
			{
				lastSession = param.SessionId;
				lastOutputFile = param.OutputFile;
				workingState = WorkingState.PdfViewer;
			}
			else
			{
				lastSession = Guid.Empty;
				lastOutputFile = null;
			}

			return retCode;
		}

		/// <summary>
		/// Also called from WndProc when the device is removed or the uninstall message arrives; it
		/// closes any rating window, resets the state and forces a full collection.
		/// </summary>
		private ErrorCode UnInitial()
		{
			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;
			this.Dispatcher.Invoke(() =>
			{
				retCode = ((LD1000Control)signClient).PPLD1000_UnInitial();
				ratingWindow?.ForceClose();
			});
			workingState = WorkingState.Free;

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();

			return retCode;
		}

		private ErrorCode Abort()
		{
			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;
			this.Dispatcher.Invoke(() =>
			{
				retCode = ((LD1000Control)signClient).PPLD1000_Abort();
				ratingWindow?.ForceClose();
			});
			workingState = WorkingState.Free;
			return retCode;
		}

		private ErrorCode ClearCurrentFingerprint()
		{
			if (workingState == WorkingState.RatingWindow)
			{
				return ErrorCode.PPLD1000_ERR_NOT_READY;
			}

			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;
			this.Dispatcher.Invoke(() =>
			{
				retCode = signClient.PPLD1000_ClearCurrentFingerprint();
			});
			return retCode;
		}

		/// <summary>
		/// The return value only tells whether the window opened; the rating itself is sent later
		/// by RatingWindow_Closed.
		/// </summary>
		private ErrorCode ShowRating()
		{
			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;

			if (workingState == WorkingState.PdfViewer)
			{
				return ErrorCode.PPLD1000_ERR_NOT_READY;
			}

			if (ratingWindow != null)
			{
				return ErrorCode.PPLD1000_ERR_NOT_READY;
			}

			this.Dispatcher.Invoke(() =>
			{
				ratingWindow = new RatingWindow();
				ratingWindow.Show();
				// Subscribed after Show; the handler clears ratingWindow, which allows another
				// rating.
				ratingWindow.Closed += RatingWindow_Closed;
				retCode = ErrorCode.PPLD1000_ERR_SUCCESS;
			});

			if (retCode == ErrorCode.PPLD1000_ERR_SUCCESS)
			{
				workingState = WorkingState.RatingWindow;
			}
			return retCode;
		}

		/// <summary>
		/// Sends the rating only if the window reports Success; otherwise it sends
		/// PPLD1000_ERR_SHOW_RATING with a rating of 0.
		/// </summary>
		private void RatingWindow_Closed(object sender, EventArgs e)
		{
			ErrorCode retCode = ErrorCode.PPLD1000_ERR_SHOW_RATING;
			int rating = 0;
			if (ratingWindow != null)
			{
				ratingWindow.Closed -= RatingWindow_Closed;
				if (ratingWindow.Success)
				{
					retCode = ErrorCode.PPLD1000_ERR_SUCCESS; rating = ratingWindow.Rating;
				}
			}

			ratingWindow = null;
			myWsServer?.SendRatingResult(retCode, rating);
			workingState = WorkingState.Free;
		}

		private void OnExitClick(object sender, RoutedEventArgs e)
		{
			WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"OnExitClick()");
			taskBarIcon.Visibility = Visibility.Collapsed;  //立即從 system tray 刪掉 icon
			// Closing raises MainWindow_Closing, which stops the server and releases the hook and
			// device registration.
			this.Close();
		}

		private void OnSettingClick(object sender, RoutedEventArgs e)
		{
			// The tray icon stays hidden while the modal settings dialog blocks, and it is shown
			// again after the dialog closes.
			taskBarIcon.Visibility = Visibility.Collapsed;
			SettingWindow dlg = new SettingWindow();
			dlg.ShowDialog();
			taskBarIcon.Visibility = Visibility.Visible;
		}

		#region log related

		private static void WriteLog(LOG_LEVEL level, string log)
		{
			// Tags every entry from this window with the "Server" source name.
			Logger.WriteLog("Server", level, log);
		}
		#endregion
	}
}
