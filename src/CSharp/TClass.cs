/*
 * Facade implementing IBase that forwards to one static FastSwitchSpeaker, one static VoiceCmd and
 * a shared TestForm. Instances are counted with Interlocked, so only the finalizer of the last
 * collected instance closes the form and stops both servers.
 */
using CSharp.DLL;
using CSharp.DLL.VoiceCmd;
using System;
using System.Threading;
using System.Windows.Forms;

namespace CSharp
{
    public class TClass : IBase
    {
        static FastSwitchSpeaker m_FastSwitchSpeaker = new FastSwitchSpeaker();
        static CSharp.DLL.VoiceCmd.VoiceCmd m_VoiceCmd = new CSharp.DLL.VoiceCmd.VoiceCmd();

        static TestForm m_TestForm = new TestForm();
        static int m_InstanceCount = 0;

        public TClass()
        {
            Interlocked.Increment(ref m_InstanceCount);
        }

        ~TClass()
        {
            //--------------
            // 視窗及伺服器是共用的，最後一個實體被回收時才關掉
            //--------------
            if (Interlocked.Decrement(ref m_InstanceCount) > 0)
                return;

            // 在視窗自己的執行緒關閉，之後 ShowDialog 會再建一個
            if (m_TestForm != null && m_TestForm.IsHandleCreated)
                m_TestForm.BeginInvoke(new MethodInvoker(m_TestForm.Close));
            // Nulling the field lets the next ShowDialog build a fresh form.
            m_TestForm = null;
            m_FastSwitchSpeaker.StopServer();
            m_VoiceCmd.StopServer();
        }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            // Recreates the form after the last finalizer released it.
            if (m_TestForm == null)
                m_TestForm = new TestForm();

            if (m_TestForm == null)
                return System.Windows.Forms.DialogResult.None;

            // Modal: blocks the calling thread until the form closes.
            return m_TestForm.ShowDialog();
        }

        #region MIC 語者辨識推播
        public long StartServer(int port, ref string errorInfo)
        {
            return m_FastSwitchSpeaker.StartServer(port, ref errorInfo);
        }

        public void StopServer()
        {
            // Stops only the speaker server; Voice_StopServer stops the command server.
            m_FastSwitchSpeaker.StopServer();
        }

        public bool SendList(string filePathName)
        {
            return m_FastSwitchSpeaker.SendList(filePathName);
        }

        /// <summary>
        /// 取得這一刻聲音主人的IDNM，空學時為空字串
        /// </summary>
        public string CurrentName
        {
            // Reads the label last stored from a client reply, or "" before any reply arrives.
            get { return m_FastSwitchSpeaker.CurrentName; }
        }

        public void RegWndMsg(IntPtr pWnd, int msgId)
        {
            m_FastSwitchSpeaker.RegWndMsg(pWnd, msgId);
            // Both relays post to the same window and message id; wParam tells them apart.
            m_VoiceCmd.RegWndMsg(pWnd, msgId);
        }
        #endregion

        #region Voice語音指令
        /// <summary>
        /// 開啟 SocketServer 伺服器
        /// </summary>
        public long Voice_StartServer(int port, ref string errorInfo)
        {
            // Needs a port other than the one given to StartServer, since both servers bind every
            // IPv4 interface.
            return m_VoiceCmd.StartServer(port, ref errorInfo);
        }

        /// <summary>
        /// 關掉 SocketServer 伺服器
        /// </summary>
        public void Voice_StopServer()
        {
            m_VoiceCmd.StopServer();
        }

        public bool Voice_SendText(string cmd, string text)
        {
            return m_VoiceCmd.SendText(cmd, text);
        }

        public string GetOneMsg
        {
            // Each read removes the oldest queued message; an empty queue gives "".
            get { return m_VoiceCmd.GetLastMsg(0); }
        }
        #endregion
    }
}
