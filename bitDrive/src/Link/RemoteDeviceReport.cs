/*
 * Pairs the local IPv4 address that heard a discovery reply with the replying device and a copy of
 * the reply bytes.
 */
namespace Link
{
    using System.Net;

    public class RemoteDeviceReport
    {
        public IPAddress LocalAddress;
        public RemoteDevice Device;
        public SmartByteArray ReportData;

        public RemoteDeviceReport(IPAddress localAddress, RemoteDevice device, byte[] reportData)
        {
            LocalAddress = localAddress;
            Device = device;
            ReportData = new SmartByteArray(reportData);
        }
    }
}
