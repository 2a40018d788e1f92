/*
 * Plain data holders with no methods, for the inputs and results of numbered commands and for the
 * command payloads of a sign pad window. The request and response classes both carry nCmdID. Each
 * payload class pairs an integer Command with the data that command carries.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Ink;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Drawing;

namespace ObsaLia
{
    /// <summary>
    /// Command inputs, mostly as public fields; fields left unset keep zero, or null for the
    /// string.
    /// </summary>
    public class DalvoRoMgr_RequestParameters
    {
        public int nCmdID;
        //[CmdResponse_Result0_2_3_2_6_1]
        //[CmdResponse_Result0_2_3_4_1_1]
        //[CmdRequest_Param0_2_3_4_1]
        public int    nSignCanvasRectLeft;
        /// <summary>
        /// The canvas rectangle is an origin plus a width and height, not the four edges that
        /// MyRect uses.
        /// </summary>
        public int    nSignCanvasRectTop;
        public int    nSignCanvasRectWidth;
        public int    nSignCanvasRectHeight;
        //[CmdResponse_Result0_2_6_1]
        //[CmdRequest_Param0_2_6]
        public int nSignCanvasPenWidthLevel;
        public int nSignCanvasPenStyle;
        /// <summary>
        /// Pen color is an unsigned 32-bit value, unlike the other int settings.
        /// </summary>
        public uint nSignCanvasPenColor;
        //[]《SaveImage》
        public int nCropImageHorizontalMargin;
        public int nCropImageVerticalMargin;
        //[设备信息]《Console_Command_GetDeviceInfo》
        public string strParameter1 { get; set; }
    }

    /// <summary>
    /// Every result slot is a string, so a command's output has to be text when it is stored here.
    /// </summary>
    public class DalvoRoMgr_ResponseResults
    {
        public int nCmdID;
        //[CmdResponse_Result0_2_3_2_6_1]
        //[CmdResponse_Result0_2_3_4_1_1]
        public string strResult1 { get; set; }
        public string strResult2 { get; set; }
        public string strResult3 { get; set; }
        public string strResult4 { get; set; }
    }
    //签名画布的布局窗口信息
    public class _SignCanvasObj
    {
        public int ID { get; set; }         //=1//主窗口 ==2//输入窗口
        public int PenWidthLevel { get; set; }  //笔宽
        public int PenStyle { get; set; }     //笔触样式 1:Marker;2:Highlighter
        /// <summary>
        /// Point is written in full because System.Drawing, also imported, has its own Point, which
        /// would make the short name ambiguous. This position uses double coordinates, while Width
        /// and Height are ints.
        /// </summary>
        public System.Windows.Point LeftTopPosition { get; set; }   //左上角位置
        public int Width { get; set; }              //宽
        public int Height { get; set; }             //高
    }
    //一、签名机窗口的3种命令数据结构
    //签名机窗口同步API1: 发送签名机窗口画布窗口信息
    public class _RxUpdateSignCanvasInfo
    {
        public int Command { get; set; }
        public _SignCanvasObj Data { get; set; }       //签名画布的布局窗口信息
    }

    //客户端发送命令-基本命令
    //签名机窗口同步API2: 获取签名机窗口画布上坐标触控点信息
    //签名机窗口同步API3: 获取签名机窗口画布上的签名图片数据
    //签名机窗口同步API4: 清空签名机窗口画布
    //签名机窗口同步API5: 手动更新刷新一次画布显示内容（一般用不到）
    //签名机窗口同步API6: 获取签名机设备型号名
    //签名机窗口同步API7: 获取签名机设备唯一的SN序列号
    //签名机窗口同步API8: 获取签名机窗口画布上多个签名图片数据之ID值
    //签名机窗口同步API16: 要求输入端响应指令，结果返回签名机窗口的版本号
    //签名机窗口同步API17: 要求输入端响应指令，结果返回签名机窗口的OS操作系统版本号
    //签名机窗口同步API18: 要求输入端响应指令，结果返回签名机窗口的硬件Flash存储容量的可用值
    //签名机窗口同步API19: 要求输入端响应指令，结果返回签名机窗口的预留能力值
    //签名机窗口同步API20: 要求输入端响应指令，结果返回签名机窗口的预留能力值Tag1
    //签名机窗口同步API21: 要求输入端响应指令，结果返回签名机窗口的预留能力值Tag2
    public class _RxBasicInfo
    {
        public int Command { get; set; }
        /// <summary>
        /// Data and Data2 are free strings whose meaning depends on Command.
        /// </summary>
        public string Data { get; set; }
        public string Data2 { get; set; }
    }

    public class _PushWebPageInfo
    {
        /// <summary>
        /// A plain int type and a url string, under lowercase names.
        /// </summary>
        public int type { get; set; }
        public string url { get; set; }
    }

    public class _RxPushWebPageToSignPadInfo
    {
        public int Command { get; set; }
        public _PushWebPageInfo Data { get; set; }
    }

    public class _RxSaveImageInfo
    {
        public int Command { get; set; }
        public bool EnableCurrentWebPageSavedAsPDFBase64Data { get; set; }
        public int CropImageHorizontalMargin { get; set; }
        public int CropImageVerticalMargin { get; set; }
    }

    /// <summary>
    /// Data is whether to return the PDF, Data2 to Data4 whether to return each of the three sign
    /// images.
    /// </summary>
    public class _RxMultiSignCompletedInfo
    {
        public int Command { get; set; }
        public string Data { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
        public string Data4 { get; set; }
        /// <summary>
        /// This PDF flag is a bool, while Data to Data4 are strings.
        /// </summary>
        public bool EnableCurrentWebPageSavedAsPDFBase64Data { get; set; }
    }

    public class _RxSaveMultiSignImageInfo
    {
        public int Command { get; set; }
        /// <summary>
        /// ID selects one image, where the single-image payload has no ID.
        /// </summary>
        public int ID { get; set; }
        public int CropImageHorizontalMargin { get; set; }
        public int CropImageVerticalMargin { get; set; }
        /// <summary>
        /// The date-time flag exists only in this payload; _RxSaveImageInfo has the same crop
        /// margins without it.
        /// </summary>
        public bool EnableDateTimeInfo { get; set; } //true:图片内容有时间显示  false:图片内容无时间显示
    }
}
