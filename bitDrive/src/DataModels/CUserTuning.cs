/*
 * Models a user tuning equalizer: a named set of biquad sections, plus a type, a mask of accepted
 * types, an enable flag and a bypass flag. It reads and writes this as a UserTuning element
 * holding a UserEqualizer element, which in turn holds a UserEqualizerSections list with one child
 * per section. Setting the sampling frequency or the frequency grid here pushes the value down to
 * every section. Synthesis and EvaluateFrequencyResponse then run per section, and
 * EvaluateTotalFrequencyResponse multiplies the section responses into one overall response.
 * CopyFrom and CopyTo move settings only after the type mask check passes, and they copy sections
 * pairwise up to the shorter array.
 */
using DataInterfaces;
using DataProcessInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    public class CUserTuning : IXmlSerializable, IData, IUserTuning, INotifyPropertyChanged, ICopyable, ISynthesizable, IFrequencyResponse, IDataCloneable
    {
        /// <summary>
        /// Values for Bypass; the XML constructor falls back to BypassOff.
        /// </summary>
        public enum UserTuningCtrl : byte
        {
            BypassOff = 0,
            BypassOn = 1,
            Restore = 255
        }

        public enum UserTuningTypes : byte
        {
            None = 0,
            Parametric = 1,
            Graphic = 2,
            Reserved = 255
        }

        public const byte USERTUNING_DISABLED = 0;
        public const byte USERTUNING_ENABLED = 1;

        private byte tagLength;
        public byte TagLength { get => tagLength; private set => SetField(ref tagLength, value); }     // size of the user tuning section name in bytes, must be max 14 bytes

        private string tag;
        public string Tag { get => tag; set => SetField(ref tag, value); }

        /// <summary>
        /// IsCopyCompatible looks up the source's Type in the destination's mask, so this list
        /// decides which tunings may be copied into this one.
        /// </summary>
        public byte[] TypeMaskCollection { get; private set; }   // type mask to which the object belong, usefull to bound several compatible object each others

        private byte type;
        /// <summary>
        /// Type and Bypass use SetFieldNoEvent, so changing them raises no PropertyChanged, unlike
        /// Tag and IsEnabled.
        /// </summary>
        public byte Type { get => type; set => SetFieldNoEvent(ref type, value); }      // user tuning object type

        private byte isEnabled;
        public byte IsEnabled { get => isEnabled; set => SetField(ref isEnabled, value); }    // 1 if enabled, 0 otherwise

        private byte bypass;
        public byte Bypass { get => bypass; set => SetFieldNoEvent(ref bypass, value); }   // 1 if bypass, 0 otherwise

        public BiquadSection[] Sections { get; private set; }      // Biquadratic filters sections

        private byte samplingFrequency;
        public byte SamplingFrequency 
        {
            get => samplingFrequency;       
            // Assigns without an equality check and raises no event, then forwards the value to
            // every section; Sections must be non-null.
            set
            {
                samplingFrequency = value;
                for (int j = 0; j < Sections.Length; j++)
                {
                    Sections[j].SamplingFrequency = samplingFrequency;
                }
            }
        }

        /// <summary>
        /// Every section is synthesized even after one fails, and the result is false if any
        /// failed. With no sections, the result is true.
        /// </summary>
        public bool Synthesis()
        {
            bool result = true;

            for (int i = 0; i < Sections.Length; i++)
            {
                if (Sections[i].Synthesis() == false)
                {
                    result = false;
                }
            }

            return result;
        }


        private double[] wPoints;
        public double[] WPoints
        {
            get => wPoints;
            // Each section's WPoints setter receives the same array instance held here.
            set
            {
                wPoints = value;

                for (int i = 0; i < Sections.Length; i++)
                {
                    Sections[i].WPoints = wPoints;
                }
            }
        }

        public Complex[] FrequencyResponse { get; set; }


        /// <summary>
        /// Stops at the first section whose evaluation fails, in which case FrequencyResponse is
        /// not reassigned. Otherwise it goes on to combine all section responses.
        /// </summary>
        public bool EvaluateFrequencyResponse()
        {
            foreach (var section in Sections)
            {
                if (!section.EvaluateFrequencyResponse())
                    return false;
            }

            return EvaluateTotalFrequencyResponse();
        }

        public bool EvaluateTotalFrequencyResponse()
        {
            // Without a frequency grid there is no point count to size the total response, so
            // nothing is computed.
            if (wPoints == null)
                return false;

            // Checking neighbouring pairs means that, with two or more sections, every section
            // must have a response and all responses must have the same length. With a single
            // section the loop does not run, and a null response is handled by the check further
            // down.
            for (int i = 0; i < Sections.Length - 1; i++)
            {
                if (Sections[i].FrequencyResponse == null || Sections[i + 1].FrequencyResponse == null)
                    return false;

                if (Sections[i].FrequencyResponse.Length != Sections[i + 1].FrequencyResponse.Length)
                    return false;
            }

            // The length comes from wPoints, and each section response is indexed by the same i,
            // so each section response must be at least as long as the grid.
            FrequencyResponse = new Complex[wPoints.Length];

            for (int i = 0; i < wPoints.Length; i++)
            {
                // Starts at 1+0i, the neutral value for multiplication. For example, sections with
                // 2 and 0.5 at a point give 1 there, and with no sections the total is 1 at every
                // point.
                FrequencyResponse[i] = new Complex(1, 0);

                for (int j = 0; j < Sections.Length; j++)
                {
                    if (Sections[j].FrequencyResponse != null)
                        FrequencyResponse[i] *= Sections[j].FrequencyResponse[i];
                }
            }

            return true;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }


        /// <summary>
        /// Tag attributes go on the outer element, while type, mask, enable and bypass go on the
        /// nested UserEqualizer element, matching what the XML constructor expects.
        /// </summary>
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement userTuningElement = document.CreateElement("UserTuning");
            userTuningElement.SetAttribute("TagLength", TagLength.ToString());  // mandatory attribute
            userTuningElement.SetAttribute("Tag", Tag);  // mandatory attribute

            XmlElement userTuningSectionElement = document.CreateElement("UserEqualizer");
            // The mask is written as a comma list, e.g. {1, 2} becomes "1,2".
            userTuningSectionElement.SetAttribute("TypeMaskCollection", string.Join(",", TypeMaskCollection.Select(f => f.ToString()))); // mandatory attribute
            userTuningSectionElement.SetAttribute("Type", Type.ToString()); // mandatory attribute
            userTuningSectionElement.SetAttribute("IsEnabled", IsEnabled.ToString()); // mandatory attribute
            userTuningSectionElement.SetAttribute("Bypass", Bypass.ToString()); // mandatory attribute

            XmlElement userEqualizerChannelsElement = document.CreateElement("UserEqualizerSections");
            for (int i = 0; i < Sections.Length; i++)
            {
                userEqualizerChannelsElement.AppendChild(Sections[i].CreateXmlElement(ref document));
            }
            userTuningSectionElement.AppendChild(userEqualizerChannelsElement);
            userTuningElement.AppendChild(userTuningSectionElement);

            return userTuningElement;
        }

        /// <summary>
        /// If node is null or not named UserTuning, nothing is assigned, so Sections, Tag and
        /// TypeMaskCollection stay null and the bytes stay 0.
        /// </summary>
        public CUserTuning(XmlNode node)
        {
            if (node != null && node.Name == "UserTuning")
            {
                try
                {
                    TagLength = Convert.ToByte(node.Attributes["TagLength"].Value);
                    Tag = node.Attributes["Tag"].Value;
                    // A missing UserEqualizer or UserEqualizerSections child yields null here, and
                    // the next access throws into the catch block.
                    XmlNode userTuningSectionElement = node.SelectSingleNode("UserEqualizer");
                    TypeMaskCollection = userTuningSectionElement.Attributes["TypeMaskCollection"].Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToByte(f)).ToArray();
                    Type = Convert.ToByte(userTuningSectionElement.Attributes["Type"].Value);
                    IsEnabled = Convert.ToByte(userTuningSectionElement.Attributes["IsEnabled"].Value);
                    Bypass = Convert.ToByte(userTuningSectionElement.Attributes["Bypass"].Value);
                    XmlNode userEqualizerChannelsElement = userTuningSectionElement.SelectSingleNode("UserEqualizerSections");
                    Sections = new BiquadSection[userEqualizerChannelsElement.ChildNodes.Count];
                    for (int i = 0; i < userEqualizerChannelsElement.ChildNodes.Count; i++)
                    {
                        Sections[i] = new BiquadSection(userEqualizerChannelsElement.ChildNodes[i]);
                    }
                }
                catch
                {
                    // Any failure resets every value, including sections already built, to empty
                    // arrays and to None, disabled and BypassOff.
                    TagLength = 0;
                    Tag = string.Empty;
                    TypeMaskCollection = Array.Empty<byte>();
                    Type = (byte)UserTuningTypes.None;
                    IsEnabled = USERTUNING_DISABLED;
                    Bypass = (byte)UserTuningCtrl.BypassOff;
                    Sections = Array.Empty<BiquadSection>();
                }
            }
        }

        /// <summary>
        /// Tag and IsEnabled raise PropertyChanged when they change, while Type and Bypass change
        /// silently. Sections are copied pairwise up to the shorter array: with 5 here and 3 in the
        /// source, the first 3 are copied and the last 2 are untouched. A failed section copy gives
        /// false, but the top-level values have already been copied by then.
        /// </summary>
        public bool CopyFrom(ICopyable source)
        {
            if (IsCopyCompatible(source, this) == false)
            {
                return false;
            }

            Tag = ((CUserTuning)source).Tag;
            IsEnabled = ((CUserTuning)source).IsEnabled;
            Type = ((CUserTuning)source).Type;
            Bypass = ((CUserTuning)source).Bypass;

            bool result = true;

            for (int i = 0; i < Sections.Length && i < ((CUserTuning)source).Sections.Length; i++)
            {
                if (Sections[i].CopyFrom(((CUserTuning)source).Sections[i]) == false)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The destination decides compatibility, and the same pairwise section copy as CopyFrom
        /// runs in the opposite direction.
        /// </summary>
        public bool CopyTo(ICopyable destination)
        {
            if (destination.IsCopyCompatible(this, destination) == false)
            {
                return false;
            }

            ((CUserTuning)destination).Tag = Tag;
            ((CUserTuning)destination).IsEnabled = IsEnabled;
            ((CUserTuning)destination).Type = Type;
            ((CUserTuning)destination).Bypass = Bypass;

            bool result = true;

            for (int i = 0; i < ((CUserTuning)destination).Sections.Length && i < Sections.Length; i++)
            {
                if (Sections[i].CopyTo(((CUserTuning)destination).Sections[i]) == false)
                {
                    result = false;
                }
            }

            return result;
        }

        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            if (sourceToCheck == null || destinationToCheck == null)
            {
                return false;
            }
            if (sourceToCheck.GetType() != destinationToCheck.GetType())
            {
                return false;
            }

            // A source with the Reserved type skips the mask check. Otherwise the source's Type
            // must be in the destination's mask: Type 1 with mask {1, 2} passes, while Type 2 with
            // mask {1} fails.
            if (((CUserTuning)sourceToCheck).Type != (byte)UserTuningTypes.Reserved && ((CUserTuning)destinationToCheck).TypeMaskCollection.Contains(((CUserTuning)sourceToCheck).Type) == false)
            {
                return false;
            }

            return true;
        }
        public IData Clone()
        {
            // The constructor copies the mask and rebuilds the sections, so the clone shares no
            // arrays with this object. It starts with sampling frequency 0 and no frequency grid
            // or response.
            return new CUserTuning(TagLength, Tag, IsEnabled, Bypass, TypeMaskCollection, Type, Sections);
        }

        /// <summary>
        /// Assigns backing fields directly, so construction raises no PropertyChanged. The mask is
        /// copied element by element, and a null mask stays null.
        /// </summary>
        public CUserTuning(byte tagLength, string tag, byte isEnabled, byte bypass, byte[] typeMaskCollection, byte type, BiquadSection[] sections)
        {
            this.tagLength = tagLength;
            this.tag = tag;
            this.isEnabled = isEnabled;
            this.bypass = bypass;
            this.type = type;

            if (typeMaskCollection == null)
            {
                TypeMaskCollection = null;
            }
            else
            {
                TypeMaskCollection = new byte[typeMaskCollection.Length];
                for (int i = 0; i < typeMaskCollection.Length; i++)
                {
                    TypeMaskCollection[i] = typeMaskCollection[i];
                }
            }

            // A null sections argument leaves Sections null and skips the rebuild.
            if (sections == null)
            {
                Sections = null;
                return;
            }

            Sections = new BiquadSection[sections.Length];
            for (int i = 0; i < Sections.Length; i++)
            {
                // Each section is rebuilt from its public values (key, mask, type, defaults,
                // current gain, frequency and Q, and coefficients), so the new tuning holds new
                // BiquadSection objects.
                Sections[i] = new BiquadSection(sections[i].Key, sections[i].TypeMaskCollection, sections[i].Type, 
                    sections[i].DefaultGain, sections[i].DefaultFrequency, sections[i].DefaultQ, sections[i].Gain, sections[i].Frequency, sections[i].Q, 
                    sections[i].B2, sections[i].B1, sections[i].B0, sections[i].A2, sections[i].A1, sections[i].A0);
            }
        }
    }
}
