using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Represents a collection of <see cref="ViewMetadata"/>s. This class may be inherited from and expanded.
	/// </summary>
	public class ViewMetadataCollection : Collection<ViewMetadata>, IXPersistable
	{
		#region Methods

		/// <summary>
		/// Returns an existing instance with this id. Creates and returns a new instance if none exists yet.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public ViewMetadata Open(string id)
		{
			// Compares ids by exact string equality and returns the first match.
			foreach (var autofocus in this)
			{
				if (autofocus.Id == id)
				{
					return autofocus;
				}
			}

			// Adds a new view with this id when none is found, so callers always get an instance.
			var t = new ViewMetadata();
			t.Id = id;
			Add(t);
			return t;
		}

		public ViewMetadata Find(string id)
		{
			foreach (var autofocus in this)
			{
				if (autofocus.Id == id)
				{
					return autofocus;
				}
			}

			return null;
		}

		public ViewMetadataCollection Clone()
		{
			var clone = new ViewMetadataCollection();

			foreach( var item in this )
			{
				clone.Add(item.Clone());
			}

			return clone;
		}

		#endregion

		#region IXPersistable Members

		public void LoadFromXml(IXStorage st)
		{
			// Any existing views are dropped before loading.
			Clear();

			foreach (var s in st.GetElements("View"))
			{
				var autoFocus = new ViewMetadata();
				autoFocus.LoadFromXml(s);
				Add(autoFocus);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			// Removes existing child nodes first, so views deleted from the collection do not stay
			// in the XML.
			st.RemoveNodes();

			foreach (var o in this)
			{
				st.SaveAddElementData("View", o);
			}
		}
		#endregion
	}
}
