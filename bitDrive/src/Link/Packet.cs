/*
 * Carries one received datagram as its bytes and sender endpoint, and formats byte arrays as
 * lowercase hex for display.
 */
namespace Link
{
    using System.Net;

    public class Packet
    {
        public byte[] Data;
        public IPEndPoint EndPoint;

        public Packet()
        {
            Data = null;
            EndPoint = null;
        }

        public override string ToString()
        {
            // Throws if either field is still null.
            return EndPoint.ToString() + " > " + Data.ToHexString();
        }

    }

    public static class ByteArrayExtension
    {
        public static string ToHexString(this byte[] byteArray)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(byteArray.Length * 2);

            foreach (byte b in byteArray)
            {
                hex.AppendFormat("{0:x2} ", b);
            }

            // Each byte becomes two lowercase hex digits and a space, and the final space is
            // trimmed: {0x0A, 0xFF} gives "0a ff".
            return (hex.ToString().TrimEnd(' '));
        }
    }
}
