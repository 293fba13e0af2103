/*
 * Relays free-form text commands over its own socket server. SendText wraps a command and its text
 * as JSON and broadcasts them to every client. Every received text is queued in m_MsgList and
 * announced by posting the queue length to the registered window; this includes the "Listening"
 * notice ServerSocket raises when a client connects. The host drains the queue with GetLastMsg,
 * which removes what it returns.
 */
using ELVOTIA;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CSharp.DLL.VoiceCmd
{
    class VoiceCmd
    {
        #region 全域變數
        //-------------------
        // 全域變數
        //-------------------
        private static readonly object m_Locker = new object();
        private static ServerSocket m_ServerSocket = new ServerSocket();

        /// <summary>
        /// Kept in arrival order; filled on receive threads and drained by the host, always under
        /// m_Locker.
        /// </summary>
        List<string> m_MsgList = new List<string>();

        /// <summary>
        /// 通知訊息用的IntPtr
        /// </summary>
        private IntPtr m_MsgArrivedNotifyWnd = IntPtr.Zero;
        private int m_MsgArrivedNotifyId;
        #endregion

        /// <summary>
        /// Serialized as {"cmd":...,"msg":...}; a null text becomes "msg":null.
        /// </summary>
        private class JsonCmd
        {
            #region 全域變數
            private string m_Cmd;
            private string m_Msg;
            #endregion
            #region Public Property
            public string cmd
            {
                get { return m_Cmd; }
                set { m_Cmd = value; }
            }

            public string msg
            {
                get { return m_Msg; }
                set { m_Msg = value; }
            }
            #endregion
        }

        #region 公用函數區
        public long StartServer(int port, ref string errorInfo)
        {
            m_ServerSocket.MsgArrived -= MsgArrived;
            m_ServerSocket.MsgArrived += MsgArrived;

            return m_ServerSocket.StartServer(port, ref errorInfo);
        }

        public void StopServer()
        {
            m_ServerSocket.MsgArrived -= MsgArrived;

            m_ServerSocket.StopServer();
        }

        public bool SendText(string cmd, string text)
        {
            // An empty command sends nothing and returns false.
            if (cmd.Length == 0)
                return false;
            try
            {
                JsonCmd json = new JsonCmd();
                json.cmd = cmd;
                json.msg = text;

                // 送給 = > VB or 其它 Client
                m_ServerSocket.SendMessage(JsonConvert.SerializeObject(json));
            }
            catch (Exception e)
            {
                Console.Write("執行 SendText() 期間出現例外: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes and returns the entry at idx, counting from 0 for the oldest; a negative or
        /// too-large idx returns "" and leaves the list alone. Example: with [a, b], GetLastMsg(1)
        /// returns b and leaves [a].
        /// </summary>
        public string GetLastMsg(int idx)
        {
            if (idx < 0)
            {
                return "";
            }

            lock (m_Locker)
            {
                if (m_MsgList.Count <= idx)
                {
                    return "";
                }

                string msg = m_MsgList[idx];

                m_MsgList.RemoveAt(idx);

                return msg;
            }
        }
        #endregion

        #region 通知相關
        //-------------------------
        // 通知
        //-------------------------
        private void MsgArrived(Object sender, MsgArrivedArgs eventArgs)
        {
            int type = (int)ENU_NotifyId.OnReceivedMessage;
            int iCnt = 0;

            lock (m_Locker)
            {
                m_MsgList.Add(eventArgs.message);
                // Count is read inside the lock, so lParam matches the queue length right after
                // this add.
                iCnt = m_MsgList.Count;
            }

            // wParam is OnReceivedMessage, which lets a host that registered one window for both
            // relays tell this notice apart.
            W32Api.PostMessage(MsgArrivedNotifyWnd, MsgArrivedNotifyId, type, iCnt);
        }

        public IntPtr MsgArrivedNotifyWnd
        {
            get { return m_MsgArrivedNotifyWnd; }
            set { m_MsgArrivedNotifyWnd = value; }
        }

        public int MsgArrivedNotifyId
        {
            get { return m_MsgArrivedNotifyId; }
            set { m_MsgArrivedNotifyId = value; }
        }

        public void RegWndMsg(IntPtr pWnd, int msgId)
        {
            MsgArrivedNotifyWnd = pWnd;
            MsgArrivedNotifyId = msgId;
        }
        #endregion
    }

}
