using System.Collections.Generic;

namespace DataInterfaces
{
    /// <summary>
    /// A listening zone of output channels with one volume (CZone).
    /// </summary>
    public interface IZone : IData
    {
        byte TagLength { get; }
        string Tag { get; set; }
        byte IsEnabled { get; set; }
        byte MinimumVolume { get; }
        byte MaximumVolume { get; }
        byte Volume { get; set; }
        List<byte> ZoneOutputChannelRefs { get; }
    }
}
