namespace Link
{
    /// <summary>
    /// A device found on a serial port: the port name and the device's answer frame to DeviceInfo.Query.
    /// </summary>
    public class DeviceManifest
    {
        public string DeviceAddress { get; private set; }
        public byte[] Manifest { get; private set; }

        public DeviceManifest(string deviceAddress, byte[] manifest)
        {
            DeviceAddress = deviceAddress;
            Manifest = manifest;
        }
    }
}
