using System;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Holds light emitting diode lightsource metadata.
	/// </summary>
	/// <seealso cref="LightSourceMetadata"/>
	public class LightSourceLightEmittingDiodeMetadata :
		MetadataStore
	{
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
		public LightSourceLightEmittingDiodeMetadata Clone()
		{
			// A new empty store of the same type is filled by AddClonedItems, so any per-type
			// state that overrides of AddClonedItems copy also reaches the clone.
			LightSourceLightEmittingDiodeMetadata store =
				new LightSourceLightEmittingDiodeMetadata();
			this.AddClonedItems(store);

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
			// The single entry is the element name used when this store is serialized. Renaming it
			// changes the stored XML and stops existing data from being read back.
			return new string[] { "LightSourceLightEmittingDiode"};
		}

		#endregion
	}
}
