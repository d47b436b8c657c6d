using System.Collections.Generic;

namespace DataInterfaces
{
    /// <summary>
    /// A group of output channels with one volume (CGroup).
    /// </summary>
    public interface IGroup : IData
    {
        byte TagLength { get; }
        string Tag { get; }
        byte IsEnabled { get; }
        byte MinimumVolume { get; }
        byte MaximumVolume { get; }
        byte Volume { get; }
        List<byte> GroupOutputChannelRefs { get; }
    }
}
