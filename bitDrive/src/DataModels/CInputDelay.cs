/*
 * Models the delay, in samples, applied to one input channel of one source. It round-trips through
 * XML as an InputDelay element with invariant-culture attributes and raises PropertyChanged when
 * the delay changes. Between compatible instances, CopyFrom and CopyTo move only DelayInSamples;
 * the source and channel references that identify the target stay with each instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Runtime.CompilerServices;
using DataInterfaces;

namespace DataModels
{
    public class CInputDelay : IXmlSerializable, IData, IInputDelay, INotifyPropertyChanged, ICopyable, IDataCloneable
    {
        public byte SourceRef { get; private set; }
        public byte InputChannelRef { get; private set; }
        private float delayInSamples;
        public float DelayInSamples
        {    
            get { return this.delayInSamples; }
            set
            {
                if ( this.delayInSamples != value )
                {
                    SetField( ref this.delayInSamples, value, nameof( DelayInSamples ) );
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged( string propertyName )
        {
            this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
        protected bool SetField<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
        {
            if ( object.Equals( field, value ) ) return false;
            field = value;
            OnPropertyChanged( propertyName );
            return true;
        }
        protected bool SetFieldNoEvent<T>( ref T field, T value )
        {
            if ( object.Equals( field, value ) ) return false;
            field = value;
            return true;
        }

        public XmlElement CreateXmlElement( ref XmlDocument document )
        {
            XmlElement nodeInputDelay = document.CreateElement( "InputDelay" );
            nodeInputDelay.SetAttribute( "SourceRef", this.SourceRef.ToString() );
            nodeInputDelay.SetAttribute( "InputChannelRef", this.InputChannelRef.ToString() );
            // InvariantCulture always writes a period as the decimal mark, for example 12.5 and
            // never 12,5, which matches the parse in the XML constructor on any machine locale.
            nodeInputDelay.SetAttribute( "DelayInSamples", this.DelayInSamples.ToString( CultureInfo.InvariantCulture ) );

            return nodeInputDelay;
        }
        /// <summary>
        /// A null node or one with another name leaves all three values at zero. A missing
        /// attribute, or a value such as 300 that overflows a byte, throws inside the try, and the
        /// catch resets all three to zero, so a partly read state is never kept.
        /// </summary>
        public CInputDelay( XmlNode node )
        {
            if ( node != null && node.Name == "InputDelay" )
            {
                try
                {
                    this.SourceRef = Convert.ToByte( node.Attributes["SourceRef"].Value );
                    this.InputChannelRef = Convert.ToByte( node.Attributes["InputChannelRef"].Value );
                    this.DelayInSamples = Convert.ToSingle( node.Attributes["DelayInSamples"].Value, CultureInfo.InvariantCulture );
                }
                catch
                {
                    this.SourceRef = 0;
                    this.InputChannelRef = 0;
                    this.DelayInSamples = 0;
                }
            }
        }

        /// <summary>
        /// The compatibility check rejects a null source or another type first, so the cast to
        /// CInputDelay below cannot yield null.
        /// </summary>
        public bool CopyFrom( ICopyable source )
        {
            if ( !this.IsCopyCompatible( source, this ) ) return false;

            this.DelayInSamples = ( source as CInputDelay ).DelayInSamples;

            return true;
        }
        /// <summary>
        /// Lets the destination decide compatibility. A null destination throws on this call before
        /// any check, unlike CopyFrom, which returns false for a null source.
        /// </summary>
        public bool CopyTo( ICopyable destination )
        {
            if ( !destination.IsCopyCompatible( this, destination ) ) return false;

            ( destination as CInputDelay ).DelayInSamples = this.DelayInSamples;

            return true;
        }
        /// <summary>
        /// Compatible means both are non-null and have exactly the same runtime type, so an
        /// instance of a subclass is not compatible with a plain CInputDelay.
        /// </summary>
        public bool IsCopyCompatible( ICopyable sourceToCheck, ICopyable destinationToCheck )
        {
            if ( sourceToCheck == null || destinationToCheck == null )
            {
                return false;
            }

            if ( sourceToCheck.GetType() != destinationToCheck.GetType() )
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Clone copies all three values, unlike CopyFrom and CopyTo, which move only the delay.
		/// </summary>
		public IData Clone()
		{
			return new CInputDelay( this.SourceRef, this.InputChannelRef, this.DelayInSamples );
		}

		/// <summary>
		/// Writes the backing field directly, so building an instance never raises PropertyChanged.
		/// </summary>
		public CInputDelay( byte sourceRef, byte inputChannelRef, float delayInSamples )
		{
			this.SourceRef = sourceRef;
			this.InputChannelRef = inputChannelRef;
			this.delayInSamples = delayInSamples;
		}
	}
}
