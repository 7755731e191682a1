using System;
using System.Collections.Generic;
using System.IO;
using AxKTPCBizLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelteRel.Sol.Common.Device.CID.Tests
{
    /// <summary>
    /// KTCID as a host creates it, against the stand-in's accounts (accounts.txt) and network.
    /// </summary>
    public class KTCIDTests
    {
        const string Line = "07010001000";
        List<string> _log = new List<string>();
        /// <summary>
        /// Popups are stored as "popup &lt;line&gt; &lt;other&gt;" and call info as "info
        /// &lt;other&gt; &lt;direction&gt; &lt;seconds&gt;", so one list keeps both kinds in the
        /// order they arrived.
        /// </summary>
        List<string> _calls = new List<string>();       //  팝업과 통화정보

        KTCID Create()
        {
            KTCID cid = new KTCID();
            cid.LogEvent = (line, message) => _log.Add(message);
            cid.RecvDataEvent = (time, line, other, popup) => _calls.Add("popup " + line + " " + other);
            cid.CallInfoEvent = (time, other, direction, seconds) => _calls.Add("info " + other + " " + direction + " " + seconds);
            return cid;
        }
        /// <summary>
        /// Fills all five keys that the missing-data log message names; the defaults give the
        /// registered line and office1's correct key.
        /// </summary>
        static Dictionary<string, string> Parameters(string phoneNumber = Line, string authKey = "KEY-OFFICE1")
        {
            return new Dictionary<string, string> { { "phoneNumber", phoneNumber }, { "type", "1" }, { "authKey", authKey }, { "id", "office1" }, { "passwd", "pass1" } };
        }
        KTCID Open()
        {
            KTCID cid = Create();
            cid.Open(Parameters());
            return cid;
        }

        #region [Test] Host calls ........................................................
        [Fact]
        public void OpenLogsIn()
        {
            KTCID cid = Open();
            Assert.True(cid.IsOpen);
            cid.Close();
        }

        [Fact]
        public void CloseLogsOut()
        {
            KTCID cid = Open();
            cid.Close();
            Assert.False(cid.IsOpen);
            Assert.Equal("로그아웃", _log[_log.Count - 1]);
        }

        [Fact]
        public void IncomingCallPopsUpOnceAndReportsItsEnd()
        {
            KTCID cid = Open();
            AxKTPCBizX.Ring("0212345678", Line);
            // A 42-second answered call; the expected "info" entry carries direction 0, meaning
            // incoming.
            AxKTPCBizX.HangUp(Line, 42);
            cid.Close();
            Assert.Equal(new[] { "popup 07010001000 0212345678", "info 0212345678 0 42" }, _calls);
        }

        [Fact]
        public void ClickToCallCallsFromTheLine()
        {
            KTCID cid = Open();
            cid.ClickToCall("0298765432");
            AxKTPCBizX.HangUp(Line, 7);
            cid.Close();
            Assert.Contains(_log, m => m.StartsWith("ClickToCall - Caller:07010001000 / Callee:0298765432 /"));
            Assert.Equal(new[] { "popup 07010001000 0298765432", "info 0298765432 1 7" }, _calls);
        }

        [Fact]
        public void EtcFunctionOpensTheServiceScreens()
        {
            KTCID cid = Open();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                foreach (string name in new[] { "환경설정", "회선청약", "비밀번호찾기", "도움말", "없는메뉴" })
                    Assert.Null(cid.EtcFunction(name, null));
            }
            finally
            {
                Console.SetOut(console);
                cid.Close();
            }
            // Carriage returns are stripped so the comparison doesn't depend on the platform's
            // line ending.
            Assert.Equal("환경설정\nSetMyInfo()\n회선청약\nLineJoin(KEY-OFFICE1)\n비밀번호찾기\nFindPasswdEx(1)\n도움말\nHelpEx(1)\n없는메뉴\n",
                output.ToString().Replace("\r", ""));
        }

        [Fact]
        public void ReciverNumberIsTheNumberThatCalls()
        {
            KTCID cid = Open();
            // The test expects 07010001001 to be another phone of the account; the call then
            // starts on it, which is why the hang-up targets it.
            cid.ReciverNumber = "07010001001";
            cid.ClickToCall("0298765432");
            AxKTPCBizX.HangUp("07010001001", 7);
            cid.Close();
            Assert.Contains(_log, m => m.StartsWith("ClickToCall - Caller:07010001001 /"));
        }
        #endregion

        #region [Test] Open's checks and answers ...........................................
        [Fact]
        public void OpenChecksItsParametersAndTheLine()
        {
            KTCID cid = Create();
            Dictionary<string, string> parameters = Parameters();
            // Without passwd, Open is expected to log exactly one message naming the five required
            // keys and nothing else.
            parameters.Remove("passwd");
            cid.Open(parameters);
            Assert.Equal(new[] { "로그인 시 필요한 데이터가 정의되지 않았습니다. (phoneNumber, type, authKey, id, passwd)" }, _log);

            cid.Open(Parameters("07099999999"));
            Assert.False(cid.IsOpen);
            Assert.Contains("07099999999 는 등록된 번호가 아닙니다. (로그아웃처리)", _log);

            // A number that can't click-to-call is still expected to open, with only a log message
            // about it.
            cid.Open(Parameters("07010001002"));
            Assert.True(cid.IsOpen);
            Assert.Contains("클릭투콜 사용 불가능.", _log);

            _log.Clear();
            cid.Open(Parameters());
            Assert.Equal(new[] { "이미 로그인되어있습니다." }, _log);
            cid.Close();
        }

        [Fact]
        public void OpenReportsTheServersAnswers()
        {
            KTCID first = Open();
            Assert.Equal(new[] { "서버 접속 중", "서버 접속 성공" }, _log.GetRange(0, 2));

            KTCID second = Open();
            Assert.Contains("Login() :: retrun value = 301", _log);
            Assert.Contains("다른곳에서 로그인함", _log);
            Assert.False(first.IsOpen);
            Assert.True(second.IsOpen);
            second.Close();

            KTCID blocked = Create();
            blocked.Open(Parameters(Line, "KEY-OTHER"));
            Assert.False(blocked.IsOpen);
            Assert.Equal("인증키 차단으로 인한 강제 로그아웃", _log[_log.Count - 2]);
        }
        #endregion
    }
}
