/*
 * Holds condenser metadata in list order, finds entries by Id with a linear search where the first
 * match wins, deep-copies each entry on Clone, and persists the list as repeated
 * LightsheetCondenser elements.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Zenlelio.Micro.Metadata
{
	[DebuggerDisplay("Count = {Count}")]
	public class LightsheetCondenserMetadataCollection : Collection<InstrumentLightsheetCondenserMetadata>, IXPersistable
	{
		#region IXPersistable Members

		/// <summary>
		/// Returns the matching entry or appends a new one with this Id, so repeated calls with one
		/// Id give the same object; Find returns null instead of creating.
		/// </summary>
		public InstrumentLightsheetCondenserMetadata Open(string id)
		{
			foreach (var cond in this)
			{
				if (cond.Id == id) 
					return cond;
			}
			var newCond = new InstrumentLightsheetCondenserMetadata();
			newCond.Id = id;
			Add(newCond);
			return newCond;
		}
		public InstrumentLightsheetCondenserMetadata Find(string id)
		{
			foreach (var cond in this)
			{
				if (cond.Id == id)
					return cond;
			}
			return null;
		}

		public LightsheetCondenserMetadataCollection Clone()
		{
			var c = new LightsheetCondenserMetadataCollection();

			foreach (var cond in this)
			{
				c.Add(cond.Clone());
			}

			return c;
		}

		public void LoadFromXml(IXStorage st)
		{
			// Clearing first makes loading replace the list rather than append to it.
			Clear();

			foreach (var st1 in st.GetElements("LightsheetCondenser"))
			{
				var newCond = new InstrumentLightsheetCondenserMetadata();
				newCond.LoadFromXml(st1);
				Add(newCond);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();

			foreach (var cond in this)
			{
				st.SaveAddElementData("LightsheetCondenser", cond);
			}
		}

		#endregion
	}
}
