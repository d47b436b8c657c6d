/*
 * Contract for one input channel of a source: a fixed key and tag length, an editable tag, paint,
 * enable, clip and sensitivity fields, a delay limit and info bytes, plus XML serialization.
 */
using System.Collections.Generic;

namespace DataInterfaces
{
    /// <summary>
    /// One input channel of a source (CInputChannel).
    /// </summary>
    public interface IInputChannel : IData, IXmlSerializable
    {
        byte Key { get; }
        byte TagLength { get; }
        string Tag { get; set; }
        uint Paint { get; set; }
        byte IsEnabled { get; set; }
        byte DigitalClip { get; set; }
        byte DigitalClipEnabled { get; }
        float[] SensitivityScale { get; }
        float SensitivityFactor { get; }
        byte Sensitivity { get; set; }
        float MaximumDelayInSamples { get; }
        List<byte> Info { get; set; }
    }
}
