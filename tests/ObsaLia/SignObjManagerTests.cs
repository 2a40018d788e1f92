/*
 * Drives SignObjManager's static result slots for the sign pad and the console, reading each one
 * back as JSON deserialised into DalvoRoEvent. An update stores a result that the matching
 * GetCommandResult is expected to hand out once, after which that channel reports PROCESSING. New
 * sign data is handed out in the order it arrived. Because this state is static and shared by
 * every test, some tests set the last sign-pad command or a private score field themselves before
 * calling an update.
 */
using System.Reflection;
using Newtonsoft.Json;
using ObsaLia;
using Xunit;

namespace Tests.ObsaLia
{
    /// <summary>
    /// The polled results that MainWindow's answers from the pad manager feed; the commands
    /// themselves post to MainWindow's window and are not run here.
    /// </summary>
    public class SignObjManagerTests
    {
        private static DalvoRoEvent SignPadResult()
        {
            // Each poll consumes the pending result, so calling these helpers twice gives two
            // different reads.
            return JsonConvert.DeserializeObject<DalvoRoEvent>(SignObjManager.SignPad_GetCommandResult());
        }

        private static DalvoRoEvent ConsoleResult()
        {
            return JsonConvert.DeserializeObject<DalvoRoEvent>(SignObjManager.Console_GetCommandResult());
        }

        [Fact]
        public void SignImageResultIsGivenOnceThenProcessing()
        {
            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_SIGN_IMAGE_BASE64_DATA("png", "pdf", "svg", "fp");

            DalvoRoEvent result = SignPadResult();
            Assert.Equal((int)MainWindow.CMDIDList.CMDID_GET_SIGN_IMAGE_BASE64_DATA, result.Command);
            Assert.Equal(ResultCode.SUCCESS, result.Result);
            // The first two arguments land swapped: the second ("pdf") goes to Data and the first
            // ("png") to Data2, while the last two keep their order.
            Assert.Equal(new[] { "pdf", "png", "svg", "fp" }, new[] { result.Data, result.Data2, result.Data3, result.Data4 });
            Assert.Equal(ResultCode.PROCESSING, SignPadResult().Result);
        }

        [Fact]
        public void EmptySignImageIsFailed()
        {
            // Empty image data yields FAILED and a null Data.
            SignObjManager.SignPad_UpdateCommandResult_CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA("");

            DalvoRoEvent result = SignPadResult();
            Assert.Equal((int)MainWindow.CMDIDList.CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA, result.Command);
            Assert.Equal(ResultCode.FAILED, result.Result);
            Assert.Null(result.Data);
        }

        [Fact]
        public void NewSignDataIsGivenInTurnThenProcessing()
        {
            // The last sign-pad command is static and shared, so the test fixes it to canvas info
            // rather than relying on whatever an earlier test left.
            SignObjManager.m_nLastSignPadCommandID = (int)MainWindow.CMDIDList.CMDID_UPDATE_SIGN_CANVAS_INFO;
            SignObjManager.SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO("first");
            SignObjManager.SignPad_UpdateCommandResult_CMDID_UPDATE_SIGN_CANVAS_INFO("second");

            DalvoRoEvent result = SignPadResult();
            Assert.Equal((int)MainWindow.CMDIDList.CMDID_UPDATE_SIGN_CANVAS_INFO, result.Command);
            Assert.Equal(ResultCode.NEW_SIGN_DATA, result.Result);
            Assert.Equal("first", result.Data);
            // Queued updates come out one per poll in arrival order, and then the channel falls
            // back to PROCESSING.
            Assert.Equal("second", SignPadResult().Data);
            Assert.Equal(ResultCode.PROCESSING, SignPadResult().Result);
        }

        [Fact]
        public void ClearResultIsGivenForTheClear()
        {
            SignObjManager.SignPad_UpdateCommandResult_CMDID_CLEAR_SIGN_CANVAS_DATA(0);

            DalvoRoEvent result = SignPadResult();
            Assert.Equal((int)MainWindow.CMDIDList.CMDID_CLEAR_SIGN_CANVAS_DATA, result.Command);
            Assert.Equal(ResultCode.SUCCESS, result.Result);
        }

        [Fact]
        public void FailedDeleteOfLocalFileIsFailed()
        {
            SignObjManager.m_nLastSignPadCommandID = (int)MainWindow.CMDIDList.CMDID_DELETE_LOCAL_FILE;
            // A false result for the delete maps to FAILED.
            SignObjManager.SignPad_UpdateCommandResult_CMDID_DELETE_LOCAL_FILE(false);

            Assert.Equal(ResultCode.FAILED, SignPadResult().Result);
        }

        [Fact]
        public void ServiceReviewExitsToConsolePageWithScore()
        {
            // The review score is private and static, so it is set by reflection; the completion
            // reports it as the string "4" in Data2 on the console channel.
            typeof(SignObjManager).GetField("m_nServiceReviewScore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 4);
            SignObjManager.SignPad_UpdateCommandResult_CMDID_SERVICE_REVIEWS_COMPLETED();

            DalvoRoEvent result = ConsoleResult();
            Assert.Equal((int)MainWindow.CMDIDList.CMDID_PUSH_WEBPAGE_TO_SIGNPAD, result.Command);
            Assert.Equal(ResultCode.EXIT_WEB_PAGE, result.Result);
            Assert.Equal("4", result.Data2);
            Assert.Equal(ResultCode.PROCESSING, ConsoleResult().Result);
        }

        [Fact]
        public void DeviceErrorExitsToConsolePage()
        {
            SignObjManager.Console_UpdateCommandResult_SignPadDeviceError();

            // A device error is given once on the console channel, and PROCESSING follows as it
            // does for the other results.
            Assert.Equal(ResultCode.EXIT_WEB_PAGE_DUE_TO_SIGNPAD_ERROR, ConsoleResult().Result);
            Assert.Equal(ResultCode.PROCESSING, ConsoleResult().Result);
        }
    }
}
