// Stand-in for the internet-phone ActiveX control and its phone service, which can't be had here
// (no COM, no service): a small in-process service that raises the control's events on the
// caller's thread. Not the real control. Accounts come from accounts.txt in the program's folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using KTPCBizLib;

namespace AxKTPCBizLib
{
    #region .:: Event Member ::.
    public delegate void _IKTPCBizXEvents_EventLoginEventHandler(object sender, _IKTPCBizXEvents_EventLoginEvent e);
    public delegate void _IKTPCBizXEvents_EventConnectEventHandler(object sender, _IKTPCBizXEvents_EventConnectEvent e);
    public delegate void _IKTPCBizXEvents_EventCIDEventHandler(object sender, _IKTPCBizXEvents_EventCIDEvent e);
    public delegate void _IKTPCBizXEvents_EventCTCEventHandler(object sender, _IKTPCBizXEvents_EventCTCEvent e);
    public delegate void _IKTPCBizXEvents_EventCallTerminateEventHandler(object sender, _IKTPCBizXEvents_EventCallTerminateEvent e);

    public class _IKTPCBizXEvents_EventLoginEvent
    {
        public int nResult;
        public _IKTPCBizXEvents_EventLoginEvent(int nResult) { this.nResult = nResult; }
    }
    public class _IKTPCBizXEvents_EventConnectEvent
    {
        public int nResult;      //  1:접속 성공, 그 외:접속 중
        public _IKTPCBizXEvents_EventConnectEvent(int nResult) { this.nResult = nResult; }
    }
    public class _IKTPCBizXEvents_EventCIDEvent
    {
        public string sCaller, sCallee, sClSeqno, sMiSeqno, sResult;
        public _IKTPCBizXEvents_EventCIDEvent(string sCaller, string sCallee, string sClSeqno, string sMiSeqno, string sResult)
        {
            this.sCaller = sCaller;
            this.sCallee = sCallee;
            this.sClSeqno = sClSeqno;
            this.sMiSeqno = sMiSeqno;
            this.sResult = sResult;
        }
    }
    public class _IKTPCBizXEvents_EventCTCEvent
    {
        public string sCaller, sCallee, sMiSeqno, sResult;
        public _IKTPCBizXEvents_EventCTCEvent(string sCaller, string sCallee, string sMiSeqno, string sResult)
        {
            this.sCaller = sCaller;
            this.sCallee = sCallee;
            this.sMiSeqno = sMiSeqno;
            this.sResult = sResult;
        }
    }
    public class _IKTPCBizXEvents_EventCallTerminateEvent
    {
        public string sDBID;
        public int nTime;        //  통화시간(초)
        public _IKTPCBizXEvents_EventCallTerminateEvent(string sDBID, int nTime) { this.sDBID = sDBID; this.nTime = nTime; }
    }
    #endregion

    /// <summary>
    /// Derives from Control, whereas a wrapper generated for an ActiveX control derives from
    /// AxHost, so no COM control is created or hosted here and the events are raised straight from
    /// these methods.
    /// </summary>
    public class AxKTPCBizX : Control, ISupportInitialize
    {
        #region .:: Field Member ::.
        private class Account
        {
            public string id, passwd, authKey;
            public List<KTDPhoneEntry> phones = new List<KTDPhoneEntry>();
        }

        /// <summary>
        /// A call in progress on a line, and the control that hears of it.
        /// </summary>
        private class Call
        {
            public AxKTPCBizX ocx;
            public _IKTPCBizXEvents_EventCIDEvent cid;
        }

        private static Dictionary<string, Account> _accounts;
        private static Dictionary<string, AxKTPCBizX> _sessions = new Dictionary<string, AxKTPCBizX>();  //  id -> 세션을 가진 컨트롤
        private static Dictionary<string, Call> _calls = new Dictionary<string, Call>();                //  회선번호 -> 통화중인 호
        private static int _seqno = 0;

        private Account _account;       //  이 컨트롤이 가진 세션의 계정
        private string _lastId;

        public event _IKTPCBizXEvents_EventLoginEventHandler EventLogin;
        public event _IKTPCBizXEvents_EventConnectEventHandler EventConnect;
        public event _IKTPCBizXEvents_EventCIDEventHandler EventCID;
        public event _IKTPCBizXEvents_EventCTCEventHandler EventCTC;
        public event _IKTPCBizXEvents_EventCallTerminateEventHandler EventCallTerminate;
        #endregion

        #region [Property] .................................................................
        /// <summary>
        /// A plain stored value in this stub; on AxHost, OcxState carries the persisted state of
        /// the hosted ActiveX control.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        private static Dictionary<string, Account> Accounts
        {
            get
            {
                if (_accounts != null)
                    return _accounts;
                _accounts = new Dictionary<string, Account>();
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt");
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] f = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length < 3 || f[0].StartsWith("#"))
                        continue;
                    Account account = new Account { id = f[0], passwd = f[1], authKey = f[2] };
                    for (int i = 3; i < f.Length; i++)
                    {
                        string[] phone = f[i].Split(':');
                        account.phones.Add(new KTDPhoneEntry(phone[0], Convert.ToInt32(phone[1])));
                    }
                    _accounts[account.id] = account;
                }
                return _accounts;
            }
        }
        #endregion

        #region [Method] ....................................................................
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        /// <summary>
        /// Returns -1 for an unknown id or a wrong password, 301 when another control holds the
        /// id's session, else 0; the login's result comes through EventLogin.
        /// </summary>
        public int Login(int type, string authKey, string id, string passwd)
        {
            if (EventConnect != null)
            {
                EventConnect(this, new _IKTPCBizXEvents_EventConnectEvent(0));
                EventConnect(this, new _IKTPCBizXEvents_EventConnectEvent(1));
            }
            _lastId = id;

            Account account;
            if (!Accounts.TryGetValue(id, out account) || account.passwd != passwd)
                return -1;
            AxKTPCBizX holder;
            if (_sessions.TryGetValue(id, out holder) && holder != this)
                return 301;
            if (account.authKey != authKey)
            {
                RaiseLogin(401);
                return 0;
            }

            _sessions[id] = this;
            _account = account;
            RaiseLogin(200);
            return 0;
        }
        public void LoginKickOut()
        {
            AxKTPCBizX holder;
            if (!_sessions.TryGetValue(_lastId, out holder))
                return;
            _sessions.Remove(_lastId);
            holder._account = null;
            holder.RaiseLogin(400);
        }
        public void Logout()
        {
            if (_account == null)
                return;
            _sessions.Remove(_account.id);
            _account = null;
            RaiseLogin(300);
        }

        /// <summary>
        /// The held account's phones as COM objects that implement IKTDPhone; null without a session.
        /// </summary>
        public object GetPhoneList()
        {
            if (_account == null)
                return null;
            object[] phones = new object[_account.phones.Count];
            for (int i = 0; i < phones.Length; i++)
                phones[i] = Marshal.GetTypedObjectForIUnknown(Marshal.GetIUnknownForObject(_account.phones[i]), typeof(KTDPhone));
            return phones;
        }

        /// <summary>
        /// Click-to-call: the service rings the caller's own phone first, as a call of its own.
        /// </summary>
        public void SendCTC(string caller, string callee)
        {
            if (_account == null)
                return;
            string ctcId = NewSeqno();
            if (EventCTC != null)
                EventCTC(this, new _IKTPCBizXEvents_EventCTCEvent(caller, callee, ctcId, "200"));
            StartCall(this, caller, new _IKTPCBizXEvents_EventCIDEvent(caller, caller, NewSeqno(), ctcId, "201"));
        }

        //  서비스 자체 화면: 실제 컨트롤은 창을 연다.
        public void SetMyInfo() { Console.WriteLine("SetMyInfo()"); }
        public void LineJoin(string authKey) { Console.WriteLine("LineJoin({0})", authKey); }
        public void FindPasswdEx(int type) { Console.WriteLine("FindPasswdEx({0})", type); }
        public void HelpEx(int page) { Console.WriteLine("HelpEx({0})", page); }

        private void RaiseLogin(int result)
        {
            if (EventLogin != null)
                EventLogin(this, new _IKTPCBizXEvents_EventLoginEvent(result));
        }
        private static string NewSeqno()
        {
            return (++_seqno).ToString();
        }
        private static void StartCall(AxKTPCBizX ocx, string line, _IKTPCBizXEvents_EventCIDEvent cid)
        {
            _calls[line] = new Call { ocx = ocx, cid = cid };
            if (ocx.EventCID != null)
                ocx.EventCID(ocx, cid);
        }
        #endregion

        #region [Network] ...................................................................
        /// <summary>
        /// The network rings callee's line from caller, on the control whose account lists callee.
        /// </summary>
        public static void Ring(string caller, string callee)
        {
            foreach (AxKTPCBizX ocx in _sessions.Values)
            {
                if (ocx._account.phones.Exists(p => p.Telnum == callee))
                {
                    StartCall(ocx, callee, new _IKTPCBizXEvents_EventCIDEvent(caller, callee, NewSeqno(), "", "201"));
                    return;
                }
            }
        }
        /// <summary>
        /// The call in progress on the line ends after the given seconds (0: not answered).
        /// </summary>
        public static void HangUp(string line, int seconds)
        {
            Call call;
            if (!_calls.TryGetValue(line, out call))
                return;
            _calls.Remove(line);
            _IKTPCBizXEvents_EventCIDEvent cid = call.cid;
            if (call.ocx.EventCID != null)
                call.ocx.EventCID(call.ocx, new _IKTPCBizXEvents_EventCIDEvent(cid.sCaller, cid.sCallee, cid.sClSeqno, cid.sMiSeqno, seconds == 0 ? "202" : "200"));
            if (call.ocx.EventCallTerminate != null)
                call.ocx.EventCallTerminate(call.ocx, new _IKTPCBizXEvents_EventCallTerminateEvent(cid.sClSeqno, seconds));
        }
        #endregion
    }
}
