namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// The IsEnabled byte of a source or an input channel as the input pages set and test it:
    /// off (0), in use (1), or never available on this device (254).
    /// </summary>
    public enum TargetEnableStatus : byte
    {
        IsDisabled = 0,
        Default = 1,
        NonRemovableDisabled = 254
    }
}
