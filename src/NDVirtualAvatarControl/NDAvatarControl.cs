/*
 * Connects the app to an external avatar program through the native shared-parameter channel named
 * by Const.ServerName. Initialize launches the program hidden, joins the channel as a client and
 * registers MsgDelegateFun as the callback. The callback keeps the latest non-empty AvatarData
 * text in dataBuffer, which UpdateData returns. Enable writes "1" or "0" to the webcam switch
 * channel, and Uninitialize sends "Quit" before closing the cache.
 */
using AvatarControl;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace NDVirtualAvatarControl
{
    [AvatarControlFlag(Const.LOD)]
    public class NDAvatarControl : IAvatarControl
    {
        #region IAvatarControl interface
        public String Vision { get; } = "v1.0.0";
        public String AvatarDataType { get; } = Const.LOD;
        public String ControlType { get; }
        public Boolean Enable
        {
            get { return _enable; }
            // Writes on every set, even when the value is unchanged, and stores _enable only after
            // the write.
            set
            {
                if (value)
                {
                    PlayNDAvatar();
                }
                else
                {
                    StopNDAvatar();
                }
                _enable = value;
            }
        }
        public void Initialize(Action<Boolean> finish)
        {
            // A repeat call skips setup and only reports the stored result to finish.
            if (!_isInit)
            {
                String nDAvatarExePath = Path.Combine(Application.dataPath, "../Plugins/NDAvatar/Project.exe");
                Process AxisAvatarProject = new Process();
                AxisAvatarProject.StartInfo.FileName = nDAvatarExePath;
                AxisAvatarProject.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                AxisAvatarProject.Start();
                // Dispose releases this Process object only; the started program keeps running.
                AxisAvatarProject.Dispose();

                Debug.LogError("内存写入初始化");

                EnviromentalParameterUtil.ErrorState state = EnviromentalParameterUtil.Initialize(Const.ServerName, false);
                _msgHandler = MsgDelegateFun;
                // If joining the channel fails, no handler is registered and _isInit stays false.
                if (state == EnviromentalParameterUtil.ErrorState.OK)
                {
                    state = EnviromentalParameterUtil.RegMsgHandler(Const.ServerName, _msgHandler);
                }
                _isInit = state == EnviromentalParameterUtil.ErrorState.OK;
                // Clears the flag without sending "0" to the avatar program.
                _enable = false;
            }
            finish(_isInit);
        }
        /// <summary>
        /// Returns whatever the callback last stored, which is null until an AvatarData message
        /// arrives.
        /// </summary>
        public String UpdateData()
        {
            EnviromentalParameterUtil.UpdateData(Const.ServerName);
            return dataBuffer;
        }
        public void Uninitialize()
        {
            if (_isInit)
            {
                Debug.LogError("关闭NDAvatarControl");

                // The order is write "Quit", ask for an update, then close the cache.
                Int32 DataSize = Encoding.UTF8.GetByteCount("Quit");
                EnviromentalParameterUtil.WriteData(Const.ServerName, Const.ApplicationData, Encoding.UTF8.GetBytes("Quit"), DataSize);
                EnviromentalParameterUtil.UpdateData(Const.ServerName);
                EnviromentalParameterUtil.CloseWRParameterCache(Const.ServerName);

                _isInit = false;
            }
        }
        #endregion

        #region private function
        private void PlayNDAvatar()
        {
            Int32 DataSize = Encoding.UTF8.GetByteCount("1");
            EnviromentalParameterUtil.WriteData(Const.ServerName, Const.SwitchWebCamera, Encoding.UTF8.GetBytes("1"), DataSize);
        }
        private void StopNDAvatar()
        {
            Int32 DataSize = Encoding.UTF8.GetByteCount("0");
            EnviromentalParameterUtil.WriteData(Const.ServerName, Const.SwitchWebCamera, Encoding.UTF8.GetBytes("0"), DataSize);
        }

        /// <summary>
        /// For example, bytes 61 62 00 00 with nSize 4 give a length of 2 and the result "ab". With
        /// no zero byte, all nSize bytes are decoded.
        /// </summary>
        private String GetStringFromBytes(Byte[] btInput, Int32 nSize, Boolean bUseUTF8 = false)
        {
            Int32 nTrueLen = 0;
            // Counts the bytes before the first zero, so the zero padding is dropped.
            while (nTrueLen < nSize && btInput[nTrueLen] != 0)
            {
                ++nTrueLen;
            }
            String szResult = "nothing";

            Encoding encoding;
            if (bUseUTF8)
                encoding = Encoding.UTF8;
            else
                encoding = Encoding.Default;

            if (encoding != null)
            {
                szResult = encoding.GetString(btInput, 0, nTrueLen);
            }
            return szResult;
        }

        private Boolean MsgDelegateFun(String strRoute, IntPtr pData, Int32 nSize)
        {
            // Copies exactly nSize bytes from the native pointer into a managed array before
            // decoding them.
            Byte[] btMsgContent = new Byte[nSize];
            Marshal.Copy(pData, btMsgContent, 0, nSize);

            String strMsgContent = GetStringFromBytes(btMsgContent, nSize, true);
            // Messages on other routes are ignored, and an empty one leaves the previous buffer
            // unchanged. Every path returns true.
            if (strRoute == Const.AvatarData)
            {
                if (string.IsNullOrEmpty(strMsgContent))
                {
                    return true;
                }
                dataBuffer = strMsgContent;
            }

            return true;
        }
        #endregion

        #region private member
        private Boolean _isInit = false;
        private Boolean _enable = false;
        /// <summary>
        /// Holding the delegate in a field keeps it from being garbage-collected while native code
        /// still holds the callback.
        /// </summary>
        private EnviromentalParameterUtil.MsgDelegate _msgHandler = null;
        private String dataBuffer;
        #endregion
    }

    public static class Const
    {
        public const String ServerName = "NDAvatarServer";
        /// <summary>
        /// These channel names are built from ServerName, so AvatarData becomes
        /// "NDAvatarServer_AvatarData".
        /// </summary>
        public const String AvatarData = ServerName + "_AvatarData";
        public const String ApplicationData = ServerName + "_ApplicationData";
        public const String SwitchWebCamera = ServerName + "_SwitchWebCamera";
        public const String LOD = "LOD";
    }

}
