/*
 * Turns a filter description (type, gain in dB, frequency, Q and a sampling-rate code) into the
 * six biquad coefficients inherited from Biquad, and evaluates the resulting complex response at
 * given angular frequencies. Callers set Type, Gain, Frequency, Q and SamplingFrequency, call
 * Synthesis to overwrite the coefficients, then set WPoints and call EvaluateFrequencyResponse,
 * which reads those coefficients. Parameter setters raise PropertyChanged through SetField;
 * coefficient writes raise nothing. Because the class re-lists IXmlSerializable and ICopyable,
 * calls through those interfaces reach this class's serialization and copy methods rather than
 * Biquad's.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Numerics;

namespace DataInterfaces
{
    public class BiquadSection :
        Biquad,
        IXmlSerializable,
        IData,
        INotifyPropertyChanged,
        ICopyable,
        DataProcessInterfaces.ISynthesizable,
        DataProcessInterfaces.IFrequencyResponse
    {
        /// <summary>
        /// Stored as raw bytes in Type; Reserved (255) is also tested as the literal 0xFF in
        /// SynthesisFlat and IsCopyCompatible, and any unlisted byte makes Synthesis fall back to
        /// flat.
        /// </summary>
        public enum SectionTypes : byte
        {
            Flat = 0,
            Peak = 1,
            LowShelf = 2,
            HighShelf = 3,
            Notch = 4,
            AllPass1st = 5,
            AllPass2nd = 6,
            Reserved = 255
        }

        /// <summary>
        /// Type values this section accepts from a copy source; IsCopyCompatible checks the source
        /// Type against it.
        /// </summary>
        private byte[] typeMaskCollection;
        private byte type;
        private float gain;
        private float frequency;
        private float q;
        /// <summary>
        /// A rate code, not Hz: every synthesis method converts it with
        /// DataModels.CDevice.GetSamplingFrequencyHz.
        /// </summary>
        private byte samplingFrequency;

        /// <summary>
        /// Set only by constructors; copies leave it untouched.
        /// </summary>
        public byte Key { get; private set; }

        /// <summary>
        /// Conjunto de tipos permitidos para esta sección
        /// </summary>
        public byte[] TypeMaskCollection
        {
            get
            {
                return typeMaskCollection;
            }
            set
            {
                SetField(ref typeMaskCollection, value);
            }
        }

        /// <summary>
        /// TIPO
        /// </summary>
        public byte Type
        {
            get
            {
                return type;
            }
            set
            {
                SetField(ref type, value);
            }
        }

        /// <summary>
        /// Ganancia por defecto
        /// </summary>
        public float DefaultGain { get; set; }

        /// <summary>
        /// Frecuencia de corte por defecto
        /// </summary>
        public float DefaultFrequency { get; set; }

        /// <summary>
        /// Factor Q por defecto
        /// </summary>
        public float DefaultQ { get; set; }

        /// <summary>
        /// Ganancia
        /// </summary>
        public float Gain
        {
            get
            {
                return gain;
            }
            set
            {
                SetField(ref gain, value);
            }

        }

        /// <summary>
        /// Frecuencia de corte
        /// </summary>
        public float Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                SetField(ref frequency, value);
            }
        }

        /// <summary>
        /// Factor Q
        /// </summary>
        public float Q
        {
            get
            {
                return q;
            }
            set
            {
                SetField(ref q, value);
            }

        }

        #region CONSTRUCTORS

        /// <summary>
        /// The implicit base constructor has already made the coefficients flat; only parameters
        /// are set here, and the mask admits only Flat.
        /// </summary>
        public BiquadSection()
        {
            TypeMaskCollection = new byte[1] { 0 }; // FLAT
            Type = 0;
            DefaultGain = 0;
            DefaultFrequency = 0;
            DefaultQ = 0;
            Gain = 0;
            Frequency = 0;
            Q = 0;
        }

        /// <summary>
        /// Only Frequency differs from the parameterless constructor, so a Synthesis call right
        /// after still sees Q = 0 and flattens.
        /// </summary>
        public BiquadSection(float frequency)
        {
            TypeMaskCollection = new byte[1] { 0 }; // FLAT
            Type = 0;
            DefaultGain = 0;
            DefaultFrequency = 0;
            DefaultQ = 0;
            Gain = 0;
            Frequency = frequency;
            Q = 0;
        }

        public BiquadSection(
            byte key,
            byte[] typeMaskCollection,
            byte type,
            float defaultGain,
            float defaultFrequency,
            float defaultQ,
            float gain,
            float frequency,
            float q,
            float b2,
            float b1,
            float b0,
            float a2,
            float a1,
            float a0
            )
        {
            Key = key;
            // The caller's array itself is kept, so later changes to it change this section's
            // mask.
            TypeMaskCollection = typeMaskCollection;
            Type = type;
            DefaultGain = defaultGain;
            DefaultFrequency = defaultFrequency;
            DefaultQ = defaultQ;
            Gain = gain;
            Frequency = frequency;
            Q = q;
            B2 = b2;
            B1 = b1;
            B0 = b0;
            A2 = a2;
            A1 = a1;
            A0 = a0;
        }

        #endregion

        /// <summary>
        /// Hides Biquad.SetFlat. Frequency is kept but Q becomes 0, so a later Synthesis call takes
        /// the invalid-input path: coefficients stay flat and it returns false.
        /// </summary>
        public void SetFlat()
        {
            Type = (byte)DataInterfaces.BiquadSection.SectionTypes.Flat;
            Gain = 0;
            Q = 0;
            base.SetFlat();
        }

        public void SetDefault()
        {
            // Writes the fields directly, skipping SetField's equality test, so all three
            // notifications fire even when nothing changed. Type and coefficients are untouched;
            // Synthesis must run afterwards for the filter to follow.
            gain = DefaultGain;
            frequency = DefaultFrequency;
            q = DefaultQ;
            OnPropertyChanged(nameof(Gain));
            OnPropertyChanged(nameof(Frequency));
            OnPropertyChanged(nameof(Q));
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName]string PropertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }

        /// <summary>
        /// Called from a property setter, CallerMemberName supplies that property's name, e.g.
        /// "Gain". Returns false and raises nothing when the value equals the current one under the
        /// default comparer.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Same change test as SetField, without notification.
        /// </summary>
        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }

        #endregion

        #region INTERFACE_ISYNTHESIZABLE

        /// <summary>
        /// Plain setter: changing the rate code raises no PropertyChanged and does not
        /// resynthesize.
        /// </summary>
        public byte SamplingFrequency
        {
            get
            {
                return samplingFrequency;
            }
            set
            {
                samplingFrequency = value;
            }
        }

        /// <summary>
        /// Returns true after a type-specific synthesis or for Reserved, which is left as is;
        /// returns false on every fallback path, including any exception, where flat coefficients
        /// are written unless Type is Reserved.
        /// </summary>
        public bool Synthesis()
        {
            // Análisis de sensibilidad. FP en caso de error o evento no gestionado.
            try
            {
                // Compruebo si los parámetros de entrada son correctos.
                if (0 == Q ||
                    Double.IsNaN(Q) ||
                    Double.IsNaN(Frequency) ||
                    Double.IsInfinity(Frequency) ||
                    Double.IsNaN(Gain) ||
                    Double.IsInfinity(Gain) ||
                    DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency) <= 0)
                {
                    // Para que pueda quitar la sección y que no hayan otras secciones que hagan automáticamente la transferencia puesta a flat.
                    if (!((0 == this.Q) && ((byte)SectionTypes.AllPass1st == this.Type) &&
                        !Double.IsNaN(Frequency) && !Double.IsInfinity(Frequency) &&
                        !Double.IsNaN(Gain) && !Double.IsInfinity(Gain) &&
                        DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency) > 0))
                    {
                        // Reached for invalid inputs except one case let through: Q = 0 with Type
                        // AllPass1st and everything else valid, since SynthesisAllPass1st never
                        // reads Q. Example: Peak with Q = 0 ends here returning false, while
                        // AllPass1st with Q = 0, Frequency 1000 and Gain 0 goes on to the switch.
                        SynthesisFlat();
                        return false;
                    }
                }

                // Realizar la síntesis de la sección biquad
                switch ((SectionTypes)Type)
                {
                    case SectionTypes.Flat: SynthesisFlat(); break;
                    case SectionTypes.Peak: SynthesisPeak(); break;
                    case SectionTypes.LowShelf: SynthesisLowShelf(); break;
                    case SectionTypes.HighShelf: SynthesisHighShelf(); break;
                    case SectionTypes.Notch: SynthesisNotch(); break;
                    case SectionTypes.AllPass1st: SynthesisAllPass1st(); break;
                    case SectionTypes.AllPass2nd: SynthesisAllPass2nd(); break;
                    // Reserved keeps its coefficients and still returns true.
                    case SectionTypes.Reserved: break;
                    // A byte outside the enum, e.g. 7, gives flat coefficients and false.
                    default: SynthesisFlat(); return false;
                }

                return true;
            }
            catch
            {
                SynthesisFlat();
                return false;
            }
        }

        private void SynthesisFlat()
        {
            // Keeps a Reserved section's coefficients even on the error paths of Synthesis.
            if (Type == 0xFF) return;
            // Los coeficientes serán A0=B0=1 y el resto 0
            base.SetFlat();
        }

        private void SynthesisPeak()
        {
            // V = 10^(Gain/40) is the square root of the linear peak gain: Gain = 6 gives V ≈
            // 1.413, and the response at Frequency is V² ≈ 1.995.
            double V = Math.Pow(10, Gain / 40.0);
            // Normalised angular frequency 2πf/fs; if the rate code maps to 48000 Hz, 1000 Hz
            // gives about 0.1309 rad.
            double omega = 2 * Math.PI * Frequency / DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency);
            double sn = Math.Sin(omega);
            double cs = Math.Cos(omega);
            // The guard in Synthesis keeps Q = 0 out of here; with ω ≈ 0.1309 and Q = 1, alpha ≈
            // 0.0653.
            double alpha = sn / (2 * Q);

            // The locals a0..a2 hold the numerator (1 ± αV, −2cos ω) and b0..b2 the denominator;
            // both are divided by 1 + α/V, and the a-locals go to the B properties below, leaving
            // A0 = 1.
            double b0 = 1 + (alpha / V);
            double b1 = -2 * cs / b0;
            double b2 = (1 - (alpha / V)) / b0;
            double a0 = (1 + alpha * V) / b0;
            double a1 = -2 * cs / b0;
            double a2 = (1 - alpha * V) / b0;
            b0 = 1;

            B2 = Convert.ToSingle(a2);
            B1 = Convert.ToSingle(a1);
            B0 = Convert.ToSingle(a0);
            A2 = Convert.ToSingle(b2);
            A1 = Convert.ToSingle(b1);
            A0 = Convert.ToSingle(b0);
        }

        private void SynthesisLowShelf()
        {
            double A = Math.Pow(10, Gain / 40);
            double omega = 2 * Math.PI * Frequency / DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency);
            double sn = Math.Sin(omega);
            double cs = Math.Cos(omega);
            // Q is the slope term inside the square root: with Q = 1 the factor (1/Q − 1) is 0, so
            // alpha = (sin ω / 2)·√2.
            double alpha = (sn / 2) * Math.Sqrt((A + (1 / A)) * ((1 / Q) - 1) + 2);
            double beta = Math.Sqrt(A);

            double b0 = A * ((A + 1) - (A - 1) * cs + 2 * beta * alpha);
            double b1 = 2 * A * ((A - 1) - (A + 1) * cs);
            double b2 = A * ((A + 1) - (A - 1) * cs - 2 * beta * alpha);
            double a0 = (A + 1) + (A - 1) * cs + 2 * beta * alpha;
            double a1 = -2 * ((A - 1) + (A + 1) * cs);
            double a2 = (A + 1) + (A - 1) * cs - 2 * beta * alpha;

            // Dividing by a0 makes the stored A0 exactly 1. At DC the ratio works out to A², at
            // the Nyquist frequency to 1.
            B2 = Convert.ToSingle(b2 / a0);
            B1 = Convert.ToSingle(b1 / a0);
            B0 = Convert.ToSingle(b0 / a0);
            A2 = Convert.ToSingle(a2 / a0);
            A1 = Convert.ToSingle(a1 / a0);
            A0 = 1;
        }

        /// <summary>
        /// Mirror of SynthesisLowShelf with the cos ω signs swapped: the response is 1 at DC and A²
        /// = 10^(Gain/20) at the Nyquist frequency.
        /// </summary>
        private void SynthesisHighShelf()
        {
            double A = Math.Pow(10, Gain / 40);
            double omega = 2 * Math.PI * Frequency / DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency);
            double sn = Math.Sin(omega);
            double cs = Math.Cos(omega);
            double alpha = (sn / 2) * Math.Sqrt((A + (1 / A)) * ((1 / Q) - 1) + 2);
            double beta = Math.Sqrt(A);

            double b0 = A * ((A + 1) + (A - 1) * cs + 2 * beta * alpha);
            double b1 = -2 * A * ((A - 1) + (A + 1) * cs);
            double b2 = A * ((A + 1) + (A - 1) * cs - 2 * beta * alpha);
            double a0 = (A + 1) - (A - 1) * cs + 2 * beta * alpha;
            double a1 = 2 * ((A - 1) - (A + 1) * cs);
            double a2 = (A + 1) - (A - 1) * cs - 2 * beta * alpha;

            B2 = Convert.ToSingle(b2 / a0);
            B1 = Convert.ToSingle(b1 / a0);
            B0 = Convert.ToSingle(b0 / a0);
            A2 = Convert.ToSingle(a2 / a0);
            A1 = Convert.ToSingle(a1 / a0);
            A0 = 1;
        }

        private void SynthesisNotch()
        {
            // Linear gain 10^(Gain/20) scales only the numerator, so the DC response is A; the
            // numerator's zeros lie on the unit circle at ±ω, so Frequency itself is fully cut.
            double A = Math.Pow(10, this.Gain / 20);
            double omega = 2 * Math.PI * Frequency / DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency);
            double cs = Math.Cos(omega);
            double alpha = omega / Q;
            // With alpha = ω/Q, ω ≈ 0.1309 and Q = 1 give beta = 1/(1 + tan 0.0654) ≈ 0.938.
            double beta = 1 / (1 + Math.Tan(alpha / 2));
            double b0 = A * beta;
            double b1 = A * (-2 * beta * cs);
            double b2 = A * beta;
            double a0 = 1;
            double a1 = -2 * beta * cs;
            double a2 = (2 * beta) - 1;

            B2 = Convert.ToSingle(b2);
            B1 = Convert.ToSingle(b1);
            B0 = Convert.ToSingle(b0);
            A2 = Convert.ToSingle(a2);
            A1 = Convert.ToSingle(a1);
            A0 = Convert.ToSingle(a0);
        }

        private void SynthesisAllPass1st()
        {
            double KdB = Math.Pow(10, this.Gain / 20);
            double omega = 2 * Math.PI * Frequency / DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency);
            // C = cot(ω/2); with c = (C−1)/(C+1) the stored response is KdB·(c − z⁻¹)/(1 − c·z⁻¹),
            // whose magnitude is KdB = 10^(Gain/20) at every frequency, so only phase varies.
            double C = 1 / Math.Tan(omega / 2);

            double b0 = 1 + C;
            double b1 = (1 - C) / b0;
            double b2 = 0;
            double a0 = KdB * (C - 1) / b0;
            double a1 = KdB * (-1 - C) / b0;
            double a2 = 0;
            b0 = 1;

            B2 = Convert.ToSingle(a2);
            B1 = Convert.ToSingle(a1);
            B0 = Convert.ToSingle(a0);
            A2 = Convert.ToSingle(b2);
            A1 = Convert.ToSingle(b1);
            A0 = Convert.ToSingle(b0);
        }

        private void SynthesisAllPass2nd()
        {
            double KdB = Math.Pow(10, this.Gain / 20);
            double omega = 2 * Math.PI * Frequency / DataModels.CDevice.GetSamplingFrequencyHz(samplingFrequency);
            double sn = Math.Sin(omega);
            double cs = Math.Cos(omega);
            // The numerator is the denominator in reverse order scaled by KdB, so magnitude stays
            // KdB and only phase varies; as in SynthesisPeak, the a-locals go to the B properties.
            double alpha = sn / (2 * this.Q);
            double b0 = 1 + alpha;
            double b1 = -2 * cs / b0;
            double b2 = (1 - alpha) / b0;
            double a0 = KdB * (1.0f - alpha) / b0;
            double a1 = KdB * (-2.0f * cs) / b0;
            double a2 = KdB * (1.0f + alpha) / b0;
            b0 = 1;

            B2 = Convert.ToSingle(a2);
            B1 = Convert.ToSingle(a1);
            B0 = Convert.ToSingle(a0);
            A2 = Convert.ToSingle(b2);
            A1 = Convert.ToSingle(b1);
            A0 = Convert.ToSingle(b0);
        }

        /// <summary>
        /// Radians per sample, used directly in e^(−jw): 0 is DC and π is half the sampling rate.
        /// </summary>
        public double[] WPoints { get; set; }

        /// <summary>
        /// One value per WPoints entry, in the same order.
        /// </summary>
        public Complex[] FrequencyResponse { get; set; }

        /// <summary>
        /// Evaluates (B0 + B1e^(−jw) + B2e^(−2jw)) / (A0 + A1e^(−jw) + A2e^(−2jw)) from the current
        /// coefficients, so Synthesis should run first. Example: w = 0 gives (B0+B1+B2)/(A0+A1+A2),
        /// which is 1 for flat coefficients. A null WPoints returns false with FrequencyResponse
        /// unchanged; an empty one yields an empty array.
        /// </summary>
        public bool EvaluateFrequencyResponse()
        {
            // exp(-j) == cos(-1) + j*sin(-1)
            Complex cmplxExpM1 = new Complex(0, -1);
            Complex cmplxExpM2 = new Complex(0, -2);
            if (WPoints == null)
                return false;
            FrequencyResponse = new Complex[WPoints.Length];
            Complex vcmFRPoint;
            FrequencyResponse = new Complex[WPoints.Length];
            for (int i = 0; i < WPoints.Length; ++i)
            {
                vcmFRPoint = ((Complex)B0 + (Complex)B1 * Complex.Exp(cmplxExpM1 * (Complex)WPoints[i]) + (Complex)B2 * Complex.Exp(cmplxExpM2 * (Complex)WPoints[i])) /
                    ((Complex)A0 + (Complex)A1 * Complex.Exp(cmplxExpM1 * (Complex)WPoints[i]) + (Complex)A2 * Complex.Exp(cmplxExpM2 * (Complex)WPoints[i]));
                FrequencyResponse[i] = vcmFRPoint;
            }
            return true;
        }

        #endregion

        #region INTERFACE_IXMLSERIALIZABLE
        /// <summary>
        /// TypeMaskCollection must be non-null, since it is joined with commas, e.g. {1, 2, 3}
        /// becomes "1,2,3". Floats use the invariant culture to match the parsing constructor;
        /// SamplingFrequency, WPoints and FrequencyResponse are not written.
        /// </summary>
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement node = document.CreateElement("BiquadSection");
            node.SetAttribute("Key", Key.ToString());
            node.SetAttribute("TypeMaskCollection", String.Join(",", TypeMaskCollection.Select(f => f.ToString()).ToArray()));
            node.SetAttribute("Type", Type.ToString());
            node.SetAttribute("DefaultGain", DefaultGain.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("DefaultFrequency", DefaultFrequency.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("DefaultQ", DefaultQ.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("Gain", Gain.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("Frequency", Frequency.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("Q", Q.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("B2", B2.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("B1", B1.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("B0", B0.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("A2", A2.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("A1", A1.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("A0", A0.ToString(CultureInfo.InvariantCulture));
            return node;
        }

        /// <summary>
        /// Chains to Biquad(), so coefficients start flat; a null node or one not named
        /// BiquadSection leaves everything else unset, TypeMaskCollection included.
        /// </summary>
        public BiquadSection(XmlNode node)
        {
            if (node != null && node.Name == "BiquadSection")
            {
                try
                {
                    Key = Convert.ToByte(node.Attributes["Key"].Value);
                    // RemoveEmptyEntries turns an empty attribute into an empty mask, which
                    // accepts copies only from a Reserved source.
                    TypeMaskCollection = node.Attributes["TypeMaskCollection"].Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToByte(f)).ToArray();
                    Type = Convert.ToByte(node.Attributes["Type"].Value);
                    DefaultGain = Convert.ToSingle(node.Attributes["DefaultGain"].Value, CultureInfo.InvariantCulture);
                    DefaultFrequency = Convert.ToSingle(node.Attributes["DefaultFrequency"].Value, CultureInfo.InvariantCulture);
                    DefaultQ = Convert.ToSingle(node.Attributes["DefaultQ"].Value, CultureInfo.InvariantCulture);
                    Gain = Convert.ToSingle(node.Attributes["Gain"].Value, CultureInfo.InvariantCulture);
                    Frequency = Convert.ToSingle(node.Attributes["Frequency"].Value, CultureInfo.InvariantCulture);
                    Q = Convert.ToSingle(node.Attributes["Q"].Value, CultureInfo.InvariantCulture);
                    B2 = Convert.ToSingle(node.Attributes["B2"].Value, CultureInfo.InvariantCulture);
                    B1 = Convert.ToSingle(node.Attributes["B1"].Value, CultureInfo.InvariantCulture);
                    B0 = Convert.ToSingle(node.Attributes["B0"].Value, CultureInfo.InvariantCulture);
                    A2 = Convert.ToSingle(node.Attributes["A2"].Value, CultureInfo.InvariantCulture);
                    A1 = Convert.ToSingle(node.Attributes["A1"].Value, CultureInfo.InvariantCulture);
                    A0 = Convert.ToSingle(node.Attributes["A0"].Value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Any missing or bad attribute resets every field, giving flat coefficients
                    // and an empty mask; values read before the failure are discarded.
                    Key = 0;
                    TypeMaskCollection = new byte[] { };
                    Type = 0;
                    DefaultGain = 0;
                    DefaultFrequency = 0;
                    DefaultQ = 0;
                    Gain = 0;
                    Frequency = 0;
                    Q = 0;
                    B2 = 0; B1 = 0; B0 = 1;
                    A2 = 0; A1 = 0; A0 = 1;
                }
            }
        }

        #endregion

        #region INTERFACE_ICOPYABLE

        /// <summary>
        /// Copies type, parameters and coefficients only; Key, TypeMaskCollection, the defaults and
        /// SamplingFrequency stay as they were.
        /// </summary>
        public bool CopyFrom(ICopyable source)
        {
            if (!IsCopyCompatible(source, this)) return false;

            Type = ((BiquadSection)source).Type;
            Gain = ((BiquadSection)source).Gain;
            Frequency = ((BiquadSection)source).Frequency;
            Q = ((BiquadSection)source).Q;
            B2 = ((BiquadSection)source).B2;
            B1 = ((BiquadSection)source).B1;
            B0 = ((BiquadSection)source).B0;
            A2 = ((BiquadSection)source).A2;
            A1 = ((BiquadSection)source).A1;
            A0 = ((BiquadSection)source).A0;

            return true;
        }

        public bool CopyTo(ICopyable destination)
        {
            // The destination's own check decides, so its mask, not this one, must contain this
            // Type.
            if (!destination.IsCopyCompatible(this, destination)) return false;

            ((BiquadSection)destination).Type = Type;
            ((BiquadSection)destination).Gain = Gain;
            ((BiquadSection)destination).Frequency = Frequency;
            ((BiquadSection)destination).Q = Q;
            ((BiquadSection)destination).B2 = B2;
            ((BiquadSection)destination).B1 = B1;
            ((BiquadSection)destination).B0 = B0;
            ((BiquadSection)destination).A2 = A2;
            ((BiquadSection)destination).A1 = A1;
            ((BiquadSection)destination).A0 = A0;

            return true;
        }

        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            if ((sourceToCheck == null) || (destinationToCheck == null)) return false;
            if (sourceToCheck.GetType() != destinationToCheck.GetType()) return false;

            // A source of type 0xFF passes regardless of the mask. Example: mask {1, 2, 3} accepts
            // a Peak (1) source but rejects a Notch (4).
            if ((((BiquadSection)sourceToCheck).Type != 0xff) && (!((BiquadSection)destinationToCheck).TypeMaskCollection.Contains(((BiquadSection)sourceToCheck).Type)))
                return false;

            return true;
        }

        #endregion

    }
}
