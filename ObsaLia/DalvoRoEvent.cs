namespace ObsaLia
{
    /// <summary>
    /// State of a polled command result.
    /// </summary>
    public enum ResultCode
    {
        PROCESSING = -1,
        FAILED = 0,
        SUCCESS = 1,
        NEW_SIGN_DATA = 2,
        EXIT_WEB_PAGE = 3,
        EXIT_WEB_PAGE_DUE_TO_SIGNPAD_ERROR = 4,
    }

    /// <summary>
    /// The result that the web page polls for, serialized as JSON; Command echoes the command id.
    /// </summary>
    public class DalvoRoEvent
    {
        public int Command { get; set; }
        public ResultCode Result { get; set; }
        public string Data { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
        public string Data4 { get; set; }
        public string Data5 { get; set; }
        public string Data6 { get; set; }
        public string Data7 { get; set; }
        public string Data8 { get; set; }
        public string Data9 { get; set; }
        public string Data10 { get; set; }
        public string Data11 { get; set; }
    }
}
