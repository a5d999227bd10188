/*
 * Holds the event markers of a named custom storage item and saves them to XML and loads them
 * back. Both directions are handed to the marker collection, which is created the first time it is
 * needed.
 */
using System;
using System.Linq;
using CyriTix;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// CustomEventMarkersStorage
	/// </summary>
	public class CustomEventMarkersStorage : CustomStorageItem, IXPersistable
	{
		/// <summary>
		/// Starts as null and is created only by the EventMarkers getter, so code in this class
		/// reaches it through that property.
		/// </summary>
		private CustomEventMarkersCollection eventMarkers;

		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomEventMarkersStorage"/> class.
		/// </summary>
		/// <seealso cref="CustomStorageItem(String)"/>
		public CustomEventMarkersStorage()
			: base("CustomEventMarkersStorage")
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomEventMarkersStorage"/> class.
		/// </summary>
		/// <param name="name">Name of this custom storage instance.</param>
		/// <see cref="CustomStorageItem(String)"/>
		public CustomEventMarkersStorage(string name)
			: base(name)
		{ }

		#endregion

		/// <summary>
		/// Gets or sets the EventMarkers.
		/// </summary>
		public CustomEventMarkersCollection EventMarkers
		{
			get
			{
				// Lazy creation means the getter never returns null, and a new instance has an
				// empty collection.
				if (this.eventMarkers == null)
				{
					this.eventMarkers = new CustomEventMarkersCollection();
				}
				return this.eventMarkers;
			}
		}

		#region IXPersistable Members

		/// <summary>
		/// Loads from XML.
		/// </summary>
		/// <param name="st">The st.</param>
		public void LoadFromXml(IXStorage st)
		{
			// Loading goes through the property so the collection exists before it reads the XML.
			// Whether it keeps markers it already holds is up to the collection's own LoadFromXml.
			this.EventMarkers.LoadFromXml(st);
		}

		/// <summary>
		/// Saves to XML.
		/// </summary>
		/// <param name="st">The st.</param>
		public void SaveToXml(IXStorage st)
		{
			this.EventMarkers.SaveToXml(st);
		}

		#endregion
	}
}
