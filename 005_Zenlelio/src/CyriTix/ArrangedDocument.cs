/*
 * Represents one image document placed at a grid cell (row and column), together with its per-view
 * settings such as zoom, viewport origin, interpolation, subset bounds and display setting, and
 * raises property-change notifications for the bindable fields. Persistence goes through
 * IXStorage. Saving writes nothing while no document is set. Loading reads the cell position, then
 * opens the file named by FullName if it exists; otherwise it keeps that path in FileName and
 * stops before reading any viewer settings. AreViewerSettingsAvailable becomes true only when a
 * load reaches its end.
 */
using System;
using CyriTix.View;
using Zenlelio.Micro.Utilities;
using System.IO;
using System.Windows;
using Zenlelio.Micro;

namespace CyriTix
{
	public class ArrangedDocument : BindableObject, IXPersistable
	{
		#region Private members

		ImageDocument document;
		int row;
		int column;
		bool isActive;
		object viewer;
		PixelPositionInfo pixelPositionInfo;
		/// <summary>
		/// Defaults to true; neither the constructors nor the XML methods change it.
		/// </summary>
		bool isSuperposed = true;
		bool isPixelPositionDataDisplayed;
		double shaderOpacity = 1;
		string fileName;
		/// <summary>
		/// Set only by the final step of LoadFromXml and exposed read-only through
		/// AreViewerSettingsAvailable.
		/// </summary>
		bool areViewerSettingsLoaded;

		#endregion Private Members

		public ArrangedDocument()
		{
		}

		public ArrangedDocument(ImageDocument document, int row, int column)
		{
			this.document = document;
			this.row = row;
			this.column = column;
		}

		/// <summary>
		/// Fields are assigned directly, so constructing an instance raises no PropertyChanged
		/// events.
		/// </summary>
		public ArrangedDocument(ImageDocument document, int row, int column, bool isActive)
		{
			this.document = document;
			this.row = row;
			this.column = column;
			this.isActive = isActive;
		}

		#region Public properties

		public ImageDocument Document
		{
			get { return document; }
			set
			{
				// Notifies only on a real change; the same pattern is used by Row, Column,
				// IsActive, Viewer and the other guarded setters.
				if (document != value)
				{
					document = value;
					OnPropertyChanged("Document");
				}
			}
		}

		public int Row
		{
			get { return row; }
			set
			{
				if (row != value)
				{
					row = value;
					OnPropertyChanged("Row");
				}
			}
		}

		public int Column
		{
			get { return column; }
			set
			{
				if (column != value)
				{
					column = value;
					OnPropertyChanged("Column");
				}
			}
		}

		public bool IsActive
		{
			get { return isActive; }
			set
			{
				if (isActive != value)
				{
					isActive = value;
					OnPropertyChanged("IsActive");
				}
			}
		}

		public double ShaderOpacity
		{
			get { return shaderOpacity; }
			set
			{
				// Unlike the guarded setters, this raises PropertyChanged on every assignment,
				// even when the value is unchanged.
				shaderOpacity = value;
				OnPropertyChanged("ShaderOpacity");
			}
		}

		public PixelPositionInfo PixelPositionInfo
		{
			get { return pixelPositionInfo; }
			set
			{
				pixelPositionInfo = value;
				OnPropertyChanged("PixelPositionInfo");
			}
		}

		public object Viewer
		{
			get { return viewer; }
			set
			{
				if (viewer != value)
				{
					viewer = value;
					OnPropertyChanged("Viewer");
				}
			}
		}

		public bool IsPixelPositionDataDisplayed
		{
			get { return isPixelPositionDataDisplayed; }
			set
			{
				if (isPixelPositionDataDisplayed != value)
				{
					isPixelPositionDataDisplayed = value;
					OnPropertyChanged("IsPixelPositionDataDisplayed");
				}
			}
		}

		public bool IsSuperposed
		{
			get { return isSuperposed; }
			set
			{
				if (isSuperposed != value)
				{
					isSuperposed = value;
					OnPropertyChanged("IsSuperposed");
				}
			}
		}

		public string FileName
		{
			// Filled by LoadFromXml when the stored path is empty or no longer exists, so the
			// missing file can still be identified.
			get { return fileName; }
			set
			{
				if (fileName != value)
				{
					fileName = value;
					OnPropertyChanged("FileName");
				}
			}
		}

		public bool AreViewerSettingsAvailable
		{
			get { return areViewerSettingsLoaded; }
		}

		public DisplaySetting DisplaySetting { get; set; }

		public double Zoom { get; set; }
		public bool IsAutoZoom { get; set; }
		public Point ViewportOrigin { get; set; }
		public bool IsInterpolationEnabled { get; set; }

		public SubsetBounds CurrentBounds { get; set; }

		public bool IsSceneVisualDimension { get; set; }

		#endregion Public Properties

		/// <summary>
		/// Creates a new ArrangedDocument with the same document, viewer,
		/// row and column.
		/// </summary>
		/// <returns>The copy.</returns>
		public ArrangedDocument CreateShallowCopy()
		{
			// Only the document, viewer, row and column are carried over; zoom, viewport, bounds,
			// display setting and IsActive keep their defaults in the copy.
			return new ArrangedDocument()
			{
				Document = this.document,
				Viewer = this.viewer,
				Row = this.row,
				Column = this.column
			};
		}

		#region IXPersistable Members

		/// <summary>
		/// Method to save content to a XML-File.
		/// </summary>
		/// <param name="st">Access to nodes and attributes of xml-file.</param>
		void IXPersistable.SaveToXml(IXStorage st)
		{
			// No document, no save (otherwise we would destroy file references)
			if (document != null)
			{
				// Prefers the path from FileInfo and falls back to the document's FileName when
				// FileInfo is null.
				string fullName = document.FileInfo != null? document.FileInfo.FullName : document.FileName;

				st.SetAttributeValue("FullName", fullName);
				st.SetAttributeValue("Row", PropertyConverter.GetInvariantStringFromInt32(row));
				st.SetAttributeValue("Column", PropertyConverter.GetInvariantStringFromInt32(column));

				// Written only when true; LoadFromXml defaults it to false, so leaving it out
				// still reads back correctly.
				if (IsAutoZoom)
				{
					st.SetAttributeValue("IsAutoZoom", true);
				}
				// A zoom of 0 is not written, and LoadFromXml defaults a missing Zoom to 1, so a
				// saved 0 comes back as 1.
				if (Zoom != 0)
				{
					st.SetAttributeValue("Zoom", PropertyConverter.GetInvariantStringFromDouble(Zoom));
				}

				st.SetAttributeValue("IsInterpolationEnabled", PropertyConverter.GetInvariantStringFromBoolean(this.IsInterpolationEnabled));

				// Skipped when either coordinate is infinite or both are 0. For example, (0,0)
				// writes no element, and loading then leaves ViewportOrigin at its default.
				if (!Double.IsInfinity(ViewportOrigin.X) && !Double.IsInfinity(ViewportOrigin.Y) && !(ViewportOrigin.X == 0 && ViewportOrigin.Y == 0))
				{
					var storage = st.OpenElement("ViewportOrigin");
						storage.SetAttributeValue("X", ViewportOrigin.X);
						storage.SetAttributeValue("Y", ViewportOrigin.Y);
				}

				// Bounds are stored only when GetContainedDimensions(false) returns at least one
				// entry.
				if (CurrentBounds != null && CurrentBounds.GetContainedDimensions(false).Length > 0)
				{
					st.SaveElementData("CurrentBounds", CurrentBounds);
				}
				if (IsSceneVisualDimension)
				{
					st.SetAttributeValue("IsSceneVisualDimension", true);
				}


				if (DisplaySetting != null)
				{
					st.SaveElementData("DisplaySetting", DisplaySetting);
				}
			}
		}

		/// <summary>
		/// Method to load content from a XML-File.
		/// </summary>
		/// <param name="st">Access to nodes and attributes of xml-file.</param>
		void IXPersistable.LoadFromXml(IXStorage st)
		{
			// Row and Column are read before the file check, so an entry whose file is missing
			// still keeps its grid cell.
			Row = st.GetAttributeValue("Row", 0);
			Column = st.GetAttributeValue("Column", 0);

			string fullName = st.GetAttributeValue("FullName", string.Empty);

			// Both an empty name and a path that does not exist take the else branch.
			if (!String.IsNullOrEmpty(fullName) && System.IO.File.Exists(fullName))
			{
				//file can exist in the file system
				Document = new ImageDocument();
				Document.Open(fullName);
			}
			else
			{
				//Document is not loaded. Save the file name as link to ArragnedDocuments. ArrangedDocument tries to open the 'lost' documents.
				FileName = fullName;
				return; // We cannot continue without an open document!
			}


			IsAutoZoom = st.GetAttributeValue("IsAutoZoom",false);
			Zoom = st.GetAttributeValue("Zoom", 1d);
			// Defaults to true when the attribute is absent, although SaveToXml always writes it.
			IsInterpolationEnabled = st.GetAttributeValue("IsInterpolationEnabled", true);

					// A new SubsetBounds always replaces the old one. It is filled from the
					// StartZ/StartT attributes (each defaulting to 1) when either is present, and
					// otherwise from the CurrentBounds element.
					CurrentBounds = new SubsetBounds();

					if (st.HasAttribute("StartZ") || st.HasAttribute("StartT"))
					{
					//File < 7.0.0.3
					CurrentBounds.StartZ = st.GetAttributeValue("StartZ", 1);
					CurrentBounds.StartT = st.GetAttributeValue("StartT", 1);
					}
					else
					{
					st.LoadElementData("CurrentBounds", CurrentBounds);
					}

			IsSceneVisualDimension = st.GetAttributeValue("IsSceneVisualDimension", false);

			// A fresh instance is created before loading, so DisplaySetting is non-null after any
			// load that gets this far.
			DisplaySetting = new DisplaySetting();
			st.LoadElementData("DisplaySetting", DisplaySetting);

			 // ViewportOrigin is assigned only when the element exists, and a missing X or Y reads
			 // as 0.
			 var storage = st.GetElement("ViewportOrigin");
            if (storage != null)
            {
				var x = storage.GetAttributeValue("X", 0d);
				var y = storage.GetAttributeValue("Y", 0d);
                ViewportOrigin = new Point(x, y);
			}

			// IE Viewer setting loaded.
			areViewerSettingsLoaded = true;
		}

		#endregion
	}
}
