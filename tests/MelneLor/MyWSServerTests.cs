/*
 * For each test, xUnit builds a new class instance, so every test gets its own free loopback port,
 * server and client. The client's thread puts each reply into a queue, and each test takes replies
 * from it in arrival order, waiting at most ten seconds. The stub client raises SignEnd about 100
 * ms after StartSign returns, on a thread-pool task. That event goes to the latest MyWSServer
 * along with the output path that StartSign recorded, so a sign result arrives as a second message
 * after the StartSign reply.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MelneLor;
using Newtonsoft.Json.Linq;
using PdfSign;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Tests.MelneLor
{
    /// <summary>
    /// The WebSocket commands through MyWSServer on a loopback port, with its delegates set on the
    /// pad client as MainWindow.ServerInitializer sets them.
    /// </summary>
    public class MyWSServerTests : IDisposable
    {
        private readonly WebSocketServer wssv;
        private readonly WebSocket client;
        private readonly BlockingCollection<JObject> replies = new BlockingCollection<JObject>();
        private readonly PdfSignClient signClient = new PdfSignClient();
        private MyWSServer myWsServer;
        private string lastOutputFile;

        public MyWSServerTests()
        {
            // Port 0 makes the system choose a free port, and the listener is stopped so the
            // server can bind to that port.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();

            // The ?. covers a SignEnd that is raised before any client has connected.
            signClient.SignEnd += (sender, e) => myWsServer?.SendSignResult(e, lastOutputFile);
            wssv = new WebSocketServer(IPAddress.Loopback, port);
            // websocket-sharp calls ServerInitializer for each new session, so myWsServer always
            // points to the session made most recently.
            wssv.AddWebSocketService<MyWSServer>("/TelraRixDotNet", ServerInitializer);
            wssv.Start();

            client = new WebSocket($"ws://127.0.0.1:{port}/TelraRixDotNet");
            // OnMessage runs on the client's receive thread, and the blocking queue lets Send wait
            // for that thread.
            client.OnMessage += (sender, e) => replies.Add(JObject.Parse(e.Data));
            client.Connect();
        }

        private MyWSServer ServerInitializer()
        {
            myWsServer = new MyWSServer();
            myWsServer.Initial = param => signClient.PPLD1000_Initial(param.DeviceType, param.Logo);
            // GetSerial, GetVersion, UnInitial and Abort are explicit interface members of the
            // client, so they can only be reached through the cast.
            myWsServer.UnInitial = ((LD1000Control)signClient).PPLD1000_UnInitial;
            myWsServer.GetSerial = ((LD1000Control)signClient).PPLD1000_GetSerial;
            myWsServer.GetVersion = ((LD1000Control)signClient).PPLD1000_GetVersion;
            myWsServer.SetLogoImage = signClient.PPLD1000_SetLogoImage;
            myWsServer.StartSign = param =>
            {
                ErrorCode retCode = signClient.PPLD1000_StartSign(param);
                // The path is recorded after the stub returns, and SignEnd comes about 100 ms
                // later, so the handler normally sees this path.
                lastOutputFile = param.OutputFile;
                return retCode;
            };
            myWsServer.Abort = ((LD1000Control)signClient).PPLD1000_Abort;
            myWsServer.ClearCurrentFingerprint = signClient.PPLD1000_ClearCurrentFingerprint;
            // StartRating answers PPLD1000_ERR_NOT_READY without calling the client.
            myWsServer.StartRating = () => ErrorCode.PPLD1000_ERR_NOT_READY;
            return myWsServer;
        }

        public void Dispose()
        {
            client.Close();
            wssv.Stop();
        }

        /// <summary>
        /// Send takes the next queued message, so a SignEnd still waiting in the queue would be
        /// returned in place of this command's reply.
        /// </summary>
        private JObject Send(string json)
        {
            client.Send(json);
            Assert.True(replies.TryTake(out JObject reply, TimeSpan.FromSeconds(10)), "no reply to " + json);
            return reply;
        }

        private static string StartSign(string fileName, string fileData)
        {
            JObject data = new JObject { ["InputFileName"] = fileName, ["InputFileData"] = fileData, ["SessionId"] = Guid.NewGuid() };
            return new JObject { ["Command"] = (int)Command.StartSign, ["Data"] = data }.ToString();
        }

        [Fact]
        public void SignedPdfComesBackInBase64()
        {
            byte[] pdf = { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x34 };
            // Command 0 with a Data object is sent before StartSign, and its reply's ErrorCode
            // arrives as the enum member's name.
            Assert.Equal("PPLD1000_ERR_SUCCESS", (string)Send("{\"Command\":0,\"Data\":{\"DeviceType\":0}}")["ErrorCode"]);

            string command = StartSign("Contract.pdf", Convert.ToBase64String(pdf));
            JObject reply = Send(command);
            Assert.Equal((int)Command.StartSign, (int)reply["Command"]);
            Assert.Equal("PPLD1000_ERR_SUCCESS", (string)reply["ErrorCode"]);

            Assert.True(replies.TryTake(out JObject signEnd, TimeSpan.FromSeconds(10)), "no sign result");
            Assert.Equal((int)Command.SignEnd, (int)signEnd["Command"]);
            Assert.Equal("PPLD1000_ERR_SUCCESS", (string)signEnd["ErrorCode"]);
            JObject result = JObject.Parse((string)signEnd["Data"]);
            // The stub copies the input to the output unchanged, so the signed PDF's base64
            // matches the input's.
            Assert.Equal(Convert.ToBase64String(pdf), (string)result["PdfData"]);
            Assert.Equal(JObject.Parse(command)["Data"]["SessionId"], result["SessionId"]);
            // From input "Contract.pdf", MyWSServer names the output "Contract-signed.pdf".
            Assert.EndsWith("Contract-signed.pdf", lastOutputFile);
        }

        [Fact]
        public void MissingDataOrBadInputFileIsRefused()
        {
            Assert.Equal("E_INVALID_PARAMETER", (string)Send("{\"Command\":0}")["ErrorCode"]);
            // Commands 0 and 3 with no Data are both refused with E_INVALID_PARAMETER.
            Assert.Equal("E_INVALID_PARAMETER", (string)Send("{\"Command\":3}")["ErrorCode"]);
            // Data that is not valid base64 is reported as E_FILE_NOT_EXIST.
            Assert.Equal("E_FILE_NOT_EXIST", (string)Send(StartSign("Missing.pdf", "not base64!"))["ErrorCode"]);
            Assert.Equal("E_NOT_PDF_FILE", (string)Send(StartSign("Contract.txt", "AAAA"))["ErrorCode"]);
            // Still null here, so none of the refused inputs reached the client's StartSign.
            Assert.Null(lastOutputFile);
        }

        [Fact]
        public void UndefinedCommandAndBadJsonAreAnswered()
        {
            JObject undefined = Send("{\"Command\":99,\"Data\":\"x\"}");
            Assert.Equal(99, (int)undefined["Command"]);
            Assert.Equal("E_INVALID_PARAMETER", (string)undefined["ErrorCode"]);
            Assert.Equal("Undefined command.", (string)undefined["Data"]);

            // Text that is not JSON gives no command id to echo, so the reply carries the value of
            // Command.SignEnd.
            JObject badJson = Send("{not json");
            Assert.Equal((int)Command.SignEnd, (int)badJson["Command"]);
            Assert.Equal("E_INVALID_PARAMETER", (string)badJson["ErrorCode"]);
        }
    }
}
