// Stand-in for UsbLink.DeviceReport of the maker's UsbLink HID library (which can't be had):
// one device found by UsbHidLink.GetAvailableDeviceList, with its path and its answer to the query.
namespace UsbLink
{
    public class DeviceReport
    {
        public string deviceAddress;
        public ByteArray reportData;
    }
}
