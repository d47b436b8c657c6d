namespace DataInterfaces
{
    /// <summary>
    /// The equalizer of one input channel (CInputEqualizer).
    /// </summary>
    public interface IInputEqualizer : IData
    {
        byte[] TypeMaskCollection { get; }
        byte Type { get; }
        byte Bypass { get; set; }
        BiquadSection[] Sections { get; }
    }
}
