/*
 * Contract for one output channel: tag, enable flag and bridge can be set, while key, tag length,
 * paint, volume limits, clip, mute, solo, bridge configuration, delay limit and info bytes are
 * only read.
 */
using System.Collections.Generic;

namespace DataInterfaces
{
    /// <summary>
    /// One output channel (COutputChannel).
    /// </summary>
    public interface IOutputChannel : IData
    {
        byte Key { get; }
        byte TagLength { get; }
        string Tag { get; set; }
        uint Paint { get; }
        byte IsEnabled { get; set; }
        byte MinimumVolume { get; }
        byte MaximumVolume { get; }
        byte DigitalClipEnabled { get; }
        byte Mute { get; }
        byte Solo { get; }
        byte BridgeConfiguration { get; }
        byte Bridge { get; set; }
        float MaximumDelayInSamples { get; }
        List<byte> Info { get; }
    }
}
