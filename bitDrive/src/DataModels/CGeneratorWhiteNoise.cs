/*
 * White-noise generator that adds one gain value, notified through the inherited SetField the same
 * way as the base enable flag.
 */
namespace DataModels
{
    public class CGeneratorWhiteNoise : DataModels.CGenerator, DataInterfaces.IGeneratorWhiteNoise
    {
        private float gain;
        public float Gain
        {
            get { return this.gain; }
            set { SetField( ref this.gain, value, nameof( Gain ) ); }
        }

        public CGeneratorWhiteNoise( byte key, byte isEnabled, float[] outputRouting, float gain ) :
            base( key, isEnabled, outputRouting )
        {
            this.Gain = gain;
        }

        /// <summary>
        /// Declared with new, so only a call through a CGeneratorWhiteNoise reference returns a
        /// copy that includes the gain.
        /// </summary>
        new public DataInterfaces.IData Clone()
        {
            return new CGeneratorWhiteNoise( this.Key, this.IsEnabled, this.OutputRouting, this.Gain );
        }
    }
}
