using System.Net;
using System.Net.Sockets;
using System.Threading;
using Link;

namespace ReceiveLoop
{
    /// <summary>
    /// Closes and disposes a UdpHandler while its PacketReceived handler is still running, lets the
    /// handler go and gives the receive loop time to go on. Exits 0 when the process lives through it.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            UdpHandler handler = new UdpHandler(IPAddress.Loopback, 0, false);
            using (ManualResetEventSlim entered = new ManualResetEventSlim())
            using (ManualResetEventSlim release = new ManualResetEventSlim())
            using (UdpClient sender = new UdpClient())
            {
                handler.PacketReceived += (s, packet) => { entered.Set(); release.Wait(); };
                sender.Send(new byte[] { 1 }, 1, handler.GetLocalEndPoint());
                if (!entered.Wait(5000) || handler.Close() != 0)
                {
                    return 1;
                }
                handler.Dispose();
                release.Set();
                Thread.Sleep(1000);
            }
            return 0;
        }
    }
}
