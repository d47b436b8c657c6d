namespace DataModels
{
    /// <summary>
    /// Names the panels use for the type of an input equalizer. The values are those of
    /// CInputEqualizer.EqualizerTypes, which the device and the model files hold.
    /// </summary>
    public enum EqualizerType : byte
    {
        Disabled = (byte)CInputEqualizer.EqualizerTypes.None,
        EqBypass = (byte)CInputEqualizer.EqualizerTypes.None,
        Parametric = (byte)CInputEqualizer.EqualizerTypes.Parametric,
        EqMasterParametricEq = (byte)CInputEqualizer.EqualizerTypes.Parametric,
        Graphic = (byte)CInputEqualizer.EqualizerTypes.Graphic,
        EqMasterGraphicEq = (byte)CInputEqualizer.EqualizerTypes.Graphic
    }
}
