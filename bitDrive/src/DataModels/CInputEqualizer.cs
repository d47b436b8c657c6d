/*
 * Models the equalizer on one input channel of one source: an ordered array of BiquadSection
 * filters plus a type, a bypass flag and the list of types this channel accepts. The sampling
 * frequency and frequency grid set here are pushed down to every section. The overall response is
 * the pointwise product of the section responses. Instances round-trip through an InputEqualizer
 * XML element with an InputEqualizerSections child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Xml;
using DataInterfaces;
using DataProcessInterfaces;

namespace DataModels
{
    public class CInputEqualizer : IXmlSerializable, IData, IInputEqualizer, INotifyPropertyChanged, ICopyable, ISynthesizable, IFrequencyResponse, IDataCloneable
    {
        public enum EqualizerTypes : byte
        {
            None = 0x00,
            Parametric = 0x01,
            Graphic = 0x02,
            Reserved = 0xFF
        }

        public enum EqualizerCtrl : byte
        {
            BypassOff = 0x00,
            BypassOn = 0x01,
            Restore = 0xFF
        }

        public byte SourceRef { get; private set; }
        public byte InputChannelRef { get; private set; }
        /// <summary>
        /// The type codes this equalizer accepts as a copy destination; IsCopyCompatible checks a
        /// source's Type against this list.
        /// </summary>
        public byte[] TypeMaskCollection { get; private set; }

        /// <summary>
        /// The setters for Type and Bypass use SetFieldNoEvent, so changes to them never raise
        /// PropertyChanged.
        /// </summary>
        private byte type;
        public byte Type
        {
            get { return this.type; }
            set
            {
                SetFieldNoEvent( ref this.type, value );
            }
        }

        private byte bypass;
        public byte Bypass
        {
            get { return this.bypass; }
            set
            {
                SetFieldNoEvent( ref this.bypass, value );
            }
        }

        public BiquadSection[] Sections { get; private set; }
        private byte samplingFrequency;
        public byte SamplingFrequency
        {
            get { return this.samplingFrequency; }
            // Stores the value and then writes it into every section, so all sections share this
            // rate. Sections must already be set, or the loop throws.
            set
            {
                this.samplingFrequency = value;
                for ( int i = 0; i < this.Sections.Length; i++ )
                {
                    this.Sections[i].SamplingFrequency = this.samplingFrequency;
                }
            }
        }

        /// <summary>
        /// Keeps going after a section fails, so every section is attempted; the result is true
        /// only if all of them succeed.
        /// </summary>
        public bool Synthesis()
        {
            bool result = true;
            for ( int i = 0; i < this.Sections.Length; i++ )
            {
                if ( !this.Sections[i].Synthesis() )
                {
                    result = false;
                }
            }
            return result;
        }

        private double[] wPoints;
        public double[] WPoints
        {
            get { return this.wPoints; }
            // Gives every section the same array reference, so all of them evaluate at the same
            // points and their results can be indexed together below.
            set
            {
                this.wPoints = value;
                for ( int i = 0; i < this.Sections.Length; i++ )
                {
                    this.Sections[i].WPoints = this.wPoints;
                }
            }
        }
        public System.Numerics.Complex[] FrequencyResponse { get; set; }

        /// <summary>
        /// Returns false at the first section that fails, without building the total; otherwise it
        /// combines the section results.
        /// </summary>
        public bool EvaluateFrequencyResponse()
        {
            foreach ( var section in this.Sections )
            {
                if ( !section.EvaluateFrequencyResponse() )
                {
                    return false;
                }
            }
            return this.EvaluateTotalFrequencyResponse();
        }
        public bool EvaluateTotalFrequencyResponse()
        {
            if ( this.wPoints == null )
            {
                return false;
            }

            // Comparing adjacent pairs means that, when this passes, all sections have responses
            // of one common length. With zero or one section the bound is -1 or 0, so the loop
            // does not run.
            for ( int i = 0; i < this.Sections.Length - 1; i++ ) // check
            {
                if ( this.Sections[i].FrequencyResponse == null || this.Sections[i + 1].FrequencyResponse == null )
                {
                    return false;
                }
                if ( this.Sections[i].FrequencyResponse.Length != this.Sections[i + 1].FrequencyResponse.Length )
                {
                    return false;
                }
            }

            // The result is sized by WPoints rather than by the section arrays, so the sections
            // must have been evaluated on the current WPoints. A section response shorter than
            // WPoints throws in the loop below.
            this.FrequencyResponse = new System.Numerics.Complex[ this.wPoints.Length ];
            for ( int j = 0; j < this.wPoints.Length; j++ ) // each point
            {
                // Each point starts at 1+0i and is multiplied by every section's value at that
                // point: two sections with 2 and 0.5 give 1 there, and with no sections every
                // point stays 1.
                this.FrequencyResponse[j] = new Complex( 1.0, 0.0 );

                for ( int i = 0; i < this.Sections.Length; i++ ) // each section
                {
                    // With two or more sections a null response already failed the check above;
                    // with exactly one section, this check skips it and the total stays all ones.
                    if ( this.Sections[i].FrequencyResponse != null )
                    {
                        this.FrequencyResponse[j] *= this.Sections[i].FrequencyResponse[j];
                    }
                }
            }

            return true;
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

        /// <summary>
        /// Copies Type and Bypass, then copies sections pairwise over the shorter array. With 8
        /// source and 10 destination sections, sections 8 and 9 keep their settings. A failed
        /// section makes the result false but does not stop the rest.
        /// </summary>
        public bool CopyFrom( ICopyable source )
        {
            if ( !this.IsCopyCompatible( source, this ) ) return false;

            this.Type = ( source as CInputEqualizer ).Type;
            this.Bypass = ( source as CInputEqualizer ).Bypass;
            bool result = true;
            for ( int i = 0; i < this.Sections.Length && i < ( source as CInputEqualizer ).Sections.Length; i++ )
            {
                if ( !this.Sections[i].CopyFrom( ( source as CInputEqualizer ).Sections[i] ) )
                {
                    result = false;
                }
            }

            return result;
        }
        /// <summary>
        /// Same steps as CopyFrom, driven from the source side; the destination decides
        /// compatibility before anything is written.
        /// </summary>
        public bool CopyTo( ICopyable destination )
        {
            if ( !destination.IsCopyCompatible( this, destination ) ) return false;

            ( destination as CInputEqualizer ).Type = this.Type;
            ( destination as CInputEqualizer ).Bypass = this.Bypass;
            bool result = true;
            for ( int i = 0; i < ( destination as CInputEqualizer ).Sections.Length && i < this.Sections.Length; i++ )
            {
                if ( !this.Sections[i].CopyTo( ( destination as CInputEqualizer ).Sections[i] ) )
                {
                    result = false;
                }
            }

            return result;
        }
        /// <summary>
        /// Beyond matching runtime types, a source whose Type is not Restore (0xFF) must appear in
        /// the destination's TypeMaskCollection. For example, source Type 2 against a destination
        /// that accepts 0 and 1 is rejected, while a Type of 0xFF always passes.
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

            if ( (sourceToCheck as CInputEqualizer).Type != (byte)EqualizerCtrl.Restore )
            {
                if ( !( destinationToCheck as CInputEqualizer ).TypeMaskCollection.Contains( (sourceToCheck as CInputEqualizer).Type ) ) // not compatible
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The constructor copies the type list and rebuilds every section, so the clone shares no
        /// sections with this object. WPoints, FrequencyResponse and the sampling frequency field
        /// are not passed, so they start at their defaults.
        /// </summary>
        public IData Clone()
        {
            return new CInputEqualizer( this.SourceRef, this.InputChannelRef, this.TypeMaskCollection, this.Type, this.Bypass, this.Sections );
        }

        /// <summary>
        /// Writes TypeMaskCollection as comma-separated decimal bytes, so 1 and 2 become 1,2. Each
        /// section adds its own child element under InputEqualizerSections in array order.
        /// </summary>
        public XmlElement CreateXmlElement( ref XmlDocument document )
        {
            XmlElement nodeInputEq = document.CreateElement( "InputEqualizer" );
            nodeInputEq.SetAttribute( "SourceRef", this.SourceRef.ToString() );
            nodeInputEq.SetAttribute( "InputChannelRef", this.InputChannelRef.ToString() );
            nodeInputEq.SetAttribute( "TypeMaskCollection", String.Join( ",", this.TypeMaskCollection.Select( f => f.ToString() ) ) );
            nodeInputEq.SetAttribute( "Type", this.Type.ToString() );
            nodeInputEq.SetAttribute( "Bypass", this.Bypass.ToString() );

            XmlElement nodeInputEqSections = document.CreateElement( "InputEqualizerSections" );
            for ( int eqIndex = 0; eqIndex < this.Sections.Length; eqIndex++ )
            {
                nodeInputEqSections.AppendChild( this.Sections[eqIndex].CreateXmlElement( ref document ) );
            }

            nodeInputEq.AppendChild( nodeInputEqSections );

            return nodeInputEq;
        }
        /// <summary>
        /// Reverses CreateXmlElement. A null or misnamed node leaves the arrays null. Any exception
        /// while reading, such as a missing attribute or a missing InputEqualizerSections child,
        /// discards what was read and sets zeros and empty arrays, so loops over Sections still
        /// run.
        /// </summary>
        public CInputEqualizer( XmlNode node )
        {
            if ( node != null && node.Name == "InputEqualizer" ) // check if this node contains the input equalizer data (right name)
            {
                try
                {
                    this.SourceRef = Convert.ToByte( node.Attributes["SourceRef"].Value );
                    this.InputChannelRef = Convert.ToByte( node.Attributes["InputChannelRef"].Value );
                    // Empty entries are dropped, so an empty attribute gives an empty list and
                    // 1,,2 gives 1 and 2; an entry above 255 throws and sends the whole load to
                    // the catch.
                    this.TypeMaskCollection = node.Attributes["TypeMaskCollection"].Value.Split(new String[]{ "," }, StringSplitOptions.RemoveEmptyEntries).Select( f=>Convert.ToByte( f ) ).ToArray();
                    this.Type = Convert.ToByte( node.Attributes["Type"].Value );
                    this.Bypass = Convert.ToByte( node.Attributes["Bypass"].Value );

                    XmlNode nodeEqSections = node.SelectSingleNode( "InputEqualizerSections" );
                    this.Sections = new BiquadSection[ nodeEqSections.ChildNodes.Count ];
                    for ( int eqIndex = 0; eqIndex < nodeEqSections.ChildNodes.Count; eqIndex++ ) // Loop to load the Sections
                    {
                        this.Sections[eqIndex] = new BiquadSection( nodeEqSections.ChildNodes[eqIndex] );
                    }
                }
                catch
                {
                    this.SourceRef = 0;
                    this.InputChannelRef = 0;
                    this.TypeMaskCollection = new Byte[ 0 ];
                    this.Type = 0;
                    this.Bypass = 0;
                    this.Sections = new BiquadSection[ 0 ];
                }
            }
        }

		/// <summary>
		/// Type and bypass go straight to their fields, so no setter logic runs. The caller's
		/// section array is replaced below by new BiquadSection objects, so this equalizer owns its
		/// sections.
		/// </summary>
		public CInputEqualizer( byte sourceRef, byte inputChannelRef, byte[] typeMaskCollection, byte type, byte bypass, BiquadSection[] sections )
		{
			this.SourceRef = sourceRef;
			this.InputChannelRef = inputChannelRef;
			this.type = type;
			this.bypass = bypass;
			this.Sections = sections;

			if ( typeMaskCollection == null )
			{
				this.TypeMaskCollection = null;
			}
			else
			{
				this.TypeMaskCollection = new Byte[ typeMaskCollection.Length ];
				for ( int i = 0; i < typeMaskCollection.Length; i++ )
				{
					this.TypeMaskCollection[i] = typeMaskCollection[i];
				}
			}

			if ( sections == null )
			{
				this.Sections = null;
			}
			else
			{
				this.Sections = new BiquadSection[ sections.Length ];
				for ( int i = 0; i < sections.Length; i++ )
				{
					// Each section is rebuilt from its key, type list, default and current gain,
					// frequency and Q, and its five coefficients, so later edits to the caller's
					// sections do not reach this copy.
					this.Sections[i] = new BiquadSection( 
						sections[i].Key,
						sections[i].TypeMaskCollection,
						sections[i].Type,
						sections[i].DefaultGain,
						sections[i].DefaultFrequency,
						sections[i].DefaultQ,
						sections[i].Gain,
						sections[i].Frequency,
						sections[i].Q,
						sections[i].B2,
						sections[i].B1,
						sections[i].B0,
						sections[i].A2,
						sections[i].A1,
						sections[i].A0 );
				}
			}
		}
	}
}
