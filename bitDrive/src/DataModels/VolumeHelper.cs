using System;

namespace DataModels
{
    /// <summary>
    /// Converts volumes between the device's byte scale and dB. The device counts attenuation in
    /// half dB with 0 dB at CDevice.VOLUME_VALUE_0DB (48): byte 0 is +24 dB, byte 60 is -6 dB, so a
    /// larger byte is a lower volume (MaximumVolume is below MinimumVolume as a byte).
    /// </summary>
    public static class VolumeHelper
    {
        public static float FromByteTodB(byte value)
        {
            return (CDevice.VOLUME_VALUE_0DB - value) / 2.0f;
        }

        /// <summary>
        /// Rounds to the nearest half dB; values beyond the byte scale give its ends.
        /// </summary>
        public static byte FromdBToByte(float value)
        {
            double steps = Math.Round(CDevice.VOLUME_VALUE_0DB - value * 2.0, MidpointRounding.AwayFromZero);
            return (byte)Math.Max(byte.MinValue, Math.Min(byte.MaxValue, steps));
        }

        /// <summary>
        /// The size of the volume in dB without its sign, as the volume scales label it.
        /// </summary>
        public static float FromByteToAbsdB(byte value)
        {
            return Math.Abs(FromByteTodB(value));
        }
    }
}
