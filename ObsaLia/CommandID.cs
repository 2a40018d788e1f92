/*
 * Each constant is a compile-time cast of the MainWindow.CMDIDList member of the same name, so no
 * number is written twice. Reordering or renumbering the enum changes these values and every
 * switch that uses them. A new command needs an enum member and a matching line here before
 * SignObjManager can handle it.
 */
namespace ObsaLia
{
    /// <summary>
    /// Command ids of the web page's JSON commands, as int constants for SignObjManager's switches;
    /// their values are those of MainWindow.CMDIDList, which MainWindow switches on.
    /// </summary>
    class CommandID
    {
        /// <summary>
        /// Because these are const fields, each one can serve directly as an int case label, with
        /// no cast at the switch.
        /// </summary>
        public const int CMDID_INITIAL = (int)MainWindow.CMDIDList.CMDID_INITIAL;
        public const int CMDID_GET_VERSION = (int)MainWindow.CMDIDList.CMDID_GET_VERSION;
        public const int CMDID_GET_SIGNPAD_ID = (int)MainWindow.CMDIDList.CMDID_GET_SIGNPAD_ID;
        public const int CMDID_UNINITIAL = (int)MainWindow.CMDIDList.CMDID_UNINITIAL;
        public const int CMDID_SIGN_COMPLETED = (int)MainWindow.CMDIDList.CMDID_SIGN_COMPLETED;
        public const int CMDID_SERVICE_REVIEWS_COMPLETED = (int)MainWindow.CMDIDList.CMDID_SERVICE_REVIEWS_COMPLETED;
        public const int CMDID_UPDATE_SIGN_CANVAS_INFO = (int)MainWindow.CMDIDList.CMDID_UPDATE_SIGN_CANVAS_INFO;
        public const int CMDID_PUSH_WEBPAGE_TO_SIGNPAD = (int)MainWindow.CMDIDList.CMDID_PUSH_WEBPAGE_TO_SIGNPAD;
        public const int CMDID_ENABLE_SIGNPAD_MOUSE = (int)MainWindow.CMDIDList.CMDID_ENABLE_SIGNPAD_MOUSE;
        public const int CMDID_CLEAR_SIGN_CANVAS_DATA = (int)MainWindow.CMDIDList.CMDID_CLEAR_SIGN_CANVAS_DATA;
        public const int CMDID_GET_SIGN_IMAGE_BASE64_DATA = (int)MainWindow.CMDIDList.CMDID_GET_SIGN_IMAGE_BASE64_DATA;
        public const int CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA = (int)MainWindow.CMDIDList.CMDID_GET_MULTI_SIGN_IMAGE_BASE64_DATA;
        public const int CMDID_MULTI_SIGN_COMPLETED = (int)MainWindow.CMDIDList.CMDID_MULTI_SIGN_COMPLETED;
        public const int CMDID_DELETE_LOCAL_FILE = (int)MainWindow.CMDIDList.CMDID_DELETE_LOCAL_FILE;
        public const int CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA = (int)MainWindow.CMDIDList.CMDID_GET_FINAL_SIGN_IMAGE_BASE64_DATA;
    }
}
