/*
 * Displays an image with a "Regions" overlay layer and keeps that overlay in step with the
 * document's stored analysis result and the selected region class of its image analysis setting.
 * Element 0 of the Regions layer is always treated as the single ShapeGraphics that draws the
 * regions. Activation hooks the view's and the setting's change events. A change of image
 * accessor, region class or stored result then calls UpdateMeasurementData, which restarts a 50 ms
 * timer whose tick rebuilds the shapes, filter, fill, opacity and viewport. Clicks and code-driven
 * selection highlight one shape of the selected class and raise ShapeHit. Deactivation undoes the
 * hooks and layers, and table creation runs on its own 100 ms timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Zenlelio.Micro.Analyzing.Graphics;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Analyzing
{
	/// <summary>
	/// Implements the ImageAnalysis 2D view.
	/// </summary>
	[DataContextEntry("ImageAnalysis2dView")]
	public class ImageAnalysis2dView : Image2dViewModel
	{
		#region private member data

		/// <summary>
		/// The setting whose selected region class drives the shape filter, hit testing and
		/// selection; its PropertyChanged subscription is managed by the ImageAnalysisSetting
		/// setter and by activation and deactivation.
		/// </summary>
		private ImageAnalysisSetting imageAnalysisSetting = null;
		/// <summary>
		/// Reloaded from the document on every update unless LocalAnalyzerResult is true, and set
		/// to null on deactivation so the next activation reloads it.
		/// </summary>
		private Analyzer2dResult analyzerResult = null;

		private bool createTablesEnabled = false;

		/// <summary>
		/// The aggregator most recently built by UpdateMeasurementData1 and assigned to the
		/// ShapeGraphics; its filter lambda holds values captured when SetFilter ran.
		/// </summary>
		private ShapesDataAggregator agg = null;

		private bool shapeHitEnable = false;

		private bool regionFill = true;

		private bool showShapes = true;

		private bool showAllRegions = true;

		private double regionOpacity = 1.0;

		private bool showTable = true;
		private bool isTableEnabled = true;

		private bool isMeasurementEnabled = true;

		/// <summary>
		/// Timer for the overlay rebuild (50 ms); created on first use and reused, so only one
		/// rebuild is ever pending.
		/// </summary>
		DispatcherTimer dispatcherTimerUpdate = null;
		/// <summary>
		/// Timer for table creation (100 ms), handled the same way as the rebuild timer.
		/// </summary>
		DispatcherTimer dispatcherTimerUpdate1 = null;
		
		/// <summary>
		/// Only stored and exposed through IsEmbeddedInWizard in this class.
		/// </summary>
		bool isEmbeddedInWizard = false;
		#endregion

		#region private classes

		/// <summary>
		/// Travels in the rebuild timer's Tag so a delayed update can carry a region class ID and
		/// region ID; -1 marks an unset ID, and a null Tag stands for a plain refresh.
		/// </summary>
		class DispatcherTimerData
		{
			public int regionClassID = -1;
			public int regionID = -1;
		};
		#endregion

		#region events

		/// <summary>
		/// Called when one or more shapes were hit.
		/// The event argument id indicates which shapes were hit by its value.
		/// In case of no object hit, id will be -1.
		/// </summary>
		public event EventHandler<ShapeHitEventArgs> ShapeHit;

		/// <summary>
		/// Called before the view reacts on a changed current image accessor.
		/// </summary>
		public event EventHandler PreCurrentImageAccessorChanged;

		/// <summary>
		/// Invokes the PreCurrentImageAccessorChanged event.
		/// </summary>
		private void OnPreCurrentImageAccessorChanged()
		{
			// The delegate is copied to a local before the null test, so a handler removed between
			// the test and the call cannot cause a call on null.
			EventHandler handler = PreCurrentImageAccessorChanged;
			if (null != handler)
				handler(this, new EventArgs());
		}

		/// <summary>
		/// Invokes the ShapeHit event.
		/// </summary>
		/// <param name="id">The if of the shape(s) hit</param>
		public void RaiseShapeHit(int id)
		{
			// Same copy-then-test pattern; listeners receive -1 whenever no shape of the selected
			// class is highlighted.
			EventHandler<ShapeHitEventArgs> shapehitHandler = ShapeHit;
			if (null != shapehitHandler)
				shapehitHandler(this, new ShapeHitEventArgs(id));
		}

		#endregion

		#region constructor


		/// <summary>
		/// Initializes a new instance of the <see cref="ImageAnalysis2dView"/> class.
		/// </summary>
		public ImageAnalysis2dView()
		{		
			// Assigning through the properties raises their change notifications, while
			// isMeasurementEnabled is set on the field and raises none.
			CreateTablesEnabled = true;
			IsTableEnabled = true;
			isMeasurementEnabled = true;
		}
		/// <summary>
		/// Always returns null and discards any value assigned to it.
		/// </summary>
		public DocumentBase Document
		{
			get { return null;}
			set{}
		}

		public bool IsEmbeddedInWizard
		{
			get { return isEmbeddedInWizard; }
			set { isEmbeddedInWizard = value; }
		}
		#endregion

		#region public member properties

		/// <summary>
		/// Gets or sets the image analysis setting shown by this view.
		/// </summary>
		public ImageAnalysisSetting ImageAnalysisSetting
		{
			get
			{
				return imageAnalysisSetting;
			}

			set
			{
				// Reassigning the same instance returns at once, so no unsubscribe, resubscribe or
				// notification happens.
				if (object.ReferenceEquals(imageAnalysisSetting, value))
					return;

				// The old setting is unhooked before the switch so its later changes no longer
				// reach this view.
				if (null != imageAnalysisSetting)
					imageAnalysisSetting.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ias_PropertyChanged);

				imageAnalysisSetting = value;

				if (null != imageAnalysisSetting)
					imageAnalysisSetting.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ias_PropertyChanged);

				OnPropertyChanged("ImageAnalysisSetting");
			}
		}

		/// <summary>
		/// Gets or sets the option if regions are to be filled with color.
		/// </summary>
		public bool RegionFill
		{
			get
			{
				return regionFill;
			}

			set
			{
				// The field is stored before UpdateRegionFill runs because that method reads the
				// RegionFill property for every decorator.
				regionFill = value;
				UpdateRegionFill();

				OnPropertyChanged("RegionFill");
				
			}
		}

		public bool ShowShapes
		{
			get
			{
				return showShapes;
			}
			set
			{
				// Only toggles the Regions layer between Visible and Hidden; if the layer is
				// absent nothing happens now, but every rebuild calls UpdateShowShapes again.
				showShapes = value;
				UpdateShowShapes();
				OnPropertyChanged("ShowShapes");
			}
		}

		public bool ShowAllRegions
		{
			get
			{
				return showAllRegions;
			}
			set
			{
				// The filter lambda captured the old flag by value, so a full update is needed to
				// build a new aggregator with a filter holding the new value.
				showAllRegions = value;

				UpdateMeasurementData();
				
				OnPropertyChanged("ShowAllRegions");
			}
		}

		/// <summary>
		/// Gets or sets the current regions opacity for display.
		/// </summary>
		public double RegionOpacity
		{
			get
			{
				return regionOpacity;
			}

			set
			{
				// Raises no change notification; the value goes straight to the Regions layer's
				// opacity and is applied again on every rebuild.
				regionOpacity = value;
				UpdateRegionOpacity();
			}
		}

		/// <summary>
		/// Activates the analysis view in layer view.
		/// </summary>
		/// <param name="imageDocument">The image document</param>
		/// <param name="ias">The region processing setting.</param>
		public static void ActivateAnalysisView(ImageDocument imageDocument, ImageAnalysisSetting ias)
		{
			// The Regions layer is shown and made active only when the container's current viewer
			// is already an ImageAnalysis2dView; the class selection, the modified mark and the
			// switch to the analysis view happen regardless of that.
			DocumentContainer dc = DocumentContainerArea.Instance.ContainerFromDocument(imageDocument);
			if (dc != null && dc.ViewInfos != null && dc.ViewInfos.CurrentItem != null)
			{
				// Obtain current view.
				ImageAnalysis2dView av = dc.ViewInfos.CurrentItem.Viewer as ImageAnalysis2dView;
				if (av != null)
				{
					// Display Overlay layers on a default image accessor view.
					GraphicLayerCollection layers = av.Overlay.Layers;
					if (layers != null)
					{
						GraphicLayer layer = layers.FindFirstLayer("Regions");
						if (null != layer)
						{
							layer.Visibility = System.Windows.Visibility.Visible;
							av.Overlay.ActiveLayer = layer;
						}
					}
				}
			}

			// Switch to first region class.
			if (null != ias)
				ias.SelectFirstRegionClass();

			// image document modified.
			imageDocument.IsModified = true;

			// Force measure data update.
			if (dc != null && dc.ViewInfos != null && dc.ViewInfos.Contains(typeof(ImageAnalysis2dView)))
			{
				// The document is flagged as having valid measurement data, the flag
				// SupportsDocument tests, before this view type becomes the container's current
				// item.
				imageDocument.MeasurementDataValid = true;
				dc.ViewInfos.CurrentItem = dc.ViewInfos[typeof(ImageAnalysis2dView)];
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Each handler is removed before it is added, so activating twice never leaves a duplicate
		/// subscription. The Regions layer is ensured to hold a ShapeGraphics at index 0, and hits
		/// are hooked only while the table is enabled. Raising CurrentImageAccessor last runs
		/// OnViewPropertyChanged, which was hooked just before, and so starts the first rebuild.
		/// </summary>
		protected override void OnActivated()
		{
			base.OnActivated();

			// remove listener anyway
			PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnViewPropertyChanged);
			// add listener and handle view events.
			PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnViewPropertyChanged);

			if (null != ImageAnalysisSetting)
			{
				ImageAnalysisSetting.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ias_PropertyChanged);
				ImageAnalysisSetting.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ias_PropertyChanged);
			}

			ImageDocument image = Data as ImageDocument;
			if (null != image)
			{
				// Remove the 'Edit' layer stored with the metadata.
				GraphicLayer layer = image.Metadata.Layers.FindFirstLayer("Edit");
				image.Metadata.Layers.Remove(layer);

				layer = Overlay.Layers.EnsureLayer("Regions");
				if (null != layer)
				{
					ShapeGraphics sg = null;
					// A new ShapeGraphics is added only to an empty layer; otherwise element 0 is
					// reused, matching how every other method finds it.
					if (layer.Elements.Count == 0)
					{
						sg = new ShapeGraphics();
						layer.Elements.Add(sg);
					}
					else
					{
						sg = layer.Elements[0] as ShapeGraphics;
					}

					if (null != sg)
					{
						// Unhooking first keeps at most one sg_ShapeHit subscription per
						// ShapeGraphics.
						sg.ShapeHit -= new EventHandler<ShapeGraphics.ShapeHitEventArgs>(sg_ShapeHit);
						if (IsTableEnabled)
							sg.ShapeHit += new EventHandler<ShapeGraphics.ShapeHitEventArgs>(sg_ShapeHit);
					}
				}
			}

			OnPropertyChanged("CurrentImageAccessor");
		}

		/// <summary>
		/// Overrides the OnDeactive.
		/// Processes deactivate issues like removing own graphic elements.
		/// </summary>
		protected override void OnDeactivated()
		{
			base.OnDeactivated();

			// A pending overlay rebuild is dropped; the next activation schedules a new one.
			if (null != dispatcherTimerUpdate)
				dispatcherTimerUpdate.Stop();

			PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnViewPropertyChanged);
			
			
			
			if( null != ImageAnalysisSetting )
				ImageAnalysisSetting.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ias_PropertyChanged);
			
			ImageDocument image = Data as ImageDocument;

			if (null != image)
			{
				// If the image document contains an 'Regions' layer, remove the layer
				// otherwise the next save operation will make problems because
				// the new structure (Graph Shapes) cannot be saved to the meta data node store.
                GraphicLayer layer = Overlay.Layers.FindFirstLayer("Regions");
				// Before the layer goes away, the hit handler is detached, the highlight is
				// cleared, listeners get -1, and the shapes are released.
				if (null != layer && layer.Elements.Count > 0)
				{
					ShapeGraphics sg = layer.Elements[0] as ShapeGraphics;
					if (null != sg)
					{
						sg.ShapeHit -= new EventHandler<ShapeGraphics.ShapeHitEventArgs>(sg_ShapeHit);
						sg.ClearHilite();
						RaiseShapeHit(-1);
						sg.Shapes = null;
					}
				}
			}

			// Both layers are removed from the overlay, so the next activation builds the Regions
			// layer from scratch.
			GraphicLayer regionLayer = Overlay.Layers.FindFirstLayer("Regions");
			Overlay.Layers.Remove(regionLayer);
			
			regionLayer = Overlay.Layers.FindFirstLayer("Edit");
			Overlay.Layers.Remove(regionLayer);
			
			
			if (agg != null)
			{
				agg.Filter = null; // required; otherwise may lead to out-of-memory in case of multi-open image docs
				agg = null;
			}
			// Dropping the result forces the next update to load it again from the document.
			AnalyzerResult = null;
		}

		/// <summary>
		/// Gets a value indicating whether this view supports changing the visual representation of the specified dimension.
		/// Changing the visual dimension is not allowed in this view.
		/// </summary>
		/// <param name="dimension"></param>
		/// <returns></returns>
		protected sealed override bool GetCanSwitchIsVisualDimensionCore(ImageDimension dimension)
		{
			// Always false, so no dimension's visual representation can be switched in this view.
			return false;
		}

		protected override void OnDocDataChanged()
		{
			base.OnDocDataChanged();

			// New document data may bring a different setting, so it is read again.
			SetImageAnalysisSettingFromDocument();
		}

		protected override void OnDocumentPropertyChanged(string name)
		{
			base.OnDocumentPropertyChanged(name);

			if (name == "ImageAnalysisSetting")
				SetImageAnalysisSettingFromDocument();
			
			// A changed stored result triggers a delayed overlay rebuild.
			if (name == "Analyzer2dResult")
				UpdateMeasurementData();
		}

		/// <summary>
		/// Returns without change unless the data is an ImageDocument whose metadata holds the
		/// "ImageAnalysis:1" appliance and whose setting is an ImageAnalysisSetting. The first
		/// region class is selected before the setting is assigned, so the view starts on that
		/// class.
		/// </summary>
		void SetImageAnalysisSettingFromDocument()
		{
			ImageDocument d = this.Data as ImageDocument;
			if (d == null)
				return;

			if (d.Metadata.Appliances.Find("ImageAnalysis:1") == null)
				return;

			ImageAnalysisSetting imageAnalysisSetting = d.ImageAnalysisSetting as ImageAnalysisSetting;
			if (imageAnalysisSetting == null)
				return;

			imageAnalysisSetting.SelectFirstRegionClass();
			this.ImageAnalysisSetting = imageAnalysisSetting;
		}

		/// <summary>
		/// Determines whether this view supports the specified document.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <returns>
		/// true, if this view supports the specified document; otherwise, false.
		/// </returns>
		public static bool SupportsDocument(DocumentBase document)
		{
			// Do not offer this view for non applicable documents.
			bool supports = true;

			// Non-image documents pass the first test. Image documents need valid measurement data
			// or the "ImageAnalysis:1" appliance, and every document also needs the license's
			// image analysis flag.
			ImageDocument imageDocument = document as ImageDocument;
			if (imageDocument != null)
			{
				supports = imageDocument.MeasurementDataValid;
				if (!supports)
				{
					// We can create image analysis documents from scratch.
					if (null != imageDocument.Metadata.Appliances.Find("ImageAnalysis:1"))
						supports = true;
					else
						supports = false;
				}
			}
			
			return supports && ZENLicensor.Instance.IsEnabledImageAnalysis;
		}

		/// <summary>
		/// Removes the region layer and resets the stored analysis result.
		/// </summary>
		public void RemoveRegions()
		{
			// The ShapeGraphics is detached and its highlight is cleared before the layer is
			// removed, so no stale hit handler or highlight survives.
			GraphicLayer regionLayer = Overlay.Layers.FindFirstLayer("Regions");
			if (null != regionLayer)
			{
				if (regionLayer.Elements.Count > 0)
				{
					ShapeGraphics sg = regionLayer.Elements[0] as ShapeGraphics;
					if (null != sg)
					{
						sg.ShapeHit -= new EventHandler<ShapeGraphics.ShapeHitEventArgs>(sg_ShapeHit);
						sg.ClearHilite();
						RaiseShapeHit(-1);
						sg.Shapes = null;
					}
				}
				Overlay.Layers.Remove(regionLayer);
			}

			ImageDocument image = Data as ImageDocument;
			if (null == image)
				return;

			// The stored result is reset only when the data is an ImageDocument; the overlay part
			// above runs regardless.
			Analyzer2dPersister.ResetAnalyzer2dResult(image);
		}

		/// <summary>
		/// Removes the region layer and resets the stored analysis result.
		/// </summary>
		public void RemoveRegions1()
		{
			// Delegates to RemoveRegions with no further work.
			RemoveRegions();
		}

		private void ias_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// When another class is selected, the overlay is rebuilt for that class and any
			// highlight is cleared with a -1 notification, since a highlighted shape belongs to
			// the old class.
			if (e.PropertyName == "SelectedRegionClass")
			{
				RegionClass rc = ImageAnalysisSetting.SelectedRegionClass;
				if (null != rc)
				{
					if( IsMeasurementEnabled )
						OnPropertyChanged("FeatureVectors");
                    
					UpdateMeasurementData();
					ImageDocument image = Data as ImageDocument;
					if (null != image)
					{
						GraphicLayer regionLayer = Overlay.Layers.FindFirstLayer("Regions");
						if (null != regionLayer && regionLayer.Elements.Count > 0)
						{
							ShapeGraphics sg = regionLayer.Elements[0] as ShapeGraphics;
							if (null != sg)
							{
								sg.ClearHilite();
								RaiseShapeHit(-1);
							}
						}
					}
				}
			}
			
			if (e.PropertyName == "OldSelectedRegionClass")
			{
					string oldSelectedRegionClassName = ImageAnalysisSetting.OldSelectedRegionClassName;
					RegionClass oldRegionClass = ImageAnalysisSetting[oldSelectedRegionClassName];
			}
		}

		private void OnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only the view's own notifications are handled, even though it is subscribed to its
			// own PropertyChanged.
			if (!object.ReferenceEquals(sender, this))
				return;

			switch (e.PropertyName)
			{
				case "CurrentImageAccessor":
				{
					// Make the regions layer the active layer.
					Overlay.ActiveLayer = Overlay.Layers.EnsureLayer("Regions");
					// PreCurrentImageAccessorChanged fires before the update is scheduled, so
					// listeners act before the new accessor's data is loaded.
					OnPreCurrentImageAccessorChanged();
					UpdateMeasurementData();
					break;
				}
				default:
					break;
			}
		}
		/// <summary>
		/// When true, the update methods keep whatever AnalyzerResult was assigned instead of
		/// loading it from the document for the current accessor bounds.
		/// </summary>
		public bool LocalAnalyzerResult { get; set; }
		/// <summary>
		/// Each call stops and restarts the timer, so a burst of calls less than 50 ms apart leads
		/// to a single rebuild. A null Tag marks a request without IDs.
		/// </summary>
		void TriggerUpdateMeasurementData()
		{
			if (dispatcherTimerUpdate == null)
			{
				dispatcherTimerUpdate = new DispatcherTimer();
				dispatcherTimerUpdate.Tick += UpdateEvent;
			}
			dispatcherTimerUpdate.Stop();
			dispatcherTimerUpdate.Interval = new TimeSpan(0, 0, 0, 0, 50);
			dispatcherTimerUpdate.Tag = null;
			dispatcherTimerUpdate.Start();
		}

		/// <summary>
		/// Works like the parameterless overload but puts both IDs in the timer's Tag; a later
		/// parameterless call before the tick replaces them with null.
		/// </summary>
		void TriggerUpdateMeasurementData(int regionClassID, int regionID)
		{
			if (dispatcherTimerUpdate == null)
			{
				dispatcherTimerUpdate = new DispatcherTimer();
				dispatcherTimerUpdate.Tick += UpdateEvent;
			}
			dispatcherTimerUpdate.Stop();
			dispatcherTimerUpdate.Interval = new TimeSpan(0, 0, 0, 0, 50);
			DispatcherTimerData data = new DispatcherTimerData();
			data.regionClassID = regionClassID;
			data.regionID = regionID;
			dispatcherTimerUpdate.Tag = data;
			dispatcherTimerUpdate.Start();
		}

		/// <summary>
		/// The rebuild runs under a wait cursor, and the timer is stopped afterward so each restart
		/// produces exactly one tick.
		/// </summary>
		void UpdateEvent(object sender, EventArgs e)
		{
			using (new OverrideCursor(Cursors.Wait))
			{
				UpdateMeasurementData1((DispatcherTimerData)dispatcherTimerUpdate.Tag);
			}
			
			dispatcherTimerUpdate.Stop();
		}

		/// <summary>
		/// Updates the measurement data presented with the viewer.
		/// </summary>
		public void UpdateMeasurementData()
		{
			// Loads the result for the current accessor's bounds right away, so callers such as
			// SelectShape can read AnalyzerResult before the delayed rebuild runs.
			ImageAccessor imgAccessor = this.CurrentImageAccessor;
			if (null == imgAccessor)
				return;

			ImageDocument image = imgAccessor.Container as ImageDocument;
			if (null == image)
				return;

			if(LocalAnalyzerResult == false)
				AnalyzerResult = Analyzer2dPersister.GetAnalyzer2dResult(image, imgAccessor.Bounds);

			TriggerUpdateMeasurementData();
		}

		/// <summary>
		/// Updates the measurement data presented with the viewer.
		/// </summary>
		public void UpdateMeasurementData(int regionClassID, int regionID)
		{
			ImageAccessor imgAccessor = this.CurrentImageAccessor;
			if (null == imgAccessor)
				return;

			ImageDocument image = imgAccessor.Container as ImageDocument;
			if (null == image)
				return;
			
			if(LocalAnalyzerResult == false)
				AnalyzerResult = Analyzer2dPersister.GetAnalyzer2dResult(image, imgAccessor.Bounds);
			
			TriggerUpdateMeasurementData(regionClassID, regionID);
		}

		/// <summary>
		/// Reloads the result, then builds a new aggregator from the region decorator and shapes
		/// data, attaches the class filter and applies fill, opacity and visibility. It returns
		/// early when there is no accessor, no image document or no result. The data and metadata
		/// modified flags are captured before any overlay change and restored at the end, so a
		/// rebuild leaves the document's modified state as it was.
		/// </summary>
		void UpdateMeasurementData1(DispatcherTimerData dispatcherTimerData)
		{
			ImageAccessor imgAccessor = this.CurrentImageAccessor;
			if (null == imgAccessor)
				return;

			ImageDocument image = imgAccessor.Container as ImageDocument;
			if (null == image)
				return;
			
			if(LocalAnalyzerResult == false)
				AnalyzerResult = Analyzer2dPersister.GetAnalyzer2dResult(image, imgAccessor.Bounds);

			if( null == AnalyzerResult )
				return;
			
			if( IsMeasurementEnabled )
				OnPropertyChanged("FeatureVectors");

			bool dataChangedState = image.IsDataModified;
			bool metaDataChanged = image.IsMetadataModified;
				
			// Determine region layer.
			GraphicLayer regionLayer = Overlay.Layers.EnsureLayer("Regions");
			// The flags are set again on every rebuild, so they hold even if the layer was created
			// elsewhere with other flags.
			regionLayer.LayerFlags = GraphicLayerFlags.Printing
												| GraphicLayerFlags.AlwaysInverse
												| GraphicLayerFlags.Editable
												| GraphicLayerFlags.Visible
												| GraphicLayerFlags.Clippable
												| GraphicLayerFlags.Displayable;

			ShapeGraphics sg = null;

			// Create shapes layer if required.
			if (regionLayer.Elements.Count == 0)
			{
				GraphicLayer gl = Overlay.ActiveLayer;
				double gl_Opacity = 1;
				if (null != gl)
				{
					gl_Opacity = gl.Opacity;
				}
				if (null != gl)
				{
					gl.Opacity = gl_Opacity;
				}

				sg = new ShapeGraphics();
				regionLayer.Elements.Add(sg);
				
				// A newly created ShapeGraphics becomes the only selected overlay element.
				if (null != Overlay.SelectedElements)
				{
					Overlay.SelectedElements.Clear();
					Overlay.SelectedElements.Add(sg);
				}
			}

			// Determine offset used.
			Point offset1 = AnalyzerResult.ImageOffset;
			// The drawing offset is the result's image offset plus the accessor's start. Example:
			// an ImageOffset of (10, 5) with bounds starting at (100, 200) gives an offset of
			// (110, 205).
			Point offset2 = new Point(imgAccessor.Bounds.StartX, imgAccessor.Bounds.StartY);
			Point offset = new Point(offset1.X + offset2.X, offset1.Y + offset2.Y);

			if (regionLayer.Elements.Count > 0)
			{
				sg = regionLayer.Elements[0] as ShapeGraphics;
				if (null != sg)
				{
					// Create regions ...
					Regions2DCollectionShapesDataDecorator2 deco = new Regions2DCollectionShapesDataDecorator2(AnalyzerResult.RegionsCollection, RegionFill);

					// Without a setting no aggregator is built, and the ShapeGraphics keeps its
					// previous shapes; fill, opacity and visibility are still applied.
					if( null != ImageAnalysisSetting )
					{
						// The same offset is passed for both the region decorator and the shapes
						// data, so regions and shapes line up.
						agg = new ShapesDataAggregator(deco, offset, AnalyzerResult.ShapesData, offset);
						SetFilter(agg);
						sg.Shapes = agg;
					}
					// These are called again because the new aggregator holds new decorators that
					// have not yet received the current options.
					UpdateRegionFill();
					UpdateRegionOpacity();
					UpdateShowShapes();
					
					// Measuring takes place in image coordinates.
					sg.ContainerViewport = new Rect(imgAccessor.Bounds.StartX, imgAccessor.Bounds.StartY,
						imgAccessor.Bounds.SizeX, imgAccessor.Bounds.SizeY);
				}
			}
			
			image.IsDataModified = dataChangedState;
			image.IsMetadataModified = metaDataChanged;
		}

		/// <summary>
		/// Leaves agg.Filter untouched when there is no setting or no selected class. The lambda
		/// captures the class ID and ShowAllRegions by value: with showAll set it passes every
		/// shape set; otherwise it passes only sets whose decoded class ID equals the captured one.
		/// </summary>
		private void SetFilter(ShapesDataAggregator agg)
		{
			if( null == ImageAnalysisSetting )
				return;

			RegionClass rc = ImageAnalysisSetting.SelectedRegionClass;
			if( null == rc )
				return;
			
			int selID = rc.ID;
			bool showAll = ShowAllRegions;
			agg.Filter = (reg) =>
			{
				if (showAll)
				{
					return true;
				}
				DrawShapesType drawShapesType = default(DrawShapesType);
				int drawShapesID = 0;
				// DecodeShapesID splits the composite shapes ID into a class ID and a draw type,
				// and only the class ID is compared.
				Zenlelio.Micro.Analyzing.Measurement.Measure2dDraw.DecodeShapesID(reg.ShapesID, out drawShapesID, out drawShapesType);
				if (drawShapesID == selID)
				{
					return true;
				}
				return false;
			};
		}
#endregion

		#region synchronization

		/// <summary>
		/// The highlight is cleared first, so each click leaves at most one shape highlighted. A
		/// missing setting, class or hit, or a hit from another class, reports -1. Only a matching
		/// hit is highlighted, reported with its shape ID, and ends the hit test through
		/// ContinueHitTest.
		/// </summary>
		void sg_ShapeHit(object sender, ShapeGraphics.ShapeHitEventArgs args)
		{
			ShapeGraphics sg = sender as ShapeGraphics;
			if (null == sg)
				return;
			
			sg.ClearHilite();

			if( null == ImageAnalysisSetting )
			{
				RaiseShapeHit(-1);
				return;
			}

			RegionClass rc = ImageAnalysisSetting.SelectedRegionClass;
			if( null == rc )
			{
				RaiseShapeHit(-1);
				return;
			}

			if( null == args.ShapesHit )
			{
				RaiseShapeHit(-1);
				return;
			}

			DrawShapesType drawShapesType = default(DrawShapesType);
			int drawShapesID = 0;

			Zenlelio.Micro.Analyzing.Measurement.Measure2dDraw.DecodeShapesID(args.ShapesHit.ShapesID, out drawShapesID, out drawShapesType);
			if (rc.ID != drawShapesID)
			{
				RaiseShapeHit(-1);
				return;
			}
			
			// The composite ShapesID of the hit set and the single shape's ID together identify
			// what to highlight.
			sg.AddHilite(args.ShapesHit.ShapesID, args.ShapeHit.ShapeID, HiLiteMode.Default);
			RaiseShapeHit(args.ShapeHit.ShapeID);

			args.ContinueHitTest = false;
		}

		/// <summary>
		/// Does nothing without a setting or a selected class; otherwise it forwards that class's
		/// ID.
		/// </summary>
		internal void SelectShape(int id, bool updateMeasure)
		{
			if( null == ImageAnalysisSetting )
				return;

			RegionClass rc = ImageAnalysisSetting.SelectedRegionClass;
			if( null == rc )
				return;

			SelectShape(rc.ID, id, updateMeasure);
		}

		/// <summary>
		/// Does nothing until the Regions layer has an element. With updateMeasure set, a rebuild
		/// is scheduled and the view scrolls so the region comes into sight; otherwise only the
		/// ShapeGraphics viewport is refreshed. In both cases the shape is highlighted at the end.
		/// </summary>
		internal void SelectShape(int classid, int id, bool updateMeasure)
		{
			LayersViewModel layers = this.Overlay;
			GraphicLayerCollection glc = layers.Layers;
			GraphicLayer gl = glc.EnsureLayer("Regions");
                                
            if(gl.Elements.Count > 0)
			{
				ShapeGraphics sg = gl.Elements[0] as ShapeGraphics;
				if (null == sg)
					return;

				if (updateMeasure)
				{
					UpdateMeasurementData(classid, id);

					Point offset = new Point(ImageAccessorBounds.StartX, ImageAccessorBounds.StartY);
					RegionClass rc = ImageAnalysisSetting.SelectedRegionClass;
					if (null != rc && null != AnalyzerResult)
					{
						Regions2d regions = AnalyzerResult.RegionsCollection[rc.Name];
						if (null != regions)
						{
							Region2d reg = regions.ItemAtID(id);
							if (null != reg)
							{
								int x, y, width, height;
								reg.GetBoundingRectangle(out x, out y, out width, out height);
								Rect vp = Viewport;
								// The bounding box's x range and y range are each tested against
								// the viewport with Common.IsInside1, and both tests must pass for
								// no scroll to happen.
								bool inside = Common.IsInside1(x, x + width, (int)vp.X, (int)(vp.X + vp.Width));
								inside = inside && Common.IsInside1(y, y + height, (int)vp.Y, (int)(vp.Y + vp.Height));
								
								
								if (!inside)
								{
									// Centers the region in the viewport. Example: x = 300, width
									// = 41, viewport width 200, offset.X 100 gives 300 + 20 - 100
									// + 100 = 320, because width / 2 is integer division before
									// the double arithmetic.
									double newX = x + width / 2 - vp.Width / 2 + offset.X;
									double newY = y + height / 2 - vp.Height / 2 + offset.Y;

									ViewportOrigin = new Point(0, 0);
									ViewportOrigin = new Point(newX, newY);
								}
							}
						}
					}
				}
				else
				{
					// Without a measurement update, only the ShapeGraphics viewport is set to the
					// current accessor's bounds, and nothing happens when there is no accessor.
					ImageAccessor imgAccessor = this.CurrentImageAccessor;
					if (null == imgAccessor)
						return;

					sg.ContainerViewport = new Rect(imgAccessor.Bounds.StartX, imgAccessor.Bounds.StartY,
						imgAccessor.Bounds.SizeX, imgAccessor.Bounds.SizeY);
				}

				// Select the hit shape...
				sg.ClearHilite();
				sg.AddHilite(classid, id, HiLiteMode.Default);
			}
		}

		/// <summary>
		/// Gets or sets the ShapeHitEnable property.
		/// </summary>
		public bool ShapeHitEnable
		{
			// The field is stored before the layer lookup, so the value is kept even when no
			// Regions layer exists yet.
			get
			{
				return shapeHitEnable;
			}

			set
			{
				//do not enable/disable shape hits is ImaGene (no table)
				if (!IsTableEnabled)
					return;
				
				shapeHitEnable = value;

				GraphicLayer gl = Overlay.Layers.FindFirstLayer("Regions");
				
				if (null == gl)
					return;

				Overlay.ActiveLayer = gl;

				ShapeGraphics sg = null;

				// The ShapeGraphics is ensured and selected only when the overlay has a selection
				// collection; otherwise sg stays null and the hit subscription is left as it was.
				if (null != Overlay.SelectedElements)
				{
					if (gl.Elements.Count == 0)
					{
						sg = new ShapeGraphics();
						gl.Elements.Add(sg);

						Overlay.SelectedElements.Clear();
						Overlay.SelectedElements.Add(sg);
					}
					else
					{
						sg = gl.Elements[0] as ShapeGraphics;

						Overlay.SelectedElements.Clear();
						Overlay.SelectedElements.Add(sg);
					}
				}

				if (null != sg)
				{
					if (shapeHitEnable)
					{
						// Removing before adding keeps exactly one subscription no matter how
						// often the property is set to true.
						sg.ShapeHit -= new EventHandler<ShapeGraphics.ShapeHitEventArgs>(sg_ShapeHit);
						sg.ShapeHit += new EventHandler<ShapeGraphics.ShapeHitEventArgs>(sg_ShapeHit);
					}
					else
					{
						// remove since for region redraw shape hit not necessary and would lead to refresh
						sg.ShapeHit -= new EventHandler<ShapeGraphics.ShapeHitEventArgs>(sg_ShapeHit);
						sg.ClearHilite();
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Reads the ShowShapes property, so both the setter and each rebuild bring the layer in
		/// line with it.
		/// </summary>
		void UpdateShowShapes()
		{
			GraphicLayer regionLayer = Overlay.Layers.FindFirstLayer("Regions");
			if (null == regionLayer)
				return;
			
			if (ShowShapes)
			{
				regionLayer.Visibility = Visibility.Visible;
			}
			else 
			{
				regionLayer.Visibility = Visibility.Hidden;	
			}
		}

		/// <summary>
		/// Sets DrawRegionsFilled on each decorator the aggregator hands to the lambda; the lambda
		/// returns false once it has set one and true otherwise. Reassigning Shapes to itself
		/// redraws the fill, and IsModified is put back if that reassignment changed it. A missing
		/// accessor or image document returns from the whole method, skipping the redraw.
		/// </summary>
		void UpdateRegionFill()
		{
			GraphicLayer regionLayer = Overlay.Layers.FindFirstLayer("Regions");
			if (null != regionLayer)
			{
				foreach (GraphicElement element in regionLayer.Elements)
				{
					ShapeGraphics sg = element as ShapeGraphics;
					if (null != sg)
					{
						ShapesDataAggregator sda = sg.Shapes as ShapesDataAggregator;
						if (null != sda)
						{
							sda.Apply(sd =>
							{
								IRegion2dDecoratorOptions deco = sd as IRegion2dDecoratorOptions;
								if (null != deco)
								{
									deco.DrawRegionsFilled = RegionFill;
									return false;
								}
								return true;
							});

							ImageAccessor imgAccessor = this.CurrentImageAccessor;
							if (null == imgAccessor)
								return;

							ImageDocument imgD = imgAccessor.Container as ImageDocument;
							if (null == imgD)
								return;

							bool dataChangedState = imgD.IsModified;

							sg.Shapes = sg.Shapes; // to get the fill color update

							bool newDataChangedState = imgD.IsModified;
							if (newDataChangedState != dataChangedState)
							{
								imgD.IsModified = dataChangedState;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the Regions layer does not exist yet; the next rebuild applies the
		/// opacity again.
		/// </summary>
		void UpdateRegionOpacity()
		{
			GraphicLayer regionLayer = Overlay.Layers.FindFirstLayer("Regions");
			if (null != regionLayer)
				regionLayer.Opacity = RegionOpacity;
		}

		#region data table creation

		/// <summary>
		/// Gets or sets the table creation available.
		/// </summary>
		public bool CreateTablesEnabled
		{
			get
			{
				return createTablesEnabled;
			}

			set
			{
				createTablesEnabled = value;
				OnPropertyChanged("CreateTablesEnabled");
			}
		}

		
		public bool IsMeasurementEnabled
		{
			get
			{
				return isMeasurementEnabled;
			}

			set
			{
				isMeasurementEnabled = value;
				OnPropertyChanged("IsMeasurementEnabled");
			}
		}

		/// <summary>
		/// Gets or sets the Analyzer2dResult
		/// </summary>
		public Analyzer2dResult AnalyzerResult
		{
			get
			{
				return analyzerResult;
			}

			set
			{
				// Raises no change notification, and the rebuild reads this property rather than
				// the field.
				analyzerResult = value;
			}
		}

		/// <summary>
		/// Gets or sets the ShowTables property.
		/// </summary>
		public bool ShowTable
		{
			get
			{
				return showTable;
			}

			set
			{
				showTable = value;
				OnPropertyChanged("ShowTable");
			}
		}
		
		public bool IsCheckEnabled
		{
			// Always true.
			get { return true; }
		}

		#endregion

		#region region instance collection creation

		Region2dInstanceCollection regionInstanceCollection = null;

		/// <summary>
		/// Gets or sets the region instance collection.
		/// </summary>
		public Region2dInstanceCollection RegionInstanceCollection
		{
			get
			{
				return regionInstanceCollection;
			}

			set
			{
				regionInstanceCollection = value;
				OnPropertyChanged("RegionInstanceCollection");
			}
		}

		Region2dInstance selectedRegionInstance;
		/// <summary>
		/// Gets or sets the selected region instance.
		/// </summary>
		public Region2dInstance SelectedRegionInstance
		{
			get
			{
				return selectedRegionInstance;
			}

			internal set
			{
				selectedRegionInstance = value;
				OnPropertyChanged("SelectedRegionInstance");
			}
		}
		#endregion

		#region data table view
		
		/// <summary>
		/// Gets or sets whether the data table is shown.
		/// </summary>
		public bool IsTableEnabled
		{
			get
			{
				return isTableEnabled;
			}

			set
			{
				isTableEnabled = value;
				OnPropertyChanged("IsTableEnabled");
				// The two column width getters depend on this flag, so their notifications are
				// raised with it.
				OnPropertyChanged("DataColumnWidth");
				OnPropertyChanged("ImageColumnWidth");
			}
		}
		
		
		// feature text
		string featureText;
		public string FeatureText
		{
			get
			{
				return featureText;
			}
			set
			{
				featureText = value;
				OnPropertyChanged("FeatureText");
			}
		}

		
		/// <summary>
		/// Star sizing: with the table enabled the split is 40:60 between data and image; with it
		/// disabled it is 0:100, so the image takes the full width.
		/// </summary>
		public GridLength DataColumnWidth
		{
			get
			{
				if (IsTableEnabled)
					return new GridLength(40, GridUnitType.Star);
				
				return new GridLength(0, GridUnitType.Star);
			}
		}
		
		public GridLength ImageColumnWidth
		{
			get
			{
				if (IsTableEnabled)
					return new GridLength(60, GridUnitType.Star);
				
				return new GridLength(100, GridUnitType.Star);
			}
		}
		#endregion

		#region data table creation

		/// <summary>
		/// Creates data table for all region class arrangements.
		/// </summary>
		public void CreateDataTable()
		{
			// Restarting the timer on every call merges calls less than 100 ms apart into a single
			// table creation.
			if (dispatcherTimerUpdate1 == null)
			{
				dispatcherTimerUpdate1 = new DispatcherTimer();
				dispatcherTimerUpdate1.Tick += CreateDataTableEvent;
			}
			dispatcherTimerUpdate1.Stop();
			dispatcherTimerUpdate1.Interval = new TimeSpan(0, 0, 0, 0, 100);
			dispatcherTimerUpdate1.Start();
		}

		void CreateDataTableEvent(object sender, EventArgs e)
		{
			using (new OverrideCursor(Cursors.Wait))
			{
				CreateDataTable1();
			}

			// Stopped after the work, so each restart creates the tables only once.
			dispatcherTimerUpdate1.Stop();
		}

		
		
		/// <summary>
		/// Uses the document name up to its first dot, e.g. "cells.tif" becomes "cells", for the
		/// titles "&lt;name&gt; Region" and "&lt;name&gt; Regions". Any open table with either
		/// title is closed and replaced by a new TableDocument. Events stay off during filling, and
		/// both tables are added to the container area afterward.
		/// </summary>
		void CreateDataTable1()
		{
			ImageDocument imgDoc = this.Data as ImageDocument;
			if (null == imgDoc) return;

			if (null == ImageAnalysisSetting)
				return;

			string docName = imgDoc.Name;
			string[] docNameSplitted = docName.Split('.');
			if (docNameSplitted.Length < 1)
				return;
			
			docName = docNameSplitted[0];
			
			
			DocumentContainerArea dca = DocumentContainerArea.Instance;

			// create yx table
			string totitle = docName + " Region";
			TableDocument tableDstYx = dca.TryFindItemByName("DataTable", totitle) as TableDocument;
			if (null != tableDstYx)
			{
				DocumentContainerArea.Instance.CloseItem(tableDstYx);
				tableDstYx = null;
			}

			if (null == tableDstYx)
			{
				tableDstYx = new TableDocument();
				
				tableDstYx.Name = totitle;
			}

			// Disable all events.
			bool tableDstYxEventsEnabled = true;
			// The ref argument receives the events' previous state, and the restore call below
			// passes that state back.
			tableDstYx.EnableEvents(false, ref tableDstYxEventsEnabled);

			
			// create zrg profile table
			totitle = docName + " Regions";
			TableDocument tableDstRegs = dca.TryFindItemByName("DataTable", totitle) as TableDocument;
			if (null != tableDstRegs)
			{
				DocumentContainerArea.Instance.CloseItem(tableDstRegs);
				tableDstRegs = null;
			}

			if (null == tableDstRegs)
			{
				tableDstRegs = new TableDocument();
				tableDstRegs.Name = totitle;
			}

			// Disable all events.
			bool tableDstRegsEventsEnabled = true;
			tableDstRegs.EnableEvents(false, ref tableDstRegsEventsEnabled);

			
			


			// Now...fill tables with data...

			// Both destination tables are filled from the image document in one call while their
			// events are off.
			DataTableCreater.FillTables(imgDoc, tableDstYx, tableDstRegs, null);
			
			
			// Restore events and add the new table documents to container area.
			tableDstYx.EnableEvents(tableDstYxEventsEnabled, ref tableDstYxEventsEnabled);
			dca.Add(tableDstYx);
			
			tableDstRegs.EnableEvents(tableDstRegsEventsEnabled, ref tableDstRegsEventsEnabled);
			dca.Add(tableDstRegs);
		}

		/// <summary>
		/// Builds the union of the source tables' columns by caption and returns, per region class,
		/// a map from source column to destination column. Example: class A with [Area, Perimeter]
		/// and class B with [Area, Circularity] give destination [Area, Perimeter, Circularity], A
		/// = [0, 1] and B = [0, 2]. A column's unit comes from the first table that brings its
		/// caption, and skipped classes leave a null entry.
		/// </summary>
		int[][] CreateDataTable(TableDocument tableDst, TableDocumentCollection tables, List<RegionClass> rcList)
		{
			List<System.Data.DataColumn> columnsList = new List<System.Data.DataColumn>();
			List<string> columnsUnitList = new List<string>();
			int[][] columnLut = new int[rcList.Count][];

			for (int i = 0; i < rcList.Count; i++)
			{
				RegionClass rc = rcList[i];
				if (null == rc)
					continue;

				if (!tables.Contains(rc.ID.ToString()))
                    continue;

                TableDocument tableSrc = tables[rc.ID.ToString()];
                if (null == tableSrc)
                    continue;

				int nCols = tableSrc.Columns.Count;
				List<int> lut = new List<int>();
				for (int j = 0; j < nCols; j++)
				{
					int index = 0;
					System.Data.DataColumn col = tableSrc.Columns[j];
					string header = col.Caption;
					int found = columnsList.FindIndex(curCol => curCol.Caption == header);
					if (found >= 0)
					{
						index = found;
					}
					else
					{
						System.Data.DataColumn newcol = new System.Data.DataColumn(col.Caption, col.DataType, col.Expression);
						columnsUnitList.Add(tableSrc.TableConfigView.Columns[j].ColumnUnit);
						columnsList.Add(newcol);
						index = columnsList.Count - 1;
					}
					lut.Add(index);
				}
				columnLut[i] = lut.ToArray();
			}

			for (int i = 0; i < columnsList.Count; i++)
			{
				tableDst.Columns.Add(columnsList[i]);
				tableDst.TableConfigView.Columns[i].ColumnUnit = columnsUnitList[i];
			}

			return columnLut;
		}

		/// <summary>
		/// Expects the map that CreateDataTable produced from the same rcList order. It skips the
		/// same classes by the same tests, so null map entries are never read. Each source row
		/// becomes one new destination row, with every value placed at its mapped column.
		/// </summary>
		void AppendDataTable(TableDocument tableDst, TableDocumentCollection tables, List<RegionClass> rcList, int[][] columnLut)
		{
			for (int i = 0; i < rcList.Count; i++)
			{
				RegionClass rc = rcList[i];
				if (null == rc)
					continue;

				if (!tables.Contains(rc.ID.ToString()))
                    continue;

                TableDocument tableSrc = tables[rc.ID.ToString()];
                if (null == tableSrc)
                    continue;

				int[] lu = columnLut[i];

				int nCols = tableSrc.Columns.Count;
				int nRows = tableSrc.Rows.Count;
				for (int a = 0; a < nRows; a++)
				{
					System.Data.DataRow rowSrc = tableSrc.Rows[a];
					System.Data.DataRow rowNew = tableDst.NewRow();
					for (int b = 0; b < nCols; b++)
					{
						rowNew[lu[b]] = rowSrc[b];
					}
					tableDst.Rows.Add(rowNew);
				}
			}
		}

		#endregion
	}
}
