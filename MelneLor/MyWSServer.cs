/*
 * Serves one websocket-sharp session as a JSON command channel. Each incoming text message is
 * parsed as a WSParam, dispatched by its Command to one of the delegate properties, and answered
 * with one serialized WSRetunParam. The delegates must be assigned before messages arrive, and
 * they are cleared when the session closes, after UnInitial has run. Signing, rating and
 * fingerprint results are pushed later on the same session through SendSignResult,
 * SendRatingResult and SendFingerprintEvent. Base64 images from the client are written to a fixed
 * temp file, and that file's path is passed on instead of the data.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using PdfSign;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace MelneLor
{
    class MyWSServer : WebSocketBehavior
    {
        /// <summary>
        /// Each delegate carries out one command; invoking a null one inside OnMessage throws,
        /// which is caught there and answered as E_INVALID_PARAMETER.
        /// </summary>
        public Func<InitParam, ErrorCode> Initial { get; set; }
        public Func<string> GetVersion { get; set; }
        public Func<string> GetSerial { get; set; }
        public Func<SignParam, ErrorCode> StartSign { get; set; }
        public Func<string, ErrorCode> SetLogoImage { get; set; }
        public Func<ErrorCode> Abort { get; set; }

        public Func<ErrorCode> UnInitial { get; set; }
        public Func<ErrorCode> StartRating { get; set; }
        public Func<ErrorCode> ClearCurrentFingerprint { get; set; }

        /// <summary>
        /// Folder for temporary images, also handed to ToPDFSignParam; fixed for the lifetime of
        /// this instance.
        /// </summary>
        private readonly string tempPath;

        public MyWSServer()
        {
            tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\SignedPDF";
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
        }

        protected override void OnOpen()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "OnOpen()");

            base.OnOpen();
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // SignEnd is only the fallback for replies to messages that fail before the real
            // command is copied in below.
            var returnPara = new WSRetunParam { Command = Command.SignEnd };
            try
            {
                // Invalid JSON, or a "null" body that deserializes to null, ends in the catch
                // block, so the client still gets a reply.
                WSParam param = JsonConvert.DeserializeObject<WSParam>(e.Data);
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Client command: " + param.Command.ToString());
                returnPara.Command = param.Command;
                switch (param.Command)
                {
                    case Command.Initial:
                        {
                            if (param.Data == null)
                            {
                                returnPara.ErrorCode = ErrorCode.E_INVALID_PARAMETER.ToString();
                            }
                            else
                            {
                                // Data arrives as an untyped JSON value, so it is turned back into
                                // text and parsed again as InitParam; a non-empty Logo is replaced
                                // by the saved temp image path before Initial sees it.
                                var iParam = JsonConvert.DeserializeObject<InitParam>(param.Data.ToString());
                                if (!string.IsNullOrEmpty(iParam.Logo))
                                {
                                    iParam.Logo = SaveTempImage(iParam.Logo);
                                }
                                var retVal = Initial(iParam);
                                returnPara.ErrorCode = retVal.ToString();
                            }
                        }
                        break;

                    case Command.GetVersion:
                        returnPara.ErrorCode = ErrorCode.SUCCESS.ToString();
                        returnPara.Data = GetVersion();
                        break;

                    case Command.GetSerial:
                        returnPara.ErrorCode = ErrorCode.SUCCESS.ToString();
                        returnPara.Data = GetSerial();
                        break;

                    case Command.StartSign:
                        {
                            if (param.Data == null)
                            {
                                returnPara.ErrorCode = ErrorCode.E_INVALID_PARAMETER.ToString();
                            }
                            else
                            {
                                // The converted input file must exist, and for
                                // InputFileType.PdfFile its name must end in .pdf in any case. So
                                // "a.PDF" passes while "a.txt" gets E_NOT_PDF_FILE, and StartSign
                                // runs only when both checks pass.
                                var sParam = JsonConvert.DeserializeObject<WSSignParam>(param.Data.ToString()).ToPDFSignParam(tempPath);
                                if (!File.Exists(sParam.InputFile))
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "InputFile does not exis.");

                                    returnPara.ErrorCode = ErrorCode.E_FILE_NOT_EXIST.ToString();
                                }
                                else if (sParam.InputFileType == InputFileType.PdfFile && !sParam.InputFile.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "InputFile is not a pdf file.");

                                    returnPara.ErrorCode = ErrorCode.E_NOT_PDF_FILE.ToString();
                                }
                                else
                                {
                                    var retVal = StartSign(sParam);
                                    returnPara.ErrorCode = retVal.ToString();
                                }
                            }
                        }
                        break;

                    case Command.SetLogoImage:
                        {
                            // Missing or empty data makes SaveTempImage return null, which is
                            // still handed to SetLogoImage; invalid base64 throws and is answered
                            // from the catch block.
                            string filename = SaveTempImage(param.Data?.ToString());
                            var retVal = SetLogoImage(filename);
                            returnPara.ErrorCode = retVal.ToString();
                        }
                        break;

                    case Command.Abort:
                        {
                            var retVal = Abort();
                            returnPara.ErrorCode = retVal.ToString();
                        }
                        break;

                    case Command.ClearCurrentFingerprint:
                        {
                            var retVal = ClearCurrentFingerprint();
                            returnPara.ErrorCode = retVal.ToString();
                        }
                        break;

                    case Command.UnInitial:
                        {
                            var retVal = UnInitial();
                            returnPara.ErrorCode = retVal.ToString();
                        }
                        break;

                    case Command.StartRating:
                        {
                            var retVal = StartRating();
                            returnPara.ErrorCode = retVal.ToString();
                        }
                        break;

                    default:
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Undefined client command: " + param.Command.ToString() + ", data: " + param.Data?.ToString());

                        // Unknown commands get an explanatory text in Data besides the error code.
                        returnPara.Data = "Undefined command.";
                        returnPara.ErrorCode = ErrorCode.E_INVALID_PARAMETER.ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"OnMessage error: {ex}\nSocket data: {e.Data}");

                // Every exception is reported as E_INVALID_PARAMETER with its message, whatever
                // its cause.
                returnPara.Data = ex.Message;
                returnPara.ErrorCode = ErrorCode.E_INVALID_PARAMETER.ToString();
            }
            finally
            {
                // Sent from finally so each incoming message gets a reply, also after an
                // exception.
                string s = JsonConvert.SerializeObject(returnPara);
                Send(s);
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "OnClose()");

            // Shuts the signing side down, then drops every delegate reference so this session no
            // longer keeps their targets reachable.
            UnInitial();
            Initial = null;
            UnInitial = null;
            GetSerial = null;
            GetVersion = null;
            SetLogoImage = null;
            StartSign = null;
            Abort = null;
            ClearCurrentFingerprint = null;
            StartRating = null;

            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            base.OnClose(e);
        }

        /// <summary>
        /// When file names an existing file, its content is sent as base64 in place of the path. A
        /// read failure switches ErrorCode to E_OUTPUT_FILE_WRITE_FAIL and sends no file, while a
        /// path that does not exist is passed on unchanged.
        /// </summary>
        public void SendSignResult(SignEndArgs args, string file)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Sending sign end result=" + args.ErrorCode + ", session id=" + args.SessionId + ", file=" + file);

            if (File.Exists(file))
            {
                try
                {
                    file = Convert.ToBase64String(File.ReadAllBytes(file));
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"Failed to read output file {file}, error: {ex}");

                    args.ErrorCode = ErrorCode.E_OUTPUT_FILE_WRITE_FAIL;
                    file = null;
                }
            }

            // Data carries the result already serialized, so the client receives a JSON string
            // nested inside the outer JSON message.
            var retData = new WsSignReturnParam(args, file);
            var retParam = new WSRetunParam
            {
                Command = Command.SignEnd,
                ErrorCode = args.ErrorCode.ToString(),
                Data = JsonConvert.SerializeObject(retData)
            };
            string s = JsonConvert.SerializeObject(retParam);
            Send(s);
        }

        public void SendRatingResult(ErrorCode code, int rating)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Sending rating result=" + code + ", rating=" + rating);

            // Unlike SendSignResult and SendFingerprintEvent, Data here is the rating number
            // itself, not a JSON string.
            var retParam = new WSRetunParam
            {
                Command = Command.RatingEnd,
                ErrorCode = code.ToString(),
                Data = rating
            };
            string s = JsonConvert.SerializeObject(retParam);
            Send(s);
        }

        public void SendFingerprintEvent(FingerprintEventArgs args)
        {
            // Fingerprint events always carry SUCCESS; their details travel as serialized JSON in
            // Data.
            var retData = new WSRetunParam
            {
                Command = Command.Fingerprint,
                ErrorCode = ErrorCode.SUCCESS.ToString(),
                Data = JsonConvert.SerializeObject(args)
            };
            string s = JsonConvert.SerializeObject(retData);
            Send(s);
        }

        private string SaveTempImage(string basr64string)
        {
            if (string.IsNullOrEmpty(basr64string))
            {
                return null;
            }
            try
            {
                // Every image goes to the same file name, deleted and rewritten each time, so
                // saving a new image replaces the content behind any path returned earlier.
                string filename = Path.Combine(tempPath, "temp image.tmp");
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                byte[] bytes = Convert.FromBase64String(basr64string);
                File.WriteAllBytes(filename, bytes);
                return filename;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "SaveTempImage error: " + ex);
                // Rethrown after logging so that OnMessage answers with E_INVALID_PARAMETER.
                throw;
            }
        }

        /// <summary>
        /// All session logging goes to the daily WebSocket log file through Logger.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("WebSocket", level, log);
        }
    }
}
