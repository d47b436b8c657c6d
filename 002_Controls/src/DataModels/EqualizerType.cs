namespace DataModels
{
    /// <summary>
    /// Names the panels use for the type of an input equalizer. The values are those of
    /// CInputEqualizer.EqualizerTypes, which the device and the model files hold.
    /// </summary>
    public enum EqualizerType : byte
    {
        Disabled = CInputEqualizer.EqualizerTypes.None,
        EqBypass = CInputEqualizer.EqualizerTypes.None,
        Parametric = CInputEqualizer.EqualizerTypes.Parametric,
        EqMasterParametricEq = CInputEqualizer.EqualizerTypes.Parametric,
        Graphic = CInputEqualizer.EqualizerTypes.Graphic,
        EqMasterGraphicEq = CInputEqualizer.EqualizerTypes.Graphic
    }
}
