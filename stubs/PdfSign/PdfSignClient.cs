// Stand-in for PdfSign, the signature pad's SDK, which drives the device. There is no pad here: the
// client answers each call with success, and "signs" a PDF by writing the input file to the output
// file, then raising SignEnd for the same session a moment after StartSign has returned.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace PdfSign
{
    public enum ErrorCode
    {
        SUCCESS,
        E_INVALID_PARAMETER,
        E_FILE_NOT_EXIST,
        E_NOT_PDF_FILE,
        E_OUTPUT_FILE_WRITE_FAIL,
        PPLD1000_ERR_SUCCESS,
        PPLD1000_ERR_NOT_READY,
        PPLD1000_ERR_SHOW_RATING,
        PPLD1000_ERR_USB_DEV_REMOVED,
    }

    public enum DeviceType
    {
        LD1000,
    }

    public enum InputFileType
    {
        PdfFile,
    }

    public class SignParam
    {
        public string InputFile { get; set; }
        public string OutputFile { get; set; }
        public string Password { get; set; }
        public int StrokeThickness { get; set; }
        public Color StrokeColor { get; set; }
        public List<Color> FingerprintColors { get; set; }
        public Guid SessionId { get; set; }
        public bool ShowSignRect { get; set; }
        public InputFileType InputFileType { get; set; }
        public bool EnableDateTimeInfo { get; set; }
    }

    public class SignImage
    {
    }

    public class SignEndArgs : EventArgs
    {
        public ErrorCode ErrorCode { get; set; }
        public Guid SessionId { get; set; }
        public List<SignImage> Signatures { get; set; }
    }

    public class FingerprintEventArgs : EventArgs
    {
    }

    public interface LD1000Control
    {
        string PPLD1000_GetVersion();
        string PPLD1000_GetSerial();
        ErrorCode PPLD1000_UnInitial();
        ErrorCode PPLD1000_Abort();
    }

    public class PdfSignClient : LD1000Control
    {
        public event EventHandler<SignEndArgs> SignEnd;
        public event EventHandler<FingerprintEventArgs> FingerprintEvent;

        public ErrorCode PPLD1000_Initial(DeviceType deviceType, string logoPath)
        {
            return ErrorCode.PPLD1000_ERR_SUCCESS;
        }

        public ErrorCode PPLD1000_SetLogoImage(string logoPath)
        {
            return ErrorCode.PPLD1000_ERR_SUCCESS;
        }

        public ErrorCode PPLD1000_StartSign(SignParam param)
        {
            File.Copy(param.InputFile, param.OutputFile, true);
            SignEndArgs args = new SignEndArgs { ErrorCode = ErrorCode.PPLD1000_ERR_SUCCESS, SessionId = param.SessionId, Signatures = new List<SignImage>() };
            Task.Delay(100).ContinueWith(_ => SignEnd?.Invoke(this, args));
            return ErrorCode.PPLD1000_ERR_SUCCESS;
        }

        public ErrorCode PPLD1000_ClearCurrentFingerprint()
        {
            return ErrorCode.PPLD1000_ERR_SUCCESS;
        }

        string LD1000Control.PPLD1000_GetVersion()
        {
            return typeof(PdfSignClient).Assembly.GetName().Version.ToString();
        }

        string LD1000Control.PPLD1000_GetSerial()
        {
            return string.Empty;
        }

        ErrorCode LD1000Control.PPLD1000_UnInitial()
        {
            return ErrorCode.PPLD1000_ERR_SUCCESS;
        }

        ErrorCode LD1000Control.PPLD1000_Abort()
        {
            return ErrorCode.PPLD1000_ERR_SUCCESS;
        }
    }
}
