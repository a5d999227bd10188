/*
 * A named, colored event marker with an ID, a description, and start and end times, persisted as
 * XML attributes. Loading keeps the current value of any field whose attribute is missing, and
 * saving always writes all six attributes, with the times in round-trip format.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	public class CustomEventMarker : IXPersistable
	{
		public string ID
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public DateTime StartTime
		{
			get;
			set;
		}

		public DateTime EndTime
		{
			get;
			set;
		}

		public Color Color
		{
			get;
			set;
		}

		public void LoadFromXml(IXStorage st)
		{
			// Missing ID, Name or Description attributes keep the current property values.
			this.ID = st.GetAttributeValue("ID", this.ID);
			this.Name = st.GetAttributeValue("Name", this.Name);
			this.Description = st.GetAttributeValue("Description", this.Description);
			string attributeValue = st.GetAttributeValue("StartTime", string.Empty);
			// A missing or unparsable time leaves the current value in place, because that value
			// is passed as the fallback.
			this.StartTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(attributeValue, this.StartTime);
			string attributeValue2 = st.GetAttributeValue("EndTime", string.Empty);
			this.EndTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(attributeValue2, this.EndTime);
			// Color is read only when the attribute is present; a value that fails to parse
			// becomes white.
			if (st.HasAttribute("Color"))
			{
				this.Color = PropertyConverter.GetColorFromInvariantString(st.GetAttributeValue("Color", Colors.White.ToString()), Colors.White);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("ID", this.ID);
			st.SetAttributeValue("Name", this.Name);
			st.SetAttributeValue("Description", this.Description);
			st.SetAttributeValue("StartTime", PropertyConverter.GetRoundTripFormatStringFromDateTime(this.StartTime));
			st.SetAttributeValue("EndTime", PropertyConverter.GetRoundTripFormatStringFromDateTime(this.EndTime));
			st.SetAttributeValue("Color", PropertyConverter.GetInvariantStringFromColor(this.Color));
		}
	}
}
