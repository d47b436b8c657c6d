/*
 * Three-tone generator that keeps per-tone on flags, frequencies, phases and gains as arrays of
 * exactly COUNT entries. The constructor copies each argument into a new array, and Clone feeds
 * the current arrays back through it, so copies never share tone storage. Unlike the other
 * generators, the tone arrays have private setters and raise no PropertyChanged. Tones are changed
 * by writing array elements directly.
 */
using System;

namespace DataModels
{
    public class CGeneratorTones : DataModels.CGenerator, DataInterfaces.IGeneratorTones
    {
        /// <summary>
        /// Every tone array must hold exactly this many entries, and the constructor enforces it.
        /// </summary>
        public const int COUNT = 3;

        private byte[] isOn;
        public byte[] IsOn
        {
            get { return this.isOn; }
            private set { this.isOn = value; }
        }
        private float[] frequency;
        public float[] Frequency
        {
            get { return this.frequency; }
            private set { this.frequency = value; }
        }
        private float[] phase;
        public float[] Phase
        {
            get { return this.phase; }
            private set { this.phase = value; }
        }
        private float[] gain;
        public float[] Gain
        {
            get { return this.gain; }
            private set { this.gain = value; }
        }

        public CGeneratorTones( byte key, byte isEnabled, float[] outputRouting, byte[] isOn, float[] frequency, float[] phase, float[] gain ) :
            base( key, isEnabled, outputRouting )
        {
            // An array of the wrong length is dropped, not truncated or padded: passing four
            // frequencies, or two, leaves Frequency null. Each tone property can therefore be null
            // on its own and must be checked separately.
            if ( isOn == null || isOn.Length != COUNT )
            {
                this.IsOn = null;
            }
            else
            {
                this.IsOn = new Byte[ COUNT ];
                for ( int i = 0; i < COUNT; i++ )
                {
                    this.IsOn[i] = isOn[i];
                }
            }

            if ( frequency == null || frequency.Length != COUNT )
            {
                this.Frequency = null;
            }
            else
            {
                this.Frequency = new Single[ COUNT ];
                for ( int i = 0; i < COUNT; i++ )
                {
                    this.Frequency[i] = frequency[i];
                }
            }

            if ( phase == null || phase.Length != COUNT )
            {
                this.Phase = null;
            }
            else
            {
                this.Phase = new Single[ COUNT ];
                for ( int j = 0; j < COUNT; j++ )
                {
                    this.Phase[j] = phase[j];
                }
            }

            if ( gain == null || gain.Length != COUNT )
            {
                this.Gain = null;
            }
            else
            {
                this.Gain = new Single[ COUNT ];
                for ( int i = 0; i < COUNT; i++ )
                {
                    this.Gain[i] = gain[i];
                }
            }
        }

        /// <summary>
        /// Hides the base Clone. The copy's length checks always pass, because the stored arrays
        /// are either null or exactly COUNT long.
        /// </summary>
        new public DataInterfaces.IData Clone()
        {
            return new CGeneratorTones( this.Key, this.IsEnabled, this.OutputRouting, this.IsOn, this.Frequency, this.Phase, this.Gain );
        }
    }
}
