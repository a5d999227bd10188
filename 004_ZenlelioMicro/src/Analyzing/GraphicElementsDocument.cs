/*
 * Records which drawing tools are available, grouped by kind, and saves this as a .czgel XML file
 * with one child element per group and one grandchild per tool name. Until a file is loaded or the
 * groups are assigned, the groups are built on first read. That build starts from a fixed default
 * table and merges in the elements currently registered in FeatureSelectionManager.
 */
using Zenlelio.Micro.Document;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{
	public class GraphicElementsDocument : DocumentBase, IXPersistable
	{
		public static readonly string Extension = ".czgel"; // CZge = Zenlelio Micro Analyzing Document - Graphic Elements
		public static readonly string SubFolder = "Available Graphic Elements";


		public GraphicElementsDocument() : base("GraphicElementsDocument") { }


		// Properties

		Dictionary<string, IList<string>> graphicElementsGroups;
		public Dictionary<string, IList<string>> GraphicElementsGroups
		{
			get
			{
				if (this.graphicElementsGroups == null)
				{
					// Initialize with data
					this.graphicElementsGroups = new Dictionary<string, IList<string>>();
					Initialize(this.graphicElementsGroups);

					string key;
					foreach (var item in FeatureSelectionManager.Instance.AvailableGraphicElements)
					{
						// The key is the element's primary feature group as text. A group with no
						// key yet gets a new list, and a name already listed is skipped, so an
						// element from the default table appears only once.
						key = item.FeatureGroup.ToString();
						if (!graphicElementsGroups.ContainsKey(key))
						{
							graphicElementsGroups[key] = new List<string>();
						}

						// Avoid duplicates.
						if (!graphicElementsGroups[key].Contains(item.Name))
						{
							graphicElementsGroups[key].Add(item.Name);
						}
					}
				}

				return this.graphicElementsGroups;
			}
			set { this.graphicElementsGroups = value; }
		}



		// Methods
		public void LoadFromXml(IXStorage st)
		{
			// Loading creates or clears the dictionary, so after a load the getter no longer seeds
			// defaults, and a file with no groups yields an empty set.
			if (this.graphicElementsGroups == null)
			{
				this.graphicElementsGroups = new Dictionary<string, IList<string>>();
			}
			else
			{
				this.graphicElementsGroups.Clear();
			}

			int count = st.GetAttributeValue("GraphicElementsGroups", 0);
			IXStorage[] storageGroups = st.GetElements();

			for (int i = 0; i < storageGroups.Length; i++)
			{
				IXStorage[] storageGeNames = storageGroups[i].GetElements();

				List<string> geNames = new List<string>();

				for (int j = 0; j < storageGeNames.Length; j++)
				{
					// There is no need of the value in the storageGeNames[j][0] because it is always the same as the storage Name.
					string geName = storageGeNames[j].Name;

					geNames.Add(geName);
				}

				// For example, a group element Line with children LineGraphics and CaliperGraphics
				// becomes the entry Line mapped to those two names. A repeated group name
				// overwrites the earlier list.
				this.graphicElementsGroups[storageGroups[i].Name] = geNames;
			}
		}

		public void SaveToXml(IXStorage st)
		{
			// Reading through the property first makes sure the dictionary exists, so the field
			// used in the inner loop is never null there.
			st.SetAttributeValue("GraphicElementsGroups", this.GraphicElementsGroups.Count);

			IXStorage tmpElement;
			string tmpGeName;
			foreach (string key in this.GraphicElementsGroups.Keys)
			{
				tmpElement = st.AddElement(key);

				foreach (var geName in this.graphicElementsGroups[key])
				{
					// avoid (in memory) saveing graphic element not available
					if (FeatureSelectionManager.Instance.AvailableGraphicElements.Contains(geName))
					{
						tmpGeName = FeatureSelectionManager.Instance.AvailableGraphicElements[geName].LocalizedName;
						tmpElement.AddElementValue(geName, tmpGeName);
					}
				}
			}
		}

		protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
		{
			this.LoadFromXmlFile(fileName);
		}

		protected override void SaveCore(string fileName, bool saveCopy)
		{
			this.SaveToXmlFile("GraphicElementsDocument", fileName);
		}

		protected override bool CanSaveAsCore(string fileName)
		{
			// The comparison ignores case: a.CZGEL is accepted and a.xml is refused.
			if (string.Compare(Path.GetExtension(fileName), GraphicElementsDocument.Extension, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return false;
			}

			return true;
		}

		static void Initialize(Dictionary<string, IList<string>> elementsGroup)
		{
			// Assigns the six default groups, overwriting any lists already stored under those
			// keys.
			if (elementsGroup != null)
			{
				elementsGroup["Region2d"] = new List<string>()
				{
					"PolygonGraphics",
					"BezierGraphics",
					"ActivePolygonGraphics",
					"MultiPolygonGraphics",
					"RectangleGraphics",
					"TiltRectangleGraphics",
					"CircleGraphics",
					"InOutCircleGraphics",
					"OutInCircleGraphics",
					"PointsCircleGraphics"
				};

				elementsGroup["Line"] = new List<string>()
				{
					"LengthGraphics",
					"LineGraphics",
					"DistanceGraphics",
					"CaliperGraphics",
					"PolylineGraphics",
					"OpenBezierGraphics",
					"ActivePolylineGraphics"
				};

				elementsGroup["Lines"] = new List<string>()
				{
					"MultiCalipersGraphics",
					"MultiDistanceGraphics"
				};

				elementsGroup["Angle"] = new List<string>()
				{
					"ConnectedAngleGraphics",
					"DisconnectedAngleGraphics"
				};

				elementsGroup["Point"] = new List<string>()
				{
					"MarkerGraphics"
				};

				elementsGroup["Points"] = new List<string>()
				{
					"EventsGraphics",
					"PointsRelativeGraphics"
				};
			}
		}

	}
}
