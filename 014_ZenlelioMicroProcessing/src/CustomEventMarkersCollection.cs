/*
 * Event markers keyed by their ID and persisted as Marker child elements, each marker writing its
 * own attributes.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Processing
{
	public class CustomEventMarkersCollection : KeyedCollection<string, CustomEventMarker>, IXPersistable
	{
		public void LoadFromXml(IXStorage st)
		{
			// Loaded markers are appended to what the collection already holds; an ID that is
			// already present makes Add throw an ArgumentException.
			IXStorage[] elements = st.GetElements("Marker");
			for (int i = 0; i < elements.Length; i++)
			{
				IXStorage st2 = elements[i];
				CustomEventMarker customEventMarker = new CustomEventMarker();
				customEventMarker.LoadFromXml(st2);
				base.Add(customEventMarker);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			foreach (CustomEventMarker marker in this)
			{
				st.SaveAddElementData("Marker", marker);
			}
		}

		protected override string GetKeyForItem(CustomEventMarker item)
		{
			return item.ID;
		}
	}
}
