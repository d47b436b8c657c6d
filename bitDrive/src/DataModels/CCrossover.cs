/*
 * Holds one output channel's crossover settings: response type, filter family, zero-based
 * high-pass and low-pass orders, cut frequencies and a phase-invert flag. It also holds fixed
 * arrays of biquad sections that carry the coefficients those settings produce. The setters store
 * values and raise PropertyChanged but never recompute the sections; Synthesis reads the settings
 * and the SamplingFrequency value, fills the high-pass and low-pass sections by family, flattens
 * the unused ones and reapplies polarity inversion to the first section. EvaluateFrequencyResponse
 * then multiplies every section's transfer function at the points in WPoints. The rest writes to
 * and reads from XML, copies settings between compatible crossovers and clones them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.ComponentModel;

using System.Numerics;

using bitComposer;
using DataInterfaces;
using DataProcessInterfaces;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace DataModels
{
	/// <summary>
	/// Both section arrays form one cascade: EvaluateFrequencyResponse multiplies high-pass and
	/// low-pass sections together. A flat section (b0 = a0 = 1, rest 0) contributes a factor of
	/// exactly 1, so an unused side of the band leaves the product unchanged.
	/// </summary>
	public class CCrossover : IXmlSerializable, IData, ICrossover, INotifyPropertyChanged, ICopyable, ISynthesizable, IFrequencyResponse, IDataCloneable
	{
		#region Class Variables

		/// <summary>
		/// Synthesis casts Type to this enum. Reserved and any value not listed fall to its default
		/// branch, which flattens both arrays and returns false; IsCopyCompatible lets a Flat
		/// source through whatever its orders are.
		/// </summary>
		public enum CrossoverTypes : byte { Flat = 0x00, HighPass = 0x01, LowPass = 0x02, BandPass = 0x03, Reserved = 0xFF };
		/// <summary>
		/// Name picks the coefficient family in SynthesisHighPass and SynthesisLowPass and the
		/// slope list in GetAvailableSlopeListByName; None gives flat sections for the side being
		/// designed.
		/// </summary>
		public enum CrossoverNames : byte { None = 0x00, Butterworth = 0x01, LinkwitzRiley = 0x02, Bessel = 0x03, Chebyshev = 0x04, QuasiLinearPhase = 0x05 };

		/// <summary>
		/// The device's name for its subwoofer extension, which sets the cut frequencies itself.
		/// This class has no synthesis for it: Synthesis gives flat sections and false.
		/// </summary>
		public const byte NAME_SUBWOOFER_EXTENSION = 0x06;

		/// <summary>
		/// How an edit of one channel's crossover is passed on to linked channels: none, to the
		/// stereo twin, to the surround channels, or both.
		/// </summary>
		public const byte LINK_NONE = 0x00;
		public const byte LINK_STEREO = 0x01;
		public const byte LINK_SURROUND = 0x02;
		public const byte LINK_STEREO_AND_SURROUND = 0x03;

		#endregion

		#region IData

		/// <summary>
		/// MemoryRef and OutputChannelRef are set only by the constructors and written to XML;
		/// CopyFrom and CopyTo leave them alone, so a copy keeps the destination's own references.
		/// </summary>
		public byte MemoryRef { get; private set; }

		public byte OutputChannelRef { get; private set; }

		#endregion

		#region ICrossover

		/// <summary>
		/// The Type values a crossover accepts as a copy destination; IsCopyCompatible reads it,
		/// and the Type setter does not check against it. The copying constructor duplicates it
		/// element by element, and a null input stays null.
		/// </summary>
		public byte[] TypeMaskCollection { get; private set; }

		private byte type;
		/// <summary>
		/// Changing Type, or any setting below it, raises PropertyChanged through SetField but
		/// leaves the sections alone; Synthesis has to run before the coefficients match the new
		/// value.
		/// </summary>
		public byte Type
		{
			get { return type; }
			set { SetField( ref type, value ); }
		}

		/// <summary>
		/// The Name values accepted as a copy destination, checked by IsCopyCompatible the same way
		/// as TypeMaskCollection.
		/// </summary>
		public byte[] NameMaskCollection { get; private set; }

		private byte name;
		public byte Name
		{
			get { return name; }
			set { SetField( ref name, value ); }
		}

		private byte highPassOrder;
		/// <summary>
		/// Zero-based: the filter order used by synthesis is HighPassOrder + 1, so 0 means first
		/// order. The same value indexes the slope list from GetAvailableSlopeListByName, where it
		/// must stay below the list length.
		/// </summary>
		public byte HighPassOrder
		{
			get { return highPassOrder; }
			set { SetField( ref highPassOrder, value ); }
		}

		private float highPassFrequency;
		/// <summary>
		/// Cut frequency in the unit of CDevice.GetSamplingFrequencyHz, since every design divides
		/// it by that rate; quasi-linear-phase synthesis replaces it with the frequency the
		/// generator reports.
		/// </summary>
		public float HighPassFrequency
		{
			get { return highPassFrequency; }
			set { SetField( ref highPassFrequency, value ); }
		}

		private byte lowPassOrder;
		/// <summary>
		/// Zero-based in the same way as HighPassOrder, and checked against the same slope list
		/// using the low-pass section count.
		/// </summary>
		public byte LowPassOrder
		{
			get { return lowPassOrder; }
			set { SetField( ref lowPassOrder, value ); }
		}

		private float lowPassFrequency;
		public float LowPassFrequency
		{
			get { return lowPassFrequency; }
			set { SetField( ref lowPassFrequency, value ); }
		}

		private byte invertPhase;
		public byte InvertPhase
		{
			get { return invertPhase; }
			// An assignment that turns inversion on or off negates the first section's numerator
			// before SetField stores the value. Assigning an equivalent value leaves the
			// coefficient signs alone.
			set { if( ( invertPhase != 0x00 ) != ( value != 0x00 ) ) InvertFilterCoefficients(); SetField( ref invertPhase, value ); }
		}

		/// <summary>
		/// The array references are set only by the constructors, so the section counts stay fixed
		/// for the object's life. Synthesis writes into the existing Biquad objects; the
		/// Butterworth, Linkwitz-Riley, Bessel and Chebyshev designs return false when they need
		/// more sections than an array holds.
		/// </summary>
		public Biquad[] HighPassSections { get; private set; }
		public Biquad[] LowPassSections { get; private set; }
		
		/// <summary>
		/// Lists the slopes a family can reach with biquadSectionsCount sections: one entry per
		/// selectable zero-based order, entry i being 6 times its filter order. Butterworth, Bessel
		/// and Chebyshev fit two orders per section; Linkwitz-Riley uses one section per entry and
		/// steps by 12. With 4 sections that gives 8 entries 6 to 48, or 4 entries 12 to 48. Any
		/// name outside CrossoverNames returns null.
		/// </summary>
		public float[] GetAvailableSlopeListByName( byte name, byte biquadSectionsCount )
		{
			float[] availableSlopeList = null;

			switch( name )
			{
				case (byte)CrossoverNames.None:
					{
						// None has no slopes, so IsCopyCompatible rejects a non-flat source with
						// this name whatever its order.
						availableSlopeList = new float[0];
						break;
					}
				case (byte)CrossoverNames.Butterworth:
				case (byte)CrossoverNames.Bessel:
				case (byte)CrossoverNames.Chebyshev:
					{
						availableSlopeList = new float[biquadSectionsCount * 2];
						for( int i = 0; i < biquadSectionsCount * 2; i++ )
						{
							availableSlopeList[i] = 6 * ( i + 1 );
						}
						break;
					}
				case (byte)CrossoverNames.LinkwitzRiley:
					{
						availableSlopeList = new float[biquadSectionsCount];
						for( int i = 0; i < biquadSectionsCount; i++ )
						{
							availableSlopeList[i] = 6 * ( i + 1 ) * 2;
						}
						break;
					}
				case (byte)CrossoverNames.QuasiLinearPhase:
					{
						// Integer division: 1 or 2 sections give no entries, 3 or 4 give one, 5
						// give two.
						availableSlopeList = new float[( biquadSectionsCount * 2 ) / 5];
						for( int i = 0; i < ( biquadSectionsCount * 2 ) / 5; i++ )
						{
							availableSlopeList[i] = 6 * ( i + 1 );
						}
						break;
					}
			}
			return availableSlopeList;
		}

		/// <summary>
		/// Resets the settings and sections to pass-through. It writes the backing fields directly,
		/// so no PropertyChanged fires and the InvertPhase setter's coefficient negation does not
		/// run. Callers must have non-null section arrays, since both are walked.
		/// </summary>
		public void SetFlat()
		{
			name = (byte)CrossoverNames.None;
			type = (byte)CrossoverTypes.Flat;

			highPassOrder = 0x00;
			highPassFrequency = MainWindow.MIN_FREQUENCY;

			lowPassOrder = 0x00;
			lowPassFrequency = MainWindow.MAX_FREQUENCY;

			invertPhase = 0x00;

			foreach( var section in HighPassSections )
			{
				section.SetFlat();
			}

			foreach( var section in LowPassSections )
			{
				section.SetFlat();
			}
		}

		/// <summary>
		/// Builds a detached copy of every array passed in: mask arrays element by element, with
		/// null kept as null, and each Biquad as a new object with its six coefficients, so later
		/// edits on either side do not reach the other. Settings go to the backing fields, so no
		/// events fire and InvertPhase is stored without negating anything; the given coefficients
		/// are kept as they are. The section arrays must not be null, as their Length is read.
		/// SamplingFrequency is not a parameter and starts at 0.
		/// </summary>
		public CCrossover( byte memoryRef, byte outputChannelRef, byte[] typeMaskCollection, byte type, byte[] nameMaskCollection, byte name, byte highPassOrder, float highPassFrequency, byte lowPassOrder, float lowPassFrequency, byte invertPhase, Biquad[] highPassSections, Biquad[] lowPassSections )
		{
			MemoryRef = memoryRef;
			OutputChannelRef = outputChannelRef;

            if( nameMaskCollection == null )
            {
                NameMaskCollection = null;
            }
            else
            {
                NameMaskCollection = new byte[nameMaskCollection.Length];
                for( int i = 0; i < nameMaskCollection.Length; i++ )
                {
                    NameMaskCollection[i] = nameMaskCollection[i];
                }
            }
            this.name = name;

            if( typeMaskCollection == null )
            {
                TypeMaskCollection = null;
            }
            else
            {
                TypeMaskCollection = new byte[typeMaskCollection.Length];
                for( int i = 0; i < typeMaskCollection.Length; i++ )
                {
                    TypeMaskCollection[i] = typeMaskCollection[i];
                }
            }
            this.type = type;
			this.highPassOrder = highPassOrder;
			this.highPassFrequency = highPassFrequency;
			this.lowPassOrder = lowPassOrder;
			this.lowPassFrequency = lowPassFrequency;
			this.invertPhase = invertPhase;

			HighPassSections = new Biquad[highPassSections.Length];
			for( int i = 0; i < highPassSections.Length; i++ )
			{
				HighPassSections[i] = new Biquad
				{
					B2 = highPassSections[i].B2,
					B1 = highPassSections[i].B1,
					B0 = highPassSections[i].B0,
					A2 = highPassSections[i].A2,
					A1 = highPassSections[i].A1,
					A0 = highPassSections[i].A0
				};
			}

			LowPassSections = new Biquad[lowPassSections.Length];
			for( int i = 0; i < lowPassSections.Length; i++ )
			{
				LowPassSections[i] = new Biquad
				{
					B2 = lowPassSections[i].B2,
					B1 = lowPassSections[i].B1,
					B0 = lowPassSections[i].B0,
					A2 = lowPassSections[i].A2,
					A1 = lowPassSections[i].A1,
					A0 = lowPassSections[i].A0
				};
			}
		}

		/// <summary>
		/// Flips the sign of the whole cascade by negating only the numerator of one section: the
		/// first high-pass section if there is one, otherwise the first low-pass section. Negating
		/// b0, b1 and b2 multiplies that section's response, and so the product, by -1 at every
		/// frequency while the magnitude stays the same. Running it twice restores the original
		/// signs; with both arrays null or empty it does nothing.
		/// </summary>
		private void InvertFilterCoefficients()
		{
			if( ( HighPassSections != null ) && ( HighPassSections.Length > 0 ) )
			{
				HighPassSections[0].B2 *= (float)-1.0;
				HighPassSections[0].B1 *= (float)-1.0;
				HighPassSections[0].B0 *= (float)-1.0;
			}
			else if( ( LowPassSections != null ) && ( LowPassSections.Length > 0 ) )
			{
				LowPassSections[0].B2 *= (float)-1.0;
				LowPassSections[0].B1 *= (float)-1.0;
				LowPassSections[0].B0 *= (float)-1.0;
			}
			return;
		}
		#endregion
		#region ISynthesizable
		/// <summary>
		/// The value handed to CDevice.GetSamplingFrequencyHz by every design helper to get the
		/// rate the cut frequencies are divided by. Setting it raises no event and does not
		/// resynthesize.
		/// </summary>
		byte samplingFrequency;
		public byte SamplingFrequency { get { return samplingFrequency; } set { samplingFrequency = value; } }

		/// <summary>
		/// Recomputes the sections from the current settings and returns whether the requested
		/// design was built. Non-finite frequencies or a non-positive sampling rate flatten both
		/// arrays and return false, as do an unknown Type and any exception thrown on the way. For
		/// a one-sided type the chosen side is designed first, and the other side is flattened only
		/// if that succeeds; a failing first side leaves the other array's earlier coefficients in
		/// place.
		/// </summary>
		public bool Synthesis()
		{
			bool result;
			try
			{
				// The float frequencies widen to double here, which keeps NaN and infinity as they
				// are.
				if( ( Double.IsNaN( LowPassFrequency ) == true ) ||
				    ( Double.IsInfinity( LowPassFrequency ) == true ) ||
				    ( Double.IsNaN( HighPassFrequency ) == true ) ||
				    ( Double.IsInfinity( HighPassFrequency ) == true ) ||
				    ( CDevice.GetSamplingFrequencyHz( samplingFrequency ) <= 0.0f ) )
				{
					SynthesisFlat();
					result = false;
				}
				else
				{
					switch( (CrossoverTypes)Type )
					{
						case CrossoverTypes.Flat:
							{
								result = SynthesisFlat();
								break;
							}
						case CrossoverTypes.HighPass:
							{
								if( SynthesisHighPass() == false )
								{
									result = false;
								}
								else
								{
									result = SynthesisFlatLowPass();
								}
								break;
							}
						case CrossoverTypes.LowPass:
							{
								if( SynthesisLowPass() == false )
								{
									result = false;
								}
								else
								{
									result = SynthesisFlatHighPass();
								}
								break;
							}
						// Band-pass designs the low-pass side first; if that fails the high-pass
						// sections are not touched.
						case CrossoverTypes.BandPass:
							{
								if( SynthesisLowPass() == false )
								{
									result = false;
								}
								else
								{
									result = SynthesisHighPass();
								}
								break;
							}
						default:
							//INFO: Bad crossover type.
							{
								SynthesisFlat();
								result = false;
								break;
							}
					}
				}
			}
			catch
			{
				//INFO: Exception occured.
				SynthesisFlat();
				result = false;
			}

			// Runs on every path, success or failure. After a flat fallback it turns the first
			// section's b0 into -1, which is still unit magnitude.
			if( InvertPhase != 0x00 )
				InvertFilterCoefficients();

			return result;
		}

		/// <summary>
		/// Chooses the high-pass design by Name. None flattens only the high-pass sections; names
		/// outside CrossoverNames return false and leave the high-pass sections as they were.
		/// </summary>
		bool SynthesisHighPass()
		{
			bool result;
			switch( (CrossoverNames)Name )
			{
				case CrossoverNames.None:
					{
						result = SynthesisFlatHighPass();
						break;
					}
				case CrossoverNames.Butterworth:
					{
						result = SynthesisButterworthHighPass();
						break;
					}
				case CrossoverNames.LinkwitzRiley:
					{
						result = SynthesisLinkwitzRileyHighPass();
						break;
					}
				case CrossoverNames.Bessel:
					{
						result = SynthesisBesselHighPass();
						break;
					}
				case CrossoverNames.Chebyshev:
					{
						result = SynthesisChebyshevHighPass();
						break;
					}
				case CrossoverNames.QuasiLinearPhase:
					{
						result = SynthesisQuasiLinearPhaseHighPass();
						break;
					}
				default:
					{
						result = false;
						break;
					}
			}
			return result;
		}

		/// <summary>
		/// Low-pass counterpart of SynthesisHighPass, with the same handling of None and of unknown
		/// names.
		/// </summary>
		bool SynthesisLowPass()
		{
			bool result;
			switch( (CrossoverNames)Name )
			{
				case CrossoverNames.None:
					{
						result = SynthesisFlatLowPass();
						break;
					}
				case CrossoverNames.Butterworth:
					{
						result = SynthesisButterworthLowPass();
						break;
					}
				case CrossoverNames.LinkwitzRiley:
					{
						result = SynthesisLinkwitzRileyLowPass();
						break;
					}
				case CrossoverNames.Bessel:
					{
						result = SynthesisBesselLowPass();
						break;
					}
				case CrossoverNames.Chebyshev:
					{
						result = SynthesisChebyshevLowPass();
						break;
					}
				case CrossoverNames.QuasiLinearPhase:
					{
						result = SynthesisQuasiLinearPhaseLowPass();
						break;
					}
				default:
					{
						result = false;
						break;
					}
			}
			return result;
		}

		/// <summary>
		/// Stops at the first side that fails. Both helpers return true, so both arrays end flat.
		/// </summary>
		bool SynthesisFlat()
		{
			if( SynthesisFlatHighPass() == false )
				return false;
			return SynthesisFlatLowPass();
		}

		/// <summary>
		/// A flat section has b0 = a0 = 1 and every other coefficient 0, giving H(z) = 1: unit gain
		/// and zero phase, so it drops out of the cascade product.
		/// </summary>
		bool SynthesisFlatHighPass()
		{
			for( int i = 0; i < HighPassSections.Length; i++ )
			{
				HighPassSections[i].A2 = HighPassSections[i].A1 = HighPassSections[i].B2 = HighPassSections[i].B1 = 0.0f;
				HighPassSections[i].A0 = HighPassSections[i].B0 = 1.0f;
			}
			return true;
		}

		bool SynthesisFlatLowPass()
		{
			for( int i = 0; i < LowPassSections.Length; i++ )
			{
				LowPassSections[i].A2 = LowPassSections[i].A1 = LowPassSections[i].B2 = LowPassSections[i].B1 = 0.0f;
				LowPassSections[i].A0 = LowPassSections[i].B0 = 1.0f;
			}
			return true;
		}

		/// <summary>
		/// Butterworth order N = HighPassOrder + 1 needs ceil(N / 2) sections; the + 0.5 before
		/// truncation does that rounding. For example, N = 3 gives 2.0, which truncates to 2, and N
		/// = 4 gives 2.5, which also truncates to 2. A design larger than the array returns false
		/// before anything is written. Otherwise sections past the design are flattened first, then
		/// the coefficients are filled in.
		/// </summary>
		bool SynthesisButterworthHighPass()
		{
			int biquadCount = (int)( ( ( HighPassOrder + 1.0 ) / 2.0 ) + 0.5 );
			if( biquadCount > HighPassSections.Length )
				return false;

			for( int i = biquadCount; i < HighPassSections.Length; i++ )
			{
				HighPassSections[i].SetFlat();
			}

			// Cases 0 and 1 are filter orders 1 and 2, each using a single dedicated section.
			switch( HighPassOrder )
			{
				case 0x00:
					{
						var coef = Butterworths_1st_HighPass();
						HighPassSections[0].SetFloatArray( coef );
						break;
					}
				case 0x01:
					{
						var coef = Butterworths_2nd_HighPass();
						HighPassSections[0].SetFloatArray( coef );
						break;
					}
				default:
					{
						uint i;
						// Biquad i gets Q = 1 / (2 sin((i + 0.5)π / N)). For N = 3, i = 0 gives
						// angle π/6 and Q = 1, followed by a first-order section at index 1. For N
						// = 4 the two biquads get Q ≈ 1.307 and Q ≈ 0.541.
						for( i = 0; i < ( HighPassOrder + 1 ) / 2; i++ )
						{
							var coef = Butterworths_Hor_HighPass( (uint)( HighPassOrder + 1 ), i );
							HighPassSections[i].SetFloatArray( coef );
						}
						// After the loop i equals N / 2, the first free section, which the
						// first-order stage of an odd order takes.
						if( ( ( HighPassOrder + 1 ) % 2 ) == 1 )
						{
							var coef = Butterworths_1st_HighPass();
							HighPassSections[i].SetFloatArray( coef );
						}
						break;
					}
			}

			return true;
		}

		/// <summary>
		/// Low-pass mirror of SynthesisButterworthHighPass, with the same section count, bound
		/// check and section layout.
		/// </summary>
		bool SynthesisButterworthLowPass()
		{
			int biquadCount = (int)( ( ( LowPassOrder + 1.0 ) / 2.0 ) + 0.5 );
			if( biquadCount > LowPassSections.Length )
				return false;

			for( int i = biquadCount; i < LowPassSections.Length; i++ )
			{
				LowPassSections[i].SetFlat();
			}

			switch( LowPassOrder )
			{
				case 0x00:
					{
						var coef = Butterworths_1st_LowPass();
						LowPassSections[0].SetFloatArray( coef );
						break;
					}
				case 0x01:
					{
						var coef = Butterworths_2nd_LowPass();
						LowPassSections[0].SetFloatArray( coef );
						break;
					}
				default:
					{
						uint i;
						for( i = 0; i < ( LowPassOrder + 1 ) / 2; i++ )
						{
							var coef = Butterworths_Hor_LowPass( (uint)( LowPassOrder + 1 ), i );
							LowPassSections[i].SetFloatArray( coef );
						}
						if( ( ( LowPassOrder + 1 ) % 2 ) == 1 )
						{
							var coef = Butterworths_1st_LowPass();
							LowPassSections[i].SetFloatArray( coef );
						}
						break;
					}
			}

			return true;
		}

		/// <summary>
		/// First-order bilinear high-pass at HighPassFrequency. Dividing by sn + cs + 1 normalizes
		/// a0 to 1; since sin w / (1 + cos w) = tan(w / 2), this matches the form with K = tan(w0 /
		/// 2). At a quarter of the sampling rate, w0 = π/2 gives b0 = 0.5, b1 = -0.5 and a1 = 0.
		/// alpha and Qtot do not enter the result. The returned order b2, b1, b0, a2, a1, a0 is the
		/// order SetFloatArray receives.
		/// </summary>
		float[] Butterworths_1st_HighPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0;

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = ( sn + cs + 1.0 );
			a1 = ( sn - cs - 1.0 ) / a0;

			b0 = ( ( 1.0 + cs * 1.0 ) / a0 );
			b1 = ( -( 1.0 + cs * 1.0 ) / a0 );
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Low-pass twin: both numerator taps are sn / a0, so at w0 = π/2 b0 = b1 = 0.5 and a1 = 0.
		/// That gives gain 1 at DC and 0 at half the sampling rate.
		/// </summary>
		float[] Butterworths_1st_LowPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0;

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = ( sn + cs + 1.0 );
			a1 = ( sn - cs - 1.0 ) / a0;

			b0 = ( ( sn * 1.0 ) / a0 );
			b1 = ( ( sn * 1.0 ) / a0 );
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Second-order high-pass biquad with fixed Q = 1/√2. alpha = sin w0 / (2Q) sets the
		/// damping, and every coefficient is divided by 1 + alpha so a0 becomes 1. At w0 = π/2:
		/// alpha ≈ 0.707, a1 = 0, a2 ≈ 0.172, b0 = b2 ≈ 0.293 and b1 ≈ -0.586. At z = -1 numerator
		/// and denominator both equal 2(1 + cos w0) / a0, so the gain at half the sampling rate is
		/// exactly 1.
		/// </summary>
		float[] Butterworths_2nd_HighPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0 / Math.Sqrt( 2 );

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 + cs ) / 2 ) / a0;
			b1 = ( -( 1 + cs ) ) / a0;
			b2 = ( ( 1 + cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Low-pass counterpart: the numerator uses 1 - cos w0, so b0 + b1 + b2 equals 1 + a1 + a2
		/// and the gain at DC is exactly 1.
		/// </summary>
		float[] Butterworths_2nd_LowPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0 / Math.Sqrt( 2 );

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 - cs ) / 2 ) / a0;
			b1 = ( 1 - cs ) / a0;
			b2 = ( ( 1 - cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Biquad i of an order-N Butterworth high-pass, where orderindex is N: the same formulas
		/// as the second-order design, with Q taken from the angle (i + 0.5)π / N. Callers pass i
		/// &lt; N / 2, which keeps the angle below π/2 and Q at 0.5 or more.
		/// </summary>
		float[] Butterworths_Hor_HighPass( uint orderindex, uint i )
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			double clippingAngle = ( Math.PI / orderindex ) * ( i + 0.5 );
			Qtot = 1.0 / ( 2.0 * Math.Sin( clippingAngle ) );

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 + cs ) / 2 ) / a0;
			b1 = ( -( 1 + cs ) ) / a0;
			b2 = ( ( 1 + cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Low-pass counterpart of Butterworths_Hor_HighPass, with Q computed the same way.
		/// </summary>
		float[] Butterworths_Hor_LowPass( uint orderindex, uint i )
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			double clippingAngle = ( Math.PI / orderindex ) * ( i + 0.5 );
			Qtot = 1.0 / ( 2.0 * Math.Sin( clippingAngle ) );

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 - cs ) / 2 ) / a0;
			b1 = ( 1 - cs ) / a0;
			b2 = ( ( 1 - cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Linkwitz-Riley of order N = HighPassOrder + 1 is built as two identical order-N
		/// Butterworth cascades, giving total order 2N; biquadCount reduces to N. Order 1 writes
		/// the same first-order section twice, and order 2 writes the same Q = 1/√2 biquad twice.
		/// Higher orders write the N / 2 Butterworth biquads twice and, for odd N, add one section
		/// holding the first-order stage squared. For N = 3, sections 0 and 1 both get Q = 1 and
		/// section 2 gets the squared stage.
		/// </summary>
		bool SynthesisLinkwitzRileyHighPass()
		{
			int biquadCount = (int)( ( ( ( HighPassOrder + 1.0 ) * 2.0 ) / 2.0 ) + 0.5 );

			if( biquadCount > HighPassSections.Length )
				return false;

			for( int i = biquadCount; i < HighPassSections.Length; i++ )
			{
				HighPassSections[i].SetFlat();
			}

			switch( HighPassOrder )
			{
				case 0x00:
					{
						var coef = Butterworths_1st_forLR_HighPass();
						HighPassSections[0].SetFloatArray( coef );
						HighPassSections[1].SetFloatArray( coef );
						break;
					}
				case 0x01:
					{
						var coef = Butterworths_2nd_forLR_HighPass();
						HighPassSections[0].SetFloatArray( coef );
						HighPassSections[1].SetFloatArray( coef );
						break;
					}
				default:
					{
						int k = 0;
						for( int extracount = 0; extracount < 2; extracount++ )
						{
							for( uint i = 0; i < ( HighPassOrder + 1 ) / 2; i++ )
							{
								var coef = Butterworths_Hor_forLR_HighPass( (uint)( HighPassOrder + 1 ), i );
								HighPassSections[k++].SetFloatArray( coef );
							}
						}
						if( ( ( HighPassOrder + 1 ) % 2 ) == 1 )
						{
							var coef = Butterworths_1st_forLR_HighPass();
							// Squares the first-order stage (b0 + b1 z⁻¹)/(1 + a1 z⁻¹) into one
							// biquad: b2 = b1², b1 = 2·b1·b0, b0 = b0², and the same for the a
							// coefficients. The assignment order matters: index 1 is read for
							// index 0 before it is overwritten, and index 2 for index 1, so every
							// product uses the original values.
							coef[0] = coef[1] * coef[1];
							coef[1] = 2 * coef[1] * coef[2];
							coef[2] = coef[2] * coef[2];
							coef[3] = coef[4] * coef[4];
							coef[4] = 2 * coef[4] * coef[5];
							coef[5] = coef[5] * coef[5];
							HighPassSections[k++].SetFloatArray( coef );
						}
						break;
					}
			}

			return true;
		}

		/// <summary>
		/// Low-pass counterpart of SynthesisLinkwitzRileyHighPass, with the same section layout.
		/// </summary>
		bool SynthesisLinkwitzRileyLowPass()
		{
			int biquadCount = (int)( ( ( ( LowPassOrder + 1.0 ) * 2.0 ) / 2.0 ) + 0.5 );

			if( biquadCount > LowPassSections.Length )
				return false;

			for( int i = biquadCount; i < LowPassSections.Length; i++ )
			{
				LowPassSections[i].SetFlat();
			}

			switch( LowPassOrder )
			{
				case 0x00:
					{
						var coef = Butterworths_1st_forLR_LowPass();
						LowPassSections[0].SetFloatArray( coef );
						LowPassSections[1].SetFloatArray( coef );
						break;
					}
				case 0x01:
					{
						var coef = Butterworths_2nd_forLR_LowPass();
						LowPassSections[0].SetFloatArray( coef );
						LowPassSections[1].SetFloatArray( coef );
						break;
					}
				default:
					{
						int k = 0;
						for( int extracount = 0; extracount < 2; extracount++ )
						{
							for( uint i = 0; i < ( LowPassOrder + 1 ) / 2; i++ )
							{
								var coef = Butterworths_Hor_forLR_LowPass( (uint)( LowPassOrder + 1 ), i );
								LowPassSections[k++].SetFloatArray( coef );
							}
						}
						if( ( ( LowPassOrder + 1 ) % 2 ) == 1 )
						{
							var coef = Butterworths_1st_forLR_LowPass();
							coef[0] = coef[1] * coef[1];
							coef[1] = 2 * coef[1] * coef[2];
							coef[2] = coef[2] * coef[2];
							coef[3] = coef[4] * coef[4];
							coef[4] = 2 * coef[4] * coef[5];
							coef[5] = coef[5] * coef[5];
							LowPassSections[k++].SetFloatArray( coef );
						}
						break;
					}
			}

			return true;
		}

		/// <summary>
		/// The forLR helpers give the same coefficients as the plain Butterworth helpers of the
		/// same order and side; the Linkwitz-Riley designs call these.
		/// </summary>
		float[] Butterworths_1st_forLR_HighPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0;

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = ( sn + cs + 1.0 );
			a1 = ( sn - cs - 1.0 ) / a0;

			b0 = ( ( 1.0 + cs * 1.0 ) / a0 );
			b1 = ( -( 1.0 + cs * 1.0 ) / a0 );
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Butterworths_2nd_forLR_HighPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0 / Math.Sqrt( 2 );

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 + cs ) / 2 ) / a0;
			b1 = ( -( 1 + cs ) ) / a0;
			b2 = ( ( 1 + cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Butterworths_Hor_forLR_HighPass( uint orderindex, uint i )
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			double clippingAngle = ( Math.PI / orderindex ) * ( i + 0.5 );
			Qtot = 1.0 / ( 2.0 * Math.Sin( clippingAngle ) );

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 + cs ) / 2 ) / a0;
			b1 = ( -( 1 + cs ) ) / a0;
			b2 = ( ( 1 + cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Butterworths_1st_forLR_LowPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0;

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = ( sn + cs + 1.0 );
			a1 = ( sn - cs - 1.0 ) / a0;

			b0 = ( ( sn * 1.0 ) / a0 );
			b1 = ( ( sn * 1.0 ) / a0 );
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Butterworths_2nd_forLR_LowPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0 / Math.Sqrt( 2 );

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 - cs ) / 2 ) / a0;
			b1 = ( 1 - cs ) / a0;
			b2 = ( ( 1 - cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Butterworths_Hor_forLR_LowPass( uint orderindex, uint i )
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			double clippingAngle = ( Math.PI / orderindex ) * ( i + 0.5 );
			Qtot = 1.0 / ( 2.0 * Math.Sin( clippingAngle ) );

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1 - cs ) / 2 ) / a0;
			b1 = ( 1 - cs ) / a0;
			b2 = ( ( 1 - cs ) / 2 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Bessel uses the Butterworth section count and bound check, but every biquad is the same
		/// second-order stage with Q = 1/√3 ≈ 0.577 at the cut frequency, plus a first-order stage
		/// for odd N. N = 4 therefore gives two identical biquads; the order changes only how many
		/// are stacked.
		/// </summary>
		bool SynthesisBesselHighPass()
		{
			int biquadCount = (int)( ( ( ( HighPassOrder + 1.0 ) ) / 2.0 ) + 0.5 );

			if( biquadCount > HighPassSections.Length )
				return false;

			for( int i = biquadCount; i < HighPassSections.Length; i++ )
			{
				HighPassSections[i].SetFlat();
			}

			// k is declared outside the loop so that afterwards k = N / 2 is the index the
			// first-order stage of an odd order goes to.
			uint k;
			for( k = 0; k < ( HighPassOrder + 1 ) / 2; k++ )
			{
				var coef = Bessels_2nd_HighPass();
				HighPassSections[k].SetFloatArray( coef );
			}

			if( ( ( HighPassOrder + 1 ) % 2 ) == 1 )
			{
				var coef = Bessels_1st_HighPass();
				HighPassSections[k].SetFloatArray( coef );
			}

			return true;
		}

		bool SynthesisBesselLowPass()
		{
			int biquadCount = (int)( ( ( ( LowPassOrder + 1.0 ) ) / 2.0 ) + 0.5 );

			if( biquadCount > LowPassSections.Length )
				return false;

			for( int i = biquadCount; i < LowPassSections.Length; i++ )
			{
				LowPassSections[i].SetFlat();
			}

			uint k;
			for( k = 0; k < ( LowPassOrder + 1 ) / 2; k++ )
			{
				var coef = Bessels_2nd_LowPass();
				LowPassSections[k].SetFloatArray( coef );
			}

			if( ( ( LowPassOrder + 1 ) % 2 ) == 1 )
			{
				var coef = Bessels_1st_LowPass();
				LowPassSections[k].SetFloatArray( coef );
			}

			return true;
		}

		/// <summary>
		/// Same first-order high-pass stage as Butterworths_1st_HighPass.
		/// </summary>
		float[] Bessels_1st_HighPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0;

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = ( sn + cs + 1.0 );
			a1 = ( sn - cs - 1.0 ) / a0;

			b0 = ( ( 1.0 + cs * 1.0 ) / a0 );
			b1 = ( -( 1.0 + cs * 1.0 ) / a0 );
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Bessels_2nd_HighPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0 / Math.Sqrt( 3 );

			w_0 = 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1.0 + cs ) * 1.0 / 2.0 ) / a0;
			b1 = ( -( 1.0 + cs ) * 1.0 ) / a0;
			b2 = ( ( 1.0 + cs ) * 1.0 / 2.0 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Bessels_1st_LowPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0;

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = ( sn + cs + 1.0 );
			a1 = ( sn - cs - 1.0 ) / a0;

			b0 = ( ( sn * 1.0 ) / a0 );
			b1 = ( ( sn * 1.0 ) / a0 );
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		float[] Bessels_2nd_LowPass()
		{
			double w_0, Qtot, sn, cs;
			double a0, a1, a2, b0, b1, b2;
			double alpha;

			b0 = b1 = b2 = a1 = a2 = 0.0;
			a0 = 1.0;

			Qtot = 1.0 / Math.Sqrt( 3 );

			w_0 = 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency );
			sn = Math.Sin( w_0 );
			cs = Math.Cos( w_0 );
			alpha = sn / ( 2.0 * Qtot );

			a0 = 1.0 + alpha;
			a1 = ( -2.0 * cs ) / a0;
			a2 = ( 1.0 - alpha ) / a0;

			b0 = ( ( 1.0 - cs ) * 1.0 / 2.0 ) / a0;
			b1 = ( ( 1.0 - cs ) * 1.0 ) / a0;
			b2 = ( ( 1.0 - cs ) * 1.0 / 2.0 ) / a0;
			a0 = 1.0;

			return new float[] { Convert.ToSingle(b2), Convert.ToSingle(b1), Convert.ToSingle(b0), Convert.ToSingle(a2), Convert.ToSingle(a1), Convert.ToSingle(a0) };
		}

		/// <summary>
		/// Chebyshev high-pass with a fixed ripple of 0.3, turned into A1 = sqrt(10^(0.3/10) - 1) ≈
		/// 0.267. It designs a low-pass prototype and negates its z⁻¹ coefficients
		/// (sumByLowPassParameter = -1). Replacing z by -z mirrors the response about a quarter of
		/// the sampling rate, turning a low-pass into a high-pass. That is why the high-pass
		/// helpers pass tan(w0/2) where the low-pass ones pass 1/tan(w0/2): the prototype is
		/// designed at the mirrored frequency fs/2 - f.
		/// </summary>
		bool SynthesisChebyshevHighPass()
		{
			double chebyshevRipple = 0.3;
			double D = 1.0;
			double A1 = Math.Sqrt( Math.Pow( 10, ( chebyshevRipple / 10 ) ) - 1 );

			int biquadCount = (int)( ( ( ( HighPassOrder + 1.0 ) ) / 2.0 ) + 0.5 );

			if( biquadCount > HighPassSections.Length )
				return false;

			for( int i = biquadCount; i < HighPassSections.Length; i++ )
			{
				HighPassSections[i].SetFlat();
			}

			int filterOrder = HighPassOrder + 1;
			if( filterOrder > 0 )
			{
				double sumByLowPassParameter = -1;
				// v0 = asinh(1/A1) / N, written with a logarithm. With A1 ≈ 0.267 the asinh is
				// about 2.03, so N = 2 gives v0 ≈ 1.01. The poles then sit at -sinh(v0)·sin θ ±
				// j·cosh(v0)·cos θ.
				double v0 = Math.Log( 1.0 / A1 + Math.Sqrt( ( 1.0 / A1 ) * ( 1.0 / A1 ) + 1.0 ) ) / filterOrder;

				// Even N: taking only odd i in (2i + 1)π / (2N) picks one pole from each conjugate
				// pair; for example N = 4 uses 3π/8 and 7π/8, the partners of 5π/8 and π/8. Im
				// enters a section only squared, so it does not matter which member is picked. The
				// result is N / 2 biquads, written from index 0.
				if( ( filterOrder % 2 ) < 1 )
				{
					// H0 = 1/sqrt(1 + A1²) ≈ 0.966 scales only the first section's numerator, once
					// for the whole cascade. Each section has unit gain at DC, so the product's DC
					// gain becomes H0, the bottom of the ripple.
					double H0 = 1.0 / Math.Sqrt( ( 1 + Math.Pow( A1, 2 ) ) );
					int j = 0;
					int i;

					for( i = 1; i <= filterOrder - 1; i = i + 2 )
					{
						double Re = -Math.Sinh( v0 ) * Math.Sin( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						double Im = Math.Cosh( v0 ) * Math.Cos( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						var secondOrderCoef = Chebyshevs_2nd_BT_HighPass( Re, Im );

						if( i <= 1 )
						{
							secondOrderCoef[0] = secondOrderCoef[0] * ( H0 * D );
							secondOrderCoef[1] = secondOrderCoef[1] * ( H0 * D );
							secondOrderCoef[2] = secondOrderCoef[2] * ( H0 * D );
						}

						// Indices 1 and 4 are the z⁻¹ taps of numerator and denominator;
						// multiplying them by sumByLowPassParameter performs the z → -z mirror.
						HighPassSections[j].SetFloatArray( new float[] {
							Convert.ToSingle(secondOrderCoef[0]), Convert.ToSingle(secondOrderCoef[1] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[2]),
							Convert.ToSingle(secondOrderCoef[3]), Convert.ToSingle(secondOrderCoef[4] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[5])
						} );
						j++;
					}
				}
				else
				{
					// Odd N: the real pole at θ = π/2 becomes a first-order section at index 0,
					// scaled by |Re| = sinh(v0) so its DC gain is 1. The remaining (N - 1) / 2
					// pairs take i = 0, 1, … and go to indices 1 onward. For N = 3 that is the
					// first-order section plus one biquad at θ = π/6.
					int j = 0;
					double Re = -Math.Sinh( v0 );
					var firstOrderCoef = Chebyshevs_1st_BT_HighPass( v0 );
					firstOrderCoef[1] = firstOrderCoef[1] * ( D * Math.Abs( Re ) );
					firstOrderCoef[2] = firstOrderCoef[2] * ( D * Math.Abs( Re ) );

					HighPassSections[j].SetFloatArray( new float[] {
						Convert.ToSingle(firstOrderCoef[0]), Convert.ToSingle(firstOrderCoef[1] * sumByLowPassParameter), Convert.ToSingle(firstOrderCoef[2]),
						Convert.ToSingle(firstOrderCoef[3]), Convert.ToSingle(firstOrderCoef[4] * sumByLowPassParameter), Convert.ToSingle(firstOrderCoef[5])
					} );

					for( int i = 0; i <= ( ( ( filterOrder - 1 ) / 2 ) - 1 ); i++ )
					{
						j++;
						Re = -Math.Sinh( v0 ) * Math.Sin( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						double Im = Math.Cosh( v0 ) * Math.Cos( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						var secondOrderCoef = Chebyshevs_2nd_BT_HighPass( Re, Im );

						HighPassSections[j].SetFloatArray( new float[] {
							Convert.ToSingle(secondOrderCoef[0]), Convert.ToSingle(secondOrderCoef[1] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[2]),
							Convert.ToSingle(secondOrderCoef[3]), Convert.ToSingle(secondOrderCoef[4] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[5])
						} );
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Low-pass counterpart of SynthesisChebyshevHighPass: the same prototype with
		/// sumByLowPassParameter = 1, so nothing is mirrored, and K = 1/tan(w0/2) from the low-pass
		/// helpers.
		/// </summary>
		bool SynthesisChebyshevLowPass()
		{
			double chebyshevRipple = 0.3;
			double D = 1.0;
			double A1 = Math.Sqrt( Math.Pow( 10, ( chebyshevRipple / 10 ) ) - 1 );

			int biquadCount = (int)( ( ( ( LowPassOrder + 1.0 ) ) / 2.0 ) + 0.5 );

			if( biquadCount > LowPassSections.Length )
				return false;

			for( int i = biquadCount; i < LowPassSections.Length; i++ )
			{
				LowPassSections[i].SetFlat();
			}

			int filterOrder = LowPassOrder + 1;
			if( filterOrder > 0 )
			{
				double sumByLowPassParameter = 1;
				double v0 = Math.Log( 1.0 / A1 + Math.Sqrt( ( 1.0 / A1 ) * ( 1.0 / A1 ) + 1.0 ) ) / filterOrder;

				if( ( filterOrder % 2 ) < 1 )
				{
					double H0 = 1.0 / Math.Sqrt( ( 1 + Math.Pow( A1, 2 ) ) );
					int j = 0;
					int i;

					for( i = 1; i <= filterOrder - 1; i = i + 2 )
					{
						double Re = -Math.Sinh( v0 ) * Math.Sin( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						double Im = Math.Cosh( v0 ) * Math.Cos( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						var secondOrderCoef = Chebyshevs_2nd_BT_LowPass( Re, Im );

						if( i <= 1 )
						{
							secondOrderCoef[0] = secondOrderCoef[0] * ( H0 * D );
							secondOrderCoef[1] = secondOrderCoef[1] * ( H0 * D );
							secondOrderCoef[2] = secondOrderCoef[2] * ( H0 * D );
						}

						LowPassSections[j].SetFloatArray( new float[] {
							Convert.ToSingle(secondOrderCoef[0]), Convert.ToSingle(secondOrderCoef[1] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[2]),
							Convert.ToSingle(secondOrderCoef[3]), Convert.ToSingle(secondOrderCoef[4] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[5])
						} );
						j++;
					}
				}
				else
				{
					int j = 0;
					double Re = -Math.Sinh( v0 );
					var firstOrderCoef = Chebyshevs_1st_BT_LowPass( v0 );
					firstOrderCoef[1] = firstOrderCoef[1] * ( D * Math.Abs( Re ) );
					firstOrderCoef[2] = firstOrderCoef[2] * ( D * Math.Abs( Re ) );

					LowPassSections[j].SetFloatArray( new float[] {
						Convert.ToSingle(firstOrderCoef[0]), Convert.ToSingle(firstOrderCoef[1] * sumByLowPassParameter), Convert.ToSingle(firstOrderCoef[2]),
						Convert.ToSingle(firstOrderCoef[3]), Convert.ToSingle(firstOrderCoef[4] * sumByLowPassParameter), Convert.ToSingle(firstOrderCoef[5])
					} );

					for( int i = 0; i <= ( ( ( filterOrder - 1 ) / 2 ) - 1 ); i++ )
					{
						j++;
						Re = -Math.Sinh( v0 ) * Math.Sin( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						double Im = Math.Cosh( v0 ) * Math.Cos( ( 2 * i + 1 ) * Math.PI / ( 2 * filterOrder ) );
						var secondOrderCoef = Chebyshevs_2nd_BT_LowPass( Re, Im );

						LowPassSections[j].SetFloatArray( new float[] {
							Convert.ToSingle(secondOrderCoef[0]), Convert.ToSingle(secondOrderCoef[1] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[2]),
							Convert.ToSingle(secondOrderCoef[3]), Convert.ToSingle(secondOrderCoef[4] * sumByLowPassParameter), Convert.ToSingle(secondOrderCoef[5])
						} );
					}
				}
			}

			return true;
		}

		double[] Chebyshevs_1st_BT_HighPass( double v0 )
		{
			// tan(w0/2) is 1/tan of half the mirrored angle π - w0, which puts the prototype at
			// fs/2 - f before the mirror brings it back to f.
			double wn = Math.Tan( ( 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency ) ) / 2.0 );
			return Chebyshevs_1st_BT( v0, wn );
		}

		double[] Chebyshevs_1st_BT_LowPass( double v0 )
		{
			double wn = ( 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency ) );
			double K = 1.0 / Math.Tan( wn / 2.0 );
			return Chebyshevs_1st_BT( v0, K );
		}

		/// <summary>
		/// Bilinear transform of the analog stage 1/(s + sinh v0), with s = K(1 - z⁻¹)/(1 + z⁻¹).
		/// Here b names the denominator and a the numerator. The array comes back as numerator z⁻²,
		/// z⁻¹, z⁰, then denominator z⁻², z⁻¹, z⁰, with the denominator constant normalized to 1.
		/// The caller multiplies the numerator by sinh v0 to get unit DC gain.
		/// </summary>
		double[] Chebyshevs_1st_BT( double v0, double K )
		{
			double b0, b1, b2, a0, a1, a2;
			a1 = a2 = 0;

			double sinhV0 = Math.Sinh( v0 );

			b0 = ( K + sinhV0 );
			b1 = ( sinhV0 - K ) / b0;

			a0 = 1 / b0;
			a1 = 1 / b0;
			b0 = 1.0;
			b2 = 0;
			return new double[] { a2, a1, a0, b2, b1, b0 };
		}

		double[] Chebyshevs_2nd_BT_HighPass( double Re, double Im )
		{
			double wn = Math.Tan( ( 2.0 * Math.PI * HighPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency ) ) / 2.0 );
			return Chebyshevs_2nd_BT( Re, Im, wn );
		}

		double[] Chebyshevs_2nd_BT_LowPass( double Re, double Im )
		{
			double wn = ( 2.0 * Math.PI * LowPassFrequency / CDevice.GetSamplingFrequencyHz( samplingFrequency ) );
			double K = 1.0 / Math.Tan( wn / 2.0 );
			return Chebyshevs_2nd_BT( Re, Im, K );
		}

		/// <summary>
		/// Bilinear transform of the analog stage temp / (s² - 2·Re·s + temp), where temp = Re² +
		/// Im², with the same s mapping. Expanding gives the denominator K² - 2ReK + temp, 2(temp -
		/// K²), K² + 2ReK + temp and the numerator temp·(1, 2, 1), all divided by the first
		/// denominator term. The analog stage has gain 1 at s = 0, so the section has gain 1 at DC.
		/// Names and return order follow Chebyshevs_1st_BT.
		/// </summary>
		double[] Chebyshevs_2nd_BT( double Re, double Im, double K )
		{
			double b0, b1, b2, a0, a1, a2;

			double temp = Math.Pow( Re, 2 ) + Math.Pow( Im, 2 );
			double powK = Math.Pow( K, 2 );

			b0 = powK - 2 * Re * K + temp;
			b1 = ( 2 * ( temp - powK ) ) / b0;
			b2 = ( powK + 2 * Re * K + temp ) / b0;

			a0 = ( temp ) / b0;
			a1 = ( 2 * temp ) / b0;
			a2 = ( temp ) / b0;
			b0 = 1.0;

			return new double[] { a2, a1, a0, b2, b1, b0 };
		}

		/// <summary>
		/// Hands the design to the shared qlpFilter: dir = 1 asks for high-pass and order is the
		/// zero-based value plus 1. A non-zero return means failure and leaves the sections
		/// untouched. Each returned section is six doubles in the order B0, B1, B2, A0, A1, A2,
		/// unlike the b2-first arrays of the other helpers, so they are assigned by name. The
		/// reported frequency replaces HighPassFrequency through its setter, so PropertyChanged
		/// fires during Synthesis.
		/// </summary>
		bool SynthesisQuasiLinearPhaseHighPass()
		{
			double fr = CDevice.GetSamplingFrequencyHz( samplingFrequency );
			double freq = HighPassFrequency;
			int dir = 1;
			int order = HighPassOrder + 1;

			double[] pCoef = null;
			double freq1;
			if( qlpFilter.Generate( fr, freq, dir, order, ref pCoef, out freq1 ) != 0 )
			{
				return false;
			}
			// Integer division: any trailing group shorter than six values is dropped.
			int q = pCoef.Length / 6;
			for( int i = 0; i < q; i++ )
			{
				HighPassSections[i].B0 = (float)pCoef[i * 6 + 0];
				HighPassSections[i].B1 = (float)pCoef[i * 6 + 1];
				HighPassSections[i].B2 = (float)pCoef[i * 6 + 2];
				HighPassSections[i].A0 = (float)pCoef[i * 6 + 3];
				HighPassSections[i].A1 = (float)pCoef[i * 6 + 4];
				HighPassSections[i].A2 = (float)pCoef[i * 6 + 5];
			}
			HighPassFrequency = (float)freq1;
			for( int i = q; i < HighPassSections.Length; i++ )
			{
				HighPassSections[i].SetFlat();
			}
			return true;
		}

		/// <summary>
		/// Low-pass counterpart of SynthesisQuasiLinearPhaseHighPass, with dir = 0; the reported
		/// frequency replaces LowPassFrequency.
		/// </summary>
		bool SynthesisQuasiLinearPhaseLowPass()
		{
			double fr = CDevice.GetSamplingFrequencyHz( samplingFrequency );
			double freq = LowPassFrequency;
			int dir = 0;
			int order = LowPassOrder + 1;

			double[] pCoef = null;
			double freq1;
			if( qlpFilter.Generate( fr, freq, dir, order, ref pCoef, out freq1 ) != 0 )
			{
				return false;
			}
			int q = pCoef.Length / 6;
			for( int i = 0; i < q; i++ )
			{
				LowPassSections[i].B0 = (float)pCoef[i * 6 + 0];
				LowPassSections[i].B1 = (float)pCoef[i * 6 + 1];
				LowPassSections[i].B2 = (float)pCoef[i * 6 + 2];
				LowPassSections[i].A0 = (float)pCoef[i * 6 + 3];
				LowPassSections[i].A1 = (float)pCoef[i * 6 + 4];
				LowPassSections[i].A2 = (float)pCoef[i * 6 + 5];
			}
			LowPassFrequency = (float)freq1;
			for( int i = q; i < LowPassSections.Length; i++ )
			{
				LowPassSections[i].SetFlat();
			}
			return true;
		}
		#endregion
		#region IFrequencyResponse
		/// <summary>
		/// Evaluation points on the same w = 2πf / fs scale the design helpers use, each plugged
		/// into e^(-jw).
		/// </summary>
		public double[] WPoints { get; set; }
		public Complex[] FrequencyResponse { get; set; }

		/// <summary>
		/// Computes H(e^{jw}) at each WPoints entry, starting from 1 and multiplying by every
		/// high-pass and low-pass section's (B0 + B1e^{-jw} + B2e^{-2jw}) / (A0 + A1e^{-jw} +
		/// A2e^{-2jw}). Flat sections contribute 1, and the first-order low-pass at a quarter of
		/// the sampling rate (b0 = b1 = 0.5) gives 1 at w = 0 and 0 at w = π. With WPoints null it
		/// returns false and leaves FrequencyResponse as it was; an empty WPoints gives an empty
		/// result. It reads the sections, so call Synthesis first.
		/// </summary>
		public bool EvaluateFrequencyResponse()
		{
			// complI = -j and complI2 = -2j, so Exp(complI·w) is e^{-jw}, the z⁻¹ term on the unit
			// circle.
			var complI = new Complex( 0.0, -1.0 );
			var complI2 = new Complex( 0.0, -2.0 );

			if( WPoints == null )
				return false;

			var result = new Complex[WPoints.Length];
			for( int indexOfPoint = 0; indexOfPoint < WPoints.Length; indexOfPoint++ )
			{
				result[indexOfPoint] = new Complex( 1.0, 0.0 );

				for( int indexOfHighPass = 0; indexOfHighPass < HighPassSections.Length; indexOfHighPass++ )
				{
					var aktResult = ( HighPassSections[indexOfHighPass].B0 + HighPassSections[indexOfHighPass].B1 * Complex.Exp( complI * WPoints[indexOfPoint] ) + HighPassSections[indexOfHighPass].B2 * Complex.Exp( complI2 * WPoints[indexOfPoint] ) ) /
									( HighPassSections[indexOfHighPass].A0 + HighPassSections[indexOfHighPass].A1 * Complex.Exp( complI * WPoints[indexOfPoint] ) + HighPassSections[indexOfHighPass].A2 * Complex.Exp( complI2 * WPoints[indexOfPoint] ) );

					result[indexOfPoint] = result[indexOfPoint] * aktResult;
				}

				for( int indexOfLowPass = 0; indexOfLowPass < LowPassSections.Length; indexOfLowPass++ )
				{
					var aktResult = ( LowPassSections[indexOfLowPass].B0 + LowPassSections[indexOfLowPass].B1 * Complex.Exp( complI * WPoints[indexOfPoint] ) + LowPassSections[indexOfLowPass].B2 * Complex.Exp( complI2 * WPoints[indexOfPoint] ) ) /
									( LowPassSections[indexOfLowPass].A0 + LowPassSections[indexOfLowPass].A1 * Complex.Exp( complI * WPoints[indexOfPoint] ) + LowPassSections[indexOfLowPass].A2 * Complex.Exp( complI2 * WPoints[indexOfPoint] ) );

					result[indexOfPoint] = result[indexOfPoint] * aktResult;
				}
			}

			// FrequencyResponse is replaced only after every point has been computed.
			FrequencyResponse = result;
			return true;
		}
		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}
		/// <summary>
		/// Stores the value and raises PropertyChanged only when it differs under
		/// EqualityComparer&lt;T&gt;.Default. The compiler fills propertyName with the calling
		/// property's name, so setters pass just the field and the value. Returns whether anything
		/// changed.
		/// </summary>
		protected bool SetField<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
		{
			if( System.Collections.Generic.EqualityComparer<T>.Default.Equals( field, value ) )
				return false;
			field = value;
			OnPropertyChanged( propertyName );
			return true;
		}

		/// <summary>
		/// Same comparison and store as SetField, without any notification.
		/// </summary>
		protected bool SetFieldNoEvent<T>( ref T field, T value )
		{
			if( System.Collections.Generic.EqualityComparer<T>.Default.Equals( field, value ) )
				return false;
			field = value;
			return true;
		}

		#endregion

		#region IXmlSerializable

		/// <summary>
		/// Writes the settings as attributes and each section through its own CreateXmlElement, in
		/// array order, under HighPassSections and LowPassSections children. The XmlNode
		/// constructor reads this layout back. Frequencies use the invariant culture so the decimal
		/// separator does not depend on the machine's locale. Both mask collections must be
		/// non-null to be joined, and SamplingFrequency is not among the attributes.
		/// </summary>
		public XmlElement CreateXmlElement( ref XmlDocument document )
		{
			XmlElement outputNode = document.CreateElement( "Crossover" );

			outputNode.SetAttribute( "MemoryRef", MemoryRef.ToString() );

			outputNode.SetAttribute( "OutputChannelRef", OutputChannelRef.ToString() );

			outputNode.SetAttribute( "TypeMaskCollection", String.Join( ",", TypeMaskCollection.Select( f => f.ToString() ) ) );

			outputNode.SetAttribute( "Type", Type.ToString() );

			outputNode.SetAttribute( "NameMaskCollection", String.Join( ",", NameMaskCollection.Select( f => f.ToString() ) ) );

			outputNode.SetAttribute( "Name", Name.ToString() );

			outputNode.SetAttribute( "HighPassOrder", HighPassOrder.ToString() );

			outputNode.SetAttribute( "HighPassFrequency", HighPassFrequency.ToString( CultureInfo.InvariantCulture ) );

			outputNode.SetAttribute( "LowPassOrder", LowPassOrder.ToString() );

			outputNode.SetAttribute( "LowPassFrequency", LowPassFrequency.ToString( CultureInfo.InvariantCulture ) );

			outputNode.SetAttribute( "InvertPhase", InvertPhase.ToString() );

			XmlElement highPassSectionsNode = document.CreateElement( "HighPassSections" );
			for( int i = 0; i < HighPassSections.Length; i++ )
			{
				highPassSectionsNode.AppendChild( HighPassSections[i].CreateXmlElement( ref document ) );
			}
			outputNode.AppendChild( highPassSectionsNode );

			XmlElement lowPassSectionNode = document.CreateElement( "LowPassSections" );
			for( int i = 0; i < LowPassSections.Length; i++ )
			{
				lowPassSectionNode.AppendChild( LowPassSections[i].CreateXmlElement( ref document ) );
			}
			outputNode.AppendChild( lowPassSectionNode );

			return outputNode;
		}

		/// <summary>
		/// Reads the layout CreateXmlElement writes; a null node or one not named Crossover leaves
		/// everything unset, section arrays included. Settings go through the property setters.
		/// When InvertPhase is read both section arrays are still null, so the setter negates
		/// nothing and the coefficients loaded next are kept exactly as stored. A missing attribute
		/// or element, or an unparsable value, lands in the catch, which resets to flat while
		/// keeping the references parsed so far.
		/// </summary>
		public CCrossover( XmlNode node )
		{
			if( ( node != null ) && ( node.Name == "Crossover" ) )
			{
				try
				{
					MemoryRef = Convert.ToByte( node.Attributes["MemoryRef"].Value );

					OutputChannelRef = Convert.ToByte( node.Attributes["OutputChannelRef"].Value );

					// Empty entries are dropped, so an empty attribute gives an empty array rather
					// than a parse error.
					TypeMaskCollection = node.Attributes["TypeMaskCollection"].Value.Split( new string[] { "," }, StringSplitOptions.RemoveEmptyEntries ).Select( f => Convert.ToByte( f ) ).ToArray();

					Type = Convert.ToByte( node.Attributes["Type"].Value );

					NameMaskCollection = node.Attributes["NameMaskCollection"].Value.Split( new string[] { "," }, StringSplitOptions.RemoveEmptyEntries ).Select( f => Convert.ToByte( f ) ).ToArray();

					Name = Convert.ToByte( node.Attributes["Name"].Value );

					HighPassOrder = Convert.ToByte( node.Attributes["HighPassOrder"].Value );

					HighPassFrequency = Convert.ToSingle( node.Attributes["HighPassFrequency"].Value, CultureInfo.InvariantCulture );

					LowPassOrder = Convert.ToByte( node.Attributes["LowPassOrder"].Value );

					LowPassFrequency = Convert.ToSingle( node.Attributes["LowPassFrequency"].Value, CultureInfo.InvariantCulture );

					InvertPhase = Convert.ToByte( node.Attributes["InvertPhase"].Value );

					var highPassSectionsNode = node.SelectSingleNode( "HighPassSections" );
					// Every child node becomes one Biquad, so the section count comes from the
					// file.
					HighPassSections = new Biquad[highPassSectionsNode.ChildNodes.Count];
					for( int i = 0; i < highPassSectionsNode.ChildNodes.Count; i++ )
					{
						HighPassSections[i] = new Biquad( highPassSectionsNode.ChildNodes[i] );
					}

					var lowPassSectionsNode = node.SelectSingleNode( "LowPassSections" );
					LowPassSections = new Biquad[lowPassSectionsNode.ChildNodes.Count];
					for( int i = 0; i < lowPassSectionsNode.ChildNodes.Count; i++ )
					{
						LowPassSections[i] = new Biquad( lowPassSectionsNode.ChildNodes[i] );
					}
				}
				catch
				{
					// Section arrays the node did not get to are left empty, so SetFlat finds
					// arrays to walk.
					HighPassSections = HighPassSections ?? new Biquad[] { };
					LowPassSections = LowPassSections ?? new Biquad[] { };
					SetFlat();
				}
			}
		}
		#endregion

		#region ICopyable
		/// <summary>
		/// Copies settings and section coefficients from a compatible source, leaving MemoryRef,
		/// OutputChannelRef and both mask collections as they are. The setters run, so
		/// PropertyChanged fires for each changed value. Sections are paired by index up to the
		/// shorter array, and any extra sections on this side keep their coefficients. The check
		/// uses this object's IsCopyCompatible, with this object as destination.
		/// </summary>
		public bool CopyFrom( ICopyable source )
		{
			if( IsCopyCompatible( source, this ) == false )
				return false;

			Type = ( (CCrossover)source ).Type;

			Name = ( (CCrossover)source ).Name;

			HighPassOrder = ( (CCrossover)source ).HighPassOrder;

			HighPassFrequency = ( (CCrossover)source ).HighPassFrequency;

			LowPassOrder = ( (CCrossover)source ).LowPassOrder;

			LowPassFrequency = ( (CCrossover)source ).LowPassFrequency;

			// This goes through the setter and may negate this object's first section. The section
			// copies below then overwrite those coefficients with the source's, which already
			// carry the source's polarity.
			InvertPhase = ( (CCrossover)source ).InvertPhase;

			for( int i = 0; ( i < HighPassSections.Length ) && ( i < ( (CCrossover)source ).HighPassSections.Length ); i++ )
			{
				HighPassSections[i].CopyFrom( ( (CCrossover)source ).HighPassSections[i] );
			}

			for( int i = 0; ( i < LowPassSections.Length ) && ( i < ( (CCrossover)source ).LowPassSections.Length ); i++ )
			{
				LowPassSections[i].CopyFrom( ( (CCrossover)source ).LowPassSections[i] );
			}

			return true;
		}

		/// <summary>
		/// Mirror of CopyFrom that writes into destination. Compatibility is asked of the
		/// destination's own IsCopyCompatible, and each section copies itself into the
		/// destination's section at the same index, up to the shorter array.
		/// </summary>
		public bool CopyTo( ICopyable destination )
		{
			if( destination.IsCopyCompatible( this, destination ) == false )
				return false;

			( (CCrossover)destination ).Type = Type;

			( (CCrossover)destination ).Name = Name;

			( (CCrossover)destination ).HighPassOrder = HighPassOrder;

			( (CCrossover)destination ).HighPassFrequency = HighPassFrequency;

			( (CCrossover)destination ).LowPassOrder = LowPassOrder;

			( (CCrossover)destination ).LowPassFrequency = LowPassFrequency;

			( (CCrossover)destination ).InvertPhase = InvertPhase;

			for( int i = 0; ( i < HighPassSections.Length ) && ( i < ( (CCrossover)destination ).HighPassSections.Length ); i++ )
			{
				HighPassSections[i].CopyTo( ( (CCrossover)destination ).HighPassSections[i] );
			}

			for( int i = 0; ( i < LowPassSections.Length ) && ( i < ( (CCrossover)destination ).LowPassSections.Length ); i++ )
			{
				LowPassSections[i].CopyTo( ( (CCrossover)destination ).LowPassSections[i] );
			}

			return true;
		}

		/// <summary>
		/// Requires both objects non-null and of exactly the same runtime type, the source Type in
		/// the destination's TypeMaskCollection and the source Name in its NameMaskCollection.
		/// Unless the source is Flat, both orders must also fall within the slope list the
		/// destination's section counts allow for the source's name. For example, a destination
		/// with 4 high-pass sections takes Butterworth HighPassOrder 0 to 7, Linkwitz-Riley 0 to 3,
		/// and quasi-linear phase only 0.
		/// </summary>
		public bool IsCopyCompatible( ICopyable sourceToCheck, ICopyable destinationToCheck )
		{
			if( ( sourceToCheck == null ) || ( destinationToCheck == null ) )
				return false;

			if( sourceToCheck.GetType() != destinationToCheck.GetType() )
				return false;

			if( !( ( (CCrossover)destinationToCheck ).TypeMaskCollection.Contains( ( (CCrossover)sourceToCheck ).Type ) ) )
				return false;

			if( !( ( (CCrossover)destinationToCheck ).NameMaskCollection.Contains( ( (CCrossover)sourceToCheck ).Name ) ) )
				return false;

			float[] availableSlopeList;
			byte crossoverName = ( (CCrossover)sourceToCheck ).Name;

			// Section counts are cast to byte, the parameter type of GetAvailableSlopeListByName.
			availableSlopeList = GetAvailableSlopeListByName( crossoverName, (byte)( (CCrossover)destinationToCheck ).HighPassSections.Length );
			if( ( ( (CCrossover)sourceToCheck ).HighPassOrder >= availableSlopeList.Length ) && ( ( (CCrossover)sourceToCheck ).Type != (byte)CrossoverTypes.Flat ) )
				return false;

			availableSlopeList = GetAvailableSlopeListByName( crossoverName, (byte)( (CCrossover)destinationToCheck ).LowPassSections.Length );
			if( ( ( (CCrossover)sourceToCheck ).LowPassOrder >= availableSlopeList.Length ) && ( ( (CCrossover)sourceToCheck ).Type != (byte)CrossoverTypes.Flat ) )
				return false;

			return true;
		}
		#endregion

		/// <summary>
		/// Deep copy through the copying constructor, with new mask arrays and new Biquad objects.
		/// SamplingFrequency, WPoints, FrequencyResponse and event subscribers are not passed, so
		/// the clone starts with SamplingFrequency 0 and no response.
		/// </summary>
		public IData Clone()
		{
			return new CCrossover( MemoryRef, OutputChannelRef, TypeMaskCollection, Type, NameMaskCollection, Name, HighPassOrder, HighPassFrequency, LowPassOrder, LowPassFrequency, InvertPhase, HighPassSections, LowPassSections );
		}

		/// <summary>
		/// One generator shared by every crossover instance; both quasi-linear-phase designs call
		/// it.
		/// </summary>
		static Algorithms.QLPFilter qlpFilter = new Algorithms.QLPFilter();
	}
}
