/*
 * Holds the tool set of an interactive measurement as a list of graphic element descriptions,
 * tracks which one is current, and saves the list to a .czimp XML file. The current tool is the
 * current item of the WPF default collection view of that list, so it is shared with any control
 * bound to the same collection. SetDefaultMeasureTools seeds one tool from the active feature
 * selection document, and loading replaces the list from the file.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using System.Windows.Data;
using Zenlelio.Micro.Utilities;
using System.Windows;
using Zenlelio.Micro.Resources;



namespace Zenlelio.Micro.Analyzing
{
	/// <summary>
	/// The interactive measurement is not a program More or less it is permanent setting of the measure tool panel.
	/// </summary>
	public class InteractiveMeasureProgram : DocumentBase, IXPersistable
	{
		public static readonly string Extension = ".czimp"; // cziMs = Zenlelio Micro Interactive Measuring program


		public InteractiveMeasureProgram() : base("InteractiveMeasurementSequence") { }

		ObservableCollection<GraphicElementInfo> measureTools;
		public ObservableCollection<GraphicElementInfo> MeasureTools
		{
			get
			{
				if (measureTools == null)
					measureTools = new ObservableCollection<GraphicElementInfo>();

				return measureTools; 
			}

			set
			{
				if(this.measureTools != value)
				{
					// The default view belongs to the collection instance, so a newly assigned
					// list starts with its own view and current position.
					this.measureTools = value;
				}
			}

		}

		public GraphicElementInfo CurrentMeasureTool
		{
			get
			{
				// Reading has a side effect: when nothing is current, the view moves to the first
				// tool. An empty list still gives null.
				CollectionView tmpCollectionView = CollectionViewSource.GetDefaultView(this.MeasureTools) as CollectionView;
				if (tmpCollectionView != null)
				{
					if (tmpCollectionView.CurrentItem == null)
						tmpCollectionView.MoveCurrentToFirst();

					return tmpCollectionView.CurrentItem as GraphicElementInfo;
				}

				return null;
			}
			set
			{
				// Reading the getter here may first select the first tool; the setter then returns
				// early when nothing would change.
				GraphicElementInfo lastCurrentMeasureTool = this.CurrentMeasureTool;
				if (
					// set to null and lastCurrentMeasureTool != null
					(lastCurrentMeasureTool == null && value == null) ||
					// set only when new value !=  lastCurrentMeasureTool
					(lastCurrentMeasureTool != null && lastCurrentMeasureTool == value)
					)
				{
					return;
				}

				CollectionView tmpCollectionView = CollectionViewSource.GetDefaultView(this.MeasureTools) as CollectionView;
				if (tmpCollectionView != null)
				{
					tmpCollectionView.MoveCurrentTo(value);
				}

				this.OnPropertyChanged("CurrentMeasureTool");
			}
		}



		// Methods

		public void SetDefaultMeasureTools()
		{
			this.MeasureTools.Clear();

			if (FeatureSelectionManager.Instance.ActiveFeatureSelectionDocument != null)
			{
				GraphicElementInfoCollection geCollection = FeatureSelectionManager.Instance.ActiveFeatureSelectionDocument.AvailableGraphicElements;
				if (geCollection != null && geCollection.Count > 0)
				{
					// PolygonGraphics is preferred when present, otherwise the first element is
					// used. The clone keeps later edits to this tool, such as its selected
					// features, away from the shared entry in the active document.
					GraphicElementInfo firstGeInfo = geCollection.Contains("PolygonGraphics") ? geCollection["PolygonGraphics"].Clone() as GraphicElementInfo : geCollection[0].Clone() as GraphicElementInfo;

					this.MeasureTools.Add(firstGeInfo);
				}
			}
		}

		public void LoadFromXml(IXStorage st)
		{
			IXStorage measureToolElement = st.GetElement("MeasureTools");
			// A file without a MeasureTools element leaves the current list unchanged.
			if (measureToolElement == null)
				return;

			IXStorage[] storageMeasureTools = measureToolElement.GetElements();
			if (storageMeasureTools != null)
			{
				this.MeasureTools.Clear();

				GraphicElementInfo newInfo;
				foreach (IXStorage item in storageMeasureTools)
				{
					newInfo = new GraphicElementInfo();
					// Each child is loaded through GraphicElementInfo.LoadFromXml. The child's
					// element name, written from the tool name on save, is not read back.
					item.LoadElementData(newInfo);

					this.MeasureTools.Add(newInfo);
				}
			}
		}

		public void SaveToXml(IXStorage st)
		{
			IXStorage measureToolElement = st.AddElement("MeasureTools");

			foreach (GraphicElementInfo item in this.MeasureTools)
			{
				measureToolElement.SaveAddElementData(item.Name, item);
			}
		}

		protected override void SaveCore(string fileName, bool saveCopy)
		{
			this.SaveToXmlFile("InteractiveMeasureProgram", fileName);
		}

		protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
		{
			this.LoadFromXmlFile(fileName);
		}

		protected override bool CanSaveAsCore(string fileName)
		{
			if (string.Compare(Path.GetExtension(fileName), InteractiveMeasureProgram.Extension, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return false;
			}

			return true;
		}
	}
}
