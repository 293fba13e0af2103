/*
 * Relays speaker identification between a court-session file, socket clients and a host window.
 * SendList reads the session JSON, reduces its litigants to a SimpleData list and broadcasts it.
 * MsgArrived parses each client reply as a SimpleName, stores a numbered label under m_Locker and
 * posts a window message so the host can read CurrentName. The server, lock and court data are
 * static and shared by all instances, while the label and window registration belong to each
 * instance.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using ELVOTIA;

namespace CSharp.DLL
{
    class FastSwitchSpeaker
    {
        #region 全域變數
        //-------------------
        // 全域變數
        //-------------------
        private static readonly object m_Locker = new object();
        /// <summary>
        /// One listener serves all instances; VoiceCmd holds a different one, so the two need
        /// different ports.
        /// </summary>
        private static ServerSocket m_ServerSocket = new ServerSocket();

        private static CourtData m_CourtData = new CourtData();

        private string m_Name = "";
        private int m_NameChangedMsgId;
        private IntPtr m_NameChangedWnd = IntPtr.Zero;
        private string m_CurrentName = "";

        #endregion
        #region 公用函數區
        public long StartServer(int port, ref string errorInfo)
        {
            // Removing first keeps this instance's handler attached only once, even when
            // StartServer is called again.
            m_ServerSocket.MsgArrived -= MsgArrived;
            m_ServerSocket.MsgArrived += MsgArrived;

            return m_ServerSocket.StartServer(port, ref errorInfo);
        }

        public void StopServer()
        {
            m_ServerSocket.MsgArrived -= MsgArrived;

            m_ServerSocket.StopServer();
        }

        public bool SendList(string filePathName)
        {
            if (File.Exists(filePathName) == false)
                return false;

            try
            {
                //---------------------
                // 先複製一份緩衝(中文假若有問題的話，需改為非同步讀取方式)
                //---------------------
                string bakFilePathName = filePathName + ".tmp";
                // Overwrites a .tmp left by an earlier run; any copy, read or delete failure is
                // caught and returns false.
                File.Copy(filePathName, bakFilePathName, true);

                m_CourtData = JsonConvert.DeserializeObject<CourtData>(File.ReadAllText(bakFilePathName));
                File.Delete(bakFilePathName);

                //----------------
                // 準備該方法之輸出資料
                //----------------
                SimpleData data = new SimpleData();
                data.courtkind = m_CourtData.courtkind;
                m_CourtData.litigant.ForEach(l =>
                {
                    if (l.idnm.Contains("法官") == false)
                    {
                        SimpleName sName = new SimpleName();
                        sName.IdName = l.idnm;
                        sName.Name = l.clnm;
                        // A clid that is empty or not a number throws here, so the whole list is
                        // dropped and nothing is sent.
                        sName.clid = int.Parse(l.clid);
                        data.Names.Add(sName);
                    }
                });

                // 送給 = > VB or 其它 Client
                m_ServerSocket.SendMessage(JsonConvert.SerializeObject(data));
            }
            catch (Exception e)
            {
                Console.Write("執行 UpdateData() 期間出現例外: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 取得這一刻聲音主人的IDNM，空學時為空字串
        /// </summary>
        /// <returns></returns>
        public string GetLastName()
        {
            lock (m_Locker)
            {
                return m_Name;
            }
        }

        #endregion
        #region 通知相關
        //-------------------------
        // 通知
        //-------------------------
        public void MsgArrived(Object sender, MsgArrivedArgs eventArgs)
        {
            int type;

            // "Listening" is the text ServerSocket raises when a client's receive thread starts;
            // it only changes the notification type.
            if (eventArgs.message == "Listening")
            {
                type = (int)ENU_NotifyId.OnListening;
            }
            else
            {
                type = (int)ENU_NotifyId.OnReceivedText;
                lock (m_Locker)
                {
                    // Runs on the client's receive thread. Text that isn't valid JSON throws out
                    // of this handler, and ServerSocket then ends that connection; a literal null
                    // leaves m_Name as it was.
                    SimpleName name = JsonConvert.DeserializeObject<SimpleName>(eventArgs.message);
                    if (name != null)
                    {
                        // Example: TableNo 1, clid 2, IdName A and Name B give 2 "A B". TableNo 2
                        // with clid 16 and IdName A gives 4 "A". TableNo -1 changes nothing.
                        switch (name.TableNo)
                        {
                            case 0: m_Name = "1 \"證人 " + name.Name + "\""; break;
                            case 1:// 原告
                                if ((name.clid & 2) > 0)
                                    m_Name = "2 \"" + name.IdName + " " + name.Name + "\"";
                                else
                                    m_Name = "3 \"" + name.IdName + " " + name.Name + "\"";
                                break;
                            case 2:
                                if (name.clid == 16)
                                {
                                    m_Name = "4 \"" + name.IdName + "\"";
                                }
                                else
                                {
                                    m_Name = "5 \"" + name.IdName + "\"";
                                }
                                break;
                        }
                    }
                }
            }

            // wParam carries the notification type and lParam is 0; the message is posted even
            // when the reply left m_Name unchanged.
            W32Api.PostMessage(NameChangedWnd, NameChangedMsgId, type, 0);
        }

        public IntPtr NameChangedWnd
        {
            get { return m_NameChangedWnd; }
            set { m_NameChangedWnd = value; }
        }

        public int NameChangedMsgId
        {
            get { return m_NameChangedMsgId; }
            set { m_NameChangedMsgId = value; }
        }

        public void RegWndMsg(IntPtr pWnd, int msgId)
        {
            NameChangedWnd = pWnd;
            NameChangedMsgId = msgId;
        }

        /// <summary>
        /// 取得這一刻聲音主人的IDNM，空學時為空字串
        /// </summary>
        public string CurrentName
        {
            get
            {
                // Each read refreshes from the locked label, so a value assigned through the
                // setter is replaced on the next read.
                m_CurrentName = GetLastName();
                return m_CurrentName;
            }
            set { m_CurrentName = value; }
        }
        #endregion
    }

}
