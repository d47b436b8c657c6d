/*
 * Wraps a UdpClient bound to one local address and port. A dedicated thread receives datagrams,
 * wraps each in a Packet, stores it in a BlockingCollection when queuing is enabled, and raises
 * PacketReceived. Sending is fire-and-forget. Close cancels the shared CancellationTokenSource and
 * waits up to three seconds for the thread. Dispose calls Close while the thread reference is
 * still set, then releases the token source, the event and the socket.
 */
namespace Link
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    public class UdpHandler
    {
        public delegate void PacketReceivedHandler(object sender, Packet packet);
        public event PacketReceivedHandler PacketReceived;

        private readonly UdpClient localHost;
        private Thread receiverThread;
        /// <summary>
        /// Null unless the handler was created with enableQueue; discovery in NetworkDeviceLink
        /// reads it, while SendAndReceive uses the event instead.
        /// </summary>
        private BlockingCollection<Packet> receivedPackets;
        public BlockingCollection<Packet> ReceivedPackets
        {
            get
            {
                return receivedPackets;
            }
        }
        private readonly AutoResetEvent closeEvent;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly bool enableQueue;

        public UdpHandler(IPAddress localAddress, int receivePort, bool enableQueue)
        {
            localHost = new UdpClient();
            // Discovery sends to the subnet's broadcast address, which a socket may only do with this set.
            localHost.EnableBroadcast = true;
            // Binding to an address and port already held by another socket throws SocketException
            // from the constructor.
            localHost.Client.Bind(new IPEndPoint(localAddress, receivePort));

            this.enableQueue = enableQueue;
            receivedPackets = this.enableQueue ? new BlockingCollection<Packet>() : null;

            closeEvent = new AutoResetEvent(false);
            cancellationTokenSource = new CancellationTokenSource();

            // The thread starts at once, so PacketReceived can fire before a caller subscribes.
            receiverThread = new Thread(ReceiverThreadWorker);
            receiverThread.Start();
        }

        private async void ReceiverThreadWorker()
        {
            // Close cancels before Dispose disposes, so a closed handler's loop ends here.
            while (!cancellationTokenSource.IsCancellationRequested && WaitHandle.WaitAny(new WaitHandle[] { closeEvent }, 0) == WaitHandle.WaitTimeout)
            {
                try
                {
                    // WithCancellation lets Close's cancel end this wait without any datagram
                    // arriving.
                    UdpReceiveResult result = await localHost.ReceiveAsync().WithCancellation(cancellationTokenSource.Token);

                    Packet receivedPacket = new Packet()
                    {
                        Data = result.Buffer,
                        EndPoint = result.RemoteEndPoint
                    };

                    // Packets are queued before the event is raised, so a queue consumer and event
                    // subscribers both see every packet.
                    if (null != receivedPackets)
                    {
                        receivedPackets.Add(receivedPacket);
                    }

                    PacketReceived?.Invoke(this, receivedPacket);
                }
                catch (OperationCanceledException)
                {
                    // Task is cancelled
                    break;
                }
                catch (SocketException)
                {
                    // A receive error such as a reset from an unreachable port does not end reception
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        // A socket error after cancellation ends the loop; otherwise the loop
                        // retries the receive.
                        break;
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Disposed while a packet was handed on
                    break;
                }
            }

            // close the UDP port
            localHost.Close();
        }

        public IPEndPoint GetLocalEndPoint()
        {
            return (IPEndPoint)localHost?.Client.LocalEndPoint;
        }

        /// <summary>
        /// Returns before the datagram is sent, and send errors are not reported to the caller. The
        /// lambda keeps a reference to data, so changing the array after the call can change what
        /// is sent.
        /// </summary>
        public void Send(byte[] data, IPAddress address, int port)
        {
            IPEndPoint senderEndPoint = new IPEndPoint(address, port);

            // We do not wait for the task to complete
            Task.Run(async () => await localHost.SendAsync(data, data.Length, senderEndPoint));
        }

        /// <summary>
        /// Returns 0 once the thread has stopped or been aborted, and -1 if cancelling, joining or
        /// aborting throws. A second call finds receiverThread null, throws inside the try and
        /// returns -1.
        /// </summary>
        public int Close()
        {
            try
            {
                // Cancel pending task asynchronous
                cancellationTokenSource.Cancel();

                // Close the receiver thread
                if (!receiverThread.Join(3000))
                {
                    receiverThread.Abort();
                }

                receiverThread = null;
            }
            catch
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Calls Close only while receiverThread is still set, so an already closed handler is not
        /// closed again.
        /// </summary>
        public void Dispose()
        {
            // If the handler has not been closed yet
            if (receiverThread != null)
            {
                Close();
            }

            closeEvent.Dispose();
            cancellationTokenSource.Dispose();

            receivedPackets = null;

            // Closing the client also ends a ReceiveAsync still pending from the cancelled loop.
            localHost.Close();
            localHost.Dispose();
        }
    }
}
