using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelteRel.Sol.Common.Device.CID.Tests
{
    public class KTCIDTests
    {
        [Fact]
        public void OpenLogsIn()
        {
            List<string> log = new List<string>();
            var cid = new KTCID();
            cid.LogEvent = (line, message) => log.Add(message);
            cid.Open(new Dictionary<string, string> { { "phoneNumber", "07010001000" }, { "type", "1" }, { "authKey", "KEY-OFFICE1" }, { "id", "office1" }, { "passwd", "pass1" } });
            Assert.True(cid.IsOpen, string.Join("\n", log));
            cid.Close();
        }
    }
}
