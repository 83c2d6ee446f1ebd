/*
 * Declares the native security-key library's entry points and its status, PIN, LED, control,
 * directory and file-type codes, plus two display helpers. Every device call takes the same
 * caller-held context byte array as its first argument and returns a UInt32 status, which the
 * caller compares with S_SUCCESS or the E_ constants. Msg turns such a status into the library's
 * own text and shows it in a message box. HexStr renders a byte array as hex text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace U2000.TokenInterop
{
    public class ETokenNative
    {
        /// <summary>
        /// Every DllImport below binds to this name, so moving to another library file means
        /// changing only this constant.
        /// </summary>
        public const string file = "CIPS.DLL";  // 加密锁 dll

        /////返回值
        public const UInt32 S_SUCCESS = 0x00000000;

        /// <summary>
        /// Failure statuses: callers compare a call's return value for equality with these, and any
        /// status can be handed to Msg for display.
        /// </summary>
        public const UInt32 E_KEY_REMOVED = 0xF0000001;
        public const UInt32 E_INVALID_PARAMETER = 0xF0000002;
        public const UInt32 E_COMM_ERROR = 0xF0000003;
        public const UInt32 E_INSUFFICIENT_BUFFER = 0xF0000004;
        public const UInt32 E_NO_LIST = 0xF0000005;
        public const UInt32 E_DEVPIN_NOT_CHECK = 0xF0000006;
        public const UInt32 E_USERPIN_NOT_CHECK = 0xF0000007;
        public const UInt32 E_RSA_FILE_FORMAT_ERROR = 0xF0000008;
        public const UInt32 E_DIR_NOT_FOUND = 0xF0000009;
        public const UInt32 E_ACCESS_DENIED = 0xF000000a;
        public const UInt32 E_ALREADY_INITIALIZED = 0xF000000b;
        public const UInt32 E_INCORRECT_PIN = 0xF0000C00;
        public const UInt32 E_DF_SIZE = 0xF000000d;
        public const UInt32 E_FILE_EXIST = 0xF000000e;
        public const UInt32 E_UNSUPPORTED = 0xF000000f;
        public const UInt32 E_FILE_NOT_FOUND = 0xf0000010;
        public const UInt32 E_ALREADY_OPENED = 0xf0000011;
        public const UInt32 E_DIRECTORY_EXIST = 0xf0000012;
        public const UInt32 E_CODE_RANGE = 0xf0000013;
        public const UInt32 E_INVALID_POINTER = 0xf0000014;
        public const UInt32 E_GENERAL_FILESYSTEM = 0xf0000015;
        public const UInt32 E_OFFSET_BEYOND = 0xf0000016;
        public const UInt32 E_FILE_TYPE_MISMATCH = 0xf0000017;
        public const UInt32 E_PIN_BLOCKED = 0xf0000018;
        public const UInt32 E_INVALID_CONTEXT = 0xf0000019;
        public const UInt32 E_ERROR_UNKNOWN = 0xffffffff;

        // pin 类型常数
        public const UInt32 USER_PIN = 0x00000000;// user pin type
        public const UInt32 DEV_PIN = 0x00000001;	// developer pin type

        //灯状态
        public const UInt32 LED_UP = 0x00000001;	 // on
        public const UInt32 LED_DOWN = 0x00000002;	// off
        public const UInt32 LED_WINK = 0x00000003;	// blinking

        // 获得加密狗信息
        public const UInt32 GET_DEVICE_TYPE = 0x00000011;
        public const UInt32 GET_SERIAL_NUMBER = 0x00000012;
        public const UInt32 GET_DEVICE_USABLE_SPACE = 0x00000013;
        public const UInt32 GET_DEVICE_ATR = 0x00000014;
        public const UInt32 GET_CUSTOMER_NAME = 0x00000015;
        public const UInt32 GET_MANUFACTURE_DATE = 0x00000016;
        public const UInt32 GET_DF_AVAILABLE_SPACE = 0x00000017;
        public const UInt32 GET_EF_INFO = 0x00000018;
        public const UInt32 GET_COS_VERSION = 0x00000019;

        // 设置加密狗参数
        public const UInt32 SET_DEVICE_ATR = 0x00000021;
        public const UInt32 SET_DEVICE_TYPE = 0x00000022;
        public const UInt32 SET_SHELL_KEY = 0x00000023;
        public const UInt32 SET_CUSTOMER_NAME = 0x00000024;

        public const UInt32 RESET_DEVICE = 0x00000031;

        //目录类型
        public const UInt32 CREATE_ROOT_DIR = 0x00000000;
        public const UInt32 CREATE_SUB_DIR = 0x00000001;

        public const UInt32 CREATE_NEW = 0x00000000;
        public const UInt32 UPDATE_FILE = 0x00000001;

        //文件类型
        public const byte FILE_TYPE_EXE = 0x00;
        public const byte FILE_TYPE_DATA = 0x01;
        public const byte FILE_TYPE_RSA_PUBLIC = 0x02;
        public const byte FILE_TYPE_RSA_PRIVATE = 0x03;
        public const byte FILE_TYPE_INTERNAL_EXE = 0x04;

        ////声明api函数

        [DllImport(file, EntryPoint = "ETEnum")]
        public static extern UInt32 ETEnum(byte[] pETCtx, ref UInt32 pdwDeviceCount);

        /// <summary>
        /// No import here turns a failure status into an exception, so every caller must check the
        /// returned UInt32 itself.
        /// </summary>
        [DllImport(file, EntryPoint = "ETOpen")]
        public static extern UInt32 ETOpen(byte[] pETCtx);

        [DllImport(file, EntryPoint = "ETClose")]
        public static extern UInt32 ETClose(byte[] pETCtx);

        /// <summary>
        /// Path and ID strings are marshalled with the default DllImport charset, which is ANSI on
        /// .NET Framework.
        /// </summary>
        [DllImport(file, EntryPoint = "ETChangeDir")]
        public static extern UInt32 ETChangeDir(byte[] pETCtx, String lpszPath);

        [DllImport(file, EntryPoint = "ETEraseDir")]
        public static extern UInt32 ETEraseDir(byte[] pETCtx, String lpszDirID);

        ////建立目录ETCreateDir
        [DllImport(file, EntryPoint = "ETCreateDir")]
        public static extern UInt32 ETCreateDir(
               byte[] pETCtx,
               String lpszDirID,
               UInt32 dwDirSize,
               UInt32 dwFlags);

        /// <summary>
        /// Each PIN length is passed separately from its array, so it must not exceed that array's
        /// length; dwPinType takes USER_PIN or DEV_PIN.
        /// </summary>
        [DllImport(file, EntryPoint = "ETChangePin")]
        //修改PIN：密码重置
        public static extern UInt32 ETChangePin(
               byte[] pETCtx,
               byte[] pbOldPin,
               UInt32 dwOldPinLen,
               byte[] pbNewPin,
               UInt32 dwNewPinLen,
               UInt32 dwPinType,
               byte byPinTryCount);

        [DllImport(file, EntryPoint = "ETVerifyPin")]
        public static extern UInt32 ETVerifyPin(
               byte[] pETCtx,
               byte[] pbPin,
               UInt32 dwPinLen,
               UInt32 dwPinType);

        [DllImport(file, EntryPoint = "ETCreateFile")]
        public static extern UInt32 ETCreateFile(
               byte[] pETCtx,
               String lpszFileID,
               UInt32 dwFileSize,
               byte bFileType);

        /// <summary>
        /// Buffer sizes here and in ETExecute are int, while ETControl takes UInt32 sizes, so
        /// callers cast differently depending on the call.
        /// </summary>
        [DllImport(file, EntryPoint = "ETWriteFile")]
        public static extern UInt32 ETWriteFile(
               byte[] pETCtx,
               String lpszFileID,
               UInt32 dwOffset,
               byte[] pBuffer,
               int dwBufferSize);

        /// <summary>
        /// pdwBytesReturned is passed by ref so the native side can report how many output bytes it
        /// filled.
        /// </summary>
        [DllImport(file, EntryPoint = "ETExecute")]
        public static extern UInt32 ETExecute(
               byte[] pETCtx,
               String lpszFileID,
               byte[] pInBuffer,
               int dwInbufferSize,
               byte[] pOutBuffer,
               int dwOutBufferSize,
               ref UInt32 pdwBytesReturned);

        [DllImport(file, EntryPoint = "ETControl")]
        public static extern UInt32 ETControl(
               byte[] pETCtx,
               UInt32 dwCtlCode,
               byte[] pInBuffer,
               UInt32 dwInbufferSize,
               byte[] pOutBuffer,
               UInt32 dwOutBufferSize,
               ref UInt32 pdwBytesReturned);

        //消息格式化
        [DllImport(file, EntryPoint = "ETFormatErrorMessage")]
        private static extern UInt32 ETFormatErrorMessage(UInt32 dwRet,
                StringBuilder lpszMessage, UInt32 dwMsgBufLen);

        //返回信息
        static StringBuilder sbMsg = new StringBuilder(100);// 信息串
        /// <summary>
        /// Fills the static sbMsg buffer with the library's text for dwRet, using its 100-character
        /// capacity as the limit, then shows that text modally under caption. All callers share
        /// this one buffer.
        /// </summary>
        public static void Msg(UInt32 dwRet, string caption)
        {
            ETFormatErrorMessage(dwRet, sbMsg, (uint)sbMsg.Capacity);
            MessageBox.Show(sbMsg.ToString(), caption);
        }

        // byte[] 转成 string
        public static String HexStr(byte[] bytes)
        {
            // Each byte is written in uppercase hex without zero padding, so {0x0A, 0x1F} gives
            // "A1F". An empty array yields an empty string, and a null array throws
            // NullReferenceException.
            String s = "";
            for (int i = 0; i < bytes.Length; i++)
                s += String.Format("{0}", bytes[i].ToString("X"));
            return s;
        }

    }
}
