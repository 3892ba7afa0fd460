/*
 * Runs a TCP listener that accepts LAN clients and reads their UTF-8 messages on background
 * threads. CreatSocket binds the socket to the endpoint, and StartServer then listens and passes
 * the socket to Listen on its own thread. Listen starts one Recive thread for each accepted client
 * and keeps the latest client in clientSocket, which SendToClient writes to. Each message read is
 * passed to ShowMsg with the sender's address in front.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using ThreadState = System.Threading.ThreadState;

namespace DranoBex.Runtime.Net
{
    internal class LANCommunicationServer : LANCommunicationBase
    {
        public override Socket CreatSocket(string ip, int port, AddressFamily addressFamily = AddressFamily.InterNetwork,
            System.Net.Sockets.SocketType socketType = System.Net.Sockets.SocketType.Stream, ProtocolType type = ProtocolType.Tcp)
        {
            base.CreatSocket(ip,port,addressFamily, socketType, type);
            socket.Bind(ipAddress);
            return socket;
        }

        /// <summary>
        /// 接收端开启监听
        /// </summary>
        public void StartServer()
        {
            // Needs the socket already bound by CreatSocket.
            socket.Listen(10); //监听 并设置监听数量为10;
            Thread t = new Thread(Listen); // 线程监听
            t.IsBackground = true;
            t.Start(socket);
        }

        /// <summary>
        /// The accept thread overwrites this for each new client, so it holds only the most
        /// recently accepted one.
        /// </summary>
        Socket clientSocket;

        /// <summary>
        /// 接收发送端线程监听
        /// </summary>
        /// <param name="o">socket</param>
        void Listen(object o)
        {
            var socket = o as Socket;
            try
            {
                while (true)
                {
                    // Accept blocks until a client arrives. Any exception, for example when the
                    // listening socket is closed, ends the loop through the catch below.
                    clientSocket = socket.Accept();
                    ShowMsg(clientSocket.RemoteEndPoint.ToString() + "连接成功"); // 显示连接成功
                    // 每当建立一个连接都开启一个线程周期监听数据接收
                    Thread t = new Thread(Recive);
                    t.IsBackground = true;
                    t.Start(clientSocket);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// 接收
        /// </summary>
        /// <param name="o"></param>
        void Recive(object o)
        {
            var socket = o as Socket;
            while (true)
            {
                try
                {
                    // A new 2 MB buffer is allocated on every pass of the loop.
                    byte[] buffer = new byte[1024 * 1024 * 2]; // 开启接收区域
                    int length = socket.Receive(buffer); //数据转入数据区
                    // Zero bytes means the client closed its side, which ends this client's
                    // thread.
                    if (length == 0)
                    {
                        break;
                    }

                    // Each chunk is decoded separately, so one message may arrive across several
                    // chunks.
                    string message = Encoding.UTF8.GetString(buffer, 0, length);

                    ShowMsg(socket.RemoteEndPoint?.ToString() + ":" + message);
                }
                catch
                {
                    break;
                }
            }
        }

        void ShowMsg(string str)
        {
        }

        /// <summary>
        /// Throws if no client has connected yet, since clientSocket is null.
        /// </summary>
        void SendToClient(string message)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(message);

            clientSocket.Send(buffer);
        }
    }
}
