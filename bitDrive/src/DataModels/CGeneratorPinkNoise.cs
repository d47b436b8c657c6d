/*
 * Pink-noise generator that adds one gain value, notified through the inherited SetField like the
 * base enable flag.
 */
namespace DataModels
{
    public class CGeneratorPinkNoise : DataModels.CGenerator, DataInterfaces.IGeneratorPinkNoise
    {
        private float gain;
        public float Gain
        {
            get { return this.gain; }
            set { SetField( ref this.gain, value, nameof( Gain ) ); }
        }

        public CGeneratorPinkNoise( byte key, byte isEnabled, float[] outputRouting, float gain ) :
            base( key, isEnabled, outputRouting )
        {
            this.Gain = gain;
        }

		/// <summary>
		/// Hides rather than overrides the base Clone, so only calls through a CGeneratorPinkNoise
		/// reference copy the gain.
		/// </summary>
		new public DataInterfaces.IData Clone()
		{
			return new CGeneratorPinkNoise( this.Key, this.IsEnabled, this.OutputRouting, this.Gain );
		}
	}
}
