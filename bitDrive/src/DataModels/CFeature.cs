/*
 * Base model for a device feature identified by a byte Key, with XML round-tripping through a
 * "Feature" element that carries only that key. It also supplies the PropertyChanged helpers and
 * the protected Key setter that derived features such as CFeatureOnOffDelay use. The enums and
 * constants here are plain byte, int and string values that this class itself never reads.
 */
using DataInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Runtime.CompilerServices;
using System;

namespace DataModels
{
    public class CFeature : IXmlSerializable,
                            IData,
                            IFeature,
                            INotifyPropertyChanged,
                            IDataCloneable
    {
        public enum FeatureType : byte
        {
            ON_OFF_DELAY = 0x01,
            VOLATILE_DEFAULT = 0x02,
            ADS_MAESTRO_AR = 0xA1,
            DRCC = 0x41,
            VOCAL_LITE = 0x81

        }

        public const int DRCC_DEVICE_UID_LENGTH = 8;
        public const int DRCC_SERIAL_NO_LENGTH = 16;
        public const string DRC_AC_PRODUCT_CODE = "66750626";
        public enum DrccFunctionId : byte
        {
            NOT_ASSIGNED_FUNCTION = 0,
            DEVICE_VOLUME_ADJUST = 0x51,
            DEVICE_SOURCE_SELECT = 0x62,
            DEVICE_MEMORY_SELECT = 0x63,
            DEVICE_USER_TUNING_ENABLE = 0x74,
            GROUP1_VOLUME_ADJUST = 0x91,
            GROUP2_VOLUME_ADJUST = 0x92,
            GROUP3_VOLUME_ADJUST = 0x93,
            GROUP4_VOLUME_ADJUST = 0x94,
            GROUP5_VOLUME_ADJUST = 0x95,
            GROUP6_VOLUME_ADJUST = 0x96,
            GROUP7_VOLUME_ADJUST = 0x97,
            GROUP8_VOLUME_ADJUST = 0x98,
            ZONE1_VOLUME_ADJUST = 0xD1,
            ZONE2_VOLUME_ADJUST = 0xD2,
            ZONE3_VOLUME_ADJUST = 0xD3,
            ZONE4_VOLUME_ADJUST = 0xD4
        }

        /// <summary>
        /// Campo de chave
        /// </summary>
        public byte Key { get; protected set; }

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

        /// <summary>
        /// CallerMemberName supplies the calling property's name; derived classes such as
        /// CFeatureOnOffDelay call this from their setters, so PropertyChanged fires only on a real
        /// change.
        /// </summary>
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
        /// Gera o xml
        /// </summary>
        /// <returns>Um node do xml</returns>
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            // Writes only Key; derived classes write their own element names and extra attributes.
            XmlElement node = document.CreateElement("Feature");

            node.SetAttribute(
                nameof(Key),
                Key.ToString());

            return (node);
        }

        /// <summary>
        /// Cria o objecto a partir do xml passado
        /// </summary>
        /// <param name="node">Node de xml</param>
        public CFeature(XmlNode node)
        {
            // A null node or another element name leaves Key at 0, as does a missing or invalid
            // Key attribute through the catch.
            if (node != null)
            {
                if (node.Name == "Feature")
                {
                    try
                    {
                        Key = Convert.ToByte(node.Attributes[nameof(Key)].Value);
                    }
                    catch
                    {
                        Key = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Derived constructors that name no base constructor, such as CFeatureOnOffDelay's XML and
        /// default constructors, run this one first.
        /// </summary>
        public CFeature()
        {
            Key = 0;
        }

        public CFeature(byte key)
        {
            Key = key;
        }

        /// <summary>
        /// Método que disponibiliza uma cópia do objecto
        /// </summary>
        /// <returns>O objecto com valores iguais para os campos interessantes</returns>
        public IData Clone()
        {
            // Returns a plain CFeature with the same Key, whatever the runtime type of this
            // object.
            return (new CFeature(Key));
        }
    }
}
