/*
 * Adapts a hosted ActiveX telephony control to the ICID interface. KTCID owns one hidden
 * uctrlKTOCX and forwards its delegates, login, logout and click-to-call requests to the ActiveX
 * object inside it. Open must run first, and Login only starts the process: the control's
 * EventLogin later sets the logged-in state that IsOpen reports. Call events from the control
 * update one shared CallInfo record, which raises the receive delegate once per call and the
 * call-info delegate when the matching call ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using KTPCBizLib;

namespace VelteRel.Sol.Common.Device.CID
{
    /// <summary>
    /// Only Open(Dictionary), Close, ClickToCall and EtcFunction reach the control; the other ICID
    /// methods and setters are empty.
    /// </summary>
    public class KTCID : ICID
    {
        #region .:: Field Member ::.
        /// <summary>
        /// Created together with this object, so every forwarding member below works on the same
        /// control instance and its shared call state.
        /// </summary>
        uctrlKTOCX _ktOcx = new uctrlKTOCX();
        #endregion

        #region .:: Interface Mothed and Property Member ::.
        /// <summary>
        /// Reflects the flag set asynchronously by EventLogin, not the return value of Login, so it
        /// can stay false for a while after Open returns.
        /// </summary>
        public bool IsOpen { get { return _ktOcx.IsLogin; } }
        public bool InternetPhone { get { return true; } }       //  인터넷전화여부
        public bool AutoRecord { get { return false; } set { } }
        public bool PickupPopup { get { return false; } set { } } //  팝업스크린을 디바이스에서 관리함
        /// <summary>
        /// Setting this changes the number used as the origin in ClickToCall and the number matched
        /// against the phone list in CheckRecvPhone.
        /// </summary>
        public string ReciverNumber
        {
            get
            {
                if (_ktOcx != null)
                    return _ktOcx.PhoneNumber;
                return string.Empty;
            }
            set
            {
                if (_ktOcx != null)
                    _ktOcx.PhoneNumber = value;
            }
        }
        /// <summary>
        /// Each setter replaces the control's delegate, so only the last assigned handler is
        /// called.
        /// </summary>
        public CID_RecvDataDelegate RecvDataEvent { set { if (_ktOcx != null) _ktOcx.cidDataReceiveEvent = value; } }
        public CID_MessageDelegate LogEvent { set { if (_ktOcx != null) _ktOcx.cidLogMessageEvent = value; } }
        public CID_CallInfoDelgate CallInfoEvent { set { if (_ktOcx != null) _ktOcx.cidCallInfoEvent = value; } }

        /// <summary>
        /// These overloads are empty; login happens only through the dictionary overload.
        /// </summary>
        public void Open(string portName) { }
        public void Open(string phoneNumber, string passwd) { }
        public void Open(string phoneNumber, string passwd, string authKey) { }
        /// <summary>
        /// Logs in using five required keys; does nothing but log if already logged in or if any
        /// key is missing.
        /// </summary>
        public void Open(Dictionary<string, string> parameters)
        {
            if (_ktOcx.IsLogin)
            {
                if (_ktOcx.cidLogMessageEvent != null)
                    _ktOcx.cidLogMessageEvent(_ktOcx.PhoneNumber, "이미 로그인되어있습니다.");
                return;
            }

            if (!parameters.ContainsKey("phoneNumber") || !parameters.ContainsKey("type") || 
                !parameters.ContainsKey("authKey") || !parameters.ContainsKey("id") || !parameters.ContainsKey("passwd"))
            {
                if (_ktOcx.cidLogMessageEvent != null)
                    _ktOcx.cidLogMessageEvent(_ktOcx.PhoneNumber, "로그인 시 필요한 데이터가 정의되지 않았습니다. (phoneNumber, type, authKey, id, passwd)");
                return;
            }
           
            // The control is never shown; it exists only to host the ActiveX object.
            _ktOcx.Visible = false;
            _ktOcx.PhoneNumber = parameters["phoneNumber"];
            _ktOcx.AuthKey = parameters["authKey"];
            // Convert.ToInt32 throws a FormatException if "type" is not numeric, before any login
            // attempt.
            _ktOcx.ServerType = Convert.ToInt32(parameters["type"]);
            
            // Forces creation of the control so the hosted ActiveX object exists before Login is
            // invoked on it.
            _ktOcx.CreateControl();
            int ret = _ktOcx.axKTPCBizX.Login(_ktOcx.ServerType, parameters["authKey"], parameters["id"], parameters["passwd"]);
            _ktOcx.cidLogMessageEvent(_ktOcx.PhoneNumber, "Login() :: retrun value = " + ret);
            // When Login returns 301, LoginKickOut is called and Login is tried exactly once more;
            // the second result is only logged.
            if (ret == 301)
            {
                _ktOcx.axKTPCBizX.LoginKickOut();
                ret = _ktOcx.axKTPCBizX.Login(_ktOcx.ServerType, parameters["authKey"], parameters["id"], parameters["passwd"]);
                _ktOcx.cidLogMessageEvent(_ktOcx.PhoneNumber, "Login() :: retrun value = " + ret);
            }
        }
        /// <summary>
        /// Calls Logout without clearing IsLogin here; the flag changes only when EventLogin fires.
        /// </summary>
        public void Close()
        {
            if (_ktOcx == null) return;
            _ktOcx.axKTPCBizX.Logout();
        }
        public void ClickToCall(string phoneNumber)
        {
            if (_ktOcx == null) return;
            // Uses the stored PhoneNumber as the origin and the argument as the destination; the
            // resulting events arrive in EventCTC.
            _ktOcx.axKTPCBizX.SendCTC(_ktOcx.PhoneNumber, phoneNumber);
        }
        /// <summary>
        /// Dispatches on an exact match of one of four command names; any other name does nothing,
        /// and the result is always null.
        /// </summary>
        public object EtcFunction(string funcName, object param)
        {
            System.Console.WriteLine(funcName);
            if (funcName == "환경설정")
            {
                _ktOcx.axKTPCBizX.SetMyInfo();
            }
            else if (funcName == "회선청약")
            {
                _ktOcx.axKTPCBizX.LineJoin(_ktOcx.AuthKey);
            }
            else if (funcName == "비밀번호찾기")
            {
                _ktOcx.axKTPCBizX.FindPasswdEx(_ktOcx.ServerType);
            }
            else if (funcName == "도움말")
            {
                _ktOcx.axKTPCBizX.HelpEx(1);
            }

            return null;
        }
        /// <summary>
        /// Call control and recording are not handled by this device, so these calls are no-ops.
        /// </summary>
        public void Answer() { }
        public void Pickup(string number) { }
        public void Transfer(string number) { }
        public void Hold() { }
        public void UnHold() { }
        public void HangUp() { }
        public void StartRecord() { }
        public void StopRecord() { }
        #endregion
    }

    /// <summary>
    /// Hidden UserControl that hosts the ActiveX object, keeps login and call state, and turns its
    /// events into the CID delegates.
    /// </summary>
    internal class uctrlKTOCX : UserControl
    {
        #region .:: Field Member ::.

        /// <summary>
        /// Holds the one call currently tracked; events for a new id overwrite it rather than
        /// queueing.
        /// </summary>
        private class CallInfo
        {
            public string caller = string.Empty;
            public string callee = string.Empty;
            public string cidId = string.Empty;
            public string ctcId = string.Empty;
            public string result = string.Empty;
            public int direction = 0;       //  0:in, 1:out
            public DateTime callTime = DateTime.Now;
            public long time = 0;
            public bool popup = false;       //  콜팝업, cti script 호출했는지 체크용

            /// <summary>
            /// Leaves ctcId and time untouched, so a repeated click-to-call event with the same id
            /// is still ignored after a reset.
            /// </summary>
            public void Reset()
            {
                caller = string.Empty;
                callee = string.Empty;
                cidId = string.Empty;
                result = string.Empty;
                direction = 0;
                callTime = DateTime.Now;
                popup = false;
            }

            public override string ToString()
            {
                // The duration (time) is formatted at position {6}, right after the start time.
                return string.Format("start={0} / ({6}), caller={1}, callee={2}, result={3}, direction={4}, id={5}", callTime.ToString("yyyy-MM-dd HH:mm:ss"), caller, callee, result, direction, cidId, time);
            }
        }

        private System.ComponentModel.IContainer components;
        public AxKTPCBizLib.AxKTPCBizX axKTPCBizX;

        private string _phoneNumber = string.Empty;
        private string _authKey = string.Empty;
        private int _serverType = 0;
        private bool _isLogin = false;

        /// <summary>
        /// Single shared record written by EventCID and EventCTC and read and cleared by
        /// EventCallTerminate.
        /// </summary>
        private CallInfo _call = new CallInfo();
        /// <summary>
        /// Maps result codes to display text; codes not in the map are passed through as given,
        /// e.g. "404" gets its label while "500" stays "500".
        /// </summary>
        private Dictionary<string, string> _resultState = new Dictionary<string, string>();

        public CID_RecvDataDelegate cidDataReceiveEvent;
        public CID_MessageDelegate cidErrorMessageEvent;
        public CID_MessageDelegate cidLogMessageEvent;
        public CID_CallInfoDelgate cidCallInfoEvent;
        #endregion

        #region .:: Protected Method ::.

        #region [Method] Designer에 의해 자동으로 생성된 메서드 ...................................................
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the ActiveX object from its saved OcxState resource and subscribes the five
        /// handlers that drive this class's state.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(uctrlKTOCX));
            this.axKTPCBizX = new AxKTPCBizLib.AxKTPCBizX();
            ((System.ComponentModel.ISupportInitialize)(this.axKTPCBizX)).BeginInit();
            this.SuspendLayout();
            // 
            // axKTPCBizX
            // 
            this.axKTPCBizX.Enabled = true;
            this.axKTPCBizX.Location = new System.Drawing.Point(11, 14);
            this.axKTPCBizX.Name = "axKTPCBizX";
            this.axKTPCBizX.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axKTPCBizX.OcxState")));
            this.axKTPCBizX.Size = new System.Drawing.Size(192, 192);
            this.axKTPCBizX.TabIndex = 0;
            this.axKTPCBizX.EventCallTerminate += new AxKTPCBizLib._IKTPCBizXEvents_EventCallTerminateEventHandler(this.EventCallTerminate);
            this.axKTPCBizX.EventCTC += new AxKTPCBizLib._IKTPCBizXEvents_EventCTCEventHandler(this.EventCTC);
            this.axKTPCBizX.EventConnect += new AxKTPCBizLib._IKTPCBizXEvents_EventConnectEventHandler(this.EventConnect);
            this.axKTPCBizX.EventLogin += new AxKTPCBizLib._IKTPCBizXEvents_EventLoginEventHandler(this.EventLogin);
            this.axKTPCBizX.EventCID += new AxKTPCBizLib._IKTPCBizXEvents_EventCIDEventHandler(this.EventCID);
            // 
            // uctrlKTOCX
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.axKTPCBizX);
            this.Name = "uctrlKTOCX";
            this.Size = new System.Drawing.Size(51, 36);
            ((System.ComponentModel.ISupportInitialize)(this.axKTPCBizX)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        #region [Property] .................................................................

        public string PhoneNumber { get { return _phoneNumber; } set { _phoneNumber = value; } }
        public string AuthKey { get { return _authKey; } set { _authKey = value; } }
        public int ServerType { get { return _serverType; } set { _serverType = value; } }
        /// <summary>
        /// Read-only outside; only EventLogin writes it.
        /// </summary>
        public bool IsLogin { get { return _isLogin; } }

        #endregion

        #region [Constructor] ..............................................................
        public uctrlKTOCX()
        {
            InitializeComponent();

            // Keys are the raw sResult strings from CID events.
            _resultState.Add("200", "호처리성공(200)");
            _resultState.Add("201", "호처리중(201)");
            _resultState.Add("202", "부재중(202)");
            _resultState.Add("203", "부재중(203)");
            _resultState.Add("204", "부재중-통화차단번호(204)");
            _resultState.Add("400", "결번(400)");
            _resultState.Add("404", "통화중(404)");
            _resultState.Add("405", "무응답(405)");
            _resultState.Add("407", "발신자포기(407)");
            _resultState.Add("408", "착신자호포기(408)");
        }

        #endregion

        #region [Method] ....................................................................

        /// <summary>
        /// Returns true when the phone list from the control contains an entry whose Telnum equals
        /// recvNumber; a null or empty list gives false.
        /// </summary>
        private bool CheckRecvPhone(string recvNumber)
        {
            object retval = axKTPCBizX.GetPhoneList();
            if (retval == null)
                return false;

            Array arrPhone = (Array)retval;
            if (arrPhone.Length <= 0)
                return false;

            IKTDPhone ktPhone = null;

            for (int i = 0; i < arrPhone.Length; i++)
            {
                object obj = arrPhone.GetValue(i);
                // Entries that are not COM objects or do not implement IKTDPhone are skipped
                // rather than failing the cast.
                if (!obj.GetType().IsCOMObject)
                    continue;

                ktPhone = obj as IKTDPhone;
                if (ktPhone == null)
                    continue;

                if (ktPhone.Telnum == recvNumber)
                {
                    // A matching number still counts as registered when Ctc is not 1; the missing
                    // click-to-call capability is only logged.
                    if (ktPhone.Ctc != 1)
                    {
                        cidLogMessageEvent(recvNumber, "클릭투콜 사용 불가능.");
                    }
                    return true;
                }
            }

            return false;
        }

        #endregion
        #region .:: Ocx Event ::.

        #region [Event] AxKTPCBizLib._IKTPCBizXEvents ................
        private void EventLogin(object sender, AxKTPCBizLib._IKTPCBizXEvents_EventLoginEvent e)
        {
            // Cleared first, so every result except a successful 200 with a registered number
            // leaves the device logged out.
            _isLogin = false;
            switch (e.nResult)
            {
                // Success from the server is not enough: the configured phone number must also
                // appear in the account's phone list.
                case 200:
                    _isLogin = CheckRecvPhone(_phoneNumber);
                    System.Console.WriteLine(_isLogin);
                    if (!_isLogin)
                    {
                        cidLogMessageEvent(_phoneNumber, _phoneNumber + " 는 등록된 번호가 아닙니다. (로그아웃처리)");
                        return;
                    }
                    break;
                case 300:
                    cidLogMessageEvent(_phoneNumber, "로그아웃");
                    return;
                case 400:
                    cidLogMessageEvent(_phoneNumber, "다른곳에서 로그인함");
                    return;
                case 401:
                    cidLogMessageEvent(_phoneNumber, "인증키 차단으로 인한 강제 로그아웃");
                    return;
            }
        }
        /// <summary>
        /// Result 1 is logged as connected; any other value is logged as still connecting.
        /// </summary>
        private void EventConnect(object sender, AxKTPCBizLib._IKTPCBizXEvents_EventConnectEvent e)
        {
            if (e.nResult == 1)
                cidLogMessageEvent(_phoneNumber, "서버 접속 성공");
            else
                cidLogMessageEvent(_phoneNumber, "서버 접속 중");
        }
        private void EventCID(object sender, AxKTPCBizLib._IKTPCBizXEvents_EventCIDEvent e)
        {
            // When caller equals callee, only the result, id and time are updated, so caller,
            // callee and direction from an earlier event are kept.
            if (e.sCaller == e.sCallee)
            {
                _call.result = _resultState.ContainsKey(e.sResult) ? _resultState[e.sResult] : e.sResult;
                _call.cidId = e.sClSeqno;
                _call.callTime = DateTime.Now;
            }
            else
            {
                // A different sequence number starts a new incoming call: the record is reset,
                // which also clears popup so the receive delegate fires again.
                if (_call.cidId != e.sClSeqno)
                {
                    // id 가 다르면 새로 시작한 콜.
                    _call.Reset();
                    _call.caller = e.sCaller;
                    _call.callee = e.sCallee;
                    _call.cidId = e.sClSeqno;
                    _call.direction = 0;
                }
                _call.result = _resultState.ContainsKey(e.sResult) ? _resultState[e.sResult] : e.sResult;
                _call.callTime = DateTime.Now;
            }

            cidLogMessageEvent(_phoneNumber, string.Format("Event CID - sCaller {0} / sCallee{1} / sClSeqno {2} / sMiSeqno {3} / sResult{4}", e.sCaller, e.sCallee, e.sClSeqno, e.sMiSeqno, e.sResult));

            // The popup flag makes the receive delegate fire once per call, even though several
            // CID events arrive for it.
            if (!_call.popup)
            {
                // For an incoming call (0) callee is passed before caller; for a click-to-call (1)
                // caller comes first.
                if (_call.direction == 0)
                    cidDataReceiveEvent(_call.callTime, _call.callee, _call.caller, true);
                else
                    cidDataReceiveEvent(_call.callTime, _call.caller, _call.callee, true);
                _call.popup = true;
            }
        }
        private void EventCTC(object sender, AxKTPCBizLib._IKTPCBizXEvents_EventCTCEvent e)
        {
            // Only the first event for a click-to-call id starts a new outgoing record; later
            // events with the same id are ignored.
            if (_call.ctcId != e.sMiSeqno)
            {
                _call.Reset();
                _call.caller = e.sCaller;
                _call.callee = e.sCallee;
                _call.direction = 1;
                _call.ctcId = e.sMiSeqno;

                cidLogMessageEvent(_phoneNumber, string.Format("ClickToCall - Caller:{0} / Callee:{1} / CtcId {2} / Result{3}", e.sCaller, e.sCallee, e.sMiSeqno, e.sResult));
            }
        }
        private void EventCallTerminate(object sender, AxKTPCBizLib._IKTPCBizXEvents_EventCallTerminateEvent e)
        {
            cidLogMessageEvent(_phoneNumber, string.Format("EventCallTerminate - {0}", e.sDBID));

            // The call-info delegate fires only if the ended call's id matches the tracked CID id;
            // the record is reset either way.
            if (_call.cidId == e.sDBID)
            {
                _call.time = e.nTime;
                // Incoming calls report the caller and outgoing calls report the callee, with
                // nTime truncated to int as the duration.
                if (_call.direction == 0)
                    cidCallInfoEvent(_call.callTime, _call.caller, _call.direction, (int)_call.time);
                else
                    cidCallInfoEvent(_call.callTime, _call.callee, _call.direction, (int)_call.time);
            }

            _call.Reset();
        }
        #endregion

        #endregion

    }
}
