namespace Link
{
    /// <summary>
    /// Raised by a DeviceLink when its device is opened or closed.
    /// </summary>
    public delegate void DeviceLinkEventHandler(object sender, DeviceLinkEventCode code);

    public enum DeviceLinkEventCode : int
    {
        DeviceOpened = 1,
        DeviceClosed = 2,
    }

    /// <summary>
    /// The transport a device was found on: USB HID, serial port, network (UDP) or an offline model file.
    /// </summary>
    public enum DeviceLinkType : int
    {
        UsbLink,
        SerialLink,
        NetworkLink,
        OfflineLink,
    }
}
