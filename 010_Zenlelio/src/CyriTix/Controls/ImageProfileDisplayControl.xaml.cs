/*
 * Binds a profile view model to a split screen, with a chart of the profile values and the image
 * with its graphic overlay on top, and two tables below: profile data on the left and chart
 * measurements on the right. The view model drives the screen by raising PropertyChanged with
 * command-like names, which Profile_ViewModel_PropertyChanged turns into table updates, overlay
 * changes or a save. Changes to the overlay's selection are turned into the selected profile
 * graphic by CreateShapeOverlayCoordinates. The image pane's Image2dViewModel overlay is shared
 * with the view model, so both see the same annotation graphics. Those graphics also appear
 * outside this view, so each visibility change swaps two saved sets of graphic states: the outside
 * state in lastElementsState and this view's state in currentElementsState.
 */
namespace CyriTix.Controls
{
	using Zenlelio.Micro;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.IO;
	using System.IO.Packaging;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Xps;
	using System.Windows.Xps.Packaging;
	using HelixToolkit.Wpf;
	using Microsoft.Win32;

	using Zenlelio.Micro.Application;
	using Zenlelio.Micro.CoreControls;
	using Zenlelio.Micro.Data;
	using Zenlelio.Micro.Data.Controls;
	using Zenlelio.Micro.Data.Views;
	using Zenlelio.Micro.Document;
	using Zenlelio.Micro.Graphics;
	using CyriTix.View;
	using CyriTix.ViewModels;
	using Zenlelio.Micro.Interfaces;
	using Zenlelio.Micro.Processing;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Utilities;
	using Zenlelio.Micro.ViewModels;

	/// <summary>
	/// Interaction logic for ImageProfileDisplayControl.xaml
	/// </summary>
	[ViewControl("Image2DProfileViewModel", typeof(Image2DProfileViewModel))]
	public partial class ImageProfileDisplayControl : ViewControl
	{
		/// <summary>
		/// The pixel info
		/// </summary>
		private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();

		/// <summary>
		/// statusBarPixelPositionX
		/// </summary>
		private IDataSource statusBarPixelPositionX;

		/// <summary>
		/// statusBarPixelPositionY
		/// </summary>
		private IDataSource statusBarPixelPositionY;

		/// <summary>
		/// statusBarPixelValue
		/// </summary>
		private IDataSource statusBarPixelValue;

		/// <summary>
		/// Flag to record element state once after loading view control
		/// </summary>
		private bool lastStateRecorded = false;

		/// <summary>
		/// Flag to record element state once after deactivate viewer
		/// </summary>
		private bool currentStateRecorded = false;

		/// <summary>
		/// Dictionary which stores the last profile element state
		/// </summary>
		private Dictionary<GraphicElement, GraphicElementState> lastElementsState = new Dictionary<GraphicElement, GraphicElementState>();

		/// <summary>
		/// Dictionary which stores the current profile element state
		/// </summary>
		private Dictionary<GraphicElement, GraphicElementState> currentElementsState = new Dictionary<GraphicElement, GraphicElementState>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageProfileDisplayControl"/> class.
		/// </summary>
		public ImageProfileDisplayControl()
			: base(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageProfileDisplayControl"/> class.
		/// </summary>
		/// <param name="viewer">The viewer.</param>
		public ImageProfileDisplayControl(Image2DProfileViewModel viewer)
			: base(viewer)
		{
			// InitializeComponent must run first, because the named parts used below are created
			// by it.
			this.InitializeComponent();

			// Both tables start without bounding boxes, and the Loaded handlers set this again
			// once the grids are loaded.
			this.dataGridLeft.dataGrid.EnableBoundingBoxes = false;
			this.dataGridRight.dataGrid.EnableBoundingBoxes = false;

			// The status bar sources are looked up only when an application context exists. The as
			// casts leave a field null when an entry is missing or has another type, and
			// ImagePane_MouseMove checks each one for null.
			if (ApplicationContext.Current != null)
			{
				this.statusBarPixelPositionX = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as IDataSource;
				this.statusBarPixelPositionY = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as IDataSource;
				this.statusBarPixelValue = ObjectNamespaceDictionary.Instance["StatusBar.PixelValue"] as IDataSource;
			}
		}

		/// <summary>
		/// Gets the pixel position info.
		/// </summary>
		/// <value>The pixel position info.</value>
		public PixelPositionInfo PixelPositionInfo
		{
			get
			{
				return this.pixelPositionInfo;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is gray value image.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is gray value image; otherwise, <c>false</c>.
		/// </value>
		public bool IsSingleChannelGrayValue
		{
			get
			{
				// Returns true only for an ImageDocument with exactly one channel and a pixel type
				// that is not a color type; any other data, or none, gives false. For example, a
				// three-channel image fails the SizeC test alone.
				if (this.InternalViewer.Data != null)
				{
					ImageDocument doc = this.InternalViewer.Data as ImageDocument;
					if (doc != null)
					{
						if (doc.Bounds.SizeC != 1 || PixelHelper.GetIsColor(doc.PixelType))
						{
							return false;
						}
						else
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the viewer as Image2DProfileViewModel.
		/// </summary>
		/// <value>The viewer as Image2DProfileViewModel.</value>
		private Image2DProfileViewModel InternalViewer
		{
			get
			{
				return this.Viewer as Image2DProfileViewModel;
			}
		}

		/// <summary>
		/// Called when the viewer changed.
		/// </summary>
		/// <param name="oldViewer">The old viewer.</param>
		/// <param name="newViewer">The new viewer.</param>
		protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
		{
			base.OnViewerChanged(oldViewer, newViewer);

			if (newViewer != null)
			{
				// The image pane shows the same viewer, and its Image2dViewModel overlay is handed
				// to both the pane and the profile view model, so the graphics drawn on the image
				// are the ones the profile is taken from.
				this.imagePane.Source = newViewer;
				this.imagePane.Overlay = (this.imagePane.Viewer as Image2dViewModel).Overlay;
				this.InternalViewer.Overlay = (this.imagePane.Viewer as Image2dViewModel).Overlay;

				newViewer.Activate();

				if (oldViewer != null)
				{
					// Moving the handler from the old viewer to the new one leaves only one viewer
					// feeding this control.
					oldViewer.PropertyChanged -= Profile_ViewModel_PropertyChanged;
				}

				newViewer.PropertyChanged += Profile_ViewModel_PropertyChanged;

			    // This returns at once until RecordLastState has run, so on a first viewer change
			    // no graphic is altered.
			    this.ChangeShapesVisibility();

				// Removing before adding keeps a single subscription even when Loaded has already
				// subscribed or this runs again.
				this.InternalViewer.Overlay.PropertyChanged -= LayerViewModel_PropertyChanged;
				this.InternalViewer.Overlay.PropertyChanged += LayerViewModel_PropertyChanged;

				this.InternalViewer.BuildImageProfileChart();
			}
		}

		/// <summary>
		/// Called when preview mouse down.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
		private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// A click decides which part of the screen gets the commands; see RegisterCommands.
			this.RegisterCommands(e);
		}

		/// <summary>
		/// Called when lost focus.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			// Losing focus drops every registration, so no part keeps handling commands after the
			// control is left.
			this.UnregisterCommands();
		}

		/// <summary>
		/// Registers the commands.
		/// </summary>
		/// <param name="mouseEventArgs">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		private void RegisterCommands(MouseEventArgs mouseEventArgs)
		{
			if (this.InternalViewer == null)
			{
				return;
			}
			else
			{
				// Everything is unregistered first, so after a click at most one part has commands
				// registered.
				this.UnregisterCommands();

				// Hit tests run in the order image pane, right table, left table, each using the
				// mouse position relative to that part. A click anywhere else leaves nothing
				// registered.
				if (this.imagePane.InputHitTest(mouseEventArgs.GetPosition(this.imagePane)) != null)
				{
					(this.imagePane.Overlay as LayersViewModel).RegisterEventsHandler();
				}
				else if (this.dataGridRight.InputHitTest(mouseEventArgs.GetPosition(this.dataGridRight)) != null)
				{
					this.dataGridRight.ResetContextMenu(true);
				}
				else if (this.dataGridLeft.InputHitTest(mouseEventArgs.GetPosition(this.dataGridLeft)) != null)
				{
					this.dataGridLeft.ResetContextMenu(true);
				}
			}
		}

		/// <summary>
		/// Unregisters the commands.
		/// </summary>
		private void UnregisterCommands()
		{
			// Passing false to ResetContextMenu undoes the true passed on registration.
			this.dataGridLeft.ResetContextMenu(false);
			this.dataGridRight.ResetContextMenu(false);

			(this.imagePane.Overlay as LayersViewModel).UnregisterEventsHandler();
		}

		/// <summary>
		/// Saves the transparent image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="filename">The filename.</param>
		private static void SaveTransparentImage(RenderTargetBitmap image, string filename)
		{
			// This is used only in Transparent creation mode. An empty file name falls back to a
			// fixed PNG in a subfolder of the user's documents folder, but only when that
			// subfolder exists; otherwise the path stays empty.
			string savingFolderPath = string.Empty;

			// get documents path
			if (filename == string.Empty)
			{
				string myDocumentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				string filenamePath = myDocumentsFolder + "\\Carl Zenlelio";
				if (Directory.Exists(filenamePath))
				{
					filenamePath += "\\ProfileChartImage.png";
					savingFolderPath = filenamePath;
				}
			}
			else
			{
				savingFolderPath = filename; 
			}

			// saving depending on file extension
			if (Path.GetExtension(savingFolderPath).ToUpper() == ".TIF")
			{
				// The extension match ignores case, so both "a.TIF" and "a.tif" land here. Any
				// other extension, including an empty path, matches neither branch, and no file is
				// written.
				TiffBitmapEncoder tiff = new TiffBitmapEncoder();
				tiff.Frames.Add(BitmapFrame.Create(image));

				// File.Create overwrites an existing file, and the using block closes the stream
				// after the encoder writes its single frame.
				using (Stream stm = File.Create(savingFolderPath))
				{
					tiff.Save(stm);
				}
			}
			else if (Path.GetExtension(savingFolderPath).ToUpper() == ".PNG")
			{
				// These are the same steps as the TIFF branch, with a PNG encoder.
				PngBitmapEncoder tiff = new PngBitmapEncoder();
				tiff.Frames.Add(BitmapFrame.Create(image));

				using (Stream stm = File.Create(savingFolderPath))
				{
					tiff.Save(stm);
				}
			}
		}

		/// <summary>
		/// Called when __ viewModel_ property changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void Profile_ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Property names act as commands from the view model, and each branch reads the
			// matching data back from InternalViewer. Names not listed here are ignored.
			if (e.PropertyName.Equals("ImageChartData"))
			{
				// Pushes the new profile values into the chart.
				this.chartControl.ChartData = this.InternalViewer.ImageChartData;
			}
			else if (e.PropertyName.Equals("CreateImageFromImageProfile"))
			{
				// In Transparent mode the bitmap and JPEG entries are left out, so only TIFF, PNG
				// and XPS are offered, which are the formats the transparent and XPS paths write.
				SaveFileDialog saveDialog = new SaveFileDialog();
				CommonFileDialogFilterCollection filterCollection = new CommonFileDialogFilterCollection();

				if (!this.InternalViewer.CreateImageFromProfile.Equals(ImageCreationMode.OnlyChartTransparent))
				{
					filterCollection.Add(new CommonFileDialogFilter("Windows Bitmap", "*.bmp"));
					filterCollection.Add(new CommonFileDialogFilter("JPEG files", "*.jpg"));
				}

				filterCollection.Add(new CommonFileDialogFilter("Tagged Image Files", "*.tif"));
				filterCollection.Add(new CommonFileDialogFilter("Portable Network Graphics", "*.png"));
				filterCollection.Add(new CommonFileDialogFilter("XML Paper Specification", "*.xps"));

				saveDialog.Filter = filterCollection.ToString();
				saveDialog.FilterIndex = 0;

				// Nothing happens when the dialog does not return true.
				if (saveDialog.ShowDialog(Application.Current.MainWindow, "ImagePath") == true)
				{
					string filename = saveDialog.FileName;
					DirectoryInfo fInfo = new DirectoryInfo(filename);

					// DirectoryInfo is used only to read the extension of the chosen path. The
					// switch compares the extension in lower case, so a name ending in ".PNG" is
					// handled like ".png"; any other extension returns without saving.
					string ext = fInfo.Extension;
					bool exportAsXps = false;
					switch (ext.ToLowerInvariant())
					{
						case ".bmp":
						case ".jpg":
						case ".tif":
						case ".png":
							break;
						case ".xps":
							exportAsXps = true;
							break;
						default:
							return;
					}

					// XPS gets its own writer, and every bitmap extension goes through
					// SaveChartAndImage.
					if (!exportAsXps)
					{
						this.SaveChartAndImage(filename);
					}
					else
					{
						this.SaveChartAndImageToXPS(filename);
					}
				}
			}
			else if (e.PropertyName.Equals("FilledTables"))
			{
				// The left table shows the view model's main profile table, and RaiseDataChanged
				// makes the bound views refresh once the document is set.
				this.dataGridLeft.Document = this.InternalViewer.MainTableDoc;
			    if (this.dataGridLeft.Document != null) (this.dataGridLeft.Document as TableDocument).RaiseDataChanged();
			}
			else if (e.PropertyName.Equals("ResetTables"))
			{
				(this.dataGridRight.Document as TableDocument).Rows.Clear();
				(this.dataGridRight.Document as TableDocument).RaiseDataChanged();
			}
			else if (e.PropertyName.Equals("InitializedAdditionalTable"))
			{
				// The right table holds the measurement rows appended by AppendToAdditionalTable.
				this.dataGridRight.Document = this.InternalViewer.AdditionalTableDoc;
			}
			else if (e.PropertyName.Equals("AppendRowToAdditionalTable"))
			{
				this.AppendToAdditionalTable();
			}
			else if (e.PropertyName.Equals("IsProfileInOverlay")) // in respond to "Overlay" command button
			{
				this.ShowHideProfileLine(this.InternalViewer.IsProfileInOverlay);
			}
			else if (e.PropertyName.Equals("RefreshAdditionalTableOnPlay"))
			{
				// Rewrites the measurement table's value columns, then raises one data change for
				// the whole table.
				this.RefreshAdditionalTableOnPlay();
				(this.dataGridRight.Document as TableDocument).RaiseDataChanged();
			}
			else if (e.PropertyName.Equals("StrokeThickness"))
			{
				// A stroke thickness change re-runs the selection handling, which also resets the
				// arrow style and measurement flags of the selected profile.
				this.CreateShapeOverlayCoordinates();
			}
		}

		/// <summary>
		/// Called when overlay property changed(e.g. SelectedElements is changed).
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void LayerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any change to the overlay's elements or selection rebuilds which graphic is the
			// selected profile. A moved measure position is mirrored into the chart, whose own
			// change comes back through Chart_PropertyChanged.
			switch (e.PropertyName)
			{
				case "SelectedElements":
				case "ChangedElements":
				case "StrokeThickness":
				case "ElementsCollectionAdd":
				case "ElementsCollectionRemove":
					this.CreateShapeOverlayCoordinates();
					break;
				case "CurrentProfileMeasurePosition":
					// Only line profiles carry a measure position here; with a rectangle profile
					// or any other selection, the chart is left as it is.
					ProfileGraphics pGraphics = this.InternalViewer.SelectedGraphicElement as ProfileGraphics;
					if (pGraphics != null)
					{
						this.chartControl.Chart.CurrentMeasureValueX = pGraphics.CurrentProfileMeasurePosition;
					}

					break;
			}
		}

		/// <summary>
		/// Changes shapes visibility.
		/// </summary>
		private void ChangeShapesVisibility()
		{
            // Nothing is changed until RecordLastState has saved the outside state. This means
            // that state is never captured after this method has altered the graphics.
            if(!lastStateRecorded)
            {
                return;
            }

			LayersViewModel layerVM = this.InternalViewer.Overlay;

			// Only annotation layers are handled, and the method returns when there are none.
			GraphicLayerCollection layers = layerVM.Layers.FindLayers(GraphicLayerUsage.Annotation.ToString());
			if (layers == null || layers.Count < 1)
			{
				return;
			}

			GraphicElementCollection graphicElements;
			foreach (GraphicLayer graphicLayer in layers)
			{
				graphicElements = graphicLayer.Elements;
				// Graphics are adjusted only while the viewer is active.
				if (graphicElements != null && this.InternalViewer.IsActive == true)
				{
					foreach (GraphicElement graphic in graphicElements)
					{
						// A graphic added since the last recording gets its outside state saved
						// now, so RestoreLastState can put it back. Its saved measurement
						// visibility is ANDed with the license flag, so it is saved as hidden when
						// measurement is not licensed. CanMeasureEnable is not copied here.
						if (!this.lastElementsState.ContainsKey(graphic))
						{
							this.lastElementsState[graphic] = new GraphicElementState();
							this.lastElementsState[graphic].Visibility = graphic.Visibility;
							this.lastElementsState[graphic].IsMesurementVisible = graphic.IsMeasurementVisible & ZENLicensor.Instance.IsEnabledMeasurement;
							this.lastElementsState[graphic].IsProtected = graphic.IsProtected;
							this.lastElementsState[graphic].Use = graphic.Use;
						}

						// Graphics known from the last time the view was hidden get back the state
						// they had in this view.
						if (this.currentElementsState.ContainsKey(graphic))
						{
							graphic.CanMeasureEnable = this.currentElementsState[graphic].CanMeasureEnable;
							graphic.IsMeasurementVisible = this.currentElementsState[graphic].IsMesurementVisible;
							graphic.Visibility = this.currentElementsState[graphic].Visibility;
							graphic.IsProtected = this.currentElementsState[graphic].IsProtected;
							graphic.Use = this.currentElementsState[graphic].Use;
						}
						else
						{
							// EnabledTools is searched for the category wrapped in pipes, so a
							// category matches only as a whole entry. Graphics of tools not
							// enabled here are made protected and not in use.
							if (this.InternalViewer.EnabledTools != null && !this.InternalViewer.EnabledTools.Contains("|" + graphic.Category + "|"))
							{
								graphic.IsProtected = true;
								graphic.Use = false;
							}

							// Only line and rectangle profiles keep their measurement; every other
							// graphic has it turned off.
							if (!(graphic is ProfileGraphics) && !(graphic is RectangleProfileGraphics))
							{
								graphic.CanMeasureEnable = false;
								graphic.IsMeasurementVisible = false;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets ShowProfile on every line or rectangle profile in every layer, not only annotation
		/// layers, and leaves other graphics untouched. On hide it is called with true, so profiles
		/// show again outside this view.
		/// </summary>
		private void ShowHideProfileLine(bool visible)
		{
			LayersViewModel layerVM = this.InternalViewer.Overlay;

			for (int i = 0; i < layerVM.Layers.Count; i++)
			{
				GraphicElementCollection graphicElements = layerVM.Layers[i].Elements;

				if (graphicElements != null)
				{
					foreach (GraphicElement graphic in graphicElements)
					{
						ProfileGraphics profileGraphics = graphic as ProfileGraphics;
						if (profileGraphics != null)
						{
							profileGraphics.ShowProfile = visible;
						}
						else
						{
							RectangleProfileGraphics rectangleProfileGraphics = graphic as RectangleProfileGraphics;
							if (rectangleProfileGraphics != null)
							{
								rectangleProfileGraphics.ShowProfile = visible;
							}
						}
					} // end foreach
				} // end if graphicElements != null
			} // end for
		}

		/// <summary>
		/// Creates the shape overlay coordinates.
		/// </summary>
		private void CreateShapeOverlayCoordinates()
		{
			// The first selected graphic that passes the tool filter and is still in the overlay
			// becomes the selected profile.
			LayersViewModel layerVM = this.InternalViewer.Overlay;

			GraphicElement selectedElement = null;
			GraphicElementCollection elementList = new GraphicElementCollection();
			if (layerVM.SelectedElements != null)
			{
				foreach (GraphicElement ge in layerVM.SelectedElements)
				{
					// A null EnabledTools lets every category through; otherwise the same
					// pipe-delimited match as in ChangeShapesVisibility applies.
					if (this.InternalViewer.EnabledTools == null ||
						this.InternalViewer.EnabledTools.Contains("|" + ge.Category + "|"))
					{
						if (this.InternalViewer.Overlay.FindGraphicElement(ge) != null)
						{
							elementList.Add(ge);
						}
					}

					// Every selected graphic, kept or not, takes its measurement flags from the
					// state saved for this view, or has them turned off when none was saved. The
					// chosen profile turns measurement back on below.
					if (this.currentElementsState.ContainsKey(ge))
					{
						ge.CanMeasureEnable = this.currentElementsState[ge].CanMeasureEnable;
						ge.IsMeasurementVisible = this.currentElementsState[ge].IsMesurementVisible;
					}
					else
					{
						ge.CanMeasureEnable = false;
						ge.IsMeasurementVisible = false;
					}
				}
			}

			if (elementList != null && elementList.Count > 0)
			{
				// With several graphics kept, only the first in the order of SelectedElements is
				// used.
				selectedElement = elementList[0];

				ProfileGraphics pGraphics = selectedElement as ProfileGraphics;

				if (pGraphics != null)
				{
					pGraphics.IsMeasurementVisible = true;
					pGraphics.ShowProfile = this.InternalViewer.IsProfileInOverlay;

					// Line profiles always get an arrow at their end.
					pGraphics.LineEndStyle = LineEndingsStyle.Arrow;

					// The view model takes the pixel distance of the chosen profile, for either
					// kind of profile graphic.
					this.InternalViewer.PixelDistance = pGraphics.PixelDistance;
				}
				else
				{
					RectangleProfileGraphics rectProfileGraphics = selectedElement as RectangleProfileGraphics;

					if (rectProfileGraphics != null)
					{
						rectProfileGraphics.IsMeasurementVisible = true;
						rectProfileGraphics.ShowProfile = this.InternalViewer.IsProfileInOverlay;

						this.InternalViewer.PixelDistance = rectProfileGraphics.PixelDistance;
					}
				}

				// When no graphic passes the filters, the selection is set to null below instead.
				this.InternalViewer.SelectedGraphicElement = selectedElement;
				return;
			}

			this.InternalViewer.SelectedGraphicElement = null;
		}

		/// <summary>
		/// Images the pane_ mouse move.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
		private void ImagePane_MouseMove(object sender, MouseEventArgs e)
		{
			// Maps the mouse into the pane content's coordinates and shows them in the status bar.
			// The int cast truncates, so a position of 12.7 shows as 12.
			FrameworkElement fe = this.imagePane.Content as FrameworkElement;
			Point p = Mouse.GetPosition(fe);
			this.pixelPositionInfo.SetX(p.X);
			this.pixelPositionInfo.SetY(p.Y);

			if (this.statusBarPixelPositionX != null)
			{
				this.statusBarPixelPositionX.Int32Value = (int)this.pixelPositionInfo.X;
			}

			if (this.statusBarPixelPositionY != null)
			{
				this.statusBarPixelPositionY.Int32Value = (int)this.pixelPositionInfo.Y;
			}
		}

		private void ChartControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Removing before adding keeps a single subscription if the chart is loaded again.
			this.chartControl.Chart.PropertyChanged -= Chart_PropertyChanged;
			this.chartControl.Chart.PropertyChanged += Chart_PropertyChanged;
		}

		private void Chart_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The chart's measure position is passed to the selected line profile; with a
			// rectangle profile or no selection, nothing is updated.
			if (e.PropertyName == "CurrentMeasureValueX")
			{
				ProfileGraphics pGraphics = this.InternalViewer.SelectedGraphicElement as ProfileGraphics;
				if (pGraphics != null)
				{
					pGraphics.CurrentProfileMeasurePosition = (sender as ImageProfileChart).CurrentMeasureValueX;
				}
			}
			else if (e.PropertyName == "CheckIsMeasurementValid")
			{
				// IsMeasurementValid becomes true only when the active tool has real numbers: a
				// picker with a non-NaN value, or a caliper in profile or rectangular mode with
				// both bounds non-NaN. Every other case, including no tool or mode None, ends in
				// false.
				if (this.chartControl == null || this.InternalViewer == null)
				{
					return;
				}
				if (this.chartControl.MeasurementTool != null && this.chartControl.MeasurementMode != ChartMeasurementMode.None)
				{
					if (this.chartControl.MeasurementMode == ChartMeasurementMode.Picker)
					{
						ChartPicker picker = this.chartControl.MeasurementTool as ChartPicker;
						if (picker != null && !double.IsNaN(picker.Value))
						{
							this.InternalViewer.IsMeasurementValid = true;
							return;
						}
					}
					else if (this.chartControl.MeasurementMode == ChartMeasurementMode.Profile)
					{
						ChartCaliper caliper = this.chartControl.MeasurementTool as ChartCaliper;
						if (caliper != null && !double.IsNaN(caliper.LowValue) && !double.IsNaN(caliper.HighValue))
						{
							this.InternalViewer.IsMeasurementValid = true;
							return;
						}
					}
					else if (this.chartControl.MeasurementMode == ChartMeasurementMode.Rectangular)
					{
						ChartCaliper caliper = this.chartControl.MeasurementTool as ChartCaliper;
						if (caliper != null && !double.IsNaN(caliper.LowValue) && !double.IsNaN(caliper.HighValue))
						{
							this.InternalViewer.IsMeasurementValid = true;
							return;
						}
					}
				}

				this.InternalViewer.IsMeasurementValid = false;
			}
		}

		private void ImageProfileDisplayControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Subscriptions are renewed on every load because Unloaded removes them.
			// CreateShapeOverlayCoordinates runs first to pick up the selection present at load.
			this.CreateShapeOverlayCoordinates();

			this.InternalViewer.PropertyChanged -= Profile_ViewModel_PropertyChanged;
			this.InternalViewer.PropertyChanged += Profile_ViewModel_PropertyChanged;

			this.InternalViewer.Overlay.PropertyChanged -= LayerViewModel_PropertyChanged;
			this.InternalViewer.Overlay.PropertyChanged += LayerViewModel_PropertyChanged;
		}

		private void ImageProfileDisplayControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Both handlers are removed and both flags cleared, so the next load records both sets
			// of graphic states afresh.
			this.InternalViewer.PropertyChanged -= Profile_ViewModel_PropertyChanged;
			this.InternalViewer.Overlay.PropertyChanged -= LayerViewModel_PropertyChanged;

            //reset lastStateRecorded
            lastStateRecorded = false;
            currentStateRecorded = false;
        }

		private void DataGridLeft_Loaded(object sender, RoutedEventArgs e)
		{
			DataGridViewModel dataGridLeftVM = this.dataGridLeft.Viewer as DataGridViewModel;
			if (dataGridLeftVM != null)
			{
				dataGridLeftVM.HideFilterControl();
			}

			this.dataGridLeft.dataGrid.EnableBoundingBoxes = false;
		}

		private void DataGridRight_Loaded(object sender, RoutedEventArgs e)
		{
			// The right table allows row deletion only, so measurement rows can be removed while
			// the columns stay. AppendToAdditionalTable addresses those columns by index.
			DataGridViewModel dataGridRightVM = this.dataGridRight.Viewer as DataGridViewModel;
			if (dataGridRightVM != null)
			{
				dataGridRightVM.HideFilterControl();
				dataGridRightVM.EnableRowDeletion = true;
				dataGridRightVM.EnableColumnDeletion = false;
			}

			this.dataGridRight.dataGrid.EnableBoundingBoxes = false;

			// the measure functionality needs be initialized after DataGridRight_Loaded.
			this.InternalViewer.RaisePropertyChanged("Initialization");
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.InternalViewer == null)
			{
				return;
			}

			// Showing: on the first show after load, RecordLastState saves how the annotations
			// look elsewhere, and then RestoreCurrentState applies what they had here. Hiding does
			// the reverse. Each swap runs at most once per load, because its flag is cleared only
			// in Unloaded.
			if (this.IsVisible)
			{
				this.InternalViewer.Activate();

				// The pane is rebound and the overlay shared again, as in OnViewerChanged, before
				// any graphic state is touched.
				this.imagePane.Source = this.InternalViewer.Data;
				this.imagePane.Overlay = (this.imagePane.Viewer as Image2dViewModel).Overlay;
				this.InternalViewer.Overlay = (this.imagePane.Viewer as Image2dViewModel).Overlay;

				// Recording must come before restoring; otherwise the outside state would be saved
				// after this view's state had been applied.
				if (!this.lastStateRecorded)
				{
					this.RecordLastState();
					this.RestoreCurrentState();
				}

			    this.ChangeShapesVisibility();

				this.ShowHideProfileLine(this.InternalViewer.IsProfileInOverlay);
			}
			else
			{
				// Here the order is reversed: this view's state is saved before the outside state
				// overwrites it.
				if(!this.currentStateRecorded)
				{
					this.RecordCurrentState();
					this.RestoreLastState();
				}

				this.InternalViewer.Deactivate();

                this.ChangeShapesVisibility();

				this.ShowHideProfileLine(true);
			}

			// This is called on every visibility change, after the graphic states are settled.
			this.InternalViewer.HandleProfileChannelPropertyChangedRegisteredHandlers();
		}

		/// <summary>
		/// Appends to additional table.
		/// </summary>
		private void AppendToAdditionalTable()
		{
			// Row layout: column 0 is a running number (RowCount + 1, so the third row gets 3), 1
			// is the mode name, 2 the picker value or low bound, 3 the high bound, 4 high minus
			// low, and 5 onward hold values from the left table's columns 1 onward.
			if (this.chartControl.MeasurementMode == ChartMeasurementMode.None)
			{
				return;
			}

			if (this.chartControl.MeasurementTool != null)
			{
				// The row is as wide as the right table, so that table needs at least five
				// columns.
				object[] row = new object[(this.dataGridRight.Document as TableDocument).ColumnCount];

				row[0] = (this.dataGridRight.Document as TableDocument).RowCount + 1;
				row[1] = this.InternalViewer.MeasurementMode.ToString();

				bool isMeasurementToolInvalid = false;
				// For a picker, columns 5 onward take the left table's values at the row whose
				// first column is nearest the picked position.
				if (this.chartControl.MeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker)
				{
					ChartPicker picker = ((ChartPicker)this.chartControl.MeasurementTool);

					if (picker != null)
					{
						row[2] = picker.Value;
					}

					int closestRow = this.FindClosestValue(picker.Value);

					// ColumnCount - 5 value columns are copied. Left columns are read from 1,
					// because left column 0 holds the position searched by FindClosestValue. When
					// the picked position has no matching row, the value columns stay empty.
					if (closestRow >= 0)
					{
						for (int i = 0; i < (this.dataGridRight.Document as TableDocument).ColumnCount - 5; i++)
						{
							row[i + 5] = this.GetMeasuredValue(closestRow, closestRow, true, i + 1);
						}
					}
				}
				else if (this.chartControl.MeasurementTool.MeasurementType == ChartMeasurementType.Profile)
				{
					ChartCaliper caliper = ((ChartCaliper)this.chartControl.MeasurementTool);

					if (caliper != null)
					{
						double lowValue = caliper.LowValue;
						double highValue = caliper.HighValue;

						row[2] = lowValue;
						row[3] = highValue;
						// For example, a low bound of 2.0 and a high bound of 5.0 give 3.0 in
						// column 4.
						row[4] = highValue - lowValue;

						// Each value column gets the left table's value at the row nearest the
						// high bound minus the value at the row nearest the low bound. The cells
						// are cast to double, so the left value columns must hold doubles.
						// When either bound has no matching row, the value columns stay empty.
						int closestRowLow = this.FindClosestValue(lowValue);
						int closestRowHigh = this.FindClosestValue(highValue);
						if (closestRowLow >= 0 && closestRowHigh >= 0)
						{
							for (int i = 0; i < (this.dataGridRight.Document as TableDocument).ColumnCount - 5; i++)
							{
								row[i + 5] = this.GetMeasuredValue(closestRowLow, closestRowHigh, false, i + 1);
							}
						}
					}

					// Only the caliper branches set this flag, so a picker row is always added.
					isMeasurementToolInvalid = caliper == null || double.IsNaN(caliper.LowValue) || double.IsNaN(caliper.HighValue);
				}
				else if (this.chartControl.MeasurementTool.MeasurementType == ChartMeasurementType.Rectangular)
				{
					// Rectangular mode fills only columns 2 to 4, and the value columns stay
					// empty.
					ChartCaliper rectangular = ((ChartCaliper)this.chartControl.MeasurementTool);

					if (rectangular != null)
					{
						double lowValue = rectangular.LowValue;
						double highValue = rectangular.HighValue;

						row[2] = lowValue;
						row[3] = highValue;
						row[4] = highValue - lowValue;
					}

					isMeasurementToolInvalid = rectangular == null || double.IsNaN(rectangular.LowValue) || double.IsNaN(rectangular.HighValue);
				}

				if (!isMeasurementToolInvalid)
				{
					(this.dataGridRight.Document as TableDocument).AccessDataView.AddDataRow(row);
				}
			}
		}

		/// <summary>
		/// Finds the index of the closest.
		/// </summary>
		/// <param name="valueToFind">The click point.</param>
		/// <returns>The found index.</returns>
		private int FindClosestValue(double valueToFind)
		{
			// Returns the row whose first column is closest to the value, and expects that column
			// in ascending order. A value beyond the last entry, or an empty table, gives -1.
			DataTableAccessView tableView = (this.dataGridLeft.Document as TableDocument).AccessDataView;
			int rowCount = tableView.RowCount;

			// Check outliers
			if (rowCount < 1 || valueToFind > (double)tableView.GetValue(rowCount - 1, 0))
			{
				return -1;
			}

			int indexHigh;
			// Finds the first row, starting at 1, whose position exceeds the value, or else the
			// last row; the nearer of that row and the one before wins, with a tie going to the
			// higher row. Example:
			// positions 0, 1, 2, 3 and value 1.4 stop at row 2, and distances 0.4 and 0.6 give row
			// 1. A value below position 0 gives row 0, because its low distance comes out
			// negative.
			for (indexHigh = 1; indexHigh < rowCount - 1; indexHigh++)
			{
				if (valueToFind < (double)tableView.GetValue(indexHigh, 0))
				{
					break;
				}
			}

			double distanceLow = valueToFind - (double)tableView.GetValue(indexHigh - 1, 0);
			double distanceHigh = (double)tableView.GetValue(indexHigh, 0) - valueToFind;

			return distanceLow < distanceHigh ? indexHigh - 1 : indexHigh;
		}

		/// <summary>
		/// The left table's value in the given column at the picked row, or, for a range, the
		/// value at the high row minus the value at the low row; those cells must hold doubles.
		/// </summary>
		private object GetMeasuredValue(int rowLow, int rowHigh, bool isPicker, int column)
		{
			DataTableAccessView tableView = (this.dataGridLeft.Document as TableDocument).AccessDataView;
			return isPicker
				? tableView.GetValue(rowLow, column)
				: ((double)tableView.GetValue(rowHigh, column) - (double)tableView.GetValue(rowLow, column));
		}

		/// <summary>
		/// Refreshes the additional table on play.
		/// </summary>
		private void RefreshAdditionalTableOnPlay()
		{
			// Recomputes the right table's value columns from the left table at each row's
			// measured position: the picker value, or the high bound minus the low bound. A cell
			// is overwritten only where it already holds a non-null, non-DBNull value, so empty
			// cells, such as those of rectangular rows, stay empty.
			for (int rowIndex = 0; rowIndex < (this.dataGridRight.Document as TableDocument).RowCount; rowIndex++)
			{
				object low = (this.dataGridRight.Document as TableDocument).AccessDataView.GetValue(rowIndex, 2);
				object high = (this.dataGridRight.Document as TableDocument).AccessDataView.GetValue(rowIndex, 3);
				if (low == null || low is DBNull)
				{
					continue;
				}

				bool isPicker = high == null || high is DBNull;
				int rowLow = this.FindClosestValue(Convert.ToDouble(low));
				int rowHigh = isPicker ? rowLow : this.FindClosestValue(Convert.ToDouble(high));
				if (rowLow < 0 || rowHigh < 0)
				{
					continue;
				}

				for (int colIndex = 0; colIndex < (this.dataGridRight.Document as TableDocument).ColumnCount - 5; colIndex++)
				{
					object value = (this.dataGridRight.Document as TableDocument).AccessDataView.GetValue(rowIndex, colIndex + 5);

					if (value != null && !value.GetType().Equals(typeof(DBNull)))
					{
						object x = this.GetMeasuredValue(rowLow, rowHigh, isPicker, colIndex + 1);
						if (x == null)
						{
							continue;
						}
						(this.dataGridRight.Document as TableDocument).AccessDataView.SetValue(rowIndex, colIndex + 5, x);
					}
				}
			}
		}

		/// <summary>
		/// Saves the chart and image.
		/// </summary>
		/// <param name="filename">The filename.</param>
		private void SaveChartAndImage(string filename)
		{
			// repaint image profile for DEVELOP-4290
			FrameworkElement visChartView = this.RepaintForImageCapture();

			// Arranging at the current actual size settles the layout of the captured element
			// before RenderTargetBitmap draws it.
			Size size = new Size(visChartView.ActualWidth, visChartView.ActualHeight);
			visChartView.Arrange(new Rect(size));

			// Render target bitmap
			RenderTargetBitmap bitmap2 = new RenderTargetBitmap((int)visChartView.ActualWidth, (int)visChartView.ActualHeight, 0, 0, PixelFormats.Default);

			bitmap2.Render(visChartView);

			// undo image capture
			if (!this.InternalViewer.CreateImageFromProfile.Equals(ImageCreationMode.OnlyChartTransparent))
			{
				// In Transparent mode the capture colors are left in place; the other modes get
				// their transparent backgrounds back before the file is written.
				this.UndoRepaintFromImageCapture();
			}

			// The ImageDocument's SaveAs writes the non-transparent formats, while the transparent
			// path writes the bitmap directly through SaveTransparentImage.
			ImageDocument document = new ImageDocument();
			document.InitializeFromBitmapSource(bitmap2);

			if (this.InternalViewer.CreateImageFromProfile.Equals(ImageCreationMode.OnlyChartTransparent))
			{
				SaveTransparentImage(bitmap2, filename);
			}
			else
			{
				document.SaveAs(filename);
			}

			// Clear empties the rendered bitmap after both paths are done with it.
			bitmap2.Clear();
		}

		/// <summary>
		/// Saves the chart and image to XPS.
		/// </summary>
		/// <param name="filename">The filename.</param>
		private void SaveChartAndImageToXPS(string filename)
		{
			// This uses the same preparation as SaveChartAndImage, but writes the element as a
			// page into a new XPS package; FileMode.Create replaces an existing file. Colors are
			// restored afterwards in every mode.
			FrameworkElement visChartView = this.RepaintForImageCapture();

			Size size = new Size(visChartView.ActualWidth, visChartView.ActualHeight);
			visChartView.Arrange(new Rect(size));

			Package container = Package.Open(filename, FileMode.Create);
			XpsDocument xpsDoc = new XpsDocument(container);
			XpsDocumentWriter documentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
			documentWriter.Write(visChartView);

			// The XPS document is closed before the package that holds it.
			xpsDoc.Close();
			container.Close();

			// undo image capture
			this.UndoRepaintFromImageCapture();
		}

		/// <summary>
		/// set a white background color and make chart control transparent.
		/// </summary>
		/// <returns>FrameworkElement to save.</returns>
		private FrameworkElement RepaintForImageCapture()
		{
			// repaint the chartArea's background to white.
			if (!this.InternalViewer.CreateImageFromProfile.Equals(ImageCreationMode.OnlyChartTransparent))
			{
				// Non-transparent modes paint the chart area and backgrounds with the
				// application's theme brushes, so the capture has an opaque background. The grid
				// background matters only when the whole grid is captured.
				this.chartControl.Chart.ChartAreaColor = Application.Current.FindResource("Chart_Layer3") as Brush;
				this.chartControl.Chart.RectBackground = Application.Current.FindResource("Application_Layer3") as Brush;
				this.chartGrid.Background = Application.Current.FindResource("Application_Layer3") as Brush;
			}
			else
			{
				// Transparent mode clears the chart area and removes the rectangle background.
				if (this.chartControl.Chart.ChartAreaColor != Brushes.Transparent)
				{
					this.chartControl.Chart.ChartAreaColor = Brushes.Transparent;
					this.chartControl.Chart.RectBackground = null;
				}
			}

			// update layout before saving
			this.UpdateLayout();

			// UpdateLayout above makes the new brushes and sizes take effect before the caller
			// reads ActualWidth and ActualHeight. VisualChart mode captures chartGrid, which holds
			// both the chart and the image pane; every other mode captures the chart alone.
			return this.InternalViewer.CreateImageFromProfile.Equals(ImageCreationMode.CurrentView) ? this.chartGrid : this.chartControl;
		}

		/// <summary>
		/// Undo the colorChanging in for Capturing image.
		/// </summary>
		private void UndoRepaintFromImageCapture()
		{
			// All three are set to Transparent; no earlier brush is kept to go back to.
			this.chartControl.Chart.ChartAreaColor = Brushes.Transparent;
			this.chartControl.Chart.RectBackground = Brushes.Transparent;
			this.chartGrid.Background = Brushes.Transparent;
			this.UpdateLayout();
		}

		/// <summary>
		/// Gets the annotation elements.
		/// </summary>
		/// <returns>The annotation elements.</returns>
		private GraphicElementCollection GetAnnotationElements()
		{
			// Collects the graphics of every annotation layer into one new collection, which the
			// recording and restoring methods iterate.
			GraphicElementCollection elements = new GraphicElementCollection();

			LayersViewModel layerVM = this.InternalViewer.Overlay;
			GraphicLayerCollection layers = layerVM.Layers.FindLayers(GraphicLayerUsage.Annotation.ToString());
			if (layers != null)
			{
				foreach (GraphicLayer graphicLayer in layers)
				{
					graphicLayer.Elements.CopyTo(elements);
				}
			}

			return elements;
		}

		/// <summary>
		/// Records the last element state for restoring, when the ProfileView not visible
		/// </summary>
		private void RecordLastState()
		{
			// Clears earlier entries, saves all five flags of every annotation graphic as they are
			// outside this view, and then sets lastStateRecorded, which lets
			// ChangeShapesVisibility run.
			this.lastElementsState.Clear();

			GraphicElementCollection elements = this.GetAnnotationElements();

			// record last element state
			foreach (GraphicElement graphic in elements)
			{
				this.lastElementsState[graphic] = new GraphicElementState();
				this.lastElementsState[graphic].Visibility = graphic.Visibility;
				this.lastElementsState[graphic].IsMesurementVisible = graphic.IsMeasurementVisible;
				this.lastElementsState[graphic].CanMeasureEnable = graphic.CanMeasureEnable;
				this.lastElementsState[graphic].IsProtected = graphic.IsProtected;
				this.lastElementsState[graphic].Use = graphic.Use;
			}

			this.lastStateRecorded = true;
		}

		/// <summary>
		/// Records the current element state for restoring, when the ProfileView becomes visible again
		/// </summary>
		private void RecordCurrentState()
		{
			// Works like RecordLastState, but for the state the graphics have in this view, saved
			// just before the view hides.
			this.currentElementsState.Clear();

			GraphicElementCollection elements = this.GetAnnotationElements();

			// record current element state
			foreach (GraphicElement graphic in elements)
			{
				this.currentElementsState[graphic] = new GraphicElementState();
				this.currentElementsState[graphic].CanMeasureEnable = graphic.CanMeasureEnable;
				this.currentElementsState[graphic].IsMesurementVisible = graphic.IsMeasurementVisible;
				this.currentElementsState[graphic].Visibility = graphic.Visibility;
				this.currentElementsState[graphic].IsProtected = graphic.IsProtected;
				this.currentElementsState[graphic].Use = graphic.Use;
			}

			this.currentStateRecorded = true;
		}

		private void RestoreLastState()
		{
			// Puts back the outside state of every graphic in lastElementsState, including those
			// added by ChangeShapesVisibility.
			foreach (GraphicElement graphic in this.lastElementsState.Keys)
			{
				graphic.CanMeasureEnable = this.lastElementsState[graphic].CanMeasureEnable;
				graphic.IsMeasurementVisible = this.lastElementsState[graphic].IsMesurementVisible;
				graphic.Visibility = this.lastElementsState[graphic].Visibility;
				graphic.IsProtected = this.lastElementsState[graphic].IsProtected;
				graphic.Use = this.lastElementsState[graphic].Use;
			}
		}

		/// <summary>
		/// Restores the current element state.
		/// </summary>
		private void RestoreCurrentState()
		{
			// Applies this view's saved state to the current annotation graphics. A graphic with
			// no saved entry, such as every graphic on the first show of a new control, only has
			// measurement turned off and keeps its visibility and protection.
			GraphicElementCollection elements = this.GetAnnotationElements();

			foreach (GraphicElement graphic in elements)
			{
				if (this.currentElementsState.ContainsKey(graphic))
				{
					graphic.CanMeasureEnable = this.currentElementsState[graphic].CanMeasureEnable;
					graphic.IsMeasurementVisible = this.currentElementsState[graphic].IsMesurementVisible;
					graphic.Visibility = this.currentElementsState[graphic].Visibility;
					graphic.IsProtected = this.currentElementsState[graphic].IsProtected;
					graphic.Use = this.currentElementsState[graphic].Use;
				}
				else
				{
					graphic.CanMeasureEnable = false;
					graphic.IsMeasurementVisible = false;
				}
			}
		}
	}
}
