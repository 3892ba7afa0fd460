/*
 * Finds this host's network addresses and probes other machines on the local network. The local
 * addresses come from a DNS look-up of the host name, and the IPv4 and IPv6 getters filter that
 * list by family. A connected UDP socket gives the local address the OS would route through.
 * Network interfaces, WinNT directory entries and pings cover the LAN. Several methods print to
 * the console instead of returning their result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DranoBex.Runtime.MachineID
{
    public class IPHelper
    {

        /// <summary>
        /// Runs lazily: the DNS look-up happens when enumeration starts and again on each new
        /// enumeration.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<IPAddress> GetAllLocalHostIp()
        {
            IPHostEntry ipEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in ipEntry.AddressList)
            {
                yield return ip;
            }
        }
        /// <summary>
        /// Returns the first IPv4 address in DNS order. If there is none, it returns false and sets
        /// the out value to null.
        /// </summary>
        public static bool GetLocalHostIpv4(out IPAddress ipv4)
        {
            foreach (IPAddress ip in GetAllLocalHostIp())
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipv4 = ip;
                    return true;
                }
            }
            ipv4 = null;
            return false;
        }
        /// <summary>
        /// Same as the IPv4 getter, but for the first IPv6 address.
        /// </summary>
        public static bool GetLocalHostIpv6(out IPAddress ipv6)
        {
            foreach (IPAddress ip in GetAllLocalHostIp())
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    ipv6 = ip;
                    return true;
                }
            }
            ipv6 = null;
            return false;
        }


        /// <summary>
        /// The address the socket look-up connects to; runs and tests point it at 127.0.0.1.
        /// </summary>
        public static string SocketProbeAddress = "8.8.8.8";

        /// <summary>
        /// Connecting a datagram socket sends no packet. It only picks a route, so LocalEndPoint
        /// then holds the local address bound for that destination. The port is arbitrary.
        /// </summary>
        public static IPAddress GetLocalHostIpWithSocket()
        {
            IPAddress localIP = null;
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                // 假设8.8.8.8 端口65530 这个是google的DNS服务器，不一定存在
                socket.Connect(SocketProbeAddress, 65530);
                IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                localIP = endPoint.Address;
            }
            return localIP;
        }


        /// <summary>
        /// The output string is overwritten on each match. It ends up holding the last IPv4 address
        /// of the last interface that is up and of the given type. If nothing matches, it prints an
        /// empty address.
        /// </summary>
        public static void getLocalIpAddressWithNetworkInterface(NetworkInterfaceType _type)
        {
            string output = "";
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            //IPv4
                            output = ip.Address.ToString();
                        }
                    }
                }
            }
            Console.WriteLine("IP Address = " + output);
        }


        public static string GetLocalHostName()
        {
            return Dns.GetHostName();
        }


        /// <summary>
        /// Yields each child entry as it is enumerated. The parent entry is disposed only when
        /// enumeration finishes or is abandoned.
        /// </summary>
        public static IEnumerable<DirectoryEntry> GetLanComputer()
        {
            string domain = "YOUR_WORKGROUP_OR_DOMAIN_NAME";
            using (DirectoryEntry de = new DirectoryEntry("WinNT://" + domain))
            {
                foreach (DirectoryEntry computer in de.Children)
                {
                    Console.WriteLine("Computer: " + computer.Name);
                    yield return computer;
                }
            }
        }

        /// <summary>
        /// Any failure to resolve the name is caught and printed, so callers never see an
        /// exception.
        /// </summary>
        public static void GetLanIpByName(string computerName)
        {
            try
            {
                IPHostEntry ipHostInfo = Dns.GetHostEntry(computerName);
                foreach (IPAddress ip in ipHostInfo.AddressList)
                {
                    Console.WriteLine(ip.ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }


        /// <summary>
        /// Ping.Send blocks, so it runs on the thread pool. The task returns false for any reply
        /// status other than Success, while exceptions fault the task.
        /// </summary>
        public static Task<bool> PingIp(string ip = "192.168.0.31")
        {
            return Task.Run(() =>
            {
                Ping pingSender = new Ping();
                PingReply reply = pingSender.Send(ip);
                return reply.Status == IPStatus.Success;
            });

        }


        public static Task<List<IPAddress>> PingEachLanComputer(bool consoleLog = true, string subnetMask = "192.168.0")
        {
            return Task.Run(() =>
            {
                List<IPAddress> result = new List<IPAddress>();
                for (int i = 0; i <= 255; i++)
                {
                    string pingIp = subnetMask + "." + i.ToString();

                    try
                    {
                        Ping pingSender = new Ping();

                        PingReply reply = pingSender.Send(pingIp);

                        if (reply.Status == IPStatus.Success)
                        {
                            // Stores the address that answered, as reported in the reply.
                            result.Add(reply.Address);
                            if (consoleLog)
                                Console.WriteLine($"Ping succeeded. Address: {reply.Address} RoundTrip time: {reply.RoundtripTime}ms");
                        }
                        else
                        {
                            if (consoleLog)
                                Console.WriteLine("Ping feild. Address: " + pingIp);
                            continue;
                        }
                    }
                    catch (PingException ex)
                    {
                        if (consoleLog)
                            Console.WriteLine($"Ping error: {pingIp}, {ex}");
                        continue;
                    }
                }
                return result;
            });

        }


    }





}
