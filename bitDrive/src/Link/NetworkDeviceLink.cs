/*
 * Provides a DeviceLink over UDP on the fixed port TCP_UDP_PORT. GetAvailableDeviceList finds
 * devices by broadcasting a query from each local IPv4 address and keeping the replies that pass
 * CheckValidMessage. An instance is opened with a combined local and remote address string, which
 * binds one UdpHandler; Send then fires datagrams at the remote address, and SendAndReceive waits
 * for a datagram on that handler. The instance methods depend on localHost being set, so
 * OpenDevice must come first, and they report failures as negative codes or exception HResult
 * values.
 */
namespace Link
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Net.Sockets;
    using System.Linq;

    public class NetworkDeviceLink : DeviceLink
    {
        /// <summary>
        /// Used both as the bound local port and as the destination port, so discovery, sending and
        /// receiving all share this one number.
        /// </summary>
        static public readonly int TCP_UDP_PORT = 12786;

        private UdpHandler localHost;
        private const int SEND_AND_RECEIVE_TIMEOUT_IN_MS = 1000;

        private string localAddress;
        private string remoteAddress;

        /// <summary>
        /// Each local IPv4 address is probed in turn with a blocking sleep, so a call takes roughly
        /// timeoutInMs per address; with no network available it returns an empty array. Each valid
        /// packet adds one report, so a device that answers twice is listed twice.
        /// </summary>
        public static RemoteDeviceReport[] GetAvailableDeviceList(SmartByteArray queryData, int timeoutInMs)
        {
            List<RemoteDeviceReport> availableDeviceList = new List<RemoteDeviceReport>();

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                // get all IPv4 local address Host
                IEnumerable<IPAddress> localAddressHost = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(address => address.AddressFamily == AddressFamily.InterNetwork);

                foreach (IPAddress localAddress in localAddressHost)
                {
                    // subnet mask
                    IPAddress subNetMask = localAddress.GetSubnetMask();

                    // broadcast address
                    IPAddress broadCastAddress = localAddress.GetBroadcastAddress(subNetMask);

                    // create Socket for reception after prod
                    UdpHandler udpReceiver = new UdpHandler(localAddress, TCP_UDP_PORT, true);

                    // send the set value data
                    udpReceiver.Send(queryData.GetArray(), broadCastAddress, TCP_UDP_PORT);

                    // waits for the time specified by the timeout value (ms).
                    Thread.Sleep(timeoutInMs);

                    // close
                    udpReceiver.Close();

                    // stop the consumption
                    udpReceiver.ReceivedPackets.CompleteAdding();

                    // get all recieved packets
                    foreach (Packet packet in udpReceiver.ReceivedPackets.GetConsumingEnumerable())
                    {
                        // The queue was marked complete before this loop, so consuming it yields
                        // the packets already received and then ends instead of blocking.
                        if (CheckValidMessage(packet.Data))
                        {
                            // Drops packets whose sender address equals the address being probed.
                            if (!packet.EndPoint.Address.Equals(localAddress))
                            {
                                availableDeviceList.Add(new RemoteDeviceReport(localAddress, new RemoteDevice(packet.EndPoint), packet.Data));
                            }
                        }
                    }

                    udpReceiver.Dispose();
                }
            }

            return availableDeviceList.ToArray();
        }

        /// <summary>
        /// Accepts a frame whose bytes 2 and 3 give a big-endian payload length n, followed by a
        /// big-endian 16-bit checksum at offsets 4+n and 5+n. The checksum must equal the low 16
        /// bits of the sum of every byte except the last two. Example: {1, 2, 0, 0, 0, 3} has n =
        /// 0, checksum 3 and sum 1+2+0+0 = 3, so it is valid. Frames shorter than six bytes fail.
        /// </summary>
        private static bool CheckValidMessage(byte[] buffer)
        {
            if (buffer.Length >= 6)
            {
                int commandDataLen = buffer[2] * 256 + buffer[3];

                // Rejects a declared length whose four header bytes plus payload exceed 976, and
                // any frame too short to hold the payload and the two checksum bytes.
                if (((4 + commandDataLen) <= 976) && (buffer.Length >= (commandDataLen + 6)))
                {
                    UInt16 calculated_checksum = (UInt16)(buffer[4 + commandDataLen] * 256 + buffer[4 + commandDataLen + 1]);
                    int sum = 0;
                    for (int i = 0; i < buffer.Length - 2; i++)
                    {
                        sum += buffer[i];
                    }
                    if ((UInt16)(sum & 0xffff) == calculated_checksum)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public NetworkDeviceLink()
        {
            localHost = null;
            remoteAddress = null;
        }

        #region DeviceLink Implementation

        public override event DeviceLinkEventHandler DeviceLinkEvent;

        public override bool IsOpen
        {
            get
            {
                return localHost != null ? true : false;
            }
        }

        public override string Address
        {
            get
            {
                return localAddress;
            }
        }

        override public int OpenDevice(string address)
        {
            try
            {
                // Splitting on both '|' and ':' means the address must yield exactly three parts,
                // as in "a|b:c": the first is the local IP and the second the remote IP, and the
                // third is not used here. Any other count returns -2.
                string[] componentString = address.Split(new char[] { '|', ':' });

                if (componentString.Length == 3)
                {
                    // local
                    localAddress = componentString[0];
                    // Binding without a queue means received datagrams reach only PacketReceived
                    // subscribers, which SendAndReceive relies on. A malformed local part makes
                    // IPAddress.Parse throw, and the catch returns its HResult.
                    localHost = new UdpHandler(IPAddress.Parse(localAddress), TCP_UDP_PORT, false);

                    // remote
                    remoteAddress = componentString[1];

                    DeviceLinkEvent?.Invoke(this, DeviceLinkEventCode.DeviceOpened);

                    return 0;
                }
                else
                {
                    return -2;
                }
            }
            catch (Exception e)
            {
                return e.HResult;
            }
        }

        override public int OpenDevice(string address, string deviceUID)
        {
            return OpenDevice(address);
        }

        /// <summary>
        /// Returns -1 when no link is open, so a second call reports that instead of closing again.
        /// </summary>
        override public int CloseDevice()
        {
            try
            {
                if (localHost != null)
                {
                    localHost.Close();
                    localHost.Dispose();
                    localHost = null;

                    localAddress = null;
                    remoteAddress = null;

                    DeviceLinkEvent?.Invoke(this, DeviceLinkEventCode.DeviceClosed);

                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                return e.HResult;
            }
        }

        override public int Send(byte[] outData, int timeoutInMs)
        {
            try
            {
                if (localHost != null)
                {
                    // The remote address is parsed on every send, so a malformed remote part
                    // surfaces here as an exception HResult. The datagram is sent asynchronously,
                    // so 0 means it was handed on, not that it arrived.
                    localHost.Send(outData, IPAddress.Parse(remoteAddress), TCP_UDP_PORT);

                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                return e.HResult;
            }
        }


        /// <summary>
        /// Returns 0 with inData set to a datagram received after sending, -2 when none arrives
        /// within SEND_AND_RECEIVE_TIMEOUT_IN_MS, -1 when the link is closed or Send fails, and an
        /// HResult on exceptions. Any datagram on the bound port counts as the reply, whatever its
        /// sender, and inData stays null on every failure.
        /// </summary>
        override public int SendAndReceive(byte[] outData, out byte[] inData, int timeoutInMs)
        {
            inData = null;

            try
            {
                if (localHost != null)
                {
                    ManualResetEvent packetReceivedEvent = new ManualResetEvent(false);
                    Packet receivedPacket = null;
                    // Holding the handler in a local makes the unsubscribe in finally reach the
                    // same object even if CloseDevice clears localHost meanwhile.
                    UdpHandler host = localHost;
                    void OnPacketReceived(object sender, Packet packet) { receivedPacket = packet; packetReceivedEvent.Set(); }
                    host.PacketReceived += OnPacketReceived;

                    try
                    {
                        // The handler is subscribed before sending, so a fast reply is not missed.
                        if (Send(outData, SEND_AND_RECEIVE_TIMEOUT_IN_MS) == 0)
                        {
                            if (WaitHandle.WaitAny(new WaitHandle[] { packetReceivedEvent }, SEND_AND_RECEIVE_TIMEOUT_IN_MS) == 0)
                            {
                                // Received packet
                                inData = receivedPacket.Data;
                                packetReceivedEvent.Reset();

                                return 0;
                            }
                            else
                            {
                                // Timeout occured
                                return -2;
                            }
                        }
                    }
                    finally
                    {
                        // Unsubscribing on every path keeps later datagrams from reaching this
                        // call's captured locals.
                        host.PacketReceived -= OnPacketReceived;
                    }
                }

                // IDs error
                return -1;
            }
            catch (Exception e)
            {
                return e.HResult;
            }
        }
        #endregion
    }
}
