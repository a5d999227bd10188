using System;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// 	The ChannelSIMSettingsMetadata consolidates the SIM-specific properties of a dimension channel (in the metadata of an
	/// 	image document. These settings hold general SIM acquisition data like the selected grating period, or a reference
	/// 	to the SIM device which was used for this channel (multi/single grating devices)
	/// </summary>
	public class ChannelSIMSettingsMetadata : MetadataStore
	{
		ObjectReference simDeviceRef;
		public ObjectReference SIMDeviceRef
		{
			get
			{
				// Created on first read, so reading this property does not make HasSIMDeviceRef
				// true.
				if (simDeviceRef == null)
				{
					simDeviceRef = new ObjectReference();
				}
				return simDeviceRef;
			}
			set
			{
				simDeviceRef = value;
			}
		}

		public bool HasSIMDeviceRef
		{
			// An empty id counts as no reference, so that reference is neither saved nor resolved.
			get { return simDeviceRef != null && !String.IsNullOrEmpty(simDeviceRef.Id); }
		}

		public double GratingPeriod
		{
			get { return GetValue<double>("GratingPeriod", Double.NaN); }
			set { SetValue("GratingPeriod", value); }
		}

		public double GratingRotation
		{
			get { return GetValue<double>("GratingRotation", Double.NaN); }
			set { SetValue("GratingRotation", value); }
		}

		public double DiffractionEfficiency1
		{
			get { return GetValue<double>("DiffractionEfficiency1", Double.NaN); }
			set { SetValue("DiffractionEfficiency1", value); }
		}

		public double DiffractionEfficiency2
		{
			get { return GetValue<double>("DiffractionEfficiency2", Double.NaN); }
			set { SetValue("DiffractionEfficiency2", value); }
		}

		public double DiffractionEfficiency3
		{
			get { return GetValue<double>("DiffractionEfficiency3", Double.NaN); }
			set { SetValue("DiffractionEfficiency3", value); }
		}

		/// <summary>
		/// Gets a <see cref="InstrumentSIMDeviceMetadata"/> for the reference in <see cref="SIMDeviceRef"/>.
		/// </summary>
		/// <param name="instrumentMetadata"><see cref="InstrumentMetadata"/> containing all instrument related information.</param>
		/// <returns><see cref="InstrumentSIMDeviceMetadata"/> or null, if <see cref="SIMDeviceRef"/> is invalid.</returns>
		public InstrumentSIMDeviceMetadata GetSIMDevice(InstrumentMetadata instrumentMetadata)
		{
			// Null is returned when there is no reference, no instrument metadata, or no SIM
			// devices.
			if(HasSIMDeviceRef && instrumentMetadata != null && instrumentMetadata.HasSIMDevices)
			{
				return instrumentMetadata.SIMDevices.Find(simDeviceRef.Id);
			}

			return null;
		}

		/// <summary>
		/// Creates a clone from the current instance and all child metadata objects.
		/// </summary>
		/// <returns></returns>
		public ChannelSIMSettingsMetadata Clone()
		{
			var clone = new ChannelSIMSettingsMetadata();
			AddClonedItems(clone);

			return clone;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			var dim = store as ChannelSIMSettingsMetadata;
			if(dim != null)
			{
				if(simDeviceRef != null)
				{
					// Cloned so that the copy does not share the reference object with the
					// original.
					dim.simDeviceRef = simDeviceRef.Clone();
				}
			}
		}

		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool known = true;
			switch (st1.Name)
			{
				case "SIMDeviceRef":
					// The getter creates the reference object if needed before the element loads
					// into it.
					st1.LoadElementData(SIMDeviceRef);
					break;
				default:
					known = false;
					break;
			}
			return known;
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// The element is removed when there is no usable reference, so an empty one is not
			// left in the file.
			st.SaveElementDataOrRemoveElement("SIMDeviceRef", simDeviceRef, HasSIMDeviceRef);
		}

		protected override void ClearCore()
		{
			base.ClearCore();
			simDeviceRef = null;
		}

		protected override string[] GetSchemaPath()
		{
			return new string[] { "ChannelSIMSettings" };
		}
	}
}
