namespace DataInterfaces
{
    /// <summary>
    /// A user tuning equalizer (CUserTuning).
    /// </summary>
    public interface IUserTuning : IData
    {
        byte TagLength { get; }
        string Tag { get; set; }
        byte[] TypeMaskCollection { get; }
        byte Type { get; set; }
        byte IsEnabled { get; set; }
        byte Bypass { get; set; }
        BiquadSection[] Sections { get; }
    }
}
