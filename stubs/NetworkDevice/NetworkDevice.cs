// Stand-in for the DSP device on the network, which is hardware and can't be had here.
// It listens for the link's UDP frames on the address given to it (port 12786, as the device does)
// and, as a device on each of this machine's networks would hear them, on the broadcast address of
// every local IPv4 network, where the program's discovery query arrives. Each frame goes to the
// program's own simulated device (Link.OfflineDeviceLink, opened on a model file) and the answer, if
// the frame has one, goes back to the sender from the device's address.
// Two answers are the stand-in's own, as a device's differ from a model file's: the ping reports a poll
// period of 1000 ms (the main window's starting period) in place of the simulated device's 0, and
// finalize (program the device) writes the current configuration to the model file it was started on
// (DeviceConfiguration.SaveModelToFile) and answers 0, or 1 when that fails.
//
// usage: mono NetworkDevice.exe <address, e.g. 127.0.0.2> <model file .od>
//        The device runs until Enter is pressed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using DeviceData;
using Link;

namespace NetworkDevice
{
    public sealed class NetworkDevice : IDisposable
    {
        private readonly OfflineDeviceLink device = new OfflineDeviceLink();
        private readonly UdpHandler unicast;
        private readonly List<UdpHandler> broadcasts = new List<UdpHandler>();
        private const ushort POLL_PERIOD_IN_MS = 1000;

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
                if (answer != null)
                {
                    LinkProtocol.Opcode opcode = (LinkProtocol.Opcode)((packet.Data[LinkProtocol.OPCODE_POSITION] << 8) + packet.Data[LinkProtocol.OPCODE_POSITION + 1]);
                    if (opcode == LinkProtocol.Opcode.DEVICE_PING_REQ && answer[LinkProtocol.DATA_POSITION] == 0)
                    {
                        answer[LinkProtocol.DATA_POSITION + 1] = POLL_PERIOD_IN_MS >> 8;
                        answer[LinkProtocol.DATA_POSITION + 2] = POLL_PERIOD_IN_MS & 0xFF;
                        SetChecksum(answer);
                    }
                    else if (opcode == LinkProtocol.Opcode.DEVICE_FINALIZE_ACKCMD)
                    {
                        answer[LinkProtocol.DATA_POSITION] = FinalizeDevice() ? (byte)0 : (byte)1;
                        SetChecksum(answer);
                    }
                }
            }
            if (answer != null)
            {
                unicast.Send(answer, packet.EndPoint.Address, packet.EndPoint.Port);
            }
        }

        /// <summary>
        /// Writes the simulated device's current configuration to the model file it was opened on.
        /// </summary>
        private bool FinalizeDevice()
        {
            FieldInfo field = typeof(OfflineDeviceLink).GetField("deviceConfiguration", BindingFlags.NonPublic | BindingFlags.Instance);
            return DeviceConfiguration.SaveModelToFile((DeviceConfiguration)field.GetValue(device), device.Address);
        }

        /// <summary>
        /// The frame's last two bytes: the sum of all the others, high byte first.
        /// </summary>
        private static void SetChecksum(byte[] frame)
        {
            ushort checksum = 0;
            for (int i = 0; i < frame.Length - 2; i++)
            {
                checksum = (ushort)(checksum + frame[i]);
            }
            frame[frame.Length - 2] = (byte)(checksum >> 8);
            frame[frame.Length - 1] = (byte)(checksum & 0xFF);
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
