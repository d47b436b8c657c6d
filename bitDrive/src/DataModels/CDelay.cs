using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace DataModels
{
    /// <summary>
    /// Delay settings for one output channel within one memory. MemoryRef and OutputChannelRef are
    /// fixed at construction and locate the delay; only the three timing values are editable and
    /// copied.
    /// </summary>
    public class CDelay : IXmlSerializable,
                          IData,
                          IDelay,
                          INotifyPropertyChanged,
                          ICopyable,
                          IDataCloneable
    {
        /// <summary>
        /// Identificador
        /// </summary>
        public byte MemoryRef { get; private set; }

        /// <summary>
        /// Identificador
        /// </summary>
        public byte OutputChannelRef { get; private set; }

        /// <summary>
        /// Time of Flight em milisegundos
        /// </summary>
        private float timeOfFlight = 0;
        public float TimeOfFlight
        {
            get { return timeOfFlight; }
            set
            {
                // For NaN this outer test passes, but SetField sees NaN as equal through
                // float.Equals, so the field stays as it is and no event fires.
                if (timeOfFlight != value)
                {
                    SetField(ref timeOfFlight, value);
                }
            }
        }

        /// <summary>
        /// Delay em Samples
        /// </summary>
        private float delayInSamples;
        public float DelayInSamples
        {
            get { return delayInSamples; }
            set
            {
                if (delayInSamples != value)
                {
                    SetField(ref delayInSamples, value);
                }
            }
        }

        /// <summary>
        /// Delay correction em Samples
        /// </summary>
        private float delayCorrection;
        public float DelayCorrection
        {
            get { return delayCorrection; }
            set
            {
                if (delayCorrection != value)
                {
                    SetField(ref delayCorrection, value);
                }
            }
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
        /// Floats are written with the invariant culture, so the decimal separator is always a
        /// point and the file reads back the same under any regional setting.
        /// </summary>
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement node = document.CreateElement("Delay");

            node.SetAttribute(
                nameof(MemoryRef),
                MemoryRef.ToString());
            node.SetAttribute(
                nameof(OutputChannelRef),
                OutputChannelRef.ToString());
            node.SetAttribute(
                nameof(TimeOfFlight),
                TimeOfFlight.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute(
                nameof(DelayInSamples),
                DelayInSamples.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute(
                nameof(DelayCorrection),
                DelayCorrection.ToString(CultureInfo.InvariantCulture));

            return (node);
        }

        /// <summary>
        /// A null node or another element name leaves every field at zero. A missing attribute or
        /// one that does not parse resets all five fields to zero, even those already read.
        /// </summary>
        public CDelay(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "Delay")
                {
                    try
                    {
                        // Convert.ToByte throws for values above 255, which also lands in the
                        // reset below.
                        MemoryRef = Convert.ToByte(node.Attributes[nameof(MemoryRef)].Value);
                        OutputChannelRef = Convert.ToByte(node.Attributes[nameof(OutputChannelRef)].Value);
                        TimeOfFlight = Convert.ToSingle(
                            node.Attributes[nameof(TimeOfFlight)].Value,
                            CultureInfo.InvariantCulture);
                        DelayInSamples = Convert.ToSingle(
                            node.Attributes[nameof(DelayInSamples)].Value,
                            CultureInfo.InvariantCulture);
                        DelayCorrection = Convert.ToSingle(
                            node.Attributes[nameof(DelayCorrection)].Value,
                            CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        MemoryRef = 0;
                        OutputChannelRef = 0;
                        TimeOfFlight = 0;
                        DelayInSamples = 0;
                        DelayCorrection = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Método de cópia que copia e verifica a compatibilidade retornando um valor sucesso/insuceso
        /// </summary>
        /// <param name="source">Origem da cópia</param>
        /// <returns>true - caso a cópia seja efetuada com sucesso, false - caso contrário</returns>
        public bool CopyFrom(ICopyable source)
        {
            // MemoryRef and OutputChannelRef are not copied, so a copy between channels moves only
            // the timing values.
            if (IsCopyCompatible(source, this) == false) return (false);

            TimeOfFlight = ((CDelay)source).TimeOfFlight;
            DelayInSamples = ((CDelay)source).DelayInSamples;
            DelayCorrection = ((CDelay)source).DelayCorrection;

            return (true);
        }

        /// <summary>
        /// Método de cópia que copia e verifica a compatibilidade retornando um valor sucesso/insuceso
        /// </summary>
        /// <param name="destination">Destino da cópia</param>
        /// <returns>true - caso a cópia seja efetuada com sucesso, false - caso contrário</returns>
        public bool CopyTo(ICopyable destination)
        {
            // The destination's own rule decides, so a destination of another type refuses the
            // copy before any cast is made.
            if (destination.IsCopyCompatible(this, destination) == false) return (false);

            ((CDelay)destination).TimeOfFlight = TimeOfFlight;
            ((CDelay)destination).DelayInSamples = DelayInSamples;
            ((CDelay)destination).DelayCorrection = DelayCorrection;

            return (true);
        }

        /// <summary>
        /// Método que verifica a compatibilidade da cópia 
        /// </summary>
        /// <param name="sourceToCheck">Objecto fonte da cópia</param>
        /// <param name="destinationToCheck">Objecto destino da cópia</param>
        /// <returns>true - caso a cópia seja compatível, false - caso contrário</returns>
        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            // Requires the exact same runtime type, so a subclass and its base are not compatible
            // in either direction.
            if ((sourceToCheck == null) || (destinationToCheck == null)) return (false);
            if (sourceToCheck.GetType() != destinationToCheck.GetType()) return (false);
            return (true);
        }

        /// <summary>
        /// Método que disponibiliza uma cópia do objecto
        /// </summary>
        /// <returns>O objecto com valores iguais para os campos interessantes</returns>
        public IData Clone()
        {
            // Built through the value constructor, which writes the backing fields directly, so
            // creating the clone raises no PropertyChanged.
            return (new CDelay(
                MemoryRef, OutputChannelRef, 
                TimeOfFlight, DelayInSamples, DelayCorrection));
        }


        /// <summary>
        /// Backing fields are assigned directly rather than through the setters, so construction
        /// sends no change notifications.
        /// </summary>
        public CDelay(byte memoryRef, byte outputChannelRef, 
                      float timeOfFlight, float delayInSamples, float delayCorrection)
        {
            MemoryRef = memoryRef;
            OutputChannelRef = outputChannelRef;
            this.timeOfFlight = timeOfFlight;
            this.delayInSamples = delayInSamples;
            this.delayCorrection = delayCorrection;
        }
    }
}
