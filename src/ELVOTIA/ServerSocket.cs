/*
 * TCP server that accepts any number of clients on one port and gives each a receive thread and a
 * send thread. Received bytes are decoded as UTF-8 and raised through MsgArrived. Outgoing text is
 * appended to a per-client outbox string that the send thread polls and empties. Clients are
 * numbered from 1 in accept order, and that number keys both m_SendMsg and m_ThreadList.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using System.Diagnostics.Contracts;
using System.Security.Permissions;

namespace ELVOTIA
{
    /// <summary>
    /// Carries one decoded receive, or the literal "Listening" raised when a client's receive
    /// thread starts.
    /// </summary>
    public class MsgArrivedArgs : EventArgs
    {
        public readonly string message;

        public MsgArrivedArgs(string msg)
        {
            this.message = msg;
        }
    }

    public class ServerSocket
    {
        #region 全域變數
        //-------------------
        // 全域變數
        //-------------------
        private static readonly object m_Locker = new object();
        private Socket m_Socket = null;
        private Thread m_WaitClient = null;
        /// <summary>
        /// Guarded, like m_ThreadList and m_SendMsg, by m_Locker, which is static and so shared
        /// with every other ServerSocket in the process.
        /// </summary>
        private List<Socket> ConnectSockeList = new List<Socket>();
        /// <summary>
        /// Maps a client number to its [receive, send] threads; index 1 is the send thread, which
        /// ReceiveMessage aborts when its client leaves.
        /// </summary>
        private Dictionary<int, List<Thread>> m_ThreadList = new Dictionary<int, List<Thread>>();
        /// <summary>
        /// Maps a client number to its pending text, where "" means nothing to send. A new client
        /// starts with "Connected", so that is the first text it receives.
        /// </summary>
        private Dictionary<int, string> m_SendMsg = new Dictionary<int, string>();

        public delegate void MsgArrivedEventHandler(Object sender, MsgArrivedArgs eventArgs);
        /// <summary>
        /// Raised on each client's receive thread, never on the thread that called StartServer, so
        /// handlers do their own locking.
        /// </summary>
        public event MsgArrivedEventHandler MsgArrived;
        public ServerSocket()
        {
        }
        #endregion

        #region Socket 伺服器
        /// <summary>
        /// Restarting stops any running server first. Returns 0 on success; a SocketException, such
        /// as binding a port already in use, returns its ErrorCode and puts its message in
        /// errorInfo.
        /// </summary>
        public long StartServer(int port, ref string errorInfo)
        {
            if (m_Socket != null)
            {
                StopServer();
            }

            // create the socket
            try
            {
                m_Socket = new Socket(AddressFamily.InterNetwork,
                                    SocketType.Stream, ProtocolType.Tcp);
                // create the end point from where 
                // you want to accept the connection
                m_Socket.Bind(new IPEndPoint(IPAddress.Any, port));

                // Make the end point listen to incoming connections
                m_Socket.Listen(100);

                //------------------
                // 開啟執行緒等待客戶端的推入
                //------------------
                m_WaitClient = new Thread(WaitClientConnection);
                m_WaitClient.Start();
            }
            catch (SocketException se)
            {
                Console.WriteLine("Exception {0} ", se.Message);
                errorInfo = se.Message;
                return se.ErrorCode;
            }

            return 0;
        }

        public void StopServer()
        {
            if (m_Socket == null)
                return;

            try
            {
                //--------------------
                // 通知客戶端 Stop，等送訊息的執行緒取走 (最多 500 毫秒) 再關閉連線
                //--------------------
                SendMessage("Stop");
                // Polls until every outbox is empty, meaning each send thread has taken the "Stop"
                // text, or until 500 ms pass; with no clients the condition holds at once.
                SpinWait.SpinUntil(() => { lock (m_Locker) { return m_SendMsg.Values.All(s => s == ""); } }, 500);

                //-------------------------------
                // 關閉連線及執行緒
                //-------------------------------
                if (m_Socket != null)
                {
                    // m_Socket is nulled before Close, so the accept loop, woken by the exception
                    // from its blocked Accept, sees null and exits.
                    Socket socket = m_Socket;
                    m_Socket = null;
                    socket.Close();
                }

                //--------------
                // 確保執行緒正常結束
                //--------------
                if (m_WaitClient != null)
                {
                    if (m_WaitClient.Join(500) == false)
                    {
                        m_WaitClient.Abort();
                    }
                    m_WaitClient = null;
                }

                List<KeyValuePair<int, List<Thread>>> threadList;
                lock (m_Locker)
                {
                    // The thread pairs are copied and the maps cleared under the lock. Closing the
                    // client sockets here wakes blocked Receive calls, and the aborts below run
                    // after the lock is released.
                    threadList = m_ThreadList.ToList();
                    m_ThreadList.Clear();
                    m_SendMsg.Clear();
                    ConnectSockeList.ForEach(s => s.Close());
                    ConnectSockeList.Clear();
                }

                foreach (KeyValuePair<int, List<Thread>> paire in threadList)
                {
                    for (int j = 0; j < paire.Value.Count; j++)
                    {
                        paire.Value[j].Abort();
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception {0} ", e.Message);
            }
        }

        void WaitClientConnection()
        {
            // Numbers restart at 1 for each accept thread; StopServer clears both maps, so a
            // restart begins with no old keys.
            int _userCount = 1;
            while (m_Socket != null)
            {
                try
                {
                    Console.WriteLine("等待客戶端的連線：");

                    // Blocks until a client connects; any exception is printed and the loop
                    // re-checks m_Socket.
                    Socket tSocket = m_Socket.Accept();
                    if (tSocket != null)
                    {
                        lock (m_Locker)
                        {
                            // The outbox exists before the send thread starts, so its first poll
                            // finds "Connected".
                            m_SendMsg.Add(_userCount, "Connected");
                            ConnectSockeList.Add(tSocket);
                        }

                        Console.WriteLine("代號為 {0} ({1}) 的客戶端連線成功！", _userCount, tSocket.RemoteEndPoint);

                        //--------------
                        // 收訊息
                        //--------------
                        Thread rec = new Thread(ReceiveMessage);

                        // 建立 ArrayList 儲存執行緒之 Stack "私有" 值 (同一個執行緒不同函式) 並設定第1個參數值為執行緒開始執行時的第一支要執行的函式
                        ArrayList threadData = new ArrayList();
                        threadData.Add(_userCount);
                        threadData.Add(tSocket);

                        // 開始執行執行緒
                        rec.Start(threadData);

                        //--------------
                        // 送訊息
                        //--------------
                        Thread send = new Thread(SendMessage);
                        // 建立 ArrayList 儲存執行緒之 Stack "私有" 值 (同一個執行緒不同函式) 並設定第1個參數值為執行緒開始執行時的第一支要執行的函式
                        // 開啟執行緒
                        threadData = new ArrayList();
                        threadData.Add(_userCount);
                        threadData.Add(tSocket);
                        send.Start(threadData);

                        lock (m_Locker)
                        {
                            m_ThreadList.Add(_userCount, new List<Thread> { rec, send });
                        }
                        _userCount++;
                    }
                }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
        }

        /// <summary>
        /// Broadcast: appends msg to every client's outbox. Texts queued before a send thread
        /// collects them are joined without a separator, so "A" then "B" reach the client as "AB".
        /// Does nothing when no thread pair is registered.
        /// </summary>
        public void SendMessage(string msg)
        {
            if (m_ThreadList.Count == 0)
                return;

            try
            {
                lock (m_Locker)
                {
                    List<int> Keys = new List<int>(m_SendMsg.Keys);
                    foreach (var key in Keys)
                    {
                        m_SendMsg[key] += msg;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Per-client send loop: spins under the lock until the outbox holds text, takes all of it,
        /// resets it to "" and sends it as UTF-8. Once the outbox key is removed, the poll keeps
        /// failing until the thread is aborted.
        /// </summary>
        void SendMessage(object clientSockets)
        {
            ArrayList clientSocketArray = clientSockets as ArrayList; // 取得該客戶端之執行緒 Stack "私有" 值 (該執行緒執行之參數)
            int userCount = (int)clientSocketArray[0]; // 取得該客戶端之編號
            Socket clientSocket = clientSocketArray[1] as Socket; // 取得接收該客戶端之 Socket 物件 (為後續處理收到資料房方便，如轉傳資料等... etc)

            if (clientSocket == null)
                return;

            while (true)
            {
                try
                {
                    string sendMsg = null;
                    while (sendMsg == null)
                    {
                        lock (m_Locker)
                        {
                            if (m_SendMsg.TryGetValue(userCount, out string s))
                            {
                                if (s != "")
                                {
                                    sendMsg = m_SendMsg[userCount];
                                    m_SendMsg[userCount] = "";
                                }
                            }
                        }
                    }

                    byte[] ServerMsg = Encoding.UTF8.GetBytes(sendMsg);
                    clientSocket.Send(ServerMsg); //傳送訊息

                }
                catch (Exception e)
                {
                    // A failed Send, such as one on a closed socket, removes the thread pair and
                    // ends this thread; the outbox entry stays.
                    Console.WriteLine("Exception {0} ", e.Message);
                    Console.WriteLine("代號為 {0} 的客戶端已經離去！訊息傳送失敗！", userCount);
                    lock (m_Locker)
                    {
                        m_ThreadList.Remove(userCount);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Per-client receive loop: announces "Listening" once, then raises MsgArrived for each
        /// chunk. When the peer closes or an error occurs, it drops the client's entries, aborts
        /// the send thread and closes the socket.
        /// </summary>
        void ReceiveMessage(object clientSockets)
        {
            ArrayList clientSocketArray = clientSockets as ArrayList; // 取得該客戶端之執行緒 Stack "私有" 值 (該執行緒執行之參數)
            int userCount = (int)clientSocketArray[0]; // 取得該客戶端之編號
            Socket clientSocket = clientSocketArray[1] as Socket; // 取得接收該客戶端之 Socket 物件 (為後續處理收到資料房方便，如轉傳資料等... etc)

            try
            {
                if (MsgArrived != null)
                    MsgArrived(this, new MsgArrivedArgs("Listening"));
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception {0} ", e.Message);
            }

            while (true)
            {
                try
                {
                    // A read returns at most 1024 bytes, and TCP keeps no message boundaries, so
                    // one event carries whatever bytes this read returned.
                    byte[] RecBuffer = new byte[1024];
                    int RecMsgLen = clientSocket.Receive(RecBuffer);
                    string msg = System.Text.Encoding.UTF8.GetString(RecBuffer, 0, RecMsgLen);

                    // Zero bytes means the peer closed. RecMsgLen is tested first, so msg[0] is
                    // read only on non-empty text; a leading NUL is treated the same way.
                    if (RecMsgLen == 0 || msg[0] == 0)
                    {
                        Console.WriteLine("收到空字串，代號為 {0} 的客戶端可能已經離去！結束 RecviveMessage", userCount);

                        List<Thread> t;
                        lock (m_Locker)
                        {
                            t = m_ThreadList[userCount];
                            m_ThreadList.Remove(userCount);
                            m_SendMsg.Remove(userCount);
                        }
                        t[1].Abort();
                        break;
                    }

                    if (0 < RecMsgLen)
                    {
                        //-------------------
                        // 將訊息送給應用程式
                        //-------------------
                        if (MsgArrived != null)
                            MsgArrived(this, new MsgArrivedArgs(msg));

                        Console.WriteLine("接收到來自 {0} 的訊息為：{1}", clientSocket.RemoteEndPoint, msg);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception {0} ", e.Message);
                    Console.WriteLine("代號為 {0} 的客戶端已經離去！結束 RecviveMessage", userCount);

                    // Handler exceptions also land here, so a MsgArrived handler that throws ends
                    // this client's connection.
                    List<Thread> t = null;
                    lock (m_Locker)
                    {
                        if (m_ThreadList != null)
                        {
                            if (m_ThreadList.TryGetValue(userCount, out t))
                            {
                                m_ThreadList.Remove(userCount);
                            }
                        }

                        m_SendMsg.Remove(userCount);
                    }
                    // t is null when StopServer already took the entry; StopServer then aborts the
                    // threads itself.
                    if (t != null)
                        t[1].Abort();
                    break;
                }

            }

            lock (m_Locker)
            {
                // Both exit paths reach here; the socket is removed from the list before it is
                // closed.
                ConnectSockeList.Remove(clientSocket);
            }
            clientSocket.Close();
        }
        #endregion

    }
}
