// Stand-in for the phone entries of the internet-phone ActiveX control's type library:
// only what KTCID reads of them. Not the real library; the GUIDs are the stand-in's own.
using System.Runtime.InteropServices;

namespace KTPCBizLib
{
    [ComImport, Guid("5B0C3E1A-7D42-4C1E-9A61-2F8E4D7B6C01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKTDPhone
    {
        string Telnum { get; }
        int Ctc { get; }
    }

    /// <summary>
    /// The coclass that GetPhoneList's entries are wrapped as, so that they are COM objects.
    /// </summary>
    [ComImport, Guid("5B0C3E1A-7D42-4C1E-9A61-2F8E4D7B6C02")]
    public class KTDPhone
    {
    }

    /// <summary>
    /// One phone number of an account and its click-to-call flag (1 or 0).
    /// </summary>
    [ComVisible(true)]
    public class KTDPhoneEntry : IKTDPhone
    {
        public KTDPhoneEntry(string telnum, int ctc) { Telnum = telnum; Ctc = ctc; }
        public string Telnum { get; private set; }
        public int Ctc { get; private set; }
    }
}
