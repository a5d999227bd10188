using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Stores instrument dichroic mirror information.
	/// </summary>
	[DebuggerDisplay( "Name={Name}" )]
	public class InstrumentDichroicMetadata :
		InstrumentMetadataStore
	{
		private string name;

		/// <summary>
		/// The list stays null until it is first needed. HasWavelengths relies on null or empty
		/// meaning "no wavelengths", so that case is not written out on save.
		/// </summary>
		private List<double> wavelengths = null;

		/// <summary>
		/// Gets or sets the name of the dichroic mirror.
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Gets or sets the list of wavelengths of the dichroic mirror.
		/// </summary>
		/// <remarks>Each wavelength is given in nm.</remarks>
		public List<double> Wavelengths
		{
			get
			{
				// The getter creates the list on first access, so reading Wavelengths never
				// returns null, even though HasWavelengths may still be false.
				if (this.wavelengths == null)
				{
					this.wavelengths = new List<double>();
				}
				return this.wavelengths;
			}
			set { this.wavelengths = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Wavelengths element.
		/// </summary>
		public bool HasWavelengths
		{
			// This reads the field and not the property, so checking it never creates the list as
			// a side effect.
			get { return (this.wavelengths != null) && (this.wavelengths.Count > 0); }
		}

		/// <summary>
		/// Build a string of all wavelength values, in a comma separated list
		/// </summary>
		/// <returns>A string containing all the wavelengths values of the dichroic,
		/// values are comma separated</returns>
		public string GetWavelengthsString()
		{
			string wavelengthsString = String.Empty;
			if (this.wavelengths != null)
			{
				for (int i = 0; i < this.wavelengths.Count; i++)
				{
					if (wavelengthsString.Length > 0)
					{
						wavelengthsString += ", ";
					}

					// Values are formatted for display with the current culture. For example,
					// 488.5 may appear as "488,5" in some locales, so this string is not meant to
					// be parsed back.
					wavelengthsString += this.wavelengths[i].ToString( CultureInfo.CurrentCulture );
				}
			}

			return wavelengthsString;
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
		public InstrumentDichroicMetadata Clone()
		{
			InstrumentDichroicMetadata store = new InstrumentDichroicMetadata();
			this.AddClonedItems( store );

			return store;
		}

		/// <summary>
		/// Core implementation to clear the metadata store.
		/// </summary>
		protected override void ClearCore()
		{
			// The list is dropped after the base clear, so a later HasWavelengths returns false
			// until wavelengths are added again.
			base.ClearCore();
			this.wavelengths = null;
		}

		/// <summary>
		/// Adds replicas of all items to the given metadata store.
		/// </summary>
		/// <param name="store">
		/// The metadata store items will be added to.
		/// </param>
		protected override void AddClonedItems( MetadataStore store )
		{
			base.AddClonedItems( store );

			InstrumentDichroicMetadata instrumentDichroic = store as InstrumentDichroicMetadata;
			if (instrumentDichroic  != null)
			{
				if (this.HasWavelengths   )
				{
					// The clone gets its own list with the same values, so changing the clone's
					// wavelengths leaves the original untouched. If there are no wavelengths, the
					// clone keeps its lazily created null.
					instrumentDichroic.wavelengths = new List<double>( this.wavelengths.ToArray().Clone() as Double[] );
				}

				// The name is copied here because it is held in a field rather than in the base
				// store, which base.AddClonedItems copies.
				instrumentDichroic.name = this.name;
			}
		}

		/// <summary>
		/// Core implementation to set all the Instrument Dichroic data from the given storage.
		/// </summary>
		/// <param name="st">Storage to load the Instrument Dichroic data from.</param>
		protected override void LoadFromXmlCore( IXStorage st )
		{
			base.LoadFromXmlCore( st );

			// Old values are emptied before loading, so loading into a store that is already in
			// use replaces its wavelengths rather than appending to them.
			if (this.HasWavelengths)
			{
				this.wavelengths.Clear();
			}

			IXStorage wavelengthsElement = st.GetElement( "Wavelengths" );
			if (wavelengthsElement != null)
			{
				IXStorage[] wavelengthsElements = wavelengthsElement.GetElements( "Wavelength" );
				foreach (IXStorage element in wavelengthsElements)
				{
					// Values are parsed with the invariant culture. A value that cannot be parsed
					// becomes NaN and is still added, which keeps the count and order matching the
					// XML.
					this.Wavelengths.Add( PropertyConverter.GetDoubleFromInvariantString( element.Value, Double.NaN ) );
				}
			}
			// A missing Name attribute gives an empty string, never null.
			this.name = st.GetAttributeValue( "Name", String.Empty );
		}

		/// <summary>
		/// Core implementation to save all the Instrument Dichroic data to the given storage.
		/// </summary>
		/// <param name="st">Storage to save the Instrument Dichroic data to.</param>
		protected override void SaveToXmlCore( IXStorage st )
		{
			base.SaveToXmlCore( st );
			// The old element is removed first so that a store with no wavelengths leaves no stale
			// Wavelengths element behind.
			st.RemoveElement( "Wavelengths" );

			if (this.HasWavelengths)
			{
				IXStorage wavelengthsElement = st.OpenElement( "Wavelengths" );
				foreach (double wavelength in this.wavelengths)
				{
					double value = wavelength;
					wavelengthsElement.AddElementValue( "Wavelength", value );
				}
			}

			// An empty or null name writes no attribute, and loading that back produces an empty
			// string.
			if (!String.IsNullOrEmpty( this.name ))
			{
				st.SetAttributeValue( "Name", this.name );
			}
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
			return new string[] { "InstrumentDichroic" };
		}

		#endregion
	}
}
