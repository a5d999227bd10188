/*
 * Holds one named timeline track with its Id and a lazily created collection of timeline elements.
 * The overrides clone the collection, load it from a TimelineElements child, and save it alongside
 * the Name and Id attributes.
 */
using CyriTix;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Metadata
{
	public class TimelineTrackMetadata : MetadataStore
	{
		private string id = "1";

		private TimelineElementMetadataCollection timelineElements;

		private string name;

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public TimelineElementMetadataCollection TimelineElements
		{
			get
			{
				if (timelineElements == null)
				{
					timelineElements = new TimelineElementMetadataCollection();
				}

				return timelineElements; 
			}
		}

		public bool HasTimelineElements
		{
			// An existing but empty collection counts as no elements, which matches AddClonedItems
			// leaving the copy's collection null in that case.
			get { return timelineElements != null && timelineElements.Count > 0; }
		}

		public TimelineTrackMetadata Clone()
		{
			var copy = new TimelineTrackMetadata();
			AddClonedItems(copy);
			return copy;
		}

		protected override void ClearCore()
		{
			base.ClearCore();
			timelineElements = null;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var copy = store as TimelineTrackMetadata;
			if (copy != null)
			{
				if (timelineElements != null && timelineElements.Count > 0)
				{
					copy.timelineElements = timelineElements.Clone();
				}

				copy.name = name;
				copy.id = id;
			}
		}

		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool result = true;

			switch (st1.Name)
			{
				case "TimelineElements":
					// Reading through the property creates the collection before loading into it.
					st1.LoadElementData(TimelineElements);
					break;

				default:
					result = false;
					break;
			}

			return result;
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			st.SaveElementDataOrRemoveElement("TimelineElements", timelineElements);

			// Null and empty names are both left out, and LoadFromXmlCore reads a missing Name
			// back as an empty string.
			if (!string.IsNullOrEmpty(name))
			{
				st.SetAttributeValue("Name", name);
			}

			st.SetAttributeValue("Id", Id);
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			name = st.GetAttributeValue("Name", string.Empty);
			// Like Name, a missing Id attribute loads as an empty string, not the "1" given to new
			// tracks.
			id = st.GetAttributeValue("Id", string.Empty);
		}
	}
}
