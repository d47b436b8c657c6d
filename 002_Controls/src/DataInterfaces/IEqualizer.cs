namespace DataInterfaces
{
    /// <summary>
    /// The equalizer of one output channel in one memory (CEqualizer).
    /// </summary>
    public interface IEqualizer : IData
    {
        byte[] TypeMaskCollection { get; }
        byte Type { get; set; }
        byte Bypass { get; set; }
        BiquadSection[] Sections { get; }
    }
}
