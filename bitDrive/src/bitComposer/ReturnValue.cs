namespace bitComposer
{
    /// <summary>
    /// The results the main window compares the link's and its own checks' int codes with: 0 is
    /// success, as every Get/Set/OpenDevice call returns it; 1 is the configuration mismatch that
    /// CheckConfigDeviceCompatibility reports.
    /// </summary>
    public enum ReturnValue
    {
        RETURN_OK = 0,
        SYSTEM_ERROR = 1
    }
}
