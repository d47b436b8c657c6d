/*
 * Holds an audio device, its monitor and an array of signal generators together as one copyable
 * unit. Clone and the copy constructor call Clone on each part that is present, choosing each
 * generator's subtype cast from its integer Key. The three-argument constructor keeps the caller's
 * objects and only allocates a fresh array for them. Clone passes its copies to that constructor,
 * which puts them in yet another new array. Any part may be null and stays null in the copy.
 */
using DataInterfaces;
using DataModels;

namespace DeviceData
{
    public class AudioDeviceConfiguration : IData, IDataCloneable
    {
        /// <summary>
        /// The setters are protected, so only this class and its subclasses can replace a part
        /// after construction.
        /// </summary>
        public CAudioDevice AudioDevice { get; protected set; }
        public CAudioDeviceMonitor AudioDeviceMonitor { get; protected set; }
        public CGenerator[] Generators { get; protected set; }

        /// <summary>
        /// Returns a new configuration built from copies of the parts, and null parts stay null. An
        /// empty Generators array yields an empty array, not null.
        /// </summary>
        public IData Clone()
        {
            CAudioDevice audioDevice = null;
            CAudioDeviceMonitor audioDeviceMonitor = null;
            CGenerator[] generators = null;

            if (AudioDevice != null) { audioDevice = (CAudioDevice)AudioDevice.Clone(); }

            if (AudioDeviceMonitor != null) { audioDeviceMonitor = (CAudioDeviceMonitor)AudioDeviceMonitor.Clone(); }

            if (Generators != null)
            {
                generators = new CGenerator[Generators.Length];

                for (int i = 0; i < Generators.Length; i++)
                {
                    // Key picks the subtype cast that runs before Clone. If Key names TONES but
                    // the object is not a CGeneratorTones, the cast throws InvalidCastException. A
                    // null element throws when Key is read. Keys that match no listed type fall
                    // through to default.
                    switch (Generators[i].Key)
                    {
                        case (int)CGenerator.GeneratorType.WHITE_NOISE:
                            generators[i] = (CGeneratorWhiteNoise)((CGeneratorWhiteNoise)Generators[i]).Clone();
                            break;
                        case (int)CGenerator.GeneratorType.PINK_NOISE:
                            generators[i] = (CGeneratorPinkNoise)((CGeneratorPinkNoise)Generators[i]).Clone();
                            break;
                        case (int)CGenerator.GeneratorType.LOG_SWEEP:
                            generators[i] = (CGeneratorLogSweep)((CGeneratorLogSweep)Generators[i]).Clone();
                            break;
                        case (int)CGenerator.GeneratorType.TONES:
                            generators[i] = (CGeneratorTones)((CGeneratorTones)Generators[i]).Clone();
                            break;
                        default:
                            generators[i] = (CGenerator)Generators[i].Clone();
                            break;
                    }
                }
            }

            // The three-argument constructor copies these references into its own array, so the
            // local generators array is not the one stored.
            return new AudioDeviceConfiguration(audioDevice, audioDeviceMonitor, generators);
        }

        /// <summary>
        /// Leaves all three parts null.
        /// </summary>
        public AudioDeviceConfiguration() { }

        /// <summary>
        /// The argument must not be null. Its parts are copied the same way Clone copies them, so
        /// the two paths must change together.
        /// </summary>
        public AudioDeviceConfiguration(AudioDeviceConfiguration audioDeviceConfiguration)
        {
            AudioDevice = null;
            AudioDeviceMonitor = null;
            Generators = null;

            if (audioDeviceConfiguration.AudioDevice != null)
            {
                AudioDevice = (CAudioDevice)audioDeviceConfiguration.AudioDevice.Clone();
            }

            if (audioDeviceConfiguration.AudioDeviceMonitor != null)
            {
                AudioDeviceMonitor = (CAudioDeviceMonitor)audioDeviceConfiguration.AudioDeviceMonitor.Clone();
            }

            if (audioDeviceConfiguration.Generators != null)
            {
                Generators = new CGenerator[audioDeviceConfiguration.Generators.Length];

                for (int i = 0; i < audioDeviceConfiguration.Generators.Length; i++)
                {
                    switch (audioDeviceConfiguration.Generators[i].Key)
                    {
                        case (int)CGenerator.GeneratorType.WHITE_NOISE:
                            Generators[i] = (CGeneratorWhiteNoise)((CGeneratorWhiteNoise)audioDeviceConfiguration.Generators[i]).Clone();
                            break;
                        case (int)CGenerator.GeneratorType.PINK_NOISE:
                            Generators[i] = (CGeneratorPinkNoise)((CGeneratorPinkNoise)audioDeviceConfiguration.Generators[i]).Clone();
                            break;
                        case (int)CGenerator.GeneratorType.LOG_SWEEP:
                            Generators[i] = (CGeneratorLogSweep)((CGeneratorLogSweep)audioDeviceConfiguration.Generators[i]).Clone();
                            break;
                        case (int)CGenerator.GeneratorType.TONES:
                            Generators[i] = (CGeneratorTones)((CGeneratorTones)audioDeviceConfiguration.Generators[i]).Clone();
                            break;
                        default:
                            Generators[i] = (CGenerator)audioDeviceConfiguration.Generators[i].Clone();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores audioDevice and audioDeviceMonitor as given, without copying, so a caller that
        /// keeps them shares their state with this instance.
        /// </summary>
        public AudioDeviceConfiguration(CAudioDevice audioDevice, CAudioDeviceMonitor audioDeviceMonitor, CGenerator[] generators)
        {
            AudioDevice = audioDevice;
            AudioDeviceMonitor = audioDeviceMonitor;


            if (generators == null)
            {
                Generators = null;
            }
            else
            {
                // Only the array is new, and each element is still the caller's object. For
                // example, a two-element array passed in gives a new two-element array holding the
                // same two generators. Replacing an entry in the caller's array afterwards leaves
                // this one unchanged.
                Generators = new CGenerator[generators.Length];
                for (int i = 0; i < generators.Length; i++)
                {
                    // Each cast stores the element as itself and only throws InvalidCastException
                    // when Key names a subtype the object is not. A null element throws here as
                    // well.
                    switch (generators[i].Key)
                    {
                        case (int)CGenerator.GeneratorType.WHITE_NOISE:
                            Generators[i] = (CGeneratorWhiteNoise)generators[i];
                            break;
                        case (int)CGenerator.GeneratorType.PINK_NOISE:
                            Generators[i] = (CGeneratorPinkNoise)generators[i];
                            break;
                        case (int)CGenerator.GeneratorType.LOG_SWEEP:
                            Generators[i] = (CGeneratorLogSweep)generators[i];
                            break;
                        case (int)CGenerator.GeneratorType.TONES:
                            Generators[i] = (CGeneratorTones)generators[i];
                            break;
                        default:
                            Generators[i] = generators[i];
                            break;
                    }
                }
            }
        }
    }
}
