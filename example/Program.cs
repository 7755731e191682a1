// Example host: does the host program's part for KTCID against the stand-in's service, so that
// each job can be run by hand. Arguments are Open's parameters as key=value; commands come on
// standard input, one a line.
using System;
using System.Collections.Generic;
using AxKTPCBizLib;

namespace VelteRel.Sol.Common.Device.CID.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Splits each argument at its first '=', so "passwd=a=b" gives key passwd and value
            // "a=b"; a repeated key keeps its last value, and every argument must contain an '='
            // for Substring to succeed.
            foreach (string arg in args)
                parameters[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);

            KTCID cid = new KTCID();
            cid.LogEvent = (line, message) => Console.WriteLine("Log: {0} {1}", line, message);
            cid.RecvDataEvent = (time, line, other, popup) => Console.WriteLine("RecvData: {0} {1} {2} {3}", time, line, other, popup);
            cid.CallInfoEvent = (time, other, direction, seconds) => Console.WriteLine("CallInfo: {0} {1} {2} {3}", time, other, direction, seconds);
            cid.Open(parameters);
            Console.WriteLine("IsOpen={0} ReciverNumber={1}", cid.IsOpen, cid.ReciverNumber);

            string command;
            while ((command = Console.ReadLine()) != null)
            {
                // Splits off only the first word: "ring 0212345678" gives command ring and value
                // 0212345678; a bare word leaves value null, and an empty or unknown command
                // matches no case and is skipped.
                string[] words = command.Trim().Split(new char[] { ' ' }, 2);
                string value = words.Length > 1 ? words[1] : null;
                switch (words[0])
                {
                    // Reopens with the same parameters parsed from the arguments at start.
                    case "open": cid.Open(parameters); Console.WriteLine("IsOpen={0}", cid.IsOpen); break;
                    case "call": cid.ClickToCall(value); break;
                    case "menu": cid.EtcFunction(value, null); break;
                    case "number": cid.ReciverNumber = value; Console.WriteLine("ReciverNumber={0}", cid.ReciverNumber); break;
                    case "ring": AxKTPCBizX.Ring(value, cid.ReciverNumber); break;
                    // The value is the call's length in seconds: a missing value converts to 0,
                    // and text that isn't a number throws FormatException.
                    case "hangup": AxKTPCBizX.HangUp(cid.ReciverNumber, Convert.ToInt32(value)); break;
                    case "close": cid.Close(); Console.WriteLine("IsOpen={0}", cid.IsOpen); break;
                }
            }
        }
    }
}
