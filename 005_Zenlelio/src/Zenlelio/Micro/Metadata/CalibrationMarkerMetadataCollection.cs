using System.Collections.ObjectModel;
using System.Text;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Calibration confocal markers.
	/// </summary>
	public class CalibrationMarkerMetadataCollection : Collection<CalibrationMarkerMetadata>, IXPersistable
	{
		/// <summary>
		/// Finds or creates a new marker with id.
		/// </summary>
		/// <param name="id">Marker identifier.</param>
		/// <returns>Marker information.</returns>
		public CalibrationMarkerMetadata Open(string id)
		{
			// Ids are compared exactly; the first match wins.
			foreach (var m in this)
			{
				if (m.Id == id)
					return m;
			}

			// No marker with this id yet, so one is added; Open never returns null.
			var newMarker = new CalibrationMarkerMetadata();
			newMarker.Id = id;
			Add(newMarker);

			return newMarker;
		}

		/// <summary>
		/// Finds a marker with identifier "ID".
		/// </summary>
		/// <param name="id">Marker identifier.</param>
		/// <returns>Null when not found, else the marker.</returns>
		public CalibrationMarkerMetadata Find(string id)
		{
			foreach (var m in this)
			{
				if (m.Id == id)
					return m;
			}
			return null;
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>Clone.</returns>
		public CalibrationMarkerMetadataCollection Clone()
		{
			var clone = new CalibrationMarkerMetadataCollection();
			foreach (var item in this)
			{
				clone.Add(item.Clone());
			}
			return clone;
		}
		#region IXPersistable Members

		/// <summary>
		/// Loads this instance from XML.
		/// </summary>
		/// <param name="st">Storage.</param>
	    public void LoadFromXml(IXStorage st)
		{
			// Loading replaces the current markers rather than merging.
			this.Clear();
			
			foreach (var item in st.GetElements("Marker"))
			{
				var value = new CalibrationMarkerMetadata();
				value.LoadFromXml(item);
				Add(value);
			}
		}

		/// <summary>
		/// Saves this instance to XML.
		/// </summary>
		/// <param name="st">Storage.</param>
		public void SaveToXml(IXStorage st)
		{
			// All child nodes are removed first so deleted markers do not linger in the file.
			st.RemoveNodes();

			foreach (var item in this)
				st.SaveAddElementData("Marker", item);
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			// Example: two markers give "(1, 2, 3), (4, 5, 6)".
			foreach (var item in this)
			{
				if (sb.Length > 0)
					sb.Append(", ");

				sb.Append(item.ToString());
			}
			return sb.ToString();
		}
		#endregion
	}
}
