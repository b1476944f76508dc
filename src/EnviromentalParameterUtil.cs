using System;
using System.Runtime.InteropServices;


/// <summary>
/// P/Invoke wrappers over the shared-memory library; every call is keyed by the same server name
/// string.
/// </summary>
public class EnviromentalParameterUtil
{


    /// <summary>
    /// Every native call below returns one of these codes.
    /// </summary>
    public enum ErrorState
    {
        UnKnown = -1,
        OK = 0,
        AlreadyInitialized = 0x00000001,
        NotInitialized = 0x00000002,
    }

    /// <summary>
    /// Called back by the native library for each message; pData is only read for nSize bytes
    /// inside the call, so the handler copies it out before returning.
    /// </summary>
    public delegate bool MsgDelegate(String pRoute, IntPtr pData, Int32 nSize);
    /*
         * szServerName: 服务名称
         * bServer: false, 作为客户端，从其他进程获取数据
         *          true, 作为服务器，向客户端发送数据
         * return: ErrorState，请参考ErrorState
         */
    [DllImport("SREnviromentalParameter", CallingConvention = CallingConvention.StdCall)]
    public static extern ErrorState Initialize(String szServerName, [MarshalAs(UnmanagedType.Bool)] Boolean bServer);

    /*
     * 获取内存数据时，由客户端调用
     * szServerName: 服务名称
     */
    [DllImport("SREnviromentalParameter", CallingConvention = CallingConvention.StdCall)]
    public static extern ErrorState RegMsgHandler(String szServerName, MsgDelegate pFunc);

    /*
     * 账户登出时调用
     * szServerName: 服务名称
     */
    [DllImport("SREnviromentalParameter", CallingConvention = CallingConvention.StdCall)]
    public static extern ErrorState CloseWRParameterCache(String szServerName);
    /*
     * szServerName: 服务名称
     * cacheName: 内存地址
     * msg: 数据
     * nSize: 所要发送的数据的大小
     */
    [DllImport("SREnviromentalParameter", CallingConvention = CallingConvention.StdCall)]
    public static extern ErrorState WriteData(String szServerName, String cacheName, Byte[] msg, Int32 nSize);

    /*
     * 客户端发送该标识后，服务端会根据RegMsgHandler的callback进行返回数据
     */
    [DllImport("SREnviromentalParameter", CallingConvention = CallingConvention.StdCall)]
    public static extern ErrorState UpdateData(String szServerName);
}
