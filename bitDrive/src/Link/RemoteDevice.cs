/*
 * Identifies a discovered device by its IPEndPoint; GetAddress returns that endpoint's
 * address-and-port text.
 */
namespace Link
{
    using System.Net;

    public class RemoteDevice
    {
        public readonly IPEndPoint EndPoint;

        public RemoteDevice(IPEndPoint endPoint)
        {
            EndPoint = endPoint;
        }

        public string GetAddress()
        {
            return (EndPoint.ToString());
        }
    }
}
