using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Link
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// The IPv4 mask of the local interface that holds this address, or null when no interface holds it.
        /// </summary>
        public static IPAddress GetSubnetMask(this IPAddress address)
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && unicast.Address.Equals(address))
                    {
                        return unicast.IPv4Mask;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The address with every host bit of the mask set: 192.168.1.10 / 255.255.255.0 gives 192.168.1.255.
        /// </summary>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] addressBytes = address.GetAddressBytes();
            byte[] maskBytes = subnetMask.GetAddressBytes();

            byte[] broadcastBytes = new byte[addressBytes.Length];
            for (int i = 0; i < broadcastBytes.Length; i++)
            {
                broadcastBytes[i] = (byte)(addressBytes[i] | (maskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastBytes);
        }
    }
}
