/*
 * Plain data classes that Newtonsoft.Json maps to and from the JSON exchanged with the
 * court-session file and with the socket clients. CourtData and its Litigant, JudgeName and
 * Address lists are filled from the session file. FastSwitchSpeaker copies each non-judge Litigant
 * into a SimpleName inside a SimpleData, which is serialized and sent to clients, and clients
 * answer with a single SimpleName. Property names double as JSON keys, so renaming one changes the
 * wire format. Every field starts as an empty string, an empty list or a fixed number, so a key
 * missing from the JSON keeps that default.
 */
using System.Collections.Generic;

namespace CSharp.DLL
{
    /// <summary>
    /// Payload sent to clients by FastSwitchSpeaker.SendList: the session's courtkind plus one
    /// SimpleName per non-judge litigant, in the file's order.
    /// </summary>
    public class SimpleData
    {
        #region 全域變數
        /// <summary>
        /// Copied from CourtData.courtkind in SendList and sent unchanged to clients.
        /// </summary>
        private string m_CourtKind = "";
        /// <summary>
        /// Serialized as the Names array; stays empty when the session lists no litigants or only
        /// judges.
        /// </summary>
        private List<SimpleName> m_Names = new List<SimpleName>();
        #endregion
        #region Public Property
        /// <summary>
        /// 法庭種類，作用為智能切順序用
        /// </summary>
        public string courtkind
        {
            get { return m_CourtKind; }
            set { m_CourtKind = value; }
        }
        public List<SimpleName> Names
        {
            get { return m_Names; }
            set { m_Names = value; }
        }
        #endregion
        public SimpleData()
        {
        }

    }

    /// <summary>
    /// One speaker entry, sent to clients inside SimpleData and also parsed back from each client
    /// reply in FastSwitchSpeaker.MsgArrived, where TableNo and clid choose the label format.
    /// </summary>
    public class SimpleName
    {
        #region 全域變數
        private int m_HotKeyCode;
        private int m_clid;
        /// <summary>
        /// -1 matches no table; a reply that leaves TableNo out keeps -1, which matches no case in
        /// MsgArrived and so leaves the current label unchanged.
        /// </summary>
        private int m_TableNo = -1;
        private string m_IdName = "";
        private string m_Name = "";
        #endregion
        #region 公用函數
        public SimpleName()
        {
        }
        /// <summary>
        /// Copies all five properties; strings are immutable, so the copy and the source can be
        /// changed independently afterwards.
        /// </summary>
        public SimpleName(SimpleName other)
        {
            IdName = other.IdName;
            Name = other.Name;
            clid = other.clid;
            HotkeyCode = other.HotkeyCode;
            TableNo = other.TableNo;
        }
        /// <summary>
        /// Sets only the role title; Name stays empty, TableNo stays -1 and HotkeyCode stays 0.
        /// </summary>
        public SimpleName(string idName)
        {
            m_IdName = idName;
            m_clid = 0;
        }
        #endregion
        #region Public Property
        /// <summary>
        /// 快速鍵對應的鍵碼
        /// </summary>
        public int HotkeyCode
        {
            get { return m_HotKeyCode; }
            set { m_HotKeyCode = value; }
        }

        /// <summary>
        /// 桌碼，目前的值有：-1, 0:證人, 1:原告, 2:被告
        /// </summary>
        public int TableNo
        {
            get { return m_TableNo; }
            set { m_TableNo = value; }
        }

        /// <summary>
        /// 身分稱謂
        /// </summary>
        public string IdName
        {
            get { return m_IdName; }
            set { m_IdName = value; }
        }

        /// <summary>
        /// 人名
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// 原始的clid值, 0=>證人, 1=>原告法定代理人, 2=>原告, 4=>被告法定代理人, 8=>被告公訴檢察官及代理人, 16=>其它檢察官及代理人
        /// <br>(自訂) 128=>桌名牌</br>
        /// </summary>
        public int clid
        {
            // MsgArrived tests this as a bit set. With TableNo 1, clid 2 or 3 has bit 2 set and
            // gives prefix 2, while clid 1 gives prefix 3. With TableNo 2, only the exact value 16
            // gives prefix 4.
            get { return m_clid; }
            set { m_clid = value; }
        }
        #endregion
    }

    /// <summary>
    /// One postal entry of a Litigant; zip and ad are kept exactly as the JSON gives them.
    /// </summary>
    public class Address
    {
        #region 全域變數
        private string m_Zip = "";
        private string m_Address = "";
        #endregion
        #region Public Property
        public string zip
        {
            get { return m_Zip; }
            set { m_Zip = value; }
        }
        public string ad
        {
            get { return m_Address; }
            set { m_Address = value; }
        }
        #endregion
        public Address()
        {
        }
    }

    /// <summary>
    /// 法院開庭資料
    /// </summary>
    public class CourtData
    {
        #region 全域變數
        private string m_Owner = "";
        private string m_Sys = "";
        private string m_Dpt = "";
        /// <summary>
        /// Filled from the session file's litigant array; SendList reads idnm, clnm and clid of
        /// each entry and skips those whose idnm contains 法官.
        /// </summary>
        private List<Litigant> m_Litigant = new List<Litigant>();
        private string m_CourtKind = "";
        /// <summary>
        /// courtdate and courtime are kept as raw strings; nothing here parses or checks their
        /// format.
        /// </summary>
        private string m_CourtDate = "";
        private string m_CourtTime = "";

        private string m_dptcd = "";
        private string m_UUID = "";
        /// <summary>
        /// jsnm and cjsnm deserialize into JudgeName lists kept apart from litigant, so judges
        /// listed there never reach SimpleData.
        /// </summary>
        private List<JudgeName> m_JsName = new List<JudgeName>();
        private string m_CourtName = "";
        private string m_CourtId = "";

        private string m_crmyy = "";
        private string m_crmno = "";
        private string m_crmid = "";
        private string m_dunm = "";
        private string m_ducd = "";
        private string m_clknm = "";
        private List<JudgeName> m_CJsName = new List<JudgeName>();

        #endregion
        #region Public Property
        /// <summary>
        /// 開庭主人之身分證號碼
        /// </summary>
        public string owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }

        /// <summary>
        /// 開庭主人的統編（TPS)
        /// </summary>
        public string sys
        {
            get { return m_Sys; }
            set { m_Sys = value; }
        }

        /// <summary>
        /// 開庭主人的法庭號碼
        /// </summary>
        public string dpt
        {
            get { return m_Dpt; }
            set { m_Dpt = value; }
        }

        public List<Litigant> litigant
        {
            get { return m_Litigant; }
            set { m_Litigant = value; }
        }

        public string courtkind
        {
            get { return m_CourtKind; }
            set { m_CourtKind = value; }
        }
        public string courtdate
        {
            get { return m_CourtDate; }
            set { m_CourtDate = value; }
        }
        public string courtime
        {
            get { return m_CourtTime; }
            set { m_CourtTime = value; }
        }


        public string dptcd
        {
            get { return m_dptcd; }
            set { m_dptcd = value; }
        }

        public string uuid
        {
            get { return m_UUID; }
            set { m_UUID = value; }
        }

        public List<JudgeName> jsnm
        {
            get { return m_JsName; }
            set { m_JsName = value; }
        }

        /// <summary>
        /// 該法院名稱
        /// </summary>
        public string crtnm
        {
            get { return m_CourtName; }
            set { m_CourtName = value; }
        }

        public string crtid
        {
            get { return m_CourtId; }
            set { m_CourtId = value; }
        }

        public string crmyy
        {
            get { return m_crmyy; }
            set { m_crmyy = value; }
        }

        public string crmno
        {
            get { return m_crmno; }
            set { m_crmno = value; }
        }

        public string crmid
        {
            get { return m_crmid; }
            set { m_crmid = value; }
        }

        /// <summary>
        /// 速別名稱，如：通常程序、簡易訴訟程序
        /// </summary>
        public string dunm
        {
            get { return m_dunm; }
            set { m_dunm = value; }
        }

        /// <summary>
        /// 案件種類代碼，如：末尾E字號、末尾T字號
        /// </summary>
        public string ducd
        {
            get { return m_ducd; }
            set { m_ducd = value; }
        }

        /// <summary>
        /// 案件類型名稱
        /// </summary>
        public string clknm
        {
            get { return m_clknm; }
            set { m_clknm = value; }
        }

        /// <summary>
        /// 陪席法官列表，有單一筆是書記官的秘書問題
        /// </summary>
        public List<JudgeName> cjsnm
        {
            get { return m_CJsName; }
            set { m_CJsName = value; }
        }

        #endregion
    }

    /// <summary>
    /// 訴訟當事人們
    /// <br>id編號為3碼六字號道二位字號再3~4碼訴訟人代碼又在分為民刑</br>
    /// <para>民事: E, S, J, I, V|B, D, A| 0|1|2, 001 - 755, 001 - 999(律師)</para>
    /// <para>刑事: F, N, T, M, C|B, D, A| 0|1|2, 001 - 755, 001 - 999(律師)</para>
    /// </summary>
    public class Litigant
    {
        #region 全域變數
        private string m_Sex = "";
        /// <summary>
        /// A litigant may carry several addresses; the list is empty when the JSON has none.
        /// </summary>
        private List<Address> m_Address = new List<Address>();
        private string m_IdNo = "";
        private string m_IdName = "";
        private string m_Name = "";
        /// <summary>
        /// Kept as a string as the file supplies it. SendList converts it to SimpleName.clid with
        /// int.Parse, so an empty or non-numeric value throws there and makes SendList return
        /// false.
        /// </summary>
        private string m_clid = "";
        #endregion
        #region Public Property
        /// <summary>
        /// 性別 "M" is Male, "F" is Female, "" is Unknown
        /// </summary>
        public string sex
        {
            get { return m_Sex; }
            set { m_Sex = value; }
        }

        public List<Address> address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public string idno
        {
            get { return m_IdNo; }
            set { m_IdNo = value; }
        }

        /// <summary>
        /// 身分角色稱謂
        /// </summary>
        public string idnm
        {
            get { return m_IdName; }
            set { m_IdName = value; }
        }

        /// <summary>
        /// 稱謂人名
        /// </summary>
        public string clnm
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string clid
        {
            get { return m_clid; }
            set { m_clid = value; }
        }
        #endregion
    }

    /// <summary>
    /// Judge entry with the same idnm and clnm keys as Litigant but none of its other fields.
    /// </summary>
    public class JudgeName
    {
        #region 全域變數
        private string m_IdName = "";
        private string m_Name = "";
        #endregion
        #region Public Property
        public string idnm
        {
            get { return m_IdName; }
            set { m_IdName = value; }
        }
        public string clnm
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        #endregion
    }
}
