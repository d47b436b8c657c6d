/*
 * Arguments for per-output settings within a memory, each addressed by MemoryRef and
 * OutputChannelRef. CommandArgsCrossover bundles the type and name bytes, an order and a frequency
 * for each filter side, a phase-invert byte and the biquad arrays for both sides. Each of the
 * other three carries one float: time of flight, delay in samples or delay correction.
 */
namespace CommandRequest
{
    using DataInterfaces;

    public class CommandArgsCrossover : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte OutputChannelRef { get; set; }

        public byte Type { get; set; }
        public byte Name { get; set; }

        public byte HighPassOrder { get; set; }
        public float HighPassFrequency { get; set; }

        public byte LowPassOrder { get; set; }
        public float LowPassFrequency { get; set; }

        public byte InvertPhase { get; set; }

        public Biquad[] HighPassSections { get; set; }
        public Biquad[] LowPassSections { get; set; }
    }

    public class CommandArgsTimeOfFlight : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte OutputChannelRef { get; set; }
        public float TimeOfFlight { get; set; }
    }

    public class CommandArgsDelayInSample : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte OutputChannelRef { get; set; }
        public float DelayInSamples { get; set; }
    }

    public class CommandArgsDelayCorrection : CommandArgs
    {
        public byte MemoryRef { get; set; }
        public byte OutputChannelRef { get; set; }
        public float DelayCorrection { get; set; }
    }
}
