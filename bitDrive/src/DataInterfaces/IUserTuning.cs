/*
 * Read-only contract for a user tuning: tag, enable and bypass flags, its type with the mask of
 * types, and its biquad sections.
 */
namespace DataInterfaces
{
    /// <summary>
    /// A user tuning equalizer (CUserTuning).
    /// </summary>
    public interface IUserTuning : IData
    {
        byte TagLength { get; }
        string Tag { get; }
        byte[] TypeMaskCollection { get; }
        byte Type { get; }
        byte IsEnabled { get; }
        byte Bypass { get; }
        BiquadSection[] Sections { get; }
    }
}
