/*
 * Reads commands from standard input, one per line, and forwards each to a single TClass through
 * the IBase interface, printing whatever the call returns. The caller's window and message ids are
 * registered before any command runs. The loop ends at end of input or on "quit", and both servers
 * are then stopped.
 */
using CSharp;
using System;

namespace Example
{
    /// <summary>
    /// 範例：扮演呼叫端(VB 程式)，從標準輸入一行一個指令呼叫 TClass，印出回傳值
    /// </summary>
    class Program
    {
        // 呼叫端自己的視窗代碼及訊息代碼 (WM_USER + 1)
        static readonly IntPtr m_Wnd = new IntPtr(0x1001);
        const int m_MsgId = 0x0401;

        [STAThread]
        static void Main()
        {
            IBase tClass = new TClass();
            tClass.RegWndMsg(m_Wnd, m_MsgId);

            string line;
            // ReadLine returns null at end of input, as with a piped file, so the loop also ends
            // without "quit".
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // Splitting into at most two parts keeps spaces inside the argument: "say open 開庭
                // now" gives "say" and "open 開庭 now", and case "say" then splits that into "open"
                // and "開庭 now".
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string arg = words.Length > 1 ? words[1].Trim() : "";
                string errorInfo = "";
                try
                {
                    switch (words[0])
                    {
                        // A non-numeric or empty port makes int.Parse throw FormatException, which
                        // is caught below; on success, errorInfo is printed after the returned
                        // code.
                        case "start": Console.WriteLine("{0} {1}", tClass.StartServer(int.Parse(arg), ref errorInfo), errorInfo); break;
                        case "stop": tClass.StopServer(); break;
                        case "list": Console.WriteLine(tClass.SendList(arg)); break;
                        case "name": Console.WriteLine(tClass.CurrentName); break;
                        case "vstart": Console.WriteLine("{0} {1}", tClass.Voice_StartServer(int.Parse(arg), ref errorInfo), errorInfo); break;
                        case "vstop": tClass.Voice_StopServer(); break;
                        case "say":
                            string[] cmdText = arg.Split(new[] { ' ' }, 2);
                            Console.WriteLine(tClass.Voice_SendText(cmdText[0], cmdText.Length > 1 ? cmdText[1] : ""));
                            break;
                        case "msg": Console.WriteLine(tClass.GetOneMsg); break;
                        case "dialog": Console.WriteLine(tClass.ShowDialog()); break;
                        default: Console.WriteLine("指令：start PORT, stop, list FILE, name, vstart PORT, vstop, say CMD TEXT, msg, dialog, quit"); break;
                    }
                }
                catch (FormatException e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            // Both servers are stopped on exit, whether or not a command started them.
            tClass.StopServer();
            tClass.Voice_StopServer();
        }
    }
}
