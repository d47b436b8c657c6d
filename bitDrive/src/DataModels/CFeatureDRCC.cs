/*
 * Holds a feature with a device identifier, a serial number, a firmware Version, brightness and
 * sleep-mode bytes, and an array of Slot objects. The full constructor copies the byte arrays
 * element by element. It creates a fresh Slot for each entry and fills it through that Slot's
 * CopyTo. Clone passes the current values back into this constructor, so the clone gets its own
 * arrays and Slot objects. Only Brightness and SleepMode go through SetField; the other values are
 * set by the constructors alone.
 */
using System;
using System.Collections.Generic;
using DataInterfaces;

namespace DataModels
{
    public class CFeatureDRCC : CFeature, DataInterfaces.IFeatureDRCC
    {
        private byte brightness;
        private byte sleepMode;
        //==========================================================================================================
        //================================= XML DEFINED PROPERTIES =================================================
        //==========================================================================================================
        public byte[] DeviceUid { get; protected set; }
        public byte[] SerialNumber { get; protected set; }
        /// <summary>
        /// The parameterless constructor leaves this null. The full constructor stores the given
        /// instance as is, and System.Version is immutable, so sharing it is harmless.
        /// </summary>
        public Version FirmwareVersion { get; protected set; }
        public byte Brightness
        {
            get { return this.brightness; }
            set
            {
                this.SetField(ref this.brightness, value);
            }
        }

        public byte SleepMode
        {
            get { return this.sleepMode; }
            set { this.SetField(ref this.sleepMode, value); }
        }

        public Slot[] Slots { get; private set; }
        //==========================================================================================================
        //================================= CONSTRUCTORS ===========================================================
        //=========================================================================================================
        public CFeatureDRCC()
        {
            this.Key = 0;
            this.DeviceUid = new byte[0];
            this.SerialNumber = new byte[0];
            this.FirmwareVersion = null;
            this.Brightness = 0x00;
            this.SleepMode = 0x00;
            Slot[] slots = new Slot[0];
            this.Slots = slots;
        }

        public CFeatureDRCC(byte key, byte[] deviceUid, byte[] serialNumber, Version firmwareVersion, byte brightness, byte sleepMode,
            Slot[] slots)
            : base(key)
        {
            // Copying the array keeps the caller's buffer and this object apart. A null argument
            // stays null, unlike the empty array from the parameterless constructor.
            if (deviceUid != null)
            {
                this.DeviceUid = new byte[deviceUid.Length];
                for (int i = 0; i < deviceUid.Length; i++)
                {
                    this.DeviceUid[i] = deviceUid[i];
                }
            }
            else
            {
                this.DeviceUid = null;
            }
            if (serialNumber != null)
            {
                this.SerialNumber = new byte[serialNumber.Length];
                for (int i = 0; i < serialNumber.Length; i++)
                {
                    this.SerialNumber[i] = serialNumber[i];
                }
            }
            else
            {
                this.SerialNumber = null;
            }
            this.FirmwareVersion = firmwareVersion;
            this.Brightness = brightness;
            this.SleepMode = sleepMode;

            // A null slots array leaves Slots null. Every entry of a non-null array must be
            // non-null, or CopyTo throws NullReferenceException.
            if (slots != null)
            {
                Slot[] s = new Slot[slots.Length];
                this.Slots = s;
                for (int i = 0; i < slots.Length; i++)
                {
                    // A new Slot is created first so that the source Slot can write into it. The
                    // copy therefore never holds a reference to the source's Slot objects.
                    this.Slots[i] = new Slot();
                    slots[i].CopyTo(this.Slots[i]);
                }
            }
            else
            {
                this.Slots = null;
            }
        }

        public IData Clone()
        {
            // All copying happens in the constructor, which is why Clone passes its own arrays and
            // Slots unchanged.
            return new CFeatureDRCC(this.Key, this.DeviceUid, this.SerialNumber, this.FirmwareVersion, this.Brightness, this.SleepMode,
                this.Slots);
        }
    }
}
