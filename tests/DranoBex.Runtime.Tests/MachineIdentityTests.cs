using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DranoBex.Runtime.MachineID;
using Xunit;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    public class MachineIdentityTests
    {
        [Fact]
        public void TheMachineIsNamedAndItsAddressesFound()
        {
            Assert.Equal(Environment.MachineName, MachinelID.GetMachineName());
            Assert.Equal(Dns.GetHostName(), IPHelper.GetLocalHostName());

            var all = IPHelper.GetAllLocalHostIp().ToList();
            Assert.NotEmpty(all);
            Assert.True(IPHelper.GetLocalHostIpv4(out var v4));
            Assert.Equal(all.First(a => a.AddressFamily == AddressFamily.InterNetwork), v4);
            var firstV6 = all.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6);
            Assert.Equal(firstV6 != null, IPHelper.GetLocalHostIpv6(out var v6));
            Assert.Equal(firstV6, v6);

            var old = IPHelper.SocketProbeAddress;
            try
            {
                IPHelper.SocketProbeAddress = "127.0.0.1";
                Assert.Equal(IPAddress.Loopback, IPHelper.GetLocalHostIpWithSocket());
            }
            finally { IPHelper.SocketProbeAddress = old; }

            Assert.Equal("IP Address = 127.0.0.1", Capture(() => IPHelper.getLocalIpAddressWithNetworkInterface(NetworkInterfaceType.Loopback)).Trim());
            Assert.Equal("IP Address =", Capture(() => IPHelper.getLocalIpAddressWithNetworkInterface(NetworkInterfaceType.Fddi)).Trim());
        }

        [Fact]
        public void LoopbackAnswersPingsAndASweepOfItsSubnet()
        {
            var ping = IPHelper.PingIp("127.0.0.1");
            Assert.True(ping.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(ping.Result);

            // 256 hosts, each with the ping's own 5 s timeout; loopback answers at once.
            var sweep = IPHelper.PingEachLanComputer(false, "127.0.0");
            Assert.True(sweep.Wait(TimeSpan.FromSeconds(60)), "the sweep of 127.0.0 took too long");
            Assert.Equal(Enumerable.Range(0, 256).Select(i => IPAddress.Parse("127.0.0." + i)), sweep.Result);
        }

        [Fact]
        public void TheLocalIdCodeHoldsWhatItCanReadAndWarnsOfWmi()
        {
            MachinelID.MachineLocalIdCode code = null;
            string log = Capture(() => code = new MachinelID.MachineLocalIdCode());

            Assert.Equal(Environment.MachineName, code.MachineName);
            Assert.Equal(string.Empty, code.CpuName);
            Assert.Equal(string.Empty, code.IpAddress);
            Assert.Contains("[Warning] System.PlatformNotSupportedException", log);

            MachinelID.MachineLocalIdCode same = null;
            Capture(() => same = new MachinelID.MachineLocalIdCode());
            Assert.True(code == same);
            Assert.True(code.IsTotalSameMachine(same));
            Assert.False(code == null);
            Assert.False(code.IsTotalSameMachine(null));

            // The hardware check leaves out the address and disks; == compares them too.
            same.IpAddress = "127.0.0.1";
            Assert.True(code != same);
            Assert.True(code.IsTotalSameMachine(same));
            same.CpuId = "other";
            Assert.False(code.IsTotalSameMachine(same));
        }
    }
}
