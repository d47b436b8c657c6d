// Stand-in for UsbLink.ByteArray of the maker's UsbLink HID library (which can't be had):
// a byte buffer handed to and returned by the HID calls.
namespace UsbLink
{
    public class ByteArray
    {
        private readonly byte[] data;

        public ByteArray(byte[] data)
        {
            this.data = data == null ? new byte[0] : (byte[])data.Clone();
        }

        public byte[] GetArray()
        {
            return (byte[])data.Clone();
        }
    }
}
