/*
 * Holds the endpoint, socket and text encoding that the LAN client and server classes share.
 * CreatSocket parses the IP string, stores the endpoint and builds a socket that is neither
 * connected nor bound. The subclasses then connect it or bind it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type.Base;

namespace DranoBex.Runtime.Net
{
    /// <summary>
    /// 局域网通讯基类
    /// </summary>
    public class LANCommunicationBase
    {
        /// <summary>
        /// Set by CreatSocket or the client's StartConnect; subclasses connect or bind to this
        /// endpoint.
        /// </summary>
        protected IPEndPoint ipAddress;

        /// <summary>
        /// socket基包
        /// </summary>
        protected System.Net.Sockets.Socket socket;

        /// <summary>
        /// UTF-8 by default; the client uses this one field both to encode what it sends and to
        /// decode what it receives.
        /// </summary>
        protected Encoding encoder = Encoding.UTF8;

        /// <summary>
        /// 创建socket
        /// </summary>
        /// <param name="ip">ip地址</param>
        /// <param name="port">端口</param>
        /// <param name="addressFamily">地址列表</param>
        /// <param name="socketType">socket类型</param>
        /// <param name="type">协议列表</param>
        /// <returns>包含端口的socket</returns>
        public virtual System.Net.Sockets.Socket CreatSocket(string ip, int port,
            AddressFamily addressFamily = AddressFamily.InterNetwork, System.Net.Sockets.SocketType socketType =
                System.Net.Sockets.SocketType.Stream, ProtocolType type = ProtocolType.Tcp)
        {
            // IPAddress.Parse needs a literal address and throws on anything else, such as a host
            // name, before any socket exists.
            ipAddress = new IPEndPoint(IPAddress.Parse(ip), port);
            socket = new System.Net.Sockets.Socket(addressFamily, socketType, type);
            return socket;
        }
    }
}
