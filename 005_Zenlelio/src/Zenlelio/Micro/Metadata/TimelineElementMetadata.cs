/*
 * Holds one timeline event. Time, start, duration and trigger live in the base key-value store,
 * while the Id, optional SubsetBounds and optional event information are fields that the overrides
 * clone, load, save and clear by hand. Bounds and EventInformation are created on first read, so
 * HasEventInformation becomes true as soon as that property is read, even if nothing is set.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Metadata
{
	public class TimelineElementMetadata : MetadataStore
	{
		/// <summary>
		/// New elements start with "1", but LoadFromXmlCore replaces it with an empty string when
		/// the Id attribute is missing.
		/// </summary>
		private string id = "1";

		private SubsetBounds bounds;

		private EventInformationMetadata eventInformation;

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public DateTime Time
		{
			// DateTime.Now is the default passed in, so an element with no stored time reports a
			// different moment on each read.
			get { return GetValue("Time", DateTime.Now); }
			set { SetValue("Time", value); }
		}

		public double Start
		{
			get { return GetValue("Start", Double.NaN); }
			set { SetValue("Start", value); }
		}

		public double Duration
		{
			get { return GetValue("Duration", Double.NaN); }
			set { SetValue("Duration", value); }
		}

		public SubsetBounds Bounds
		{
			get
			{
				if (bounds == null)
				{
					bounds = new SubsetBounds();
				}

				return bounds;
			}
		}

		public string Trigger
		{
			get { return GetValue("Trigger", string.Empty); }
			set { SetValue("Trigger", value); }
		}

		public EventInformationMetadata EventInformation
		{
			get
			{
				if (eventInformation == null)
				{
					eventInformation = new EventInformationMetadata();
				}

				return eventInformation; 
			}
		}

		public bool HasEventInformation
		{
			get { return eventInformation != null; }
		}

		public TimelineElementMetadata Clone()
		{
			var copy = new TimelineElementMetadata();
			AddClonedItems(copy);
			return copy;
		}

		protected override void ClearCore()
		{
			base.ClearCore();
			// Bounds is reset here as well, so it does not survive a Clear.
			bounds = null;
			eventInformation = null;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var copy = store as TimelineElementMetadata;
			if (copy != null)
			{
				if (eventInformation != null)
				{
					// Deep copies keep edits to the clone's event information and bounds from
					// reaching this instance.
					copy.eventInformation = eventInformation.Clone();
				}

				if (bounds != null)
				{
					copy.bounds = bounds.Clone();
				}

				copy.id = id;
			}
		}

		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			var result = true;
			switch (st1.Name)
			{
				case "EventInformation":
					// Loading through the lazy properties creates each object before filling it,
					// so a loaded EventInformation element makes HasEventInformation true.
					st1.LoadElementData(EventInformation);
					break;

				case "Bounds":
					st1.LoadElementData(Bounds);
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
			// The fields, not the lazy properties, are passed, so saving does not create Bounds or
			// EventInformation; the Id attribute is written on every save.
			st.SaveElementDataOrRemoveElement("EventInformation", eventInformation);
			st.SaveElementDataOrRemoveElement("Bounds", bounds);

			st.SetAttributeValue("Id", Id);
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			id = st.GetAttributeValue("Id", string.Empty);
		}
	}
}
