// Stand-in for the DSP device on the network, which is hardware and can't be had here.
// It listens for the link's UDP frames on the address given to it (port 12786, as the device does)
// and, as a device on each of this machine's networks would hear them, on the broadcast address of
// every local IPv4 network, where the program's discovery query arrives. Each frame goes to the
// program's own simulated device (Link.OfflineDeviceLink, opened on a model file) and the answer, if
// the frame has one, goes back to the sender from the device's address.
//
// usage: mono NetworkDevice.exe <address, e.g. 127.0.0.2> <model file .od>
//        The device runs until Enter is pressed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Link;

namespace NetworkDevice
{
    public sealed class NetworkDevice : IDisposable
    {
        private readonly OfflineDeviceLink device = new OfflineDeviceLink();
        private readonly UdpHandler unicast;
        private readonly List<UdpHandler> broadcasts = new List<UdpHandler>();

        public NetworkDevice(IPAddress address, string modelPath)
        {
            if (device.OpenDevice(modelPath) != 0 || !device.IsOpen)
            {
                throw new ArgumentException("The model can't be opened: " + modelPath);
            }

            unicast = new UdpHandler(address, NetworkDeviceLink.TCP_UDP_PORT, false);
            unicast.PacketReceived += Answer;

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (unicastAddress.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    try
                    {
                        UdpHandler broadcast = new UdpHandler(unicastAddress.Address.GetBroadcastAddress(unicastAddress.IPv4Mask), NetworkDeviceLink.TCP_UDP_PORT, false);
                        broadcast.PacketReceived += Answer;
                        broadcasts.Add(broadcast);
                    }
                    catch (SocketException)
                    {
                        // this network's broadcasts can't be heard here (the address is taken or can't be bound)
                    }
                }
            }
        }

        private void Answer(object sender, Packet packet)
        {
            byte[] answer;
            lock (device)
            {
                if (device.SendAndReceive(packet.Data, out answer, 0) != 0) return;
            }
            if (answer != null)
            {
                unicast.Send(answer, packet.EndPoint.Address, packet.EndPoint.Port);
            }
        }

        public void Dispose()
        {
            foreach (UdpHandler broadcast in broadcasts)
            {
                broadcast.Close();
                broadcast.Dispose();
            }
            unicast.Close();
            unicast.Dispose();
            device.CloseDevice();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: NetworkDevice <address> <model file .od>");
                return 2;
            }

            using (new NetworkDevice(IPAddress.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Device listening on " + args[0] + ":" + NetworkDeviceLink.TCP_UDP_PORT + ", Enter stops it.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
