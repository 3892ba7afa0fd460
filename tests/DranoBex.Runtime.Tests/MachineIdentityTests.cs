/*
 * Tests the LAN socket client and server, the machine and address lookups in IPHelper and
 * MachinelID, and the local machine id code. They use loopback sockets and pings, so no other host
 * is needed, and TestLog.Capture reads what some calls print. A static setting changed for a test
 * is restored in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DranoBex.Runtime.MachineID;
using DranoBex.Runtime.Net;
using Xunit;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    public class MachineIdentityTests
    {
        /// <summary>
        /// Exposes the client's ProcessingThread so a test can wait for the session to end.
        /// </summary>
        class LanClient : LANCommunicationClient { public Thread Session => ProcessingThread; }

        [Fact]
        public void ALanClientReachesTheServerRetriesAfterARefusalAndEndsWhenClosed()
        {
            var server = new LANCommunicationServer();
            // Port 0 lets the OS pick a port, and the bound socket's LocalEndPoint gives the
            // number to connect to.
            var listening = server.CreatSocket("127.0.0.1", 0);
            try
            {
                server.StartServer();
                var first = new LanClient();
                first.StartConnect("127.0.0.1", ((IPEndPoint)listening.LocalEndPoint).Port);
                // Nothing is asserted here; connecting and sending must simply not throw.
                first.SendMessageString("hello");
            }
            finally { listening.Dispose(); }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener leaves the port with nothing behind it, so the next connect is
            // refused.
            listener.Stop();
            var client = new LanClient();
            Assert.ThrowsAny<SocketException>(() => client.StartConnect("127.0.0.1", port));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                // The same client connects again after the refusal, now that the port is
                // listening.
                client.StartConnect("127.0.0.1", port);
                var accept = listener.AcceptSocketAsync();
                Assert.True(accept.Wait(5000), "the second connect was not made");
                var received = new ConcurrentQueue<string>();
                client.StartQuickMessageSession(received.Enqueue);
                accept.Result.Send(Encoding.UTF8.GetBytes("hi"));
                // Shutting down and closing the server side must end the client's session thread.
                accept.Result.Shutdown(SocketShutdown.Both);
                accept.Result.Close();
                Assert.True(client.Session.Join(5000), "the session did not end when the server closed");
                // Joined into one string because the text may arrive in more than one piece.
                Assert.Equal("hi", string.Concat(received));
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void TheMachineIsNamedAndItsAddressesFound()
        {
            Assert.Equal(Environment.MachineName, MachinelID.GetMachineName());
            Assert.Equal(Dns.GetHostName(), IPHelper.GetLocalHostName());

            var all = IPHelper.GetAllLocalHostIp().ToList();
            Assert.NotEmpty(all);
            Assert.True(IPHelper.GetLocalHostIpv4(out var v4));
            // GetLocalHostIpv4 must give the first IPv4 entry of GetAllLocalHostIp. The IPv6
            // lookup succeeds only when such an entry exists, and returns the first one.
            Assert.Equal(all.First(a => a.AddressFamily == AddressFamily.InterNetwork), v4);
            var firstV6 = all.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6);
            Assert.Equal(firstV6 != null, IPHelper.GetLocalHostIpv6(out var v6));
            Assert.Equal(firstV6, v6);

            var old = IPHelper.SocketProbeAddress;
            try
            {
                // SocketProbeAddress is static, so it is restored in finally. Probing loopback
                // must report the loopback address.
                IPHelper.SocketProbeAddress = "127.0.0.1";
                Assert.Equal(IPAddress.Loopback, IPHelper.GetLocalHostIpWithSocket());
            }
            finally { IPHelper.SocketProbeAddress = old; }

            Assert.Equal("IP Address = 127.0.0.1", Capture(() => IPHelper.getLocalIpAddressWithNetworkInterface(NetworkInterfaceType.Loopback)).Trim());
            // No address is expected for Fddi, so the printed line ends at the equals sign.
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
            // The result is compared with the addresses in ascending order, so the sweep must
            // return them in that order, whatever order the pings finish in.
            Assert.Equal(Enumerable.Range(0, 256).Select(i => IPAddress.Parse("127.0.0." + i)), sweep.Result);
        }

        [Fact]
        public void TheLocalIdCodeHoldsWhatItCanReadAndWarnsOfWmi()
        {
            MachinelID.MachineLocalIdCode code = null;
            string log = Capture(() => code = new MachinelID.MachineLocalIdCode());

            Assert.Equal(Environment.MachineName, code.MachineName);
            // CPU name and IP address stay empty and a PlatformNotSupportedException is logged as
            // a warning, so the test expects reading through WMI to be unsupported on this
            // platform.
            Assert.Equal(string.Empty, code.CpuName);
            Assert.Equal(string.Empty, code.IpAddress);
            Assert.Contains("[Warning] System.PlatformNotSupportedException", log);

            MachinelID.MachineLocalIdCode same = null;
            Capture(() => same = new MachinelID.MachineLocalIdCode());
            // Two codes read on the same machine must be equal both ways, and a comparison with
            // null gives false rather than throwing.
            Assert.True(code == same);
            Assert.True(code.IsTotalSameMachine(same));
            Assert.False(code == null);
            Assert.False(code.IsTotalSameMachine(null));

            // The hardware check leaves out the address and disks; == compares them too.
            same.IpAddress = "127.0.0.1";
            Assert.True(code != same);
            Assert.True(code.IsTotalSameMachine(same));
            same.CpuId = "other";
            // A different CpuId does break the hardware check.
            Assert.False(code.IsTotalSameMachine(same));
        }
    }
}
