/*
 * Read-only contract for a memory preset: tag, enable flag, the source keys it refers to and
 * listening-point values.
 */
using System.Collections.Generic;

namespace DataInterfaces
{
    /// <summary>
    /// A memory preset (CMemory).
    /// </summary>
    public interface IMemory : IData
    {
        byte TagLength { get; }
        string Tag { get; }
        byte IsEnabled { get; }
        List<byte> MemorySourceRefs { get; }
        uint[] MemoryZoneListeningPoint { get; }
    }
}
