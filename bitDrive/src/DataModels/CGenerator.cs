/*
 * Base model for signal generators: a key, an enable flag that raises PropertyChanged when its
 * value actually changes, and an output routing array. Subclasses add their own parameters and
 * call the shared SetField, so their setters notify through the same event. The constructor copies
 * the routing array, and Clone passes the current array back through it, so a clone's routing is
 * separate from the original's.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DataModels
{
    public class CGenerator : DataInterfaces.IGenerator, INotifyPropertyChanged
    {   
        public enum GeneratorType : byte
        {
            WHITE_NOISE = 0x01,
            PINK_NOISE = 0x02,
            LOG_SWEEP = 0x03,
            TONES = 0x04,
        }

        public byte Key { get; protected set; }
        private byte isEnabled;
        public Byte IsEnabled
        {
            get { return isEnabled; }
            set { SetField( ref isEnabled, value, nameof( IsEnabled ) ); }
        }
        public float[] OutputRouting { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged( string propertyName )
        {
            this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
        /// <summary>
        /// Compares with object.Equals, so assigning the value already held raises no event and
        /// returns false; the property name defaults to the caller through CallerMemberName.
        /// </summary>
        protected bool SetField<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
        {
            if ( object.Equals( field, value ) ) return false;
            field = value;
            OnPropertyChanged( propertyName );
            return true;
        }
        /// <summary>
        /// Same comparison and assignment as SetField, but it never raises PropertyChanged.
        /// </summary>
        protected bool SetFieldNoEvent<T>( ref T field, T value )
        {
            if ( object.Equals( field, value ) ) return false;
            field = value;
            return true;
        }

        public CGenerator()
        {
            this.Key = 0;
            // The field already starts at 0, so this assignment changes nothing and fires no
            // event.
            this.IsEnabled = 0;
            this.OutputRouting = null;
        }
		public CGenerator( byte key, byte isEnabled, float[] outputRouting )
		{
            this.Key = key;
			// Runs SetField, but no handler can be attached while the constructor runs, so nothing
			// is notified.
			this.IsEnabled = isEnabled;

			if ( outputRouting == null )
			{
				this.OutputRouting = null;
			}
			else
			{
				this.OutputRouting = new Single[ outputRouting.Length ];
				for ( int i = 0; i < outputRouting.Length; i++ )
				{
					this.OutputRouting[i] = outputRouting[i];
				}
			}
		}

		public DataInterfaces.IData Clone()
		{
			return new CGenerator( this.Key, this.IsEnabled, this.OutputRouting );
		}
	}
}
