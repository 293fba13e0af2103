namespace CSharp.DLL
{
    /// <summary>
    /// 通知呼叫端視窗的種類 (PostMessage 的 wParam)
    /// </summary>
    public enum ENU_NotifyId
    {
        OnListening,
        OnReceivedText,
        OnReceivedMessage
    }
}
