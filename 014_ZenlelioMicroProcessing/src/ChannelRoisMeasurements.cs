/*
 * Maps a channel key to its ROI feature measurements. Each channel is persisted as a
 * ChannelRoisMeasurements child element that carries a ChannelKey attribute, and loading merges
 * into existing entries rather than clearing them.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing
{
	public class ChannelRoisMeasurements : Dictionary<int, RoiFeaturesMeasurements>, IXPersistable
	{
		public void LoadFromXml(IXStorage st)
		{
			IXStorage[] elements = st.GetElements("ChannelRoisMeasurements");
			if (elements != null)
			{
				for (int i = 0; i < elements.Length; i++)
				{
					IXStorage xStorage = elements[i];
					// int.MinValue is the default for a missing ChannelKey, and elements that get
					// it are skipped.
					int attributeValue = xStorage.GetAttributeValue("ChannelKey", int.MinValue);
					if (attributeValue != int.MinValue)
					{
						if (!base.ContainsKey(attributeValue))
						{
							base[attributeValue] = new RoiFeaturesMeasurements();
						}
						base[attributeValue].LoadFromXml(xStorage);
					}
				}
			}
		}

		public void SaveToXml(IXStorage st)
		{
			foreach (int channelKey in base.Keys)
			{
				IXStorage xStorage = st.AddElement("ChannelRoisMeasurements");
				xStorage.SetAttributeValue("ChannelKey", channelKey);
				base[channelKey].SaveToXml(xStorage);
			}
		}

		public void SaveAs(string fileName, string rootNode)
		{
			this.SaveToXmlFile(rootNode, fileName);
		}

		public void Open(string fileName)
		{
			this.LoadFromXmlFile(fileName);
		}
	}
}
