/*
 * Holds the shared state that links two JSON command channels, a console channel and a sign pad
 * channel, to the window whose handle SetWindowHandle stores. Console_Command and SignPad_Command
 * parse a request, record it as their channel's last command and post a window message that
 * carries the command ID. Other code reports the outcome through the matching UpdateCommandResult
 * method, which writes status codes and Base64 payloads into the static fields.
 * Console_GetCommandResult and SignPad_GetCommandResult are polled to turn the last command's
 * status into a serialized DalvoRoEvent, and they answer PROCESSING until a result has been
 * written. Several sign pad updates also switch the console channel to
 * CMDID_PUSH_WEBPAGE_TO_SIGNPAD with a code from 2 to 5, so the console's next poll reports that
 * the pushed page was left and carries the signature data with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaLia.Class;
using System.Windows;

namespace ObsaLia
{
    /// <summary>
    /// Every member is static, so both channels and all update callers share one copy of this
    /// state. Each status field is written by an UpdateCommandResult method and read by one of the
    /// two poll methods.
    /// </summary>
    class SignObjManager
    {
        /// <summary>
        /// Target of every PostMessage in this class. It stays IntPtr.Zero until SetWindowHandle is
        /// called.
        /// </summary>
        private static IntPtr m_hMainWnd = IntPtr.Zero;
        /// <summary>
        /// Picks the branch that Console_GetCommandResult serializes. Console_Command sets it, and
        /// the sign pad updates for service review, sign completed, multi sign completed and device
        /// error force it to CMDID_PUSH_WEBPAGE_TO_SIGNPAD.
        /// </summary>
        private static Int32 m_nLastConsoleCommandID = (int)MainWindow.CMDIDList.CMDID_UNKNOWN;
        /// <summary>
        /// Picks the branch that SignPad_GetCommandResult serializes. SignPad_Command sets it, and
        /// so do several update methods, so a poll reports that update's command even when no
        /// matching request came first.
        /// </summary>
        public static Int32 m_nLastSignPadCommandID = (int)MainWindow.CMDIDList.CMDID_UNKNOWN;

        /// <summary>
        /// Read by both the CMDID_INITIAL and the CMDID_UNINITIAL poll; the uninitial poll treats 0
        /// as its success.
        /// </summary>
        private static int m_nSignPadConnected = -1;//-1 for Processing, 0 for Failed, 1 for Success
        /// <summary>
        /// Taken from the push request and echoed back as Data in every push poll answer, whatever
        /// the status.
        /// </summary>
        public static int m_nPushWebPageType = 0;
        public static string m_strURL = string.Empty;
        /// <summary>
        /// Beyond the codes listed, the update methods also set 2 (service review done), 3 (sign
        /// done), 4 (multi sign done) and 5 (sign pad device error). The console poll reads each of
        /// these once and then puts the field back to -1.
        /// </summary>
        private static int m_nGetPushWebPageToSignPadResult = -1;//-1 for Processing, 0 for Failed, 1 for Success

        private static int m_nGetVersionResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        /// <summary>
        /// Returned as Data in every version poll, so it is empty while the request is still
        /// processing or has failed.
        /// </summary>
        private static string m_strVersion = string.Empty;

        private static int m_nGetSignPadIDResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        /// <summary>
        /// Returned as Data in every sign pad ID poll, so it is empty while processing or after a
        /// failure.
        /// </summary>
        private static string m_strSignPadID = string.Empty;

        /// <summary>
        /// Public copy of the last enable-mouse request value, left for other code to act on.
        /// </summary>
        public static bool m_bEnableSignPadMouse = false;
        /// <summary>
        /// Score parsed from the service review request and sent to the console as Data2 when the
        /// push status is 2.
        /// </summary>
        private static int m_nServiceReviewScore = 0;
        private static Int32 m_nGetEnableSignPadMouseResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        private static int m_nGetServiceReviewsCompletedResult = -1;//-1 for Processing, 0 for Failed, 1 for Success

        /// <summary>
        /// Holds the request exactly as it was deserialized; the pen width and style clamping in
        /// SignPad_Command is only logged and is not written back into this object.
        /// </summary>
        public static _RxUpdateSignCanvasInfo m_currentUpdateSignCanvasInfo = null;
        /// <summary>
        /// While the value is 2, each poll takes one queued PNG string, and the value stays 2 after
        /// the queue runs dry.
        /// </summary>
        private static int m_nGetUpdateSignCanvasInfoResult = -1;//-1 for Processing, 0 for Failed, 1 for Success, 2 for New Sign Data
        private static Object criticalLock = new Object();

        private static int m_nGetClearSignCanvasDataResult = -1;//-1 for Processing, 0 for Failed, 1 for Success


        /// <summary>
        /// The options from here to m_bEnableDateTimeInfo are copied out of sign pad requests and
        /// are public so other code can read them when it builds the image. The margins stay -1
        /// until a request sets them.
        /// </summary>
        public static bool m_bEnableCurrentWebPageSavedAsPDFBase64Data = false;
        public static Int32 m_nCropImageHorizontalMargin = -1;
        public static Int32 m_nCropImageVerticalMargin = -1;
        public static bool m_bEnableDateTimeInfo = false;

        private static int m_nGetFinalSignImageBase64DataResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        /// <summary>
        /// Holds the last final image that was reported. It is cleared only when an empty image is
        /// reported.
        /// </summary>
        private static string m_strFinalSignImageBase64Data = string.Empty;

        /// <summary>
        /// Status for the single sign image request; the four strings below it hold the payload
        /// from the matching update.
        /// </summary>
        private static int m_nGetSignImageBase64DataResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        private static string m_strSignImageBase64Data = string.Empty;
        /// <summary>
        /// Shared by the single sign image poll, the console sign completed exit (code 3) and the
        /// multi sign completed exit (code 4), which also writes it.
        /// </summary>
        private static string m_strPDFBase64Data = string.Empty;
        private static string m_strSignSVGImageBase64Data = string.Empty;
        private static string m_strSignFPFeatureBase64Data = string.Empty;


        private static int m_nGetSignCompletedResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        /// <summary>
        /// These two flags come from the CMDID_SIGN_COMPLETED request; they decide whether the
        /// console exit with code 3 returns the image strings and the PDF or returns empty strings.
        /// The PDF flag is also set by CMDID_MULTI_SIGN_COMPLETED.
        /// </summary>
        private static bool m_bReturnSignImageBase64Data = false;
        private static bool m_bReturnPDFBase64Data = false;


        //To check if caller need new sign data
        private static Queue<string> m_queueList = new Queue<string>();

        //Multi Sign
        private const Int32 SAVE_MULTI_SIGN_IMAGE_ID_MIN = 1;
        /// <summary>
        /// Valid multi sign IDs run from 1 to 3 and map to list slots 0 to 2 through ID - 1. For
        /// example, ID 2 reads and writes index 1.
        /// </summary>
        private const Int32 SAVE_MULTI_SIGN_IMAGE_ID_MAX = 3;
        /// <summary>
        /// 0 means no valid slot is selected; it is set when an out-of-range ID is rejected.
        /// </summary>
        private static int m_nSaveMultiSignImageID = 0;
        /// <summary>
        /// The four per-slot lists have exactly three entries, made when the class loads, and they
        /// are only assigned by index and never resized. The string entries start as empty strings
        /// rather than null.
        /// </summary>
        private static List<string> m_strMultiSignImageBase64DataList = new List<string>(3) { string.Empty, string.Empty, string.Empty };
        /// <summary>
        /// Per-slot flags from CMDID_MULTI_SIGN_COMPLETED. They decide whether the console exit
        /// with code 4 returns that slot's PNG, SVG and FP strings.
        /// </summary>
        private static List<bool> m_bReturnMultiSignImageBase64DataList = new List<bool>(3) { false, false, false };

        private static List<string> m_strMultiSignSVGImageBase64DataList = new List<string>(3) { string.Empty, string.Empty, string.Empty };
        private static List<string> m_strMultiSignFPFeatureBase64DataList = new List<string>(3) { string.Empty, string.Empty, string.Empty };

        private static int m_nGetMultiSignCompletedResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        /// <summary>
        /// Status for one slot request; the slot comes from m_nSaveMultiSignImageID.
        /// </summary>
        private static int m_nGetMultiSignImageBase64DataResult = -1;//-1 for Processing, 0 for Failed, 1 for Success
        //Multi Sign

        public static string m_strToBeDeletedLocalFilePath = string.Empty;
        /// <summary>
        /// SignPad_Command does not reset this status, so it is -1 only at start or after a final
        /// result has been read once.
        /// </summary>
        private static int m_nDeleteLocalFileResult = -1;//-1 for Processing, 0 for Failed, 1 for Success

        /// <summary>
        /// Call this before any command arrives; until then every message is posted to a zero
        /// handle.
        /// </summary>
        public static void SetWindowHandle(IntPtr hWnd)
        {
            m_hMainWnd = hWnd;
        }
        /// <summary>
        /// Reads the integer "Command" field and deserializes the same JSON again into the typed
        /// info class for that command. It stores the command as the last console command, resets
        /// the result state where needed and posts a message to the window. It returns false only
        /// for an unknown command ID.
        /// </summary>
        public static bool Console_Command(string jsondata)
        {
            DebugWriter.WriteLog("Console_Command() enter, jsondata = " + jsondata);

            bool bRet = true;

            bool bSetMainEvent = false;

            // The Command token is read separately so the right typed class can be chosen before
            // the full deserialize.
            Int32 nCommand = (Int32)JObject.Parse(jsondata)["Command"];
            DebugWriter.WriteLog("Console_Command(), nCommandID = " + nCommand);
            switch (nCommand)
            {
                case CommandID.CMDID_INITIAL:
                    {
                        DebugWriter.WriteLog("Console_Command(), Rx CMDID_INITIAL...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        string strData = basicInfo.Data;

                        // Reset to -1 so a poll made before
                        // Console_UpdateCommandResult_CMDID_INITIAL runs answers PROCESSING and
                        // not a result left over from earlier.
                        m_nSignPadConnected = -1;
                        m_nLastConsoleCommandID = CommandID.CMDID_INITIAL;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_UNINITIAL:
                    {
                        DebugWriter.WriteLog("Console_Command(), Rx CMDID_UNINITIAL...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        string strData = basicInfo.Data;
                        // The connection state is not reset here; the poll answers SUCCESS once
                        // the field is 0. A field already at 0 from a failed initial therefore
                        // reads as success at once.
                        m_nLastConsoleCommandID = CommandID.CMDID_UNINITIAL;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_PUSH_WEBPAGE_TO_SIGNPAD:
                    {
                        DebugWriter.WriteLog("Console_Command(), Rx CMDID_PUSH_WEBPAGE_TO_SIGNPAD...");
                        _RxPushWebPageToSignPadInfo pushWebPageToSignPadInfo = JsonConvert.DeserializeObject<_RxPushWebPageToSignPadInfo>(jsondata);
                        // Type and URL are kept in public fields, and the window message handler
                        // can read them from there.
                        m_nPushWebPageType = pushWebPageToSignPadInfo.Data.type;
                        m_strURL = pushWebPageToSignPadInfo.Data.url;
                        // Clears any earlier code, including the exit codes 2 to 5, so a new push
                        // starts out as PROCESSING.
                        m_nGetPushWebPageToSignPadResult = -1;
                        m_nLastConsoleCommandID = CommandID.CMDID_PUSH_WEBPAGE_TO_SIGNPAD;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_GET_VERSION:
                    {
                        DebugWriter.WriteLog("Console_Command(), Rx CMDID_GET_VERSION...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        string strData = basicInfo.Data;
                        m_nGetVersionResult = -1;
                        m_strVersion = string.Empty;
                        // bSetMainEvent stays false here, so the version request is posted with
                        // the plain UDM_REQUEST_FROM_HTTP message instead of the one used for the
                        // other known commands.
                        m_nLastConsoleCommandID = CommandID.CMDID_GET_VERSION;
                    }
                    break;
                case CommandID.CMDID_GET_SIGNPAD_ID:
                    {
                        DebugWriter.WriteLog("Console_Command(), Rx CMDID_GET_SIGNPAD_ID...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        string strData = basicInfo.Data;
                        m_nGetSignPadIDResult = -1;
                        m_strSignPadID = string.Empty;
                        m_nLastConsoleCommandID = CommandID.CMDID_GET_SIGNPAD_ID;
                        bSetMainEvent = true;
                    }
                    break;
                default:
                    {
                        // The last console command is left unchanged, so a poll keeps reporting
                        // the previous command.
                        bRet = false;
                    }
                    break;
            }

            // Known commands other than CMDID_GET_VERSION post the message whose name says the
            // request must go on to the device manager; all others post the plain message. Unlike
            // SignPad_Command, the message is posted even when bRet is false.
            if (bSetMainEvent)
                MainWindow.PostMessage(m_hMainWnd, MainWindow.UDM_REQUEST_FROM_HTTP_AND_NEED_TO_REQUEST_DALVOROMGR, (IntPtr)nCommand, IntPtr.Zero);
            else
                MainWindow.PostMessage(m_hMainWnd, MainWindow.UDM_REQUEST_FROM_HTTP, (IntPtr)nCommand, IntPtr.Zero);

            DebugWriter.WriteLog("Console_Command() - leave with bRet = " + bRet);
            return bRet;
        }

        /// <summary>
        /// Builds the answer for the last console command from the status fields and returns it as
        /// JSON. PROCESSING stays the answer until an update method writes a final code. Only the
        /// uninitial and push branches reset their status after reporting it.
        /// </summary>
        public static string Console_GetCommandResult()
        {
            DebugWriter.WriteLog("Console_GetCommandResult() enter...");

            string jsondata = string.Empty;

            DebugWriter.WriteLog("Console_GetCommandResult(), m_nLastConsoleCommandID = " + m_nLastConsoleCommandID);

            switch (m_nLastConsoleCommandID)
            {
                case CommandID.CMDID_INITIAL:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastConsoleCommandID;

                        // This status is not reset on read, so after success every later poll
                        // repeats SUCCESS until the next CMDID_INITIAL request sets it back to -1.
                        if (m_nSignPadConnected == 1)
                        {
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_INITIAL, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nSignPadConnected == 0)
                        {
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_INITIAL, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_UNINITIAL:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastConsoleCommandID;

                        // Success is read from a 0 state and is then reset to -1, so the next
                        // uninitial poll answers PROCESSING.
                        if (m_nSignPadConnected == 0)
                        {
                            m_nSignPadConnected = -1;
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_UNINITIAL, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_PUSH_WEBPAGE_TO_SIGNPAD:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastConsoleCommandID;
                        // The page type goes back in Data with every answer, including PROCESSING.
                        dalvoRoEvent.Data = m_nPushWebPageType.ToString();

                        if (m_nGetPushWebPageToSignPadResult == 1)
                        {
                            // Each final code is consumed by setting it back to -1, so only one
                            // poll sees it and later polls answer PROCESSING.
                            m_nGetPushWebPageToSignPadResult = -1;
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_PUSH_WEBPAGE_TO_SIGNPAD, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetPushWebPageToSignPadResult == 0)
                        {
                            m_nGetPushWebPageToSignPadResult = -1;
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_PUSH_WEBPAGE_TO_SIGNPAD, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else if (m_nGetPushWebPageToSignPadResult == 2)
                        {
                            m_nGetPushWebPageToSignPadResult = -1;
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_PUSH_WEBPAGE_TO_SIGNPAD, dalvoRoEvent.Result = 'ExitWebPage'");
                            DebugWriter.WriteLog("Console_GetCommandResult(), service review completed and back to console web page...");
                            dalvoRoEvent.Data2 = m_nServiceReviewScore.ToString();
                            dalvoRoEvent.Result = ResultCode.EXIT_WEB_PAGE;
                        }
                        else if (m_nGetPushWebPageToSignPadResult == 3)
                        {
                            m_nGetPushWebPageToSignPadResult = -1;
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_PUSH_WEBPAGE_TO_SIGNPAD, dalvoRoEvent.Result = 'ExitWebPage'");
                            DebugWriter.WriteLog("Console_GetCommandResult(), sign completed and back to console web page...");
                            if (m_bReturnPDFBase64Data)
                            {
                                dalvoRoEvent.Data2 = m_strPDFBase64Data;
                            }
                            else
                            {
                                dalvoRoEvent.Data2 = string.Empty;
                            }

                            if (m_bReturnSignImageBase64Data)
                            {
                                dalvoRoEvent.Data3 = m_strSignImageBase64Data;
                                dalvoRoEvent.Data4 = m_strSignSVGImageBase64Data;
                                dalvoRoEvent.Data5 = m_strSignFPFeatureBase64Data;

                                string jsondata2 = string.Format("m_strSignImageBase64Data.Legnth = {0},  m_strPDFBase64Data.Legnth = {1}, m_strSignSVGImageBase64Data.Legnth = {2}, m_strSignFPFeatureBase64Data.Legnth = {3}",
                                        m_strSignImageBase64Data.Length, m_strPDFBase64Data.Length, m_strSignSVGImageBase64Data.Length, m_strSignFPFeatureBase64Data.Length);
                                DebugWriter.WriteLog("Console_GetCommandResult(), m_bReturnSignImageBase64Data=true, " + jsondata2);
                            }
                            else
                            {
                                dalvoRoEvent.Data3 = string.Empty;
                                dalvoRoEvent.Data4 = string.Empty;
                                dalvoRoEvent.Data5 = string.Empty;
                            }

                            dalvoRoEvent.Result = ResultCode.EXIT_WEB_PAGE;

                            // After copying, the flags and the PDF, PNG and SVG strings are
                            // cleared, so a later exit does not return them unless new data is
                            // reported.
                            m_bReturnPDFBase64Data = false;
                            m_strPDFBase64Data = string.Empty;

                            m_bReturnSignImageBase64Data = false;
                            m_strSignImageBase64Data = string.Empty;
                            m_strSignSVGImageBase64Data = string.Empty;
                        }
                        else if (m_nGetPushWebPageToSignPadResult == 4)
                        {
                            m_nGetPushWebPageToSignPadResult = -1;
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_PUSH_WEBPAGE_TO_SIGNPAD, dalvoRoEvent.Result = 'ExitWebPage'");
                            DebugWriter.WriteLog("Console_GetCommandResult(), multi sign completed and back to console web page...");
                            if (m_bReturnPDFBase64Data)
                            {
                                dalvoRoEvent.Data2 = m_strPDFBase64Data;
                            }
                            else
                            {
                                dalvoRoEvent.Data2 = string.Empty;
                            }

                            if (m_bReturnMultiSignImageBase64DataList[0])
                            {
                                dalvoRoEvent.Data3 = m_strMultiSignImageBase64DataList[0];
                                dalvoRoEvent.Data6 = m_strMultiSignSVGImageBase64DataList[0];
                                dalvoRoEvent.Data9 = m_strMultiSignFPFeatureBase64DataList[0];
                            }
                            else
                            {
                                dalvoRoEvent.Data3 = string.Empty;
                                dalvoRoEvent.Data6 = string.Empty;
                                dalvoRoEvent.Data9 = string.Empty;
                            }

                            if (m_bReturnMultiSignImageBase64DataList[1])
                            {
                                dalvoRoEvent.Data4 = m_strMultiSignImageBase64DataList[1];
                                dalvoRoEvent.Data7 = m_strMultiSignSVGImageBase64DataList[1];
                                dalvoRoEvent.Data10 = m_strMultiSignFPFeatureBase64DataList[1];
                            }
                            else
                            {
                                dalvoRoEvent.Data4 = string.Empty;
                                dalvoRoEvent.Data7 = string.Empty;
                                dalvoRoEvent.Data10 = string.Empty;
                            }

                            if (m_bReturnMultiSignImageBase64DataList[2])
                            {
                                dalvoRoEvent.Data5 = m_strMultiSignImageBase64DataList[2];
                                dalvoRoEvent.Data8 = m_strMultiSignSVGImageBase64DataList[2];
                                dalvoRoEvent.Data11 = m_strMultiSignFPFeatureBase64DataList[2];
                            }
                            else
                            {
                                dalvoRoEvent.Data5 = string.Empty;
                                dalvoRoEvent.Data8 = string.Empty;
                                dalvoRoEvent.Data11 = string.Empty;
                            }

                            dalvoRoEvent.Result = ResultCode.EXIT_WEB_PAGE;

                            // Clears the PDF and all three slots with their flags after they are
                            // copied, so a new multi sign run starts out empty.
                            m_strPDFBase64Data = string.Empty;
                            for (int nIndex = 0; nIndex < 3; nIndex++)
                            {
                                m_bReturnMultiSignImageBase64DataList[nIndex] = false;
                                m_strMultiSignImageBase64DataList[nIndex] = string.Empty;
                                m_strMultiSignSVGImageBase64DataList[nIndex] = string.Empty;
                                m_strMultiSignFPFeatureBase64DataList[nIndex] = string.Empty;
                            }
                        }
                        else if (m_nGetPushWebPageToSignPadResult == 5)
                        {
                            m_nGetPushWebPageToSignPadResult = -1;

                            m_bReturnPDFBase64Data = false;
                            m_strPDFBase64Data = string.Empty;

                            m_bReturnSignImageBase64Data = false;
                            m_strSignImageBase64Data = string.Empty;
                            m_strSignSVGImageBase64Data = string.Empty;

                            m_strPDFBase64Data = string.Empty;
                            for (int nIndex = 0; nIndex < 3; nIndex++)
                            {
                                m_bReturnMultiSignImageBase64DataList[nIndex] = false;
                                m_strMultiSignImageBase64DataList[nIndex] = string.Empty;
                                m_strMultiSignSVGImageBase64DataList[nIndex] = string.Empty;
                                m_strMultiSignFPFeatureBase64DataList[nIndex] = string.Empty;
                            }

                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_PUSH_WEBPAGE_TO_SIGNPAD, dalvoRoEvent.Result = 'ExitWebPageDueToSignPadError'");
                            DebugWriter.WriteLog("Console_GetCommandResult(),  signpad device Error !!! so back to console web page !");
                            dalvoRoEvent.Result = ResultCode.EXIT_WEB_PAGE_DUE_TO_SIGNPAD_ERROR;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_GET_VERSION:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastConsoleCommandID;
                        dalvoRoEvent.Data = m_strVersion;

                        // Not reset on read, so after a result later polls keep repeating it until
                        // the next CMDID_GET_VERSION request.
                        if (m_nGetVersionResult == 1)
                        {
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_GET_VERSION, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetVersionResult == 0)
                        {
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_GET_VERSION, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_GET_SIGNPAD_ID:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastConsoleCommandID;
                        dalvoRoEvent.Data = m_strSignPadID;

                        // Like the version branch, this result is kept after it is read and is
                        // reset only by the next CMDID_GET_SIGNPAD_ID request.
                        if (m_nGetSignPadIDResult == 1)
                        {
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_GET_SIGNPAD_ID, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetSignPadIDResult == 0)
                        {
                            DebugWriter.WriteLog("Console_GetCommandResult(), Rx CMDID_GET_SIGNPAD_ID, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                default:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        // An unknown last command yields an event with CMDID_UNKNOWN and no Result
                        // value set.
                        dalvoRoEvent.Command = (int)MainWindow.CMDIDList.CMDID_UNKNOWN;

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
            }

            DebugWriter.WriteLog("Console_GetCommandResult() - leave !");
            return jsondata;
        }
        /// <summary>
        /// Handles requests from the sign pad channel in the same way as Console_Command. It parses
        /// the command, copies the request options into static fields and picks one of three window
        /// messages. Unknown commands and out-of-range multi sign IDs return false, and no message
        /// is posted for them. The result fields are not reset here; they go back to -1 when a poll
        /// reads a final result.
        /// </summary>
        public static bool SignPad_Command(string jsondata)
        {
            DebugWriter.WriteLog("SignPad_Command() enter, jsondata = " + jsondata);

            bool bRet = true;
            string jsondata2 = string.Empty;
            bool bSetMainEvent = false;
            bool bSetSignPadEvent = false;


            Int32 nCommand = (Int32)JObject.Parse(jsondata)["Command"];
            DebugWriter.WriteLog("SignPad_Command(), nCommandID = " + nCommand);
            switch (nCommand)
            {
                case CommandID.CMDID_ENABLE_SIGNPAD_MOUSE:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_ENABLE_SIGNPAD_MOUSE...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        // Convert.ToBoolean takes "true" or "false" in any case; a null Data gives
                        // false, and any other text throws a FormatException.
                        m_bEnableSignPadMouse = Convert.ToBoolean(basicInfo.Data);

                        m_nLastSignPadCommandID = CommandID.CMDID_ENABLE_SIGNPAD_MOUSE;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_SERVICE_REVIEWS_COMPLETED:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_SERVICE_REVIEWS_COMPLETED...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        // Convert.ToInt32 gives 0 for a null Data and throws a FormatException for
                        // text that is not a number.
                        m_nServiceReviewScore = Convert.ToInt32(basicInfo.Data);

                        m_nLastSignPadCommandID = CommandID.CMDID_SERVICE_REVIEWS_COMPLETED;
                        // This command posts the back-to-console message rather than the main one,
                        // as do CMDID_SIGN_COMPLETED and CMDID_MULTI_SIGN_COMPLETED.
                        bSetSignPadEvent = true;
                    }
                    break;
                case CommandID.CMDID_UPDATE_SIGN_CANVAS_INFO:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_UPDATE_SIGN_CANVAS_INFO...");
                        _RxUpdateSignCanvasInfo pushUpdateSignCanvasInfo = JsonConvert.DeserializeObject<_RxUpdateSignCanvasInfo>(jsondata);
                        Int32 nID = pushUpdateSignCanvasInfo.Data.ID;
                        // The clamped level and style are used only in the log line. For example,
                        // a requested level above MAX_PEN_WIDTH_LEVEL is logged as
                        // MAX_PEN_WIDTH_LEVEL, while m_currentUpdateSignCanvasInfo still holds the
                        // requested value.
                        Int32 nPenWidthLevel = Math.Max(MainWindow.MIN_PEN_WIDTH_LEVEL,
                            Math.Min(MainWindow.MAX_PEN_WIDTH_LEVEL, pushUpdateSignCanvasInfo.Data.PenWidthLevel));
                        Int32 nPenStyle = Math.Max(MainWindow.MIN_PEN_STYLE, 
                            Math.Min(MainWindow.MAX_PEN_STYLE, pushUpdateSignCanvasInfo.Data.PenStyle));

                        Point LeftTopPosition = pushUpdateSignCanvasInfo.Data.LeftTopPosition;
                        // The double coordinates are cast to Int32 for logging, which truncates
                        // toward zero, so 10.7 is logged as 10.
                        Int32 nLeft = (Int32)LeftTopPosition.X;
                        Int32 nTop = (Int32)LeftTopPosition.Y;
                        Int32 nWidth = pushUpdateSignCanvasInfo.Data.Width;
                        Int32 nHeight = pushUpdateSignCanvasInfo.Data.Height;
                        // Published before the message is posted, so the window handler can read
                        // the new canvas settings when it handles the message.
                        m_currentUpdateSignCanvasInfo = pushUpdateSignCanvasInfo;


                        jsondata2 = string.Format("updateSignCanvasInfo.Data.ID={0}, PenWidthLevel={1}, PenStyle={2}, Left={3}, nTop={4}, nWidth={5}, nHeight={6}",
                            nID, nPenWidthLevel, nPenStyle, nLeft, nTop, nWidth, nHeight);
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_UPDATE_SIGN_CANVAS_INFO, " + jsondata2);

                        m_nLastSignPadCommandID = CommandID.CMDID_UPDATE_SIGN_CANVAS_INFO;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_CLEAR_SIGN_CANVAS_DATA:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_CLEAR_SIGN_CANVAS_DATA...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);

                        // The reply for this command comes from
                        // SignPad_UpdateCommandResult_CMDID_CLEAR_SIGN_CANVAS_DATA, which also
                        // sets this last-command value again.
                        m_nLastSignPadCommandID = CommandID.CMDID_CLEAR_SIGN_CANVAS_DATA;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);

                        // The date/time option defaults to false for each request and is only
                        // turned on by a non-empty Data that parses to true, so a missing Data
                        // cannot leave an earlier true in place.
                        m_bEnableDateTimeInfo = false;
                        string strData = basicInfo.Data;
                        if (!string.IsNullOrEmpty(strData))
                        {
                            m_bEnableDateTimeInfo = Convert.ToBoolean(strData);
                        }

                        m_nLastSignPadCommandID = CommandID.CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_GET_SIGN_IMAGE_BASE64_DATA:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_GET_SIGN_IMAGE_BASE64_DATA...");
                        _RxSaveImageInfo saveImageInfo = JsonConvert.DeserializeObject<_RxSaveImageInfo>(jsondata);

                        // These options are stored for the code that renders the image; the
                        // payload comes back later through
                        // SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA.
                        m_bEnableCurrentWebPageSavedAsPDFBase64Data = saveImageInfo.EnableCurrentWebPageSavedAsPDFBase64Data;
                        m_nCropImageHorizontalMargin = saveImageInfo.CropImageHorizontalMargin;
                        m_nCropImageVerticalMargin = saveImageInfo.CropImageVerticalMargin;

                        m_nLastSignPadCommandID = CommandID.CMDID_GET_SIGN_IMAGE_BASE64_DATA;
                        bSetMainEvent = true;
                    }
                    break;
                case CommandID.CMDID_SIGN_COMPLETED:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_SIGN_COMPLETED...");
                        _RxBasicInfo pushSignCompletedInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        // Data selects whether the PDF is returned and Data2 whether the sign
                        // images are returned; both are later read by the console exit with code
                        // 3.
                        m_bReturnPDFBase64Data = Convert.ToBoolean(pushSignCompletedInfo.Data);
                        m_bReturnSignImageBase64Data = Convert.ToBoolean(pushSignCompletedInfo.Data2);

                        jsondata2 = string.Format("m_bReturnSignImageBase64Data = {0},  m_bReturnPDFBase64Data = {1}", 
                            m_bReturnSignImageBase64Data, m_bReturnPDFBase64Data);
                        DebugWriter.WriteLog("SignPad_Command(), " + jsondata2);

                        m_nLastSignPadCommandID = CommandID.CMDID_SIGN_COMPLETED;
                        bSetSignPadEvent = true;
                    }
                    break;
                case CommandID.CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA...");
                        
                        _RxSaveMultiSignImageInfo saveMultiSignImageInfo = JsonConvert.DeserializeObject<_RxSaveMultiSignImageInfo>(jsondata);
                        m_nSaveMultiSignImageID = saveMultiSignImageInfo.ID;
                        // The ID is checked against 1 to 3 before it is used, because the update
                        // and poll methods later index the three-slot lists with ID - 1.
                        if(m_nSaveMultiSignImageID >= SAVE_MULTI_SIGN_IMAGE_ID_MIN && m_nSaveMultiSignImageID <= SAVE_MULTI_SIGN_IMAGE_ID_MAX)
                        {
                            m_nCropImageHorizontalMargin = saveMultiSignImageInfo.CropImageHorizontalMargin;
                            m_nCropImageVerticalMargin = saveMultiSignImageInfo.CropImageVerticalMargin;
                            m_bEnableDateTimeInfo = saveMultiSignImageInfo.EnableDateTimeInfo;
                            DebugWriter.WriteLog("SignPad_Command(), m_bEnableDateTimeInfo=" + m_bEnableDateTimeInfo);

                            m_nLastSignPadCommandID = CommandID.CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA;
                            bSetMainEvent = true;
                        }
                        else
                        {
                            // A rejected ID is stored as 0, the last sign pad command is not
                            // changed and no message is posted.
                            m_nSaveMultiSignImageID = 0;
                            bRet = false;
                        }
                    }
                    break;
                case CommandID.CMDID_DELETE_LOCAL_FILE:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_DELETE_LOCAL_FILE...");
                        _RxBasicInfo basicInfo = JsonConvert.DeserializeObject<_RxBasicInfo>(jsondata);
                        m_strToBeDeletedLocalFilePath = basicInfo.Data;

                        // No event flag is set, so this request posts the plain message. The
                        // delete result arrives through
                        // SignPad_UpdateCommandResult_CMDID_DELETE_LOCAL_FILE.
                        m_nLastSignPadCommandID = CommandID.CMDID_DELETE_LOCAL_FILE;
                    }
                    break;
                case CommandID.CMDID_MULTI_SIGN_COMPLETED:
                    {
                        DebugWriter.WriteLog("SignPad_Command(), Rx CMDID_MULTI_SIGN_COMPLETED...");
                        _RxMultiSignCompletedInfo multiSignCompleted = JsonConvert.DeserializeObject<_RxMultiSignCompletedInfo>(jsondata);

                        m_bEnableCurrentWebPageSavedAsPDFBase64Data = multiSignCompleted.EnableCurrentWebPageSavedAsPDFBase64Data;
                        
                        // Data selects whether the PDF is returned, and Data2 to Data4 select
                        // slots 1 to 3 for the console exit with code 4.
                        m_bReturnPDFBase64Data = Convert.ToBoolean(multiSignCompleted.Data);
                        string strData = multiSignCompleted.Data2;
                        m_bReturnMultiSignImageBase64DataList[0] = Convert.ToBoolean(strData);
                        strData = multiSignCompleted.Data3;
                        m_bReturnMultiSignImageBase64DataList[1] = Convert.ToBoolean(strData);
                        strData = multiSignCompleted.Data4;
                        m_bReturnMultiSignImageBase64DataList[2] = Convert.ToBoolean(strData);

                        m_nLastSignPadCommandID = CommandID.CMDID_MULTI_SIGN_COMPLETED;
                        bSetSignPadEvent = true;
                    }
                    break;
                default:
                    {
                        bRet = false;
                    }
                    break;
            }

            // If both flags were set the main message would win, but each command sets at most one
            // of them.
            if(bRet)
            {
                if (bSetMainEvent)
                    MainWindow.PostMessage(m_hMainWnd, MainWindow.UDM_REQUEST_FROM_HTTP_AND_NEED_TO_REQUEST_DALVOROMGR, (IntPtr)nCommand, IntPtr.Zero);
                else if (bSetSignPadEvent)
                    MainWindow.PostMessage(m_hMainWnd, MainWindow.UDM_REQUEST_FROM_HTTP_AND_BACK_TO_CONSOLE_WEB_PAGE, (IntPtr)nCommand, IntPtr.Zero);
                else
                    MainWindow.PostMessage(m_hMainWnd, MainWindow.UDM_REQUEST_FROM_HTTP, (IntPtr)nCommand, IntPtr.Zero);
            }

            DebugWriter.WriteLog("SignPad_Command() - leave with bRet = " + bRet);
            return bRet;
        }
        /// <summary>
        /// Builds the answer for the last sign pad command. Final results 1 and 0 are read once and
        /// then reset to -1. The canvas branch also delivers queued PNG strings one per poll, and
        /// other branches attach the Base64 payload stored by their update.
        /// </summary>
        public static string SignPad_GetCommandResult()
        {
            DebugWriter.WriteLog("SignPad_GetCommandResult() enter...");

            string jsondata = string.Empty;

            DebugWriter.WriteLog("SignPad_GetCommandResult(), m_nLastSignPadCommandID = " + m_nLastSignPadCommandID);

            switch (m_nLastSignPadCommandID)
            {
                case CommandID.CMDID_ENABLE_SIGNPAD_MOUSE:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        // Each branch below follows this pattern: 1 answers SUCCESS and 0 answers
                        // FAILED, each then reset to -1, and any other value answers PROCESSING.
                        if (m_nGetEnableSignPadMouseResult == 1)
                        {
                            m_nGetEnableSignPadMouseResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_ENABLE_SIGNPAD_MOUSE, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetEnableSignPadMouseResult == 0)
                        {
                            m_nGetEnableSignPadMouseResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_ENABLE_SIGNPAD_MOUSE, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_SERVICE_REVIEWS_COMPLETED:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetServiceReviewsCompletedResult == 1)
                        {
                            m_nGetServiceReviewsCompletedResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_SERVICE_REVIEWS_COMPLETED, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetServiceReviewsCompletedResult == 0)
                        {
                            m_nGetServiceReviewsCompletedResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_SERVICE_REVIEWS_COMPLETED, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_UPDATE_SIGN_CANVAS_INFO:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetUpdateSignCanvasInfoResult == 1)
                        {
                            m_nGetUpdateSignCanvasInfoResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_UPDATE_SIGN_CANVAS_INFO, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetUpdateSignCanvasInfoResult == 0)
                        {
                            m_nGetUpdateSignCanvasInfoResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_UPDATE_SIGN_CANVAS_INFO, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else if (m_nGetUpdateSignCanvasInfoResult == 2)
                        {
                            if (m_queueList.Count() > 0)
                            {
                                dalvoRoEvent.Data = m_queueList.Dequeue();
                                DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_UPDATE_SIGN_CANVAS_INFO, dalvoRoEvent.Result = 'NewSignData'");
                                dalvoRoEvent.Result = ResultCode.NEW_SIGN_DATA;
                            }
                            else
                            {
                                dalvoRoEvent.Result = ResultCode.PROCESSING;
                            }
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_CLEAR_SIGN_CANVAS_DATA:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetClearSignCanvasDataResult == 1)
                        {
                            m_nGetClearSignCanvasDataResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_CLEAR_SIGN_CANVAS_DATA, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetClearSignCanvasDataResult == 0)
                        {
                            m_nGetClearSignCanvasDataResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_CLEAR_SIGN_CANVAS_DATA, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetFinalSignImageBase64DataResult == 1)
                        {
                            m_nGetFinalSignImageBase64DataResult = -1;
                            // The final image is attached only on success; the string itself stays
                            // stored after the read.
                            dalvoRoEvent.Data = m_strFinalSignImageBase64Data;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetFinalSignImageBase64DataResult == 0)
                        {
                            m_nGetFinalSignImageBase64DataResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_GET_SIGN_IMAGE_BASE64_DATA:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetSignImageBase64DataResult == 1)
                        {
                            m_nGetSignImageBase64DataResult = -1;
                            // The order here differs from the console exit: Data is the PDF, then
                            // PNG, SVG and FP feature in Data2 to Data4.
                            dalvoRoEvent.Data = m_strPDFBase64Data;
                            dalvoRoEvent.Data2 = m_strSignImageBase64Data;
                            dalvoRoEvent.Data3 = m_strSignSVGImageBase64Data;
                            dalvoRoEvent.Data4 = m_strSignFPFeatureBase64Data;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_GET_SIGN_IMAGE_BASE64_DATA, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetSignImageBase64DataResult == 0)
                        {
                            m_nGetSignImageBase64DataResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_GET_SIGN_IMAGE_BASE64_DATA, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_SIGN_COMPLETED:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetSignCompletedResult == 1)
                        {
                            m_nGetSignCompletedResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_SIGN_COMPLETED, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetSignCompletedResult == 0)
                        {
                            m_nGetSignCompletedResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_SIGN_COMPLETED, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetMultiSignImageBase64DataResult == 1)
                        {
                            m_nGetMultiSignImageBase64DataResult = -1;
                            // Reads the slot chosen by the last accepted request; for example, ID
                            // 3 reads index 2 of each list.
                            dalvoRoEvent.Data = m_strMultiSignImageBase64DataList[m_nSaveMultiSignImageID - 1];
                            dalvoRoEvent.Data2 = m_strMultiSignSVGImageBase64DataList[m_nSaveMultiSignImageID - 1];
                            dalvoRoEvent.Data3 = m_strMultiSignFPFeatureBase64DataList[m_nSaveMultiSignImageID - 1];

                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetMultiSignImageBase64DataResult == 0)
                        {
                            m_nGetMultiSignImageBase64DataResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_DELETE_LOCAL_FILE:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nDeleteLocalFileResult == 1)
                        {
                            m_nDeleteLocalFileResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_DELETE_LOCAL_FILE, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nDeleteLocalFileResult == 0)
                        {
                            m_nDeleteLocalFileResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_DELETE_LOCAL_FILE, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                case CommandID.CMDID_MULTI_SIGN_COMPLETED:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = m_nLastSignPadCommandID;

                        if (m_nGetMultiSignCompletedResult == 1)
                        {
                            m_nGetMultiSignCompletedResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_MULTI_SIGN_COMPLETED, dalvoRoEvent.Result = 'Success'");
                            dalvoRoEvent.Result = ResultCode.SUCCESS;
                        }
                        else if (m_nGetMultiSignCompletedResult == 0)
                        {
                            m_nGetMultiSignCompletedResult = -1;
                            DebugWriter.WriteLog("SignPad_GetCommandResult(), Rx CMDID_MULTI_SIGN_COMPLETED, dalvoRoEvent.Result = 'Failed'");
                            dalvoRoEvent.Result = ResultCode.FAILED;
                        }
                        else
                        {
                            dalvoRoEvent.Result = ResultCode.PROCESSING;
                        }

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
                default:
                    {
                        DalvoRoEvent dalvoRoEvent = new DalvoRoEvent();
                        dalvoRoEvent.Command = (int)MainWindow.CMDIDList.CMDID_UNKNOWN;

                        jsondata = JsonConvert.SerializeObject(dalvoRoEvent);
                    }
                    break;
            }

            DebugWriter.WriteLog("SignPad_GetCommandResult() - leave !");
            return jsondata;
        }

        /// <summary>
        /// Writes the connection outcome that the CMDID_INITIAL poll reports: true gives 1 and
        /// false gives 0.
        /// </summary>
        public static void Console_UpdateCommandResult_CMDID_INITIAL(bool bSignPadConnected)
        {
            DebugWriter.WriteLog("Console_UpdateCommandResult_CMDID_INITIAL() enter, bSignPadConnected = " + bSignPadConnected);
            if (bSignPadConnected)
                m_nSignPadConnected = 1;
            else
                m_nSignPadConnected = 0;
        }
        /// <summary>
        /// Setting 0 is what makes the CMDID_UNINITIAL poll answer SUCCESS.
        /// </summary>
        public static void Console_UpdateCommandResult_CMDID_UNINITIAL()
        {
            DebugWriter.WriteLog("Console_UpdateCommandResult_CMDID_UNINITIAL() enter..");
            m_nSignPadConnected = 0;
        }
        /// <summary>
        /// An error ID of 0 means success; any other value, negative or positive, is reported as
        /// FAILED.
        /// </summary>
        public static void Console_UpdateCommandResult_CMDID_PUSH_WEBPAGE_TO_SIGNPAD(Int16 sErrorId)
        {
            DebugWriter.WriteLog("Console_UpdateCommandResult_CMDID_PUSH_WEBPAGE_TO_SIGNPAD() enter, sErrorId = " + sErrorId);
            if (sErrorId == 0)
                m_nGetPushWebPageToSignPadResult = 1;
            else
                m_nGetPushWebPageToSignPadResult = 0;
        }

        /// <summary>
        /// A null or empty version counts as failure and stores an empty string, so Data in the
        /// poll answer is never null.
        /// </summary>
        public static void Console_UpdateCommandResult_CMDID_GET_VERSION(string strVersion)
        {
            DebugWriter.WriteLog("Console_UpdateCommandResult_CMDID_GET_VERSION() enter, strVersion = " + strVersion);
            if (!string.IsNullOrEmpty(strVersion))
            {
                m_strVersion = strVersion;
                m_nGetVersionResult = 1;
            }
            else
            {
                m_strVersion = string.Empty;
                m_nGetVersionResult = 0;
            }
        }

        /// <summary>
        /// Same rule as the version update: a non-empty ID is success and anything else is failure
        /// with an empty string stored.
        /// </summary>
        public static void Console_UpdateCommandResult_CMDID_GET_SIGNPAD_ID(string strSignPadID)
        {
            DebugWriter.WriteLog("Console_UpdateCommandResult_CMDID_GET_SIGNPAD_ID() enter, strSignPadID = " + strSignPadID);
            if (!string.IsNullOrEmpty(strSignPadID))
            {
                m_strSignPadID = strSignPadID;
                m_nGetSignPadIDResult = 1;
            }
            else
            {
                m_strSignPadID = string.Empty;
                m_nGetSignPadIDResult = 0;
            }
        }

        /// <summary>
        /// Forces the console channel onto the push command with code 5, whatever console command
        /// was last, so the next console poll reports EXIT_WEB_PAGE_DUE_TO_SIGNPAD_ERROR and clears
        /// the held sign data.
        /// </summary>
        public static void Console_UpdateCommandResult_SignPadDeviceError()
        {
            DebugWriter.WriteLog("Console_UpdateCommandResult_SignPadDeviceError() enter...");

            m_nLastConsoleCommandID = CommandID.CMDID_PUSH_WEBPAGE_TO_SIGNPAD;
            m_nGetPushWebPageToSignPadResult = 5;
        }

        /// <summary>
        /// Writes the status for the enable-mouse poll: true gives 1 and false gives 0.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_ENABLE_SIGNPAD_MOUSE(bool bEnableSignPadMouseResult)
        {
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_ENABLE_SIGNPAD_MOUSE() enter, bEnableSignPadMouseResult = " + bEnableSignPadMouseResult);
            if (bEnableSignPadMouseResult)
                m_nGetEnableSignPadMouseResult = 1;
            else
                m_nGetEnableSignPadMouseResult = 0;
        }

        /// <summary>
        /// Marks the sign pad request as done and moves the console channel to push code 2, so the
        /// console's next poll returns EXIT_WEB_PAGE with the review score.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_SERVICE_REVIEWS_COMPLETED()
        {
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_SERVICE_REVIEWS_COMPLETED() enter...");

            m_nGetServiceReviewsCompletedResult = 1;
            m_nLastConsoleCommandID = CommandID.CMDID_PUSH_WEBPAGE_TO_SIGNPAD;
            m_nGetPushWebPageToSignPadResult = 2;
        }
        /// <summary>
        /// A final true or false ends the status 2 state. After this is read once, later polls
        /// answer PROCESSING even if PNG strings are still queued.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO(bool bResult)
        {
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO() enter, bResult = " + bResult);

            if (bResult)
                m_nGetUpdateSignCanvasInfoResult = 1;
            else
                m_nGetUpdateSignCanvasInfoResult = 0;
        }
        /// <summary>
        /// Adds a non-empty PNG string to the queue and sets status 2; an empty string leaves both
        /// unchanged.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO(string strNewSignPNGBase64Data)
        {
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO() enter, strNewSignPNGBase64Data.Length = " + strNewSignPNGBase64Data.Length);


            if (!String.IsNullOrEmpty(strNewSignPNGBase64Data))
            {
                m_queueList.Enqueue(strNewSignPNGBase64Data);
                m_nGetUpdateSignCanvasInfoResult = 2;
            }
        }
        /// <summary>
        /// Also sets the last sign pad command, so the clear result is reported even if another
        /// sign pad command was requested since.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_CLEAR_SIGN_CANVAS_DATA(Int16 sErrorId)
        {
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_CLEAR_SIGN_CANVAS_DATA() enter, sErrorId = " + sErrorId);
            m_nLastSignPadCommandID = CommandID.CMDID_CLEAR_SIGN_CANVAS_DATA;
            if (sErrorId == 0)
                m_nGetClearSignCanvasDataResult = 1;
            else
                m_nGetClearSignCanvasDataResult = 0;
        }
        /// <summary>
        /// A non-empty image means success; an empty one means failure and clears the stored image.
        /// The last command is set afterwards so the next poll reads this result.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA(string strFinalSignImageBase64Data)
        {
            string strInfo = string.Format("strFinalSignImageBase64Data.Legnth = {0}", strFinalSignImageBase64Data.Length);
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA() enter, " + strInfo);

            if (!string.IsNullOrEmpty(strFinalSignImageBase64Data))
            {
                m_strFinalSignImageBase64Data = strFinalSignImageBase64Data;
                m_nGetFinalSignImageBase64DataResult = 1;
                DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA(), set m_nGetFinalSignImageBase64DataResult = 1...");
            }
            else
            {
                m_strFinalSignImageBase64Data = string.Empty;
                m_nGetFinalSignImageBase64DataResult = 0;
                DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA(), set m_nGetFinalSignImageBase64DataResult = 0 !");
            }

            m_nLastSignPadCommandID = CommandID.CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA;
        }

        /// <summary>
        /// Only the PNG string decides success. The PDF, SVG and FP strings are stored as given, so
        /// they may be empty while the status is 1. These stored strings are also what the console
        /// exit with code 3 later returns.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(string strSignImageBase64Data, string strPDFBase64Data, 
            string strSignSVGImageBase64Data, string strSignFPFeatureBase64Data)
        {
            string strInfo = string.Format("strSignImageBase64Data.Legnth = {0},  strPDFBase64Data.Legnth = {1}, strSignSVGImageBase64Data.Legnth = {2}, strSignFPFeatureBase64Data.Legnth = {3}",
                strSignImageBase64Data.Length, strPDFBase64Data.Length, strSignSVGImageBase64Data.Length, strSignFPFeatureBase64Data.Length);
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA() enter, " + strInfo);
            if (!string.IsNullOrEmpty(strSignImageBase64Data))
            {
                m_strSignImageBase64Data = strSignImageBase64Data;
                m_strPDFBase64Data = strPDFBase64Data;
                m_strSignSVGImageBase64Data = strSignSVGImageBase64Data;
                m_strSignFPFeatureBase64Data = strSignFPFeatureBase64Data;
                m_nGetSignImageBase64DataResult = 1;
                DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(), set m_nGetSignImageBase64DataResult = 1...");
            }
            else
            {
                m_strSignImageBase64Data = string.Empty;
                m_strPDFBase64Data = string.Empty;
                m_strSignSVGImageBase64Data = string.Empty;
                m_strSignFPFeatureBase64Data = string.Empty;
                m_nGetSignImageBase64DataResult = 0;
                DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA(), set m_nGetSignImageBase64DataResult = 0 !");
            }

            m_nLastSignPadCommandID = CommandID.CMDID_GET_SIGN_IMAGE_BASE64_DATA;
        }

        /// <summary>
        /// Marks the sign pad request as done and moves the console to push code 3. The data
        /// returned there is what the last sign image update stored, filtered by the flags from the
        /// CMDID_SIGN_COMPLETED request.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_SIGN_COMPLETED()
        {
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_SIGN_COMPLETED() enter...");

            m_nLastSignPadCommandID = CommandID.CMDID_SIGN_COMPLETED;
            m_nGetSignCompletedResult = 1;
            m_nLastConsoleCommandID = CommandID.CMDID_PUSH_WEBPAGE_TO_SIGNPAD;
            m_nGetPushWebPageToSignPadResult = 3;
        }

        /// <summary>
        /// Writes into slot m_nSaveMultiSignImageID - 1, so it must follow an accepted
        /// CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA request. With the ID at 0 the index is -1, and
        /// the List indexer throws ArgumentOutOfRangeException. Only the PNG string decides
        /// success; on failure the slot's three strings are cleared.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA(string strSignImageBase64Data, string strSignSVGImageBase64Data, string strSignFPFeatureBase64Data)
        {
            string strInfo = string.Format("strSignImageBase64Data.Legnth = {0}, strSignSVGImageBase64Data.Legnth = {1}, strSignFPFeatureBase64Data.Legnth = {2}", strSignImageBase64Data.Length, strSignSVGImageBase64Data.Length, strSignFPFeatureBase64Data.Length);
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA() enter, " + strInfo);
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA(), m_nSaveMultiSignImageID = " + m_nSaveMultiSignImageID);

            if (!string.IsNullOrEmpty(strSignImageBase64Data))
            {
                m_strMultiSignImageBase64DataList[m_nSaveMultiSignImageID - 1] = strSignImageBase64Data;
                m_strMultiSignSVGImageBase64DataList[m_nSaveMultiSignImageID - 1] = strSignSVGImageBase64Data;
                m_strMultiSignFPFeatureBase64DataList[m_nSaveMultiSignImageID - 1] = strSignFPFeatureBase64Data;
                m_nGetMultiSignImageBase64DataResult = 1;
            }
            else
            {
                m_strMultiSignImageBase64DataList[m_nSaveMultiSignImageID - 1] = string.Empty;
                m_strMultiSignSVGImageBase64DataList[m_nSaveMultiSignImageID - 1] = string.Empty;
                m_strMultiSignFPFeatureBase64DataList[m_nSaveMultiSignImageID - 1] = string.Empty;
                m_nGetMultiSignImageBase64DataResult = 0;
            }

            m_nLastSignPadCommandID = CommandID.CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA;
        }

        /// <summary>
        /// Writes the status for the delete poll: true gives 1 and false gives 0.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_DELETE_LOCAL_FILE(bool bResult)
        {
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_DELETE_LOCAL_FILE() enter, bResult = " + bResult);

            if (bResult)
                m_nDeleteLocalFileResult = 1;
            else
                m_nDeleteLocalFileResult = 0;
        }


        /// <summary>
        /// Sign pad success is set whatever the PDF holds; an empty PDF is simply stored as empty.
        /// The console then moves to push code 4, which returns this PDF together with the slots
        /// stored by the multi sign image updates.
        /// </summary>
        public static void SignPad_UpdateCommandResult_CMDID_MULTI_SIGN_COMPLETED(string strPDFBase64Data)
        {
            string strInfo = string.Format("strPDFBase64Data.Legnth = {0}", strPDFBase64Data.Length);
            DebugWriter.WriteLog("SignPad_UpdateCommandResult_CMDID_MULTI_SIGN_COMPLETED() enter, " + strInfo);


            m_nLastSignPadCommandID = CommandID.CMDID_MULTI_SIGN_COMPLETED;
            m_nGetMultiSignCompletedResult = 1;
            if (!string.IsNullOrEmpty(strPDFBase64Data))
            {
                m_strPDFBase64Data = strPDFBase64Data;
            }
            else
            {
                m_strPDFBase64Data = string.Empty;
            }

            m_nLastConsoleCommandID = CommandID.CMDID_PUSH_WEBPAGE_TO_SIGNPAD;
            m_nGetPushWebPageToSignPadResult = 4;
        }
    }
}
