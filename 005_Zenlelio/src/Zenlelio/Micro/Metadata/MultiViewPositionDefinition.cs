using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Represents a collection of <see cref="ViewPositionDefinition"/>s. This class may be inherited from and expanded.
	/// </summary>
	public class MultiViewPositionDefinition : Collection<ViewPositionDefinition>, IXPersistable
	{
		#region Methods

		/// <summary>
		/// Returns an existing instance with this index. Creates and returns a new instance if none exists yet.
		/// </summary>
		/// <param name="indexV"></param>
		/// <returns></returns>
		public ViewPositionDefinition Open(int indexV)
		{
			// Looks for an existing entry with this index first, so Open never adds a second entry
			// for the same index.
			var t = Find(indexV);
			if (t != null)
			{
				return t;
			}

			var t2 = new ViewPositionDefinition(indexV);
			Add(t2);
			return t2;
		}

		public ViewPositionDefinition Find(int indexV)
		{
			foreach (var autofocus in this)
			{
				// The first match wins if there are duplicate indexes, for example after loading.
				if (autofocus.Index == indexV)
				{
					return autofocus;
				}
			}

			return null;
		}

		public MultiViewPositionDefinition Clone()
		{
			var clone = new MultiViewPositionDefinition();

			foreach (var item in this)
			{
				clone.Add(item.Clone());
			}

			return clone;
		}

		#endregion

		#region IXPersistable Members

		public void LoadFromXml(IXStorage st)
		{
			// Existing entries are dropped. Duplicate indexes in the XML are all added, because
			// Open is not used here.
			Clear();

			foreach (var s in st.GetElements("View"))
			{
				var autoFocus = new ViewPositionDefinition();
				autoFocus.LoadFromXml(s);
				Add(autoFocus);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			// Clears old child nodes so the XML holds exactly the current entries.
			st.RemoveNodes();

			foreach (var o in this)
			{
				st.SaveAddElementData("View", o);
			}
		}
		#endregion
	}
}
