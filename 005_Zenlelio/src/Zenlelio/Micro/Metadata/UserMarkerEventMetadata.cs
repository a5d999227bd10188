/*
 * Holds the type and comment of a user marker event as strings in the base key-value store, with
 * an empty string as their default; Clone copies them through AddClonedItems.
 */
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Metadata
{
	public class UserMarkerEventMetadata : MetadataStore
	{
		#region IXPersistable Members
		
		public string Type
		{
			get { return GetValue("Type", string.Empty); }
			set { SetValue("Type", value); }
		}

		public string Comment
		{
			get { return GetValue("Comment", string.Empty); }
			set { SetValue("Comment", value); }
		}

		public UserMarkerEventMetadata Clone()
		{
			var copy = new UserMarkerEventMetadata();
			AddClonedItems(copy);
			return copy;
		}

		#endregion IXPersistable Members
	}
}
