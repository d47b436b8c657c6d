/*
 * Holds the six coefficients of one second-order filter section and moves them between properties,
 * a 24-byte buffer, a float array, an XML element and another object of exactly the same runtime
 * type. Every format uses the order B2, B1, B0, A2, A1, A0, so each writer pairs with its reader.
 * The parameterless constructor starts in the pass-through state of SetFlat; the XML constructor
 * does not.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace DataInterfaces
{
    public class Biquad :
        IXmlSerializable,
        ICopyable
    {
        #region COEFICIENTES
        /// <summary>
        /// B0..B2 weight the numerator and A0..A2 the denominator;
        /// BiquadSection.EvaluateFrequencyResponse multiplies index k by e^(−jkw).
        /// </summary>
        public float B2 { get; set; }
        public float B1 { get; set; }
        public float B0 { get; set; }
        public float A2 { get; set; }
        public float A1 { get; set; }
        public float A0 { get; set; }
        #endregion

        #region CONSTRUCTORS

        public Biquad()
        {
            SetFlat();
        }

        #endregion

        #region INTERFACE_IDATA

        /// <summary>
        /// Retornar representación binaria de la clase.
        /// </summary>
        /// <returns></returns>
        public byte[] GetByteArray()
        {
            // Four bytes per float give 24 bytes on success; SetByteArray reads them back with the
            // same converter at offsets 0 to 20.
            List<byte> baBuffer = new List<byte>();

            try
            {
                baBuffer.AddRange(DataModels.EndianBitConverter.GetBytes(B2));
                baBuffer.AddRange(DataModels.EndianBitConverter.GetBytes(B1));
                baBuffer.AddRange(DataModels.EndianBitConverter.GetBytes(B0));
                baBuffer.AddRange(DataModels.EndianBitConverter.GetBytes(A2));
                baBuffer.AddRange(DataModels.EndianBitConverter.GetBytes(A1));
                baBuffer.AddRange(DataModels.EndianBitConverter.GetBytes(A0));
            }
            catch
            {
                return null;
            }

            return baBuffer.ToArray(); ;
        }

        /// <summary>
        /// Properties are assigned one by one, so if a read throws, those already assigned keep
        /// their new values while the method returns false.
        /// </summary>
        public bool SetByteArray(byte[] values)
        {
            try
            {
                B2 = DataModels.EndianBitConverter.ToSingle(values, 0);
                B1 = DataModels.EndianBitConverter.ToSingle(values, 4);
                B0 = DataModels.EndianBitConverter.ToSingle(values, 8);
                A2 = DataModels.EndianBitConverter.ToSingle(values, 12);
                A1 = DataModels.EndianBitConverter.ToSingle(values, 16);
                A0 = DataModels.EndianBitConverter.ToSingle(values, 20);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public float[] GetFloatArray()
        {
            return new List<float>() { B2, B1, B0, A2, A1, A0 }.ToArray();
        }

        /// <summary>
        /// No bounds check: a four-element array sets B2, B1, B0 and A2, then throws
        /// IndexOutOfRangeException at values[4].
        /// </summary>
        public void SetFloatArray(float[] values)
        {
            B2 = values[0];
            B1 = values[1];
            B0 = values[2];
            A2 = values[3];
            A1 = values[4];
            A0 = values[5];
        }

        #endregion

        /// <summary>
        /// With B0 = A0 = 1 and the rest 0, H(z) = 1 at every frequency. BiquadSection's own
        /// SetFlat hides this one, so a call through a Biquad reference runs only this version.
        /// </summary>
        public void SetFlat()
        {
            A0 = B0 = 1;
            A2 = A1 = 0;
            B2 = B1 = 0;
        }

        #region INTERFACE_IXMLSERIALIZABLE
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement node = document.CreateElement("Biquad");
            node.SetAttribute("B2", B2.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("B1", B1.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("B0", B0.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("A2", A2.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("A1", A1.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("A0", A0.ToString(CultureInfo.InvariantCulture));
            return node;
        }

        /// <summary>
        /// Does not chain to Biquad(), so a null node or one not named Biquad leaves all six
        /// coefficients at 0, A0 included.
        /// </summary>
        public Biquad(XmlNode node)
        {
            if (node != null && node.Name == "Biquad")
            {
                try
                {
                    B2 = Convert.ToSingle(node.Attributes["B2"].Value, CultureInfo.InvariantCulture);
                    B1 = Convert.ToSingle(node.Attributes["B1"].Value, CultureInfo.InvariantCulture);
                    B0 = Convert.ToSingle(node.Attributes["B0"].Value, CultureInfo.InvariantCulture);
                    A2 = Convert.ToSingle(node.Attributes["A2"].Value, CultureInfo.InvariantCulture);
                    A1 = Convert.ToSingle(node.Attributes["A1"].Value, CultureInfo.InvariantCulture);
                    A0 = Convert.ToSingle(node.Attributes["A0"].Value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // A missing attribute or unparsable value leaves every numerator term 0 and A0
                    // = 1, discarding values read before the failure.
                    B2 = 0; B1 = 0; B0 = 0;
                    A2 = 0; A1 = 0; A0 = 1;
                }
            }
        }

        #endregion

        #region INTERFACE_ICOPYABLE

        public bool CopyFrom(ICopyable source)
        {
            if (!IsCopyCompatible(source, this)) return false;

            B2 = ((Biquad)source).B2;
            B1 = ((Biquad)source).B1;
            B0 = ((Biquad)source).B0;
            A2 = ((Biquad)source).A2;
            A1 = ((Biquad)source).A1;
            A0 = ((Biquad)source).A0;

            return true;
        }

        public bool CopyTo(ICopyable destination)
        {
            // The destination judges compatibility, so a derived destination applies its own
            // stricter check.
            if (!destination.IsCopyCompatible(this, destination)) return false;

            ((Biquad)destination).B2 = B2;
            ((Biquad)destination).B1 = B1;
            ((Biquad)destination).B0 = B0;
            ((Biquad)destination).A2 = A2;
            ((Biquad)destination).A1 = A1;
            ((Biquad)destination).A0 = A0;

            return true;
        }

        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            if ((sourceToCheck == null) || (destinationToCheck == null)) return false;
            // Exact type match: a Biquad and a BiquadSection are never compatible, though one
            // derives from the other.
            if (sourceToCheck.GetType() != destinationToCheck.GetType()) return false;

            return true;
        }

        #endregion

    }
}
