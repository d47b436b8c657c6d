/*
 * Models an equalizer as an ordered array of BiquadSection objects plus its type, bypass value and
 * the list of types it accepts. It converts to and from an "Equalizer" XML element whose
 * "EqualizerSections" child holds one element per section. Setting SamplingFrequency or WPoints
 * passes the value to every section; Synthesis and EvaluateFrequencyResponse then run per section,
 * and the total response is the point-by-point product of the section responses, so WPoints must
 * be set before evaluating. Copying requires the same runtime type and a source type the
 * destination accepts, then copies type, bypass and the sections pairwise.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using DataProcessInterfaces;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace DataModels
{
    public class CEqualizer : IXmlSerializable, IData, IEqualizer, INotifyPropertyChanged, ICopyable, ISynthesizable, IFrequencyResponse, IDataCloneable
    {
        public enum EqualizerCtrl : byte
        {
            BypassOff = 0,
            BypassOn = 1,
            Restore = 255
        }

        /// <summary>
        /// 0xFF, named Reserved here, is the one Type value that IsCopyCompatible accepts without
        /// consulting the destination's TypeMaskCollection.
        /// </summary>
        public enum EqualizerTypes : byte
        {
            None = 0,
            Parametric = 1,
            Graphic = 2,
            Reserved = 0xFF
        }
        /// <summary>
        /// Identificador
        /// </summary>
        public byte MemoryRef { get; private set; }

        /// <summary>
        /// Identificador
        /// </summary>
        public byte OutputChannelRef { get; private set; }

        /// <summary>
        /// Lista de tipos suportados
        /// </summary>
        public byte[] TypeMaskCollection { get; private set; }

        /// <summary>
        /// Tipo de equalizador
        /// </summary>
        private byte type = 0;
        /// <summary>
        /// Type and Bypass use SetFieldNoEvent, so changing them never raises PropertyChanged.
        /// </summary>
        public byte Type
        {
            get { return (type); }
            set
            {
                SetFieldNoEvent(ref type, value);
            }
        }

        /// <summary>
        /// Bypass do equalizador
        /// </summary>
        private byte bypass = 0;
        public byte Bypass
        {
            get { return (bypass); }
            set
            {
                SetFieldNoEvent(ref bypass, value);
            }
        }

        public BiquadSection[] Sections { get; private set; }


        private byte samplingFrequency;
        /// <summary>
        /// This setter has no equality check and raises no event; it always stores the code and
        /// copies it into every current section.
        /// </summary>
        public byte SamplingFrequency
        {
            get { return (samplingFrequency); }
            set
            {
                samplingFrequency = value;
                for (int index = 0; index < Sections.Length; ++index)
                {
                    Sections[index].SamplingFrequency = samplingFrequency;
                }
            }
        }


        /// <summary>
        /// Runs Synthesis on every section even after one fails and returns false if any failed, so
        /// one failing section does not stop the others from being computed.
        /// </summary>
        public bool Synthesis()
        {
            bool retVal = true;
            for (int index = 0; index < Sections.Length; ++index) if (Sections[index].Synthesis() == false) retVal = false;
            return (retVal);
        }


        private double[] wPoints;
        /// <summary>
        /// Every section receives the same array reference, not a copy, so changing its elements
        /// affects all sections and the total response.
        /// </summary>
        public double[] WPoints
        {
            get { return (wPoints); }
            set
            {
                wPoints = value;
                for (int index = 0; index < Sections.Length; ++index)
                {
                    Sections[index].WPoints = wPoints;
                }
            }
        }
        public Complex[] FrequencyResponse { get; set; }

        /// <summary>
        /// Stops at the first section whose evaluation fails; only when all succeed is their
        /// product formed by EvaluateTotalFrequencyResponse.
        /// </summary>
        public bool EvaluateFrequencyResponse()
        {
            foreach (BiquadSection section in Sections)
            {
                if (section.EvaluateFrequencyResponse() == false) return (false);
            }
            return (EvaluateTotalFrequencyResponse());
        }

        /// <summary>
        /// Multiplies the section responses point by point into a new FrequencyResponse of
        /// wPoints.Length entries, starting from 1+0i. For example, with section responses 2 and
        /// 0.5i at one point, the total there is 1·2·0.5i = i. Returns false and leaves
        /// FrequencyResponse unchanged when WPoints is null or two neighbouring sections have a
        /// missing response or differing lengths.
        /// </summary>
        public bool EvaluateTotalFrequencyResponse()
        {
            if (wPoints == null) return (false);

            // Only neighbouring pairs are checked, so with one section this loop does not run, and
            // with no sections every point of the result is 1+0i.
            for (int index = 0; index < (Sections.Length - 1); ++index)
            {
                if (Sections[index].FrequencyResponse == null || Sections[index + 1].FrequencyResponse == null) return (false);
                if (Sections[index].FrequencyResponse.Length != Sections[index + 1].FrequencyResponse.Length) return (false);
            }

            FrequencyResponse = new Complex[wPoints.Length];
            for (int iterWPoint = 0; iterWPoint < wPoints.Length; ++iterWPoint)
            {
                FrequencyResponse[iterWPoint] = new Complex(1, 0);
                for (int iterSection = 0; iterSection < Sections.Length; ++iterSection)
                {
                    // A null response is skipped rather than multiplied; after the pair check this
                    // can only happen when there is a single section.
                    if (Sections[iterSection].FrequencyResponse != null) FrequencyResponse[iterWPoint] *= Sections[iterSection].FrequencyResponse[iterWPoint];
                }
            }
            return (true);
        }


        /// <summary>
        /// Implementação do protocolo @see System.ComponentModel.INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// @see PropertyChangedEventHandler PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return (false);
            field = value;
            OnPropertyChanged(propertyName);
            return (true);
        }

        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return (false);
            field = value;
            return (true);
        }

        /// <summary>
        /// Método de cópia que copia e verifica a compatibilidade retornando um valor sucesso/insuceso
        /// </summary>
        /// <param name="source">Origem da cópia</param>
        /// <returns>true - caso a cópia seja efetuada com sucesso, false - caso contrário</returns>
        public bool CopyFrom(ICopyable source)
        {
            // Type and Bypass are copied before the sections, so they stay copied even when a
            // section copy fails.
            if (IsCopyCompatible(source, this) == false) return (false);

            Type = ((CEqualizer)source).Type;
            Bypass = ((CEqualizer)source).Bypass;

            bool retVal = true;
            // Sections are paired by index up to the shorter array; extra sections on either side
            // are left as they are. A failed section copy makes the result false, but the loop
            // goes on.
            for (int index = 0; (index < Sections.Length) && (index < ((CEqualizer)source).Sections.Length); ++index)
            {
                if (Sections[index].CopyFrom(((CEqualizer)source).Sections[index]) == false) retVal = false;
            }

            return (retVal);
        }


        /// <summary>
        /// Método de cópia que copia e verifica a compatibilidade retornando um valor sucesso/insuceso
        /// </summary>
        /// <param name="destination">Destino da cópia</param>
        /// <returns>true - caso a cópia seja efetuada com sucesso, false - caso contrário</returns>
        public bool CopyTo(ICopyable destination)
        {
            // Compatibility is asked of the destination, so the destination's own IsCopyCompatible
            // rules decide.
            if (destination.IsCopyCompatible(this, destination) == false) return (false);

            ((CEqualizer)destination).Type = Type;
            ((CEqualizer)destination).Bypass = Bypass;

            bool retVal = true;
            for (int index = 0; (index < ((CEqualizer)destination).Sections.Length) && (index < Sections.Length); ++index)
            {
                if (Sections[index].CopyTo(((CEqualizer)destination).Sections[index]) == false) retVal = false;
            }

            return (retVal);
        }


        /// <summary>
        /// Método que verifica a compatibilidade da cópia 
        /// </summary>
        /// <param name="sourceToCheck">Objecto fonte da cópia</param>
        /// <param name="destinationToCheck">Objecto destino da cópia</param>
        /// <returns>true - caso a cópia seja compatível, false - caso contrário</returns>
        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            // The same runtime type is required before the casts below. The source's Type must
            // also be listed in the destination's TypeMaskCollection unless it is 0xFF; for
            // example, a source of type 2 is rejected by a destination accepting {1}.
            if ((sourceToCheck == null) || (destinationToCheck == null)) return (false);
            if (sourceToCheck.GetType() != destinationToCheck.GetType()) return (false);
            if ((((CEqualizer)sourceToCheck).Type != 0xFF) && (((CEqualizer)destinationToCheck).TypeMaskCollection.Contains(((CEqualizer)sourceToCheck).Type) == false)) return (false);
            return (true);
        }

        /// <summary>
        /// Método que disponibiliza uma cópia do objecto
        /// </summary>
        /// <returns>O objecto com valores iguais para os campos interessantes</returns>
        public IData Clone()
        {
            // The constructor copies the type list and rebuilds each section, so the clone shares
            // no arrays or sections with this object; this object's samplingFrequency, WPoints and
            // FrequencyResponse are not passed on.
            return (new CEqualizer(MemoryRef, OutputChannelRef, TypeMaskCollection, Type, Bypass, Sections));
        }


        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement node = document.CreateElement("Equalizer");

            node.SetAttribute(
                nameof(MemoryRef),
                MemoryRef.ToString());
            node.SetAttribute(
                nameof(OutputChannelRef),
                OutputChannelRef.ToString());
            node.SetAttribute(
                nameof(TypeMaskCollection),
                string.Join(",", TypeMaskCollection.Select(f => f.ToString())));
            node.SetAttribute(
                nameof(Type),
                Type.ToString());
            node.SetAttribute(
                nameof(Bypass),
                Bypass.ToString());

            // Sections are written in array order inside one child element, and the XML
            // constructor rebuilds the array from these children in the same order.
            XmlElement nodeSections = document.CreateElement("EqualizerSections");
            for (int index = 0; index < Sections.Length; ++index)
            {
                nodeSections.AppendChild(Sections[index].CreateXmlElement(ref document));
            }
            node.AppendChild(nodeSections);

            return (node);
        }


        /// <summary>
        /// Reads an "Equalizer" element; a null node or other name leaves all properties at their
        /// defaults, including null arrays. A missing attribute, a bad byte, or a missing
        /// EqualizerSections child (SelectSingleNode returns null) sends control to the catch
        /// block, which resets everything to zeros and empty arrays.
        /// </summary>
        public CEqualizer(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "Equalizer")
                {
                    try
                    {
                        MemoryRef = Convert.ToByte(node.Attributes[nameof(MemoryRef)].Value);
                        OutputChannelRef = Convert.ToByte(node.Attributes[nameof(OutputChannelRef)].Value);
                        TypeMaskCollection =
                            node.Attributes[nameof(TypeMaskCollection)].Value
                            .Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(f => Convert.ToByte(f)).ToArray();
                        Type = Convert.ToByte(node.Attributes[nameof(Type)].Value);
                        Bypass = Convert.ToByte(node.Attributes[nameof(Bypass)].Value);

                        XmlNode nodeSections = node.SelectSingleNode("EqualizerSections");
                        // One section per child node of EqualizerSections, in document order.
                        Sections = new BiquadSection[nodeSections.ChildNodes.Count];
                        for (int index = 0; index < nodeSections.ChildNodes.Count; ++index)
                        {
                            Sections[index] = new BiquadSection(nodeSections.ChildNodes[index]);
                        }
                    }
                    catch
                    {
                        MemoryRef = 0;
                        OutputChannelRef = 0;
                        TypeMaskCollection = new byte[] { };
                        Type = 0;
                        Bypass = 0;
                        Sections = new BiquadSection[] { };
                    }
                }
            }
        }

        public CEqualizer(byte memoryRef, byte outputChannelRef, byte[] typeMaskCollection, byte type, byte bypass, BiquadSection[] sections)
        {
            MemoryRef = memoryRef;
            OutputChannelRef = outputChannelRef;
            this.type = type;
            this.bypass = bypass;
            Sections = sections;

            // A null type list stays null; otherwise its bytes are copied into a new array.
            if (typeMaskCollection == null) TypeMaskCollection = null;
            else
            {
                TypeMaskCollection = new byte[typeMaskCollection.Length];
                for (int index = 0; index < typeMaskCollection.Length; ++index)
                {
                    TypeMaskCollection[index] = typeMaskCollection[index];
                }
            }

            // Each section is rebuilt from its key, type list, type, default and current gain,
            // frequency and Q, and its coefficients, so the new equalizer owns separate section
            // objects.
            if (sections == null) Sections = null;
            else
            {
                Sections = new BiquadSection[sections.Length];
                for (int index = 0; index < sections.Length; ++index)
                {
                    Sections[index] = new BiquadSection(
                        sections[index].Key,
                        sections[index].TypeMaskCollection,
                        sections[index].Type,
                        sections[index].DefaultGain,
                        sections[index].DefaultFrequency,
                        sections[index].DefaultQ,
                        sections[index].Gain,
                        sections[index].Frequency,
                        sections[index].Q,
                        sections[index].B2, sections[index].B1, sections[index].B0,
                        sections[index].A2, sections[index].A1, sections[index].A0);
                }
            }
        }
    }
}
