/*
 * Declares what the caller may use on TClass: a dialog, a server that pushes a speaker list and
 * reports the current name to a registered window and message, and a separate voice server that
 * pushes commands and hands back received text one message at a time.
 */
using System;

namespace CSharp
{
    /// <summary>
    /// 呼叫端(VB 程式)使用 TClass 的介面
    /// </summary>
    public interface IBase
    {
        System.Windows.Forms.DialogResult ShowDialog();

        #region MIC 語者辨識推播
        long StartServer(int port, ref string errorInfo);
        void StopServer();
        bool SendList(string filePathName);
        string CurrentName { get; }
        void RegWndMsg(IntPtr pWnd, int msgId);
        #endregion

        #region Voice語音指令
        long Voice_StartServer(int port, ref string errorInfo);
        void Voice_StopServer();
        bool Voice_SendText(string cmd, string text);
        string GetOneMsg { get; }
        #endregion
    }
}
