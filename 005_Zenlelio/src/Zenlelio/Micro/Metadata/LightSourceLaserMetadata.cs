using System;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Holds laser lightsource metadata.
	/// </summary>
	/// <seealso cref="LightSourceMetadata"/>
	public class LightSourceLaserMetadata :
		MetadataStore
	{
		/// <summary>
		/// Gets or sets the type of this <b>Laser</b> lightsource.
		/// </summary>
		/// <value>The type of this <b>Laser</b> lightsource.</value>
		/// <remarks>Examples: fibre, fibreSpiked, 
		/// medium, mediumWithFilter</remarks>
		public string Type
		{
			get { return this.GetValue( "Type", String.Empty ); }
			set { this.SetValue( "Type", value ); }
		}

		/// <summary>
		/// Gets or sets the laser medium of this <b>Laser</b> lightsource.
		/// </summary>
		/// <value>The medium <see cref="LaserMedium"/> of this 
		/// <b>Laser</b> lightsource.</value>
		/// <remarks>Examples: AlexandriteTunable, ArF, AsGaTunable, Ar, Cr,
		/// CrYAg, CrYAgFq, CS2, CuTunable, CuKBr, Dye, Excimer, F2, HeCd, He, 
		/// HeNe, HgCdTe, HoCrTmYAg, KrF, KrCl, Kr, LiYAfFq, LiYAfTunableFq,
		/// MG, N2, Nd, NdYAG, NdYW, NdYW_DB, NdYAgFq, NdYLf, NdYLfFq, N2O,
		/// PbSaltTunable, PbSe, RubyFq, RubyGsFq, RubyScFq, RubyScGsFq, 
		/// SFrfQ, SFrfT, StRubyGsFq, StRubyScGsFq, SrBr2, TM, TiSaTuneable,
		/// VAPAsTunable, XeFl, XeBr, XeCl, Xe, YCSpiked, YCSpikedTunable</remarks>
		public string LaserMedium
		{
			get { return this.GetValue( "LaserMedium", String.Empty ); }
			set { this.SetValue( "LaserMedium", value ); }
		}

		/// <summary>
		/// Gets or sets the wavelength of this <b>Laser</b> lightsource.
		/// </summary>
		/// <value>The wavelength of this <b>Laser</b> lightsource in <b>nm</b>.</value>
		public double Wavelength
		{
			// An unset wavelength reads as NaN, not 0. Test it with double.IsNaN, because NaN
			// never compares equal to itself.
			get { return this.GetValue( "Wavelength", Double.NaN ); }
			set { this.SetValue( "Wavelength", value ); }
		}

		/// <summary>
		/// Gets or sets the frequency multiplikation of 
		/// this <b>Laser</b> lightsource.
		/// </summary>
		/// <value>The frequency multiplikation
		/// of this <b>Laser</b> lightsource.</value>
		public int FrequencyMultiplication
		{
			// Int32.MinValue is the sentinel for an unset multiplication, so a real value is never
			// expected to equal it.
			get { return this.GetValue( "FrequencyMultiplication", Int32.MinValue ); }
			set { this.SetValue( "FrequencyMultiplication", value ); }
		}

		/// <summary>
		/// Gets or sets a flag determining whether this
		/// <b>Laser</b> lightsource has the ability to
		/// change the wavelength.
		/// </summary>
		/// <value>True if the <b>Laser</b> lightsource
		/// has the ability to change the wavelength,
		/// false otherwise.</value>
		public bool Tuneable
		{
			// An unset flag reads as false, the same as an explicit false. Use HasTuneable to tell
			// the two apart.
			get { return this.GetValue( "Tuneable", false ); }
			set { this.SetValue( "Tuneable", value ); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a TuneAble element.
		/// </summary>
		public bool HasTuneable
		{
			// This checks whether a value is present in the store, not what it is. A stored false
			// still returns true here.
			get
			{
				return HasValue( "Tuneable" );
			}
		}

		/// <summary>
		/// Gets or sets the pulse type of this 
		/// <b>Laser</b> lightsource.
		/// </summary>
		/// <value>The pulse type of this
		/// <b>Laser</b> lightsource.</value>
		/// <remarks>Examples: CW, pulsed,
		/// modelocked</remarks>
		public string Pulse
		{
			get { return this.GetValue( "Pulse", String.Empty ); }
			set { this.SetValue( "Pulse", value ); }
		}

		/// <summary>
		/// Gets or sets a flag determining whether this
		/// <b>Laser</b> lightsource has a Pockels cell or
		/// not.
		/// </summary>
		/// <value>True if the <b>Laser</b> lightsource
		/// has a Pockels cell, false otherwise.</value>
		public bool PockelCell
		{
			get { return this.GetValue( "PockelCell", false ); }
			set { this.SetValue( "PockelCell", value ); }
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a PockelCell element.
		/// </summary>
		public bool HasPockelCell
		{
			get
			{
				// As with HasTuneable, this reports presence, so an explicit false for PockelCell
				// still counts as present.
				return HasValue( "PockelCell" );
			}
		}

		/// <summary>
		/// Gets or sets the repetition rate <see cref="RepetitionRate"/>.
		/// </summary>
		/// <value>The pulse rate of the lightsource <b>Laser</b>
		/// in <b>KHz</b>. Usually this items has a value, as the laser 
		/// is mostly a pulsed source, but its undefined for CW lasers.</value>
		public double RepetitionRate
		{
			// NaN marks an unset rate, which covers CW lasers where a repetition rate has no
			// meaning.
			get { return this.GetValue( "RepetitionRate", Double.NaN ); }
			set { this.SetValue( "RepetitionRate", value ); }
		}

		/// <summary>
		/// Creates a shallow copy of the metadata store.
		/// </summary>
		/// <remarks>
		/// Allocates and returns a new metadata store with a copy of all
		/// the items of the metadata store the method is called on.
		/// Please note that values are not cloned. That means if a store
		/// contains a reference to another store, the reference will stay
		/// the same (not cloned).
		/// </remarks>
		/// <returns>A shallow copy of this metadata store.</returns>
		public LightSourceLaserMetadata Clone()
		{
			// Only the items copied by AddClonedItems reach the clone. The laser keeps all its
			// values in the base store, so there are no fields of its own to copy.
			LightSourceLaserMetadata store = new LightSourceLaserMetadata();
			this.AddClonedItems( store );

			return store;
		}

		#region MetadataStore Members

		///<summary>
		///Returns the path of the metadata store to be used as element names
		///upon serialization.
		///</summary>
		///<returns>Array of element names which represent the nested position
		///of this metadata store.</returns>
		protected override string[] GetSchemaPath()
		{
			return new string[] { "LightSourceLaser" };
		}

		#endregion
	}
}
