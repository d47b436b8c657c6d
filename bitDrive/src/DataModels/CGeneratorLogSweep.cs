/*
 * Log-sweep generator that adds a gain, a start and stop frequency and a period to the base
 * generator. Each setter goes through the inherited SetField, so a change raises PropertyChanged
 * under the property's name, and setting an equal value does nothing.
 */
namespace DataModels
{
    public class CGeneratorLogSweep : DataModels.CGenerator, DataInterfaces.IGeneratorLogSweep
    {
        private float gain;
        public float Gain
        {
            get { return this.gain; }
            set { SetField( ref this.gain, value, nameof( Gain ) ); }
        }
        private float freqStart;
        public float FreqStart
        {
            get { return this.freqStart; }
            set { SetField( ref this.freqStart, value, nameof( FreqStart ) ); }
        }
        private float freqStop;
        public float FreqStop
        {
            get { return this.freqStop; }
            set { SetField( ref this.freqStop, value, nameof( FreqStop ) ); }
        }
        private float periodInS;
        public float PeriodInS
        {
            get { return this.periodInS; }
            set { SetField( ref this.periodInS, value, nameof( PeriodInS ) ); }
        }

        /// <summary>
        /// The base constructor copies the routing array first; the four values are then set
        /// through their setters, and no handler can observe them yet.
        /// </summary>
        public CGeneratorLogSweep( byte key, byte isEnabled, float[] outputRouting, float gain, float freqStart, float freqStop, float periodInS ) :
            base( key, isEnabled, outputRouting )
        {
            this.Gain = gain;
            this.FreqStart = freqStart;
            this.FreqStop = freqStop;
            this.PeriodInS = periodInS;
        }

        /// <summary>
        /// Declared with new, so it hides CGenerator.Clone: only a call through a
        /// CGeneratorLogSweep reference copies the sweep fields, while a call through a CGenerator
        /// reference returns a plain CGenerator.
        /// </summary>
        new public DataInterfaces.IData Clone()
        {
            return new CGeneratorLogSweep( this.Key, this.IsEnabled, this.OutputRouting, this.Gain, this.FreqStart, this.FreqStop, this.PeriodInS );
        }
    }
}
