namespace bitComposer
{
    /// <summary>
    /// Raised by the splash window when the user picks a device.
    /// </summary>
    public delegate void DeviceSelectEventHandler(object sender, DeviceSelectEventArgs e);
}
