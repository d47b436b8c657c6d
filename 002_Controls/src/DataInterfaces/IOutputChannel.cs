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
        uint Paint { get; set; }
        byte IsEnabled { get; set; }
        byte MinimumVolume { get; }
        byte MaximumVolume { get; }
        byte DigitalClipEnabled { get; }
        byte Mute { get; set; }
        byte Solo { get; set; }
        byte BridgeConfiguration { get; }
        byte Bridge { get; set; }
        float MaximumDelayInSamples { get; }
        List<byte> Info { get; set; }
    }
}
