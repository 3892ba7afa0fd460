/*
 * Connects a TCP client to a LAN endpoint, sends UTF-8 strings and reads replies on a background
 * thread. Either CreatSocket or StartConnect opens the connection, and both clear the socket when
 * Connect fails so a later call can start over. SendMessageString and StartQuickMessageSession
 * need a connected socket first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace DranoBex.Runtime.Net
{
    internal class LANCommunicationClient : LANCommunicationBase
    {
        protected Thread ProcessingThread;

        public override Socket CreatSocket(string ip, int port, AddressFamily addressFamily = AddressFamily.InterNetwork,
            SocketType socketType = SocketType.Stream, ProtocolType type = ProtocolType.Tcp)
        {
            base.CreatSocket(ip, port, addressFamily, socketType, type);
            try { socket.Connect(ipAddress); }
            catch { socket.Dispose(); socket = null; throw; }
            return socket;
        }

        public void StartConnect(string ip, int port)
        {
            // While any socket is held, the call does nothing, even if the session has since
            // ended, because only a failed connect sets socket back to null.
            if (socket != null)
            {
                return;
            }

            ipAddress = new IPEndPoint(IPAddress.Parse(ip), port);
            socket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
            // A failed connect drops the socket, so a later call can try again.
            try { socket.Connect(ipAddress); }
            catch { socket.Dispose(); socket = null; throw; }
        }

        public void SendMessageString(string message)
        {
            var messageEncode = encoder.GetBytes(message);
            // Throws if no connection was made first, since socket is still null.
            socket.Send(messageEncode);
        }

        public void StartQuickMessageSession(Action<string> receiveMessageAsync)
        {
            // The callback runs on this worker thread, not on Unity's main thread.
            ProcessingThread = new Thread(() =>
            {
                // Each Receive returns whatever bytes have arrived, up to 1 MB, and that chunk is
                // decoded on its own; messages carry no framing.
                byte[] data = new byte[1024 * 1024];
                while (true)
                {
                    Thread.Sleep(100);
                    int length;
                    try { length = socket.Receive(data); }
                    catch (SocketException) { break; }
                    // Zero bytes means the server closed the connection, which ends the session.
                    if (length > 0)
                        receiveMessageAsync?.Invoke(encoder.GetString(data, 0, length));
                    else break;
                }
            });
            // A background thread does not keep the process alive when it exits.
            ProcessingThread.IsBackground = true;
            ProcessingThread.Start(); //线程启动
        }
    }
}
