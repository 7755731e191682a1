/*
 * Declares the contract a host program uses to drive a caller-ID device. The host opens it by
 * port, by phone number and password with an optional auth key, or by a dictionary of named
 * parameters, and then controls calls through the other methods. The device reports back through
 * three callbacks the host assigns: popups for calls, log messages per line, and a summary of each
 * finished call.
 */
using System;
using System.Collections.Generic;

namespace VelteRel.Sol.Common.Device.CID
{
    #region .:: Delegate Member ::.
    /// <summary>
    /// Pops up a call: the line's own number and the other party's number.
    /// </summary>
    public delegate void CID_RecvDataDelegate(DateTime callTime, string lineNumber, string otherNumber, bool popup);
    public delegate void CID_MessageDelegate(string lineNumber, string message);
    /// <summary>
    /// Reports a finished call; direction 0:in, 1:out.
    /// </summary>
    public delegate void CID_CallInfoDelgate(DateTime callTime, string otherNumber, int direction, int seconds);
    #endregion

    /// <summary>
    /// The host program's caller-ID device.
    /// </summary>
    public interface ICID
    {
        #region .:: Interface Mothed and Property Member ::.
        bool IsOpen { get; }
        bool InternetPhone { get; }
        bool AutoRecord { get; set; }
        bool PickupPopup { get; set; }
        string ReciverNumber { get; set; }
        /// <summary>
        /// These three callbacks are set-only, so the host can assign its handlers but can never
        /// read them back through the interface.
        /// </summary>
        CID_RecvDataDelegate RecvDataEvent { set; }
        CID_MessageDelegate LogEvent { set; }
        CID_CallInfoDelgate CallInfoEvent { set; }

        void Open(string portName);
        void Open(string phoneNumber, string passwd);
        void Open(string phoneNumber, string passwd, string authKey);
        void Open(Dictionary<string, string> parameters);
        void Close();
        void ClickToCall(string phoneNumber);
        /// <summary>
        /// Takes a function name and an untyped argument and returns an untyped result, so features
        /// outside the fixed members can be reached by name without widening the interface.
        /// </summary>
        object EtcFunction(string funcName, object param);
        void Answer();
        void Pickup(string number);
        void Transfer(string number);
        void Hold();
        void UnHold();
        void HangUp();
        void StartRecord();
        void StopRecord();
        #endregion
    }
}
