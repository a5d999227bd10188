using System;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Holds arc lightsource metadata.
	/// </summary>
	/// <seealso cref="LightSourceMetadata"/>
	public class LightSourceArcMetadata :
		MetadataStore
	{
		/// <summary>
		/// Gets or sets the type of this <b>Arc</b> lightsource.
		/// </summary>
		/// <value>The type of this <b>Arc</b> light source.</value>
		/// <remarks>Examples: Hg, Xe</remarks>
		public string Type
		{
			// An unset Type reads as an empty string, so callers cannot tell an unset value from
			// an explicitly empty one through this getter.
			get { return this.GetValue( "Type", String.Empty ); }
			set { this.SetValue( "Type", value ); }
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
		public LightSourceArcMetadata Clone()
		{
			// The clone is a fresh instance, so GetSchemaPath and any overrides apply to it
			// exactly as they do to the original.
			LightSourceArcMetadata store = new LightSourceArcMetadata();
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
			// This is the element name written on serialization. Existing stored data depends on
			// it staying unchanged.
			return new string[] { "LightSourceArc" };
		}

		#endregion
	}
}
