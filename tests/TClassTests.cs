/*
 * Drives one shared TClass as a real TCP client over loopback and checks what each server pushes,
 * what it reports back, and how it stops. Each test starts a server on a free port, connects,
 * asserts, and stops the server in finally so the next test starts clean. Helpers read until a
 * marker, because TCP can split or join messages, and poll values that the server's own thread
 * updates.
 */
using CSharp;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// TClass 的伺服器是 static，測試不可並行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class TClassTests
    {
        // TClass 的伺服器是共用的，測試都用這一個
        static readonly TClass m_TClass = new TClass();

        /// <summary>
        /// Lets StartAndConnect take either StartServer or Voice_StartServer, since both have this
        /// signature.
        /// </summary>
        delegate long StartFn(int port, ref string errorInfo);

        // 在空的 loopback 埠開伺服器，連上一個已收到 "Connected" 的客戶端
        static TcpClient StartAndConnect(StartFn start)
        {
            // Port 0 lets the system choose a free port. The listener is stopped before the port
            // is handed to TClass to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string errorInfo = "";
            Assert.Equal(0, start(port, ref errorInfo));
            return Connect(port);
        }

        static TcpClient Connect(int port)
        {
            TcpClient client = new TcpClient("127.0.0.1", port);
            // With a receive timeout, a read that never gets data throws after 5 seconds instead
            // of hanging the test.
            client.ReceiveTimeout = 5000;
            Assert.Equal("Connected", Read(client, "Connected"));
            return client;
        }

        // 讀到 until 為止 (TCP 沒有分包，訊息可能黏在一起)
        static string Read(TcpClient client, string until)
        {
            string text = "";
            byte[] buf = new byte[4096];
            while (!text.Contains(until))
            {
                int n = client.GetStream().Read(buf, 0, buf.Length);
                // A read of zero bytes means the server closed the connection, so the loop returns
                // what it has even without the marker.
                if (n == 0)
                    break;
                text += Encoding.UTF8.GetString(buf, 0, n);
            }
            return text;
        }

        static void Send(TcpClient client, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        // 伺服器在自己的執行緒收訊息：輪詢到 done 成立或逾時
        static string Poll(Func<string> read, Func<string, bool> done)
        {
            string value = read();
            // Waits at most 100 × 50 ms, about 5 seconds, and returns the last value read, so a
            // failed assertion shows what was actually seen.
            for (int i = 0; i < 100 && !done(value); i++)
            {
                Thread.Sleep(50);
                value = read();
            }
            return value;
        }

        // 另一個 TClass 被回收 (呼叫端放掉了它)
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DropAnotherTClass()
        {
            // NoInlining keeps this instance from lingering in the caller, so the forced
            // collection that follows can reclaim it and run pending finalizers.
            new TClass();
        }

        [Fact]
        public void StartServer_ClientGetsConnectedThenStop_PortInUseFails()
        {
            try
            {
                // Both clients are connected to the same server, whose port is the remote port of
                // the first client.
                using (TcpClient client = StartAndConnect(m_TClass.StartServer))
                using (TcpClient other = Connect(((IPEndPoint)client.Client.RemoteEndPoint).Port))
                {
                    int port = ((IPEndPoint)client.Client.RemoteEndPoint).Port;
                    string errorInfo = "";
                    // The voice server must refuse a port the main server already holds, returning
                    // non-zero and filling errorInfo.
                    Assert.NotEqual(0, m_TClass.Voice_StartServer(port, ref errorInfo));
                    Assert.NotEqual("", errorInfo);
                    m_TClass.Voice_StopServer();

                    // 其他實體被回收，共用的伺服器照常服務；有客戶端連上又離去
                    DropAnotherTClass();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    // The shared server must still accept a client after the other instance is
                    // collected. The pause lets it handle that client leaving before StopServer.
                    Connect(port).Close();
                    Thread.Sleep(200);

                    // 每個客戶端都收到 "Stop"，連線被關閉
                    m_TClass.StopServer();
                    foreach (TcpClient c in new[] { client, other })
                    {
                        Assert.Equal("Stop", Read(c, "Stop"));
                        // After "Stop", a read of zero bytes shows the server closed the
                        // connection.
                        Assert.Equal(0, c.GetStream().Read(new byte[1], 0, 1));
                    }

                    // 重新開啟後，新的客戶端都有服務
                    using (TcpClient again = StartAndConnect(m_TClass.StartServer))
                    using (Connect(((IPEndPoint)again.Client.RemoteEndPoint).Port)) { }
                }
            }
            finally
            {
                m_TClass.StopServer();
            }
        }

        [Fact]
        public void ShowDialog_ShowsTestFormUntilClosed_AfterAnotherTClassIsCollected()
        {
            DropAnotherTClass();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // The Forms timer ticks on the message loop that the modal ShowDialog runs, so it
                // can close the form; a modal form closed this way returns Cancel.
                timer.Tick += (s, e) => Application.OpenForms[0].Close();
                timer.Start();
                Assert.Equal(DialogResult.Cancel, m_TClass.ShowDialog());
            }
        }

        [Fact]
        public void SendList_PushesNonJudgesWithNumericClid()
        {
            string file = Path.GetTempFileName();
            // The judge entry has clid "0", and the test expects it to be left out, so the pushed
            // list holds only the two parties.
            File.WriteAllText(file, "{\"courtkind\":\"民事\",\"litigant\":["
                + "{\"idnm\":\"審判長法官\",\"clnm\":\"王法官\",\"clid\":\"0\"},"
                + "{\"idnm\":\"原告\",\"clnm\":\"陳大文\",\"clid\":\"2\"},"
                + "{\"idnm\":\"被告\",\"clnm\":\"林小明\",\"clid\":\"8\"}]}");
            try
            {
                using (TcpClient client = StartAndConnect(m_TClass.StartServer))
                {
                    Assert.True(m_TClass.SendList(file));
                    // The pushed list ends with the Names array and then the object, so "]}" marks
                    // a complete message.
                    JObject data = JObject.Parse(Read(client, "]}"));

                    Assert.Equal("民事", (string)data["courtkind"]);
                    JArray names = (JArray)data["Names"];
                    Assert.Equal(2, names.Count);
                    Assert.Equal("原告", (string)names[0]["IdName"]);
                    Assert.Equal("陳大文", (string)names[0]["Name"]);
                    // clid arrives as a string in the file but must be pushed as a JSON integer.
                    Assert.Equal(JTokenType.Integer, names[0]["clid"].Type);
                    Assert.Equal(2, (int)names[0]["clid"]);
                    Assert.Equal("被告", (string)names[1]["IdName"]);
                    Assert.Equal(8, (int)names[1]["clid"]);
                }
                // A file that does not exist makes SendList return false.
                Assert.False(m_TClass.SendList(file + ".none"));
            }
            finally
            {
                m_TClass.StopServer();
                File.Delete(file);
            }
        }

        [Fact]
        public void Voice_SendText_PushesCmdAndMsg_EmptyCmdFails()
        {
            try
            {
                using (TcpClient client = StartAndConnect(m_TClass.Voice_StartServer))
                {
                    Assert.True(m_TClass.Voice_SendText("open", "開庭"));
                    JObject json = JObject.Parse(Read(client, "}"));
                    Assert.Equal("open", (string)json["cmd"]);
                    Assert.Equal("開庭", (string)json["msg"]);

                    // 長的一則還在送 (客戶端還沒讀) 時，接連送出的兩則都要送到
                    Assert.True(m_TClass.Voice_SendText("long", new string('x', 1 << 23)));
                    Thread.Sleep(200);
                    Assert.True(m_TClass.Voice_SendText("open", "開庭"));
                    Assert.True(m_TClass.Voice_SendText("close", "休庭"));
                    // The long message is 23 framing bytes, {"cmd":"long","msg":" plus "}, around
                    // 2^23 x's, so exactly that many bytes are skipped before the next messages.
                    new BinaryReader(client.GetStream()).ReadBytes((1 << 23) + 23);
                    // The two later messages must arrive whole and in order, back to back with no
                    // separator.
                    Assert.Equal("{\"cmd\":\"open\",\"msg\":\"開庭\"}{\"cmd\":\"close\",\"msg\":\"休庭\"}", Read(client, "休庭\"}"));
                }
                // An empty cmd is rejected with false.
                Assert.False(m_TClass.Voice_SendText("", "開庭"));
            }
            finally
            {
                m_TClass.Voice_StopServer();
            }
        }

        [Fact]
        public void GetOneMsg_ReturnsListeningThenEachTextWhole_ThenEmpty()
        {
            // The voice server is shared across tests, so messages left over from earlier runs are
            // drained first.
            while (m_TClass.GetOneMsg != "") { }
            try
            {
                using (TcpClient client = StartAndConnect(m_TClass.Voice_StartServer))
                {
                    Send(client, "開庭");
                    // The pause keeps the two sends in separate reads on the server side; each
                    // text must still come back whole as its own message.
                    Thread.Sleep(200);
                    Send(client, "休庭");

                    // The first queued message is "Listening"; after the two texts the queue is
                    // empty again.
                    Assert.Equal("Listening", Poll(() => m_TClass.GetOneMsg, m => m != ""));
                    Assert.Equal("開庭", Poll(() => m_TClass.GetOneMsg, m => m != ""));
                    Assert.Equal("休庭", Poll(() => m_TClass.GetOneMsg, m => m != ""));
                    Assert.Equal("", m_TClass.GetOneMsg);
                }
            }
            finally
            {
                m_TClass.Voice_StopServer();
            }
        }

        [Fact]
        public void CurrentName_FollowsTableNoAndClidRules()
        {
            try
            {
                using (TcpClient client = StartAndConnect(m_TClass.StartServer))
                {
                    // Each expected value begins with a number that rises by one per message, so a
                    // case can match only after its own message is handled. With TableNo 2, only
                    // IdName is expected after the number; otherwise IdName and Name are both
                    // expected.
                    string[,] cases =
                    {
                        { "{\"TableNo\":0,\"clid\":0,\"IdName\":\"證人\",\"Name\":\"張三\"}", "1 \"證人 張三\"" },
                        { "{\"TableNo\":1,\"clid\":2,\"IdName\":\"原告\",\"Name\":\"陳大文\"}", "2 \"原告 陳大文\"" },
                        { "{\"TableNo\":1,\"clid\":1,\"IdName\":\"原告法定代理人\",\"Name\":\"陳美華\"}", "3 \"原告法定代理人 陳美華\"" },
                        { "{\"TableNo\":2,\"clid\":16,\"IdName\":\"檢察官\",\"Name\":\"李四\"}", "4 \"檢察官\"" },
                        { "{\"TableNo\":2,\"clid\":8,\"IdName\":\"被告\",\"Name\":\"林小明\"}", "5 \"被告\"" },
                    };
                    for (int i = 0; i < cases.GetLength(0); i++)
                    {
                        Send(client, cases[i, 0]);
                        // Polls until CurrentName equals the expected text, because the server
                        // updates it on its own thread after the send returns.
                        Assert.Equal(cases[i, 1], Poll(() => m_TClass.CurrentName, n => n == cases[i, 1]));
                    }
                }
            }
            finally
            {
                m_TClass.StopServer();
            }
        }
    }
}
