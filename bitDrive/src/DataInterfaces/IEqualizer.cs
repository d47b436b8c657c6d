namespace DataInterfaces
{
    /// <summary>
    /// The equalizer of one output channel in one memory (CEqualizer).
    /// </summary>
    public interface IEqualizer : IData
    {
        byte[] TypeMaskCollection { get; }
        byte Type { get; }
        byte Bypass { get; }
        BiquadSection[] Sections { get; }
    }
}
