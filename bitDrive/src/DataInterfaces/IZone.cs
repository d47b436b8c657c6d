using System.Collections.Generic;

namespace DataInterfaces
{
    /// <summary>
    /// A listening zone of output channels with one volume (CZone).
    /// </summary>
    public interface IZone : IData
    {
        byte TagLength { get; }
        string Tag { get; }
        byte IsEnabled { get; }
        byte MinimumVolume { get; }
        byte MaximumVolume { get; }
        byte Volume { get; }
        List<byte> ZoneOutputChannelRefs { get; }
    }
}
