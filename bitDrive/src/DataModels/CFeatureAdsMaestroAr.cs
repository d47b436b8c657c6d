/*
 * Holds one feature's settings as a plain data object: an enabled byte, hardware and firmware
 * version bytes, serial-number and software-name byte arrays, and an array of input channels that
 * each carry a name and a sensitivity. The parameterless constructor starts everything at zero or
 * empty. The full constructor stores its own copies of the arrays and of every channel. Clone
 * hands the current values to that constructor, so a clone never shares an array or a channel
 * object with its source. After construction, the version bytes can be set only from this class or
 * a subclass.
 */
namespace DataModels
{
    public class CFeatureAdsMaestroAr : CFeature, DataInterfaces.IFeatureAdsMaestroAr
    {
        private sbyte[] serialNumber;
        private sbyte[] softwareName;
        //==========================================================================================================
        //================================= XML DEFINED PROPERTIES =================================================
        //==========================================================================================================
        public byte Enabled { get; set; }
        /// <summary>
        /// These four version bytes have protected setters, so outside code can read them but
        /// cannot change them after construction.
        /// </summary>
        public byte HardwareVersionMajor { get; protected set; }
        public byte HardwareVersionMinor { get; protected set; }
        public byte FirmwareVersionMajor { get; protected set; }
        public byte FirmwareVersionMinor { get; protected set; }
        //==========================================================================================================
        //================================= INTERFACE DEFINED PROPERTY OVERRIDES ===================================
        //==========================================================================================================
        public sbyte[] SerialNumber { get { return this.serialNumber; } set { this.SetField(ref this.serialNumber, value); } }
        public sbyte[] SoftwareName { get { return this.softwareName; } set { this.SetField(ref this.softwareName, value); } }

        /// <summary>
        /// The array reference is replaced only by the constructors, but callers can still
        /// overwrite single elements by index.
        /// </summary>
        public DataInterfaces.IFeatureAdsMaestroArInputChannel[] InputChannels { get; private set; }
        //==========================================================================================================
        //=================================== CONSTRUCTORS =========================================================
        //==========================================================================================================

        // Default constructor
        public CFeatureAdsMaestroAr()
        {
            this.Key = 0;
            this.Enabled = 0;
            this.HardwareVersionMajor = 0;
            this.HardwareVersionMinor = 0;
            this.FirmwareVersionMajor = 0;
            this.FirmwareVersionMinor = 0;

            this.SerialNumber = new sbyte[0];
            this.SoftwareName = new sbyte[0];

            // The runtime type is an array of the concrete channel class, so storing any other
            // interface implementation into an element later throws ArrayTypeMismatchException
            // through array covariance; Clone's cast of each element relies on this.
            DataInterfaces.IFeatureAdsMaestroArInputChannel[] inputChannels = new CFeatureAdsMaestroArInputChannel[0];
            this.InputChannels = inputChannels;
        }

        // Copy contructor
        public CFeatureAdsMaestroAr(byte key, byte enabled, byte hardwareVersionMajor, byte hardwareVersionMinor, byte firmwareVersionMajor, byte firmwareVersionMinor,
                                       sbyte[] serialNumber, sbyte[] softwareName,
                                       CFeatureAdsMaestroArInputChannel[] inputChannels)
            : base(key)
        {
            this.Enabled = enabled;
            this.HardwareVersionMajor = hardwareVersionMajor;
            this.HardwareVersionMinor = hardwareVersionMinor;
            this.FirmwareVersionMajor = firmwareVersionMajor;
            this.FirmwareVersionMinor = firmwareVersionMinor;
            // Each array is copied element by element, so later edits to the caller's array do not
            // reach this object. A null argument stays null here, while the parameterless
            // constructor uses empty arrays instead.
            if (serialNumber != null)
            {
                this.SerialNumber = new sbyte[serialNumber.Length];
                for (int i = 0; i < serialNumber.Length; i++)
                {
                    this.SerialNumber[i] = serialNumber[i];
                }
            }
            else
            {
                this.SerialNumber = null;
            }

            if (softwareName != null)
            {
                this.SoftwareName = new sbyte[softwareName.Length];
                for (int i = 0; i < softwareName.Length; i++)
                {
                    this.SoftwareName[i] = softwareName[i];
                }
            }
            else
            {
                this.SoftwareName = null;
            }

            if ((inputChannels != null))
            {
                // The new array again has the concrete element type, for the same covariance
                // reason as in the parameterless constructor.
                DataInterfaces.IFeatureAdsMaestroArInputChannel[] channels = new CFeatureAdsMaestroArInputChannel[inputChannels.Length];
                this.InputChannels = channels;
                for (int i = 0; i < inputChannels.Length; i++)
                {
                    // Each channel is rebuilt from its Name and Sensitivity rather than reused,
                    // which gives the copy its own channel objects. A null entry in inputChannels
                    // throws NullReferenceException here.
                    this.InputChannels[i] = new CFeatureAdsMaestroArInputChannel(inputChannels[i].Name, inputChannels[i].Sensitivity);
                }
            }
            else
            {
                this.InputChannels = null;
            }
        }

        public DataInterfaces.IData Clone()
        {
            // A null channel array stays null; the `channels != null` guard in the loop skips
            // copying in that case.
            CFeatureAdsMaestroArInputChannel[] channels = this.InputChannels == null ? null : new CFeatureAdsMaestroArInputChannel[this.InputChannels.Length];
            for (int i = 0; channels != null && i < channels.Length; i++)
            {
                channels[i] = (CFeatureAdsMaestroArInputChannel)((CFeatureAdsMaestroArInputChannel)this.InputChannels[i]).Clone();
            }
            // The arrays and channels cloned above are copied once more by the constructor. The
            // result is a full deep copy, although the channels are copied twice.
            return new CFeatureAdsMaestroAr(this.Key, this.Enabled, this.HardwareVersionMajor, this.HardwareVersionMinor, this.FirmwareVersionMajor, this.FirmwareVersionMinor, this.SerialNumber, this.SoftwareName, channels);
        }
    }
}
