/*
 * Watches a 2D image view's overlay, its layers, graphic elements and display setting through weak
 * listeners, and turns their change notifications into measurement calls on a recorder kept in the
 * image document's custom storage. A host control hands itself over in InitializeAsPlugIn.
 * Activate then registers the feature-selection command, hooks the listeners and queues a full
 * measurement pass at ApplicationIdle priority; Deactivate removes both.
 * OnObservedObjectPropertyChanged and OnObservedObjectCollectionChanged route each notification by
 * sender type to a handler that measures at once, queues an idle pass, or moves listeners to new
 * objects. Two pending flags keep at most one idle pass of each kind queued, and the private
 * TestMeasure routines time sequential and Parallel LINQ ways of computing intensity and area per
 * region.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Controls;
using CyriTix.Primitives;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Microsoft.CSharp.RuntimeBinder;
using System.CodeDom.Compiler;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Analyzing.Graphics;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using System.ComponentModel.Design;
using System.Threading;
using System.Collections.Concurrent;
using System.Linq;
using GraphicElement = Zenlelio.Micro.Graphics.GraphicElement;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
	/// <summary>
	/// Marked as a plug-in for Image2dViewControl. When hosted that way, InitializeAsPlugIn
	/// receives the control and subscribes to its viewer, activation and measure-enabled events.
	/// Apart from syncObject, state lives in plain fields that the UI-thread handlers read and
	/// write without locking.
	/// </summary>
	[PlugIn("Image2dViewControl")]
	public class InteractiveGraphicsMeasurementViewModel : IPropertyChangedHandler, ICollectionChangedHandler, IPlugInInitialize
	{
		
		/// <summary>
		/// Held by MakeMeasurementsAysnc, which runs on a thread-pool thread through BeginInvoke,
		/// so background measurements run one at a time. Measurements started by the UI-thread
		/// handlers do not take this lock.
		/// </summary>
		private object syncObject = new object();
		/// <summary>
		/// Weak, so this instance does not keep the overlay alive. Overlay returns null once the
		/// target is collected, and most handlers stop on that null.
		/// </summary>
		private WeakReference overlayReference;
		/// <summary>
		/// Created by the first StartListening call for a property source, with this instance as
		/// the handler.
		/// </summary>
		private WeakPropertyChangedEventListener propertyListener;
		/// <summary>
		/// Created by the first StartListening call for a collection source, with this instance as
		/// the handler.
		/// </summary>
		private WeakCollectionChangedEventListener collectionListener;
		/// <summary>
		/// Cached by the InteractiveMeasurementRecorder getter on its first successful access and
		/// replaced when the view's document carries a different measurement storage.
		/// </summary>
		private InteractiveMeasurementRecorder interactiveMeasurementRecorder;
		/// <summary>
		/// Mirrors the host control's IsMeasureEnabled. While false, the recorder getter returns
		/// null, and that null makes the handlers skip their measurement work.
		/// </summary>
		private bool isMesureEnabled = true;
		/// <summary>
		/// Set when a full idle pass is queued and cleared when that pass runs. Further triggers
		/// before then are dropped; for example, three CurrentImageAccessor changes in one burst
		/// produce a single MakeMeasurement call.
		/// </summary>
		private bool measurementPending;
		/// <summary>
		/// Same role as measurementPending, but for the idle update of image-relative-time values
		/// queued by display-setting changes.
		/// </summary>
		private bool updateMeasurementPending;
		/// <summary>
		/// Host control: set in InitializeAsPlugIn, cleared in UninitializeAsPlugIn, and kept so
		/// the four event subscriptions can be removed again.
		/// </summary>
		private Image2dViewControl image2dViewControl;
		/// <summary>
		/// Filled on first read by DisabledLayerUsages.
		/// </summary>
		private Collection<string> disabledLayerUsages;


		/// <summary>
		/// Used on the plug-in path. Overlay stays null until Initialize or InitializeAsPlugIn
		/// supplies one.
		/// </summary>
		public InteractiveGraphicsMeasurementViewModel()
		{
		}

		/// <summary>
		/// Only stores the weak reference. No listeners are attached until Activate runs or Overlay
		/// is assigned.
		/// </summary>
		public InteractiveGraphicsMeasurementViewModel(LayersViewModel layersViewModel)
		{
			Initialize(layersViewModel);
		}

		public bool IsMeasureEnabled
		{
			get { return isMesureEnabled; }
			set { isMesureEnabled = value; }
		}

		/// <summary>
		/// Returns null when there is no overlay or view, or when measuring is disabled. The
		/// handlers use that null as their signal to do nothing.
		/// </summary>
		public InteractiveMeasurementRecorder InteractiveMeasurementRecorder
		{
			get
			{
				if (Overlay == null || Overlay.View == null || !IsMeasureEnabled)
				{
					return null;
				}

				ImageDocument document = Overlay.View.Data as ImageDocument;
				// The lookup by name reuses any measurement storage the document already
				// carries, so measurements accumulate in one place per document.
				InteractiveMeasurementStorage storage = document == null ? null : document.CustomStorage.StorageItems.Find("InteractiveMeasurementStorage") as InteractiveMeasurementStorage;
				// If the view data is not an ImageDocument, the field stays null and every call
				// returns null.
				if (document != null && (interactiveMeasurementRecorder == null || interactiveMeasurementRecorder.InteractiveMeasurementStorage != storage))
				{
					if (storage == null)
					{
						// A new storage is added to the document first and then initialized from
						// that document.
						storage = new InteractiveMeasurementStorage();
						document.CustomStorage.StorageItems.Add(storage);
						storage.InitializeFrom(document);
					}

					interactiveMeasurementRecorder = new InteractiveMeasurementRecorder(storage);
				}

				return interactiveMeasurementRecorder;
			}
		}

		/// <summary>
		/// Resolves the weak reference on every read, so two consecutive reads can differ if the
		/// target is collected in between.
		/// </summary>
		public LayersViewModel Overlay
		{
			get
			{
				if (overlayReference == null)
				{
					return null;
				}

				return overlayReference.Target as LayersViewModel;
			}

			set
			{
				// Moves the subscriptions from the old overlay to the new one. If the old target
				// has been collected, Overlay reads null and the unregister call does nothing.
				// Assigning null only clears the old subscriptions.
				if (Overlay != value)
				{
					// clear event registration for old overlay
					UnregisterPropertyChangedEvents(Overlay);

					// use weak reference for overlay
					overlayReference = new WeakReference(value);

					// register new property changed events
					RegisterPropertyChangedEvents(value);
				}
			}
		}

		/// <summary>
		/// Layers whose Usage string is in this list get no element listeners and are skipped by
		/// SetGraphicElementsMeasureable. The entries are the enum names produced by ToString, so
		/// they match layer Usage values by exact string. The collection is public and mutable, so
		/// entries added before Activate take effect there.
		/// </summary>
		public Collection<string> DisabledLayerUsages
		{
			get
			{
				if (disabledLayerUsages == null)
				{
					disabledLayerUsages = new Collection<string>();
					disabledLayerUsages.Add(GraphicLayerUsage.Temp.ToString());
					disabledLayerUsages.Add(GraphicLayerUsage.GeometrySketch.ToString());
				}

				return disabledLayerUsages;
			}
		}

		
		/// <summary>
		/// Replaces the weak reference without moving any listeners, unlike the Overlay setter.
		/// Callers attach listeners themselves, as OnViewChanged does, or leave it to Activate.
		/// </summary>
		public void Initialize(LayersViewModel layersViewModel)
		{
			overlayReference = new WeakReference(layersViewModel);
		}

		/// <summary>
		/// Removes the command target and the listeners before adding them again, so repeated
		/// Activate calls start from the same state. When measuring is disabled, only the command
		/// is registered.
		/// </summary>
		public void Activate()
		{
			ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(this);
			ApplicationCommandManager.Instance.RegisterActiveCommandTarget(this,
				 ExtendedCommands.SelectMeasureFeatures, SelectMeasureFeatures,
				 CanSelectMeasureFeaturesExecute);

			UnregisterPropertyChangedEvents(Overlay);

			if (IsMeasureEnabled)
			{
				RegisterPropertyChangedEvents(Overlay);
				// Fills in feature info for existing elements before the idle pass queued next, so
				// that pass sees every measurable element.
				SetGraphicElementsMeasureable();
				StartMeasurementOnIdle();
			}
		}

		/// <summary>
		/// Detaches only from the overlay currently referenced. If the weak target is already gone,
		/// its listeners are left to the weak listener objects.
		/// </summary>
		public void Deactivate()
		{
			UnregisterPropertyChangedEvents(Overlay);

			ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(this);
		}

		/// <summary>
		/// Moves the listeners from the old view's overlay to the new one. Unlike Activate, this
		/// registers them regardless of IsMeasureEnabled; the recorder null check still stops
		/// measuring when it is off.
		/// </summary>
		public void OnViewChanged(ImageViewModel oldView, ImageViewModel activeView)
		{
			if (oldView != null)
			{
				UnregisterPropertyChangedEvents(oldView.Overlay);
			}

			if (activeView == null)
			{
				return;
			}

			Initialize(activeView.Overlay);
			RegisterPropertyChangedEvents(activeView.Overlay);

			// Queues a remeasure when there is no old view, when the data differs, when an
			// accessor appears, or when the accessor bounds change on the same data. Switching
			// between two views of one document with equal bounds queues nothing.
			if (oldView == null || oldView.Data != activeView.Data ||
				 (oldView.CurrentImageAccessor == null && activeView.CurrentImageAccessor != null) ||
				 ((oldView.Data == activeView.Data && oldView.CurrentImageAccessor != null && activeView.CurrentImageAccessor != null)
				  && oldView.CurrentImageAccessor.Bounds != activeView.CurrentImageAccessor.Bounds))
			{
				StartMeasurementOnIdle();
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when no window is registered under "FeatureSelector".
		/// Without an application context or the shared ElementFeatureSelectionViewModel, it
		/// returns without showing anything.
		/// </summary>
		public void SelectMeasureFeatures(GraphicElementCollection elements)
		{
			FeatureSelectorWindow window = WindowManager.GetWindow("FeatureSelector") as FeatureSelectorWindow;
			if (window == null)
			{
				throw new InvalidOperationException("Can not find feature selection window");
			}

			if (ApplicationContext.Current != null)
			{
				ObjectDataProvider dataProvider = ObjectNamespaceDictionary.Instance["ElementFeatureSelectionViewModel"] as ObjectDataProvider;
				if (dataProvider != null)
				{
					ElementFeatureSelectionViewModel viewModel = dataProvider.Data as ElementFeatureSelectionViewModel;
					if (viewModel != null)
					{
						// The shared view model gets the elements and is marked active here;
						// OnFeatureSelectorWindowClosed processes the result and clears the flag.
						viewModel.Elements = elements;
						viewModel.IsActivated = true;

						window.DataContext = viewModel;
						window.Closed += OnFeatureSelectorWindowClosed;
						WindowManager.ShowWindow("FeatureSelector");
					}
				}
			}
		}


		/// <summary>
		/// Routes each notification by the runtime type of the sender. A sender matching none of
		/// the four types is ignored.
		/// </summary>
		public void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is ImageViewModel)
			{
				OnViewPropertyChanged(sender, e);
			}
			else if (sender is LayersViewModel)
			{
				OnOverlayPropertyChanged(sender, e);
			}
			else if (sender is GraphicElement)
			{
				OnElementPropertyChanged(sender, e);
			}
			else if (sender is DisplaySetting)
			{
				OnDisplaySettingPropertyChanged(sender, e);
			}
		}

		/// <summary>
		/// Only element collections are observed. The overlay reports a replaced set of layers
		/// through its "Layers" property instead.
		/// </summary>
		public void OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (sender is GraphicElementCollection)
			{
				OnElementsCollectionChanged(sender, e);
			}
		}

		/// <summary>
		/// Copies the flag before calling Activate or Deactivate, so Activate's IsMeasureEnabled
		/// check and the recorder getter already see the new value.
		/// </summary>
		private void Image2dViewControl_IsMeasureEnabledChanged(object sender, EventArgs e)
		{
			Image2dViewControl image2dViewControl = sender as Image2dViewControl;
			if (image2dViewControl == null)
			{
				return;
			}

			this.IsMeasureEnabled = image2dViewControl.IsMeasureEnabled;

			if (image2dViewControl.IsMeasureEnabled)
			{
				this.Activate();
			}
			else
			{
				this.Deactivate();
			}
		}

		private void Image2dViewControl_ViewDeactived(object sender, EventArgs e)
		{
			Deactivate();
		}

		private void Image2dViewControl_ViewActivated(object sender, EventArgs e)
		{
			Activate();
		}
		/// <summary>
		/// Enables the command when at least one selected element both can be measured and shows
		/// its measurement. For example, a selection made of a text annotation and a line whose
		/// measurement is hidden gives false. Other commands are left unhandled.
		/// </summary>
		private void CanSelectMeasureFeaturesExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Command == ExtendedCommands.SelectMeasureFeatures)
			{
				bool canExecute = false;
				if (Overlay != null && Overlay.SelectedElements != null && Overlay.SelectedElements.Count >= 1)
				{
					foreach (GraphicElement item in Overlay.SelectedElements)
					{
						if (item.CanMeasureEnable && item.IsMeasurementVisible)
						{
							canExecute = true;
							break;
						}
					}
				}
				e.CanExecute = canExecute;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Relies on CanExecute having found a non-null Overlay with a selection.
		/// </summary>
		private void SelectMeasureFeatures(object sender, ExecutedRoutedEventArgs e)
		{
			SelectMeasureFeatures(Overlay.SelectedElements);
		}

		#region PlugIn

		/// <summary>
		/// Returns true for any context, but does work only for an Image2dViewControl. The overlay
		/// is stored before Activate runs, because Activate needs it to attach listeners and queue
		/// the first pass.
		/// </summary>
		bool IPlugInInitialize.InitializeAsPlugIn(object context)
		{
			// Handle the viewer changed event of a 2D image view control
			if (context is Image2dViewControl)
			{
				this.image2dViewControl = (Image2dViewControl)context;

				Image2dViewModel image2dViewModel = this.image2dViewControl.Viewer as Image2dViewModel;
				if (image2dViewModel != null)
				{
					Initialize(image2dViewModel.Overlay);
				}

				// Takes the control's current flag so the first recorder access respects it.
				this.IsMeasureEnabled = this.image2dViewControl.IsMeasureEnabled;
				if (this.image2dViewControl.IsMeasureEnabled)
				{
					this.Activate();
				}

				this.image2dViewControl.ViewerChanged += new Image2dViewControl.ViewerChangedEventHandler(Image2dViewControl_ViewerChanged);
				this.image2dViewControl.ViewActivated += new EventHandler(Image2dViewControl_ViewActivated);
				this.image2dViewControl.ViewDeactived += new EventHandler(Image2dViewControl_ViewDeactived);
				this.image2dViewControl.IsMeasureEnabledChanged += new EventHandler(Image2dViewControl_IsMeasureEnabledChanged);
			}

			return true;
		}

		void IPlugInInitialize.UninitializeAsPlugIn()
		{
			if (this.image2dViewControl != null)
			{
				// Removing a newly constructed delegate works because delegates compare equal by
				// target and method, so these lines detach the handlers added in
				// InitializeAsPlugIn.
				this.image2dViewControl.ViewerChanged -= new Image2dViewControl.ViewerChangedEventHandler(Image2dViewControl_ViewerChanged);
				this.image2dViewControl.ViewActivated -= new EventHandler(Image2dViewControl_ViewActivated);
				this.image2dViewControl.ViewDeactived -= new EventHandler(Image2dViewControl_ViewDeactived);
				this.image2dViewControl.IsMeasureEnabledChanged -= new EventHandler(Image2dViewControl_IsMeasureEnabledChanged);
			}

			// Cleared even when the control was never set, so a second call finds null and does
			// nothing.
			this.image2dViewControl = null;
		}

		private void Image2dViewControl_ViewerChanged(object sender, ViewerChangedEventArgs e)
		{
			OnViewChanged(e.OldViewer, e.NewViewer);
		}

		/// <summary>
		/// Subscribes to the overlay, its view and the view's display setting, then to each layer's
		/// element collection and elements. Null members are skipped inside StartListening.
		/// </summary>
		private void RegisterPropertyChangedEvents(LayersViewModel layersViewModel)
		{
			if (layersViewModel != null)
			{
				StartListening(layersViewModel);

				// register view events
				if (layersViewModel.View != null)
				{
					StartListening(layersViewModel.View);
					StartListening(layersViewModel.View.DisplaySetting);
				}
				RegisterPropertyChangedEvents(layersViewModel.Layers);
			}
		}

		/// <summary>
		/// Mirrors the registration but does not consult DisabledLayerUsages, so it detaches from
		/// every layer, including those never registered.
		/// </summary>
		private void UnregisterPropertyChangedEvents(LayersViewModel layersViewModel)
		{
			if (layersViewModel != null)
			{
				StopListening(layersViewModel);

				// unregister view events
				if (layersViewModel.View != null)
				{
					StopListening(layersViewModel.View);
					StopListening(layersViewModel.View.DisplaySetting);
				}

				UnregisterPropertyChangedEvents(layersViewModel.Layers);
			}
		}

		private void RegisterPropertyChangedEvents(GraphicLayerCollection graphicLayers)
		{
			if (graphicLayers != null)
			{
				foreach (GraphicLayer graphicLayer in graphicLayers)
				{
					RegisterPropertyChangedEvents(graphicLayer);
				}
			}
		}

		private void UnregisterPropertyChangedEvents(GraphicLayerCollection graphicLayers)
		{
			if (graphicLayers != null)
			{
				foreach (GraphicLayer graphicLayer in graphicLayers)
				{
					UnregisterPropertyChangedEvents(graphicLayer);
				}
			}
		}

		/// <summary>
		/// Layers with a disabled usage get no listeners, so drawing on a temporary or sketch layer
		/// triggers no measurement.
		/// </summary>
		private void RegisterPropertyChangedEvents(GraphicLayer graphicLayer)
		{
			if (graphicLayer != null && IsMeasureEnabledOnLayer(graphicLayer))
			{
				StartListening((INotifyCollectionChanged)graphicLayer.Elements);
				foreach (GraphicElement graphicElement in graphicLayer.Elements)
				{
					StartListening(graphicElement);
				}
			}
		}


		private void UnregisterPropertyChangedEvents(GraphicLayer graphicLayer)
		{
			if (graphicLayer != null)
			{
				StopListening((INotifyCollectionChanged)graphicLayer.Elements);
				foreach (GraphicElement graphicElement in graphicLayer.Elements)
				{
					StopListening(graphicElement);
				}
			}
		}

		/// <summary>
		/// Does nothing while the recorder getter returns null. Scaling and pixel changes remeasure
		/// all layers at once; an accessor change is deferred to the idle pass.
		/// </summary>
		private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (InteractiveMeasurementRecorder == null)
			{
				return;
			}

			ImageViewModel imageView = sender as ImageViewModel;
			if (imageView == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case "Scaling":
					InteractiveMeasurementRecorder.MakeMeasurement(imageView.CurrentImageAccessor, Overlay.Layers, GraphicEditFlags.All, true);
					break;

				case "CurrentImageAccessor":
					StartMeasurementOnIdle();
					break;

				case "DocumentDataPixels":
					// A stopped overlay skips the immediate remeasure triggered by a change in the
					// document pixels.
					if (!Overlay.IsMeasureStopped)
					{
						InteractiveMeasurementRecorder.MakeMeasurement(imageView.CurrentImageAccessor, Overlay.Layers, GraphicEditFlags.All, true);
					}
					break;

				case "DisplaySetting":
					// listen to new displaysetting. if new image is with multi channels, we need to listen to "MergeChannel" property chagned of its displaysetting
					StopListening(imageView.DisplaySetting);
					StartListening(imageView.DisplaySetting);
					break;

				case "IsFocused":
					// Always unregistered and then registered only for a focused view, so the
					// command follows the view that has focus.
					ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(this);

					// register SelectMeasureFeature command for activated view
					if (imageView.IsFocused)
					{
						ApplicationCommandManager.Instance.RegisterActiveCommandTarget(this, ExtendedCommands.SelectMeasureFeatures, SelectMeasureFeatures, CanSelectMeasureFeaturesExecute);
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Handles overlay notifications without the recorder check for "Layers", so listeners
		/// follow a replaced set of layers even while measuring is off.
		/// </summary>
		private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Layers":
					LayersViewModel layersViewModel = sender as LayersViewModel;
					// OldLayers holds the previous set, so its element listeners are dropped
					// before the new set is hooked up.
					UnregisterPropertyChangedEvents(layersViewModel.OldLayers);

					RegisterPropertyChangedEvents(layersViewModel.Layers);
					break;

				case "ChangedElements":
					if (InteractiveMeasurementRecorder != null && Overlay.View != null)
					{
						// Measures only the elements the overlay reports as changed, not all
						// layers.
						InteractiveMeasurementRecorder.MakeMeasurement(Overlay.View.CurrentImageAccessor, Overlay.ChangedElements, GraphicEditFlags.All);
					}
					break;

				case "ElementDisplayId":
					// update data bound elements
					if (InteractiveMeasurementRecorder != null && Overlay.View != null)
					{
						// Refreshes only the "ElementID" values after display ids change.
						InteractiveMeasurementRecorder.UpdateMeasurements(Overlay.View.CurrentImageAccessor, Overlay.Layers, "ElementID");
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Handles Add and Remove only. Reset, Replace and Move change no subscriptions.
		/// </summary>
		private void OnElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
				// Returns before any new element is observed when measuring is off, so those
				// elements get no listeners until the layers are registered again.
				if (InteractiveMeasurementRecorder == null)
				{
					return;
				}
				foreach (Object item in e.NewItems)
				{
					GraphicElement graphicElement = item as GraphicElement;
					if (graphicElement != null)
					{
						// attach measurement data to graphic element. measurement data is only used to temporally measure data
						if (graphicElement.Metadata.ElementInfo == null)
						{
							graphicElement.Metadata.ElementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(graphicElement.Category);
						}

						// An element without feature info is forced to CanMeasureEnable false.
						// IsMeasurementVisible becomes true when the element can measure or
						// already showed values, and false whenever measuring is off.
						graphicElement.CanMeasureEnable = graphicElement.Metadata.ElementInfo != null ? graphicElement.CanMeasureEnable : false;
						graphicElement.IsMeasurementVisible = this.IsMeasureEnabled ? (graphicElement.CanMeasureEnable || graphicElement.IsMeasurementVisible) : false;

						// start listening to new added element property changed event.
						StopListening(graphicElement);
						StartListening(graphicElement);

						// Built per element, so each newly drawn element is measured in its own
						// call.
						List<GraphicElement> needMeasureElements = new List<GraphicElement>();
						// if new drawn graphic element, add it to the to be measured list
						if (Overlay.NewGraphicElementDrawn)
						{
							// An element still being drawn is not measured here. It is measured
							// later, when its IsDrawingFinished turns true.
							if (graphicElement.IsDrawingFinished)
							{
								needMeasureElements.Add(graphicElement);
							}
						}
						else if (graphicElement is FrequentAnnotationsGraphics &&
								 !string.IsNullOrEmpty(graphicElement.DataSource) && graphicElement.DataSource.StartsWith("ImageRelativeTime", StringComparison.Ordinal) &&
								 Overlay.View != null)
						{
							// FrequentAnntotationGraphics for image relative time
							InteractiveMeasurementRecorder.UpdateMeasurements(Overlay.View.CurrentImageAccessor, Overlay.Layers, FeatureHierarchy.ImageRelativeTime);
						}

						if (needMeasureElements.Count > 0 && Overlay.View != null)
						{
							InteractiveMeasurementRecorder.MakeMeasurement(Overlay.View.CurrentImageAccessor, needMeasureElements, GraphicEditFlags.All);
						}
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
			{
				// Non-element items cast to null, which StopListening ignores.
				foreach (Object item in e.OldItems)
				{
					GraphicElement graphicElement = item as GraphicElement;
					StopListening(graphicElement);
				}
			}
			else
			{
				// reset is not supported
			}
		}

		/// <summary>
		/// Remeasures one element according to the changed property. Every branch needs a view,
		/// because measurement reads its current image accessor.
		/// </summary>
		private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (InteractiveMeasurementRecorder == null)
			{
				return;
			}

			GraphicElement element = sender as GraphicElement;
			if (element == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case "StrokeThickness":
					// Only profile and rectangle-profile elements are remeasured when their stroke
					// thickness changes.
					if (Overlay.View != null && (element is ProfileGraphics || element is RectangleProfileGraphics))
					{
						InteractiveMeasurementRecorder.MakeMeasurement(Overlay.View.CurrentImageAccessor, element, GraphicEditFlags.All, true);
					}
					break;

				case "IsMeasurementVisible":
					// Feature info is filled in first, so the recorder can find it for elements
					// that were added without it.
					if (element.Metadata.ElementInfo == null)
					{
						element.Metadata.ElementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(element.Category);
					}
					if (Overlay.View != null)
					{
						// Passes the new visibility so the recorder can add or drop this element's
						// values.
						InteractiveMeasurementRecorder.MakeMeasurement(Overlay.View.CurrentImageAccessor, element, element.IsMeasurementVisible, GraphicEditFlags.All);
					}
					break;

				case "IsDrawingFinished":
					// Only the transition to finished measures. Resetting the flag to false does
					// nothing.
					if (!element.IsDrawingFinished)
					{
						break;
					}

					if (element.Metadata.ElementInfo == null)
					{
						element.Metadata.ElementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(element.Category);
					}

					// make measurement at here to update element. because progress relies on IsDrawingFinished for id tag, 
					// progress graphic's measurement is updated in OnElementsCollectionChanged.
					if (Overlay.View != null)
					{
						InteractiveMeasurementRecorder.MakeMeasurement(Overlay.View.CurrentImageAccessor, element, element.IsMeasurementVisible, GraphicEditFlags.All);
					}
					break;

				case "SelectedFeaturesChanged":
					if (Overlay.View != null)
					{
						InteractiveMeasurementRecorder.OnFeatureSelectionChanged(Overlay.View.CurrentImageAccessor, element);
					}
					break;

				case "Rotation":
					// A rotation is measured only while the element shows both values and handles,
					// and only with the Position edit flag.
					if (element.IsMeasurementVisible && element.HandleVisibility == Visibility.Visible && Overlay.View != null)
					{
						InteractiveMeasurementRecorder.MakeMeasurement(Overlay.View.CurrentImageAccessor, element, GraphicEditFlags.Position);
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Only channel merging or channel selection changes queue work, and that work refreshes
		/// relative-time values only, not a full measurement.
		/// </summary>
		private void OnDisplaySettingPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "MergeChannels" || e.PropertyName == "SelectedChannel")
			{
				StartUpdateDataBoundElementsAndMeasurementOnIdle();
			}
		}

		private void OnFeatureSelectorWindowClosed(object sender, EventArgs e)
		{
			// The sender is the feature selector window this class subscribed to in
			// SelectMeasureFeatures.
			FeatureSelectorWindow window = sender as FeatureSelectorWindow;

			ElementFeatureSelectionViewModel viewModel = window.DataContext as ElementFeatureSelectionViewModel;
			if (viewModel != null)
			{
				// The dialog result may be true, false or null; how it is applied is left to the
				// view model.
				viewModel.HandleFeatureSelection(window.DialogResult);
				viewModel.IsActivated = false;
			}
		}

		/// <summary>
		/// Ignores null sources and creates the shared property listener on first use.
		/// </summary>
		private void StartListening(INotifyPropertyChanged soure)
		{
			if (soure == null)
			{
				return;
			}

			if (propertyListener == null)
			{
				propertyListener = new WeakPropertyChangedEventListener(this);
			}

			propertyListener.StartListening(soure);
		}

		/// <summary>
		/// Does nothing before any listener exists, so unregistering early is harmless.
		/// </summary>
		private void StopListening(INotifyPropertyChanged source)
		{
			if (source == null || propertyListener == null)
			{
				return;
			}

			propertyListener.StopListening(source);
		}

		/// <summary>
		/// Ignores null sources and creates the shared collection listener on first use.
		/// </summary>
		private void StartListening(INotifyCollectionChanged source)
		{
			if (source == null)
			{
				return;
			}

			if (collectionListener == null)
			{
				collectionListener = new WeakCollectionChangedEventListener(this);
			}

			collectionListener.StartListening(source);
		}

		/// <summary>
		/// Does nothing before any collection listener exists.
		/// </summary>
		private void StopListening(INotifyCollectionChanged source)
		{
			if (source == null || collectionListener == null)
			{
				return;
			}

			collectionListener.StopListening(source);
		}

		/// <summary>
		/// Only fills in missing ElementInfo on layers with enabled usages. CanMeasureEnable is
		/// left as it is.
		/// </summary>
		private void SetGraphicElementsMeasureable()
		{
			if (Overlay == null || Overlay.Layers == null)
			{
				return;
			}

			foreach (GraphicLayer graphicLayer in Overlay.Layers)
			{
				if (DisabledLayerUsages.Contains(graphicLayer.Usage))
				{
					continue;
				}
				foreach (GraphicElement graphicElement in graphicLayer.Elements)
				{
					if (graphicElement.Metadata.ElementInfo == null)
					{
						graphicElement.Metadata.ElementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(graphicElement.Category);
					}
				}
			}
		}

		/// <summary>
		/// Requires an overlay, a view and a ready overlay at queue time. The callback checks again
		/// when it runs, because the overlay may be collected or stopped in between.
		/// Dispatcher.CurrentDispatcher is the dispatcher of the calling thread, here the UI thread
		/// of the handlers.
		/// </summary>
		private void StartMeasurementOnIdle()
		{
			if (Overlay == null || Overlay.View == null || !Overlay.IsReadyForMeasurement)
			{
				return;
			}

			if (!measurementPending)
			{
				measurementPending = true;
				Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(()=>
				{
					if (Overlay != null && Overlay.View != null && !Overlay.IsMeasureStopped && InteractiveMeasurementRecorder != null)
					{
						// Measures all layers first, then refreshes relative-time values over the
						// same layers.
						InteractiveMeasurementRecorder.MakeMeasurement(Overlay.View.CurrentImageAccessor, Overlay.Layers);
						InteractiveMeasurementRecorder.UpdateMeasurements(Overlay.View.CurrentImageAccessor, Overlay.Layers, FeatureHierarchy.ImageRelativeTime);
					}

					// Cleared even when the checks failed, so the next trigger can queue a new
					// pass.
					this.measurementPending = false;
				}), DispatcherPriority.ApplicationIdle);
			}
		}

		/// <summary>
		/// Same queuing as StartMeasurementOnIdle, but it runs only the relative-time update, and
		/// the callback does not check IsMeasureStopped.
		/// </summary>
		private void StartUpdateDataBoundElementsAndMeasurementOnIdle()
		{

			if (Overlay == null || Overlay.View == null || !Overlay.IsReadyForMeasurement)
			{
				return;
			}

			if (!updateMeasurementPending)
			{
				updateMeasurementPending = true;
				Dispatcher.CurrentDispatcher.BeginInvoke(new ThreadStart(
					() =>
					{
						if (Overlay != null && Overlay.View != null && InteractiveMeasurementRecorder != null)
						{
							InteractiveMeasurementRecorder.UpdateMeasurements(Overlay.View.CurrentImageAccessor, Overlay.Layers, FeatureHierarchy.ImageRelativeTime);
						}

						updateMeasurementPending = false;
					}), DispatcherPriority.ApplicationIdle);
			}
		}

		/// <summary>
		/// Covers elements both in the document's own layers and in every metadata node that has
		/// layers.
		/// </summary>
		private void Initialize(ImageViewModel view)
		{
			if (view == null)
			{
				return;
			}

			ImageDocument document = view.Data as ImageDocument;
			if (document == null)
			{
				return;
			}

			InitializeMeasurementElements(document.Metadata.Layers);

			ImageMetadataNodeCollection imageMetadataNodes = document.Metadata.MetadataNodes;
			foreach (ImageMetadataNode imageMetadataNode in imageMetadataNodes)
			{
				if (imageMetadataNode.HasLayers)
				{
					InitializeMeasurementElements(imageMetadataNode.Layers);
				}
			}
		}

		/// <summary>
		/// Overwrites CanMeasureEnable on every element purely by whether its category has feature
		/// info. Disabled layer usages are not considered here.
		/// </summary>
		private void InitializeMeasurementElements(GraphicLayerCollection layers)
		{
			if (layers == null)
			{
				return;
			}

			foreach (GraphicLayer graphicLayer in layers)
			{
				foreach (GraphicElement graphicElement in graphicLayer.Elements)
				{
					ElementFeatureInfo elementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(graphicElement.Category);
					graphicElement.CanMeasureEnable = (elementInfo != null);
				}
			}
		}

		private bool IsMeasureEnabledOnLayer(GraphicLayer graphicLayer)
		{
			if (graphicLayer == null)
			{
				return false;
			}

			return !DisabledLayerUsages.Contains(graphicLayer.Usage);
		}

		/// <summary>
		/// AsyncOperationManager.CreateOperation captures the caller's synchronization context, and
		/// BeginInvoke on the delegate runs the work on a thread-pool thread. The completion is
		/// then posted back to the captured context.
		/// </summary>
		private void MakeMeasurementAsync(ImageAccessor imageAccessor, IList elements)
		{
			AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);
			AsyncMeasureDelegate func = MakeMeasurementsAysnc;
			func.BeginInvoke(asyncOp, imageAccessor, elements, null, null);
		}

		/// <summary>
		/// Shared by MakeMeasurementAsync and TestMeasure8 for starting work through BeginInvoke.
		/// </summary>
		private delegate void AsyncMeasureDelegate(AsyncOperation asyncOperation, ImageAccessor imageAccessor, IList elements);

		private void MakeMeasurementsAysnc(AsyncOperation asyncOperation, ImageAccessor imageAccessor, IList elements)
		{
			lock (syncObject)
			{
				// Reads the recorder property from the worker thread, so it depends on the overlay
				// and flag state at that moment.
				InteractiveMeasurementRecorder.MakeMeasurement(imageAccessor, elements);

				// Invoke the event handler in the correct thread
				asyncOperation.PostOperationCompleted(OnMeasurementCompleted, new RunWorkerCompletedEventArgs(null, null, false));
			}
		}

		/// <summary>
		/// Runs on the captured context, so the property change is raised there and not on the
		/// worker thread.
		/// </summary>
		private void OnMeasurementCompleted(Object arg)
		{
			RaiseMeasurementsChangedEvent();
		}

		/// <summary>
		/// Raises "Measurements" on the storage so bound views re-read the values. It stops when
		/// there is no recorder or storage.
		/// </summary>
		private void RaiseMeasurementsChangedEvent()
		{
			if (InteractiveMeasurementRecorder == null ||
				 InteractiveMeasurementRecorder.InteractiveMeasurementStorage == null)
			{
				return;
			}

			InteractiveMeasurementRecorder.InteractiveMeasurementStorage.RaisePropertyChanged("Measurements");
		}

		/// <summary>
		/// Times one recorder call that measures the given elements with all edit flags.
		/// </summary>
		private void TestMeasure1(ImageAccessor imageAccessor, IList elements)
		{
			TimingSection seciton = new TimingSection(this, 1, "TestMeasure_1");
			InteractiveMeasurementRecorder.MakeMeasurement(imageAccessor, elements, GraphicEditFlags.All);
			seciton.Stop();
		}

		/// <summary>
		/// Times a manual measurement: one region per element, measured on every single-channel,
		/// single-time plane of the container that overlaps a stored sub-block. For example, StartC
		/// 0, SizeC 3, StartT 0, SizeT 2 gives six candidate planes. The values are computed but
		/// not stored.
		/// </summary>
		private void TestMeasure2(ImageAccessor imageAccessor, IList elements)
		{
			TimingSection seciton = new TimingSection(this, 2, "TestMeasure_2");
			// cut image according frame and subcutu
			ImageSubBlockCollection subBlocks = imageAccessor.Container.SubBlocks;
			List<SubsetBounds> boundses = new List<SubsetBounds>();
			for (int i = 0, imax = subBlocks.Count; i < imax; i++)
			{
				boundses.Add(subBlocks[i].Bounds.Clone());
			}

			// create regions
			Regions2d regions = new Regions2d("test2", 0);
			foreach (GraphicElement item in elements)
			{
				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(item.GetPoints());
				regions.Add(polyRegion);
			}

			SubsetBounds bounds = imageAccessor.Container.Bounds;
			Measure2dIntensity measurerGray = new Measure2dIntensity();
			Measure2dGeometric measureGeometry = new Measure2dGeometric();
			measurerGray.Image = new Image2d();
			for (int tIndex = bounds.StartT; tIndex < bounds.StartT + bounds.SizeT; tIndex++)
			{
				for (int cIndex = bounds.StartC; cIndex < bounds.SizeC + bounds.StartC; cIndex++)
				{
					SubsetBounds rect = bounds.Clone();
					// Dimensions the bounds do not mark as valid are left as cloned.
					if (rect.GetValid(ImageDimension.C))
					{
						rect.SetStart(ImageDimension.C, cIndex);
						rect.SetSize(ImageDimension.C, 1);
					}
					if (rect.GetValid(ImageDimension.T))
					{
						rect.SetStart(ImageDimension.T, tIndex);
						rect.SetSize(ImageDimension.T, 1);
					}

					bool isIntersected = false;
					foreach (SubsetBounds item in boundses)
					{
						if (rect.IntersectsWith(item))
						{
							isIntersected = true;
							break;
						}
					}

					// Planes without any intersecting sub-block have no data to read and are
					// skipped.
					if (!isIntersected)
					{
						continue;
					}

					ImageAccessor imageAccessorGray = imageAccessor.CreateAccessor(rect);
					// A single Image2d is re-pointed at each plane and disposed once after the
					// loops.
					measurerGray.Image.SetImage(imageAccessorGray, ImageComponent.Gray);
					foreach (Region2d regionItem in regions.Regions)
					{
						measurerGray.Region = regionItem;
						measureGeometry.Region = regionItem;
						measurerGray.IntensityStd();
						measurerGray.IntensityMean();
						measurerGray.IntensityMaximum();
						measurerGray.IntensityMinimum();
						measureGeometry.Area();
					}
				}
			}

			measurerGray.Image.Dispose();
			seciton.Stop();
		}

		/// <summary>
		/// Times a per-channel variant over the accessor's own bounds rather than the container's.
		/// Each overlapping channel is loaded into an Analyzer2dData image named "imGray_" plus the
		/// channel index, for example "imGray_2".
		/// </summary>
		private void TestMeasure3(ImageAccessor imageAccessor, IList<GraphicElement> elements)
		{
			TimingSection seciton = new TimingSection(this, 3, "TestMeasure_3");
			// cut image according frame and subcutu
			ImageSubBlockCollection subBlocks = imageAccessor.Container.SubBlocks;
			List<SubsetBounds> boundses = new List<SubsetBounds>();
			for (int i = 0, imax = subBlocks.Count; i < imax; i++)
			{
				boundses.Add(subBlocks[i].Bounds.Clone());
			}

			Analyzer2dData analyzerData = new Analyzer2dData(imageAccessor);
			int startC = imageAccessor.Bounds.StartC;
			int maxC = imageAccessor.Bounds.SizeC + imageAccessor.Bounds.StartC;
			for (int cIndex = startC; cIndex < maxC; cIndex++)
			{
				SubsetBounds rect = new SubsetBounds();
				// A union onto empty bounds copies the accessor bounds before the channel is
				// narrowed to one.
				rect.Union(imageAccessor.Bounds);
				rect.StartC = cIndex;
				rect.SizeC = 1;
				bool isIntersected = false;
				foreach (SubsetBounds item in boundses)
				{
					if (rect.IntersectsWith(item))
					{
						isIntersected = true;
						break;
					}
				}

				if (!isIntersected)
				{
					continue;
				}

				ImageAccessor imageAccessorGray = imageAccessor.CreateAccessor(rect);
				analyzerData.AddImage("imGray_" + cIndex, imageAccessorGray, ImageComponent.Gray);
			}

			// create regions
			List<Region2d> regions = new List<Region2d>();
			foreach (GraphicElement item in elements)
			{
				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(item.GetPoints());
				regions.Add(polyRegion);
			}

			// This nested section, with id 10, times only the measuring loop, not the image setup.
			TimingSection subseciton = new TimingSection(this, 10, "TestMeaure3_MeasureObject");
			// measure
			foreach (GraphicElement item in elements)
			{
				IList<System.Windows.Point> points = item.GetPoints();
				// Elements with no points are skipped before a region is built from them.
				if (points == null || points.Count < 1)
				{
					continue;
				}

				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(points);

				foreach (Image2d image in analyzerData.Images)
				{
					Measure2dIntensity measurerGray = new Measure2dIntensity(image);
					measurerGray.Region = polyRegion;
					measurerGray.IntensityMean();
					measurerGray.IntensityMaximum();
					measurerGray.IntensityMinimum();
					measurerGray.Geometric.Area();
				}
			}

			subseciton.Stop();
			analyzerData.Dispose();
			seciton.Stop();
		}

		/// <summary>
		/// Times a Parallel LINQ variant that splits the work by channel. Each channel image gets
		/// an ImageMeasurer that measures every region, and the results are merged per region
		/// afterwards.
		/// </summary>
		private void TestMeasure4(ImageAccessor imageAccessor, IList elements)
		{
			TimingSection seciton = new TimingSection(this, 4, "TestMeasure_4");
			// cut image according frame and subcutu
			ImageSubBlockCollection subBlocks = imageAccessor.Container.SubBlocks;
			List<SubsetBounds> boundses = new List<SubsetBounds>();
			for (int i = 0, imax = subBlocks.Count; i < imax; i++)
			{
				boundses.Add(subBlocks[i].Bounds.Clone());
			}

			int startC = imageAccessor.Bounds.StartC;
			int maxC = imageAccessor.Bounds.SizeC + imageAccessor.Bounds.StartC;
			List<ImageAccessor> imageAccessors = new List<ImageAccessor>();
			for (int cIndex = startC; cIndex < maxC; cIndex++)
			{
				SubsetBounds rect = new SubsetBounds();
				rect.Union(imageAccessor.Bounds);
				rect.StartC = cIndex;
				rect.SizeC = 1;
				bool isIntersected = false;
				foreach (SubsetBounds item in boundses)
				{
					if (rect.IntersectsWith(item))
					{
						isIntersected = true;
						break;
					}
				}

				if (!isIntersected)
				{
					continue;
				}

				ImageAccessor imageAccessorGray = imageAccessor.CreateAccessor(rect);
				imageAccessors.Add(imageAccessorGray);
			}

			// create regions
			List<Region2d> regions = new List<Region2d>();
			foreach (GraphicElement item in elements)
			{
				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(item.GetPoints());
				regions.Add(polyRegion);
			}

			ConcurrentBag<ImageMeasurer> measurers = new ConcurrentBag<ImageMeasurer>();

			// ForAll runs the lambda on several threads, so results go into a ConcurrentBag
			// instead of a List.
			var parallelImages = imageAccessors.AsParallel().Select(x => x);
			parallelImages.ForAll(image =>
				{
					var measurer = new ImageMeasurer(image, regions);
					measurers.Add(measurer);
					measurer.Apply();
				});

			Dictionary<Region2d, List<double>> regionValues = new Dictionary<Region2d, List<double>>();
			// Concatenates the five values from each channel per region. With three channels, a
			// region gets 15 values, in the bag's enumeration order, which does not follow channel
			// order.
			foreach (Region2d region in regions)
			{
				List<double> values = new List<double>();
				foreach (ImageMeasurer item in measurers)
				{
					var measureValues = item.MeasureValues[region];
					values.AddRange(measureValues);
				}

				regionValues[region] = values;
			}
			
			seciton.Stop();
		}

		/// <summary>
		/// Times the opposite split: Parallel LINQ over regions, with each RegionMeasurer walking
		/// every channel image for its one region.
		/// </summary>
		private void TestMeasure5(ImageAccessor imageAccessor, IList elements)
		{
			TimingSection seciton = new TimingSection(this, 5, "TestMeasure_5");
			// cut image according frame and subcutu
			ImageSubBlockCollection subBlocks = imageAccessor.Container.SubBlocks;
			List<SubsetBounds> boundses = new List<SubsetBounds>();
			for (int i = 0, imax = subBlocks.Count; i < imax; i++)
			{
				boundses.Add(subBlocks[i].Bounds.Clone());
			}

			int startC = imageAccessor.Bounds.StartC;
			int maxC = imageAccessor.Bounds.SizeC + imageAccessor.Bounds.StartC;
			List<ImageAccessor> imageAccessors = new List<ImageAccessor>();
			for (int cIndex = startC; cIndex < maxC; cIndex++)
			{
				SubsetBounds rect = new SubsetBounds();
				rect.Union(imageAccessor.Bounds);
				rect.StartC = cIndex;
				rect.SizeC = 1;
				bool isIntersected = false;
				foreach (SubsetBounds item in boundses)
				{
					if (rect.IntersectsWith(item))
					{
						isIntersected = true;
						break;
					}
				}

				if (!isIntersected)
				{
					continue;
				}

				ImageAccessor imageAccessorGray = imageAccessor.CreateAccessor(rect);
				imageAccessors.Add(imageAccessorGray);
			}

			List<Region2d> regions = new List<Region2d>();
			foreach (GraphicElement item in elements)
			{
				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(item.GetPoints());
				regions.Add(polyRegion);
			}

			ConcurrentBag<RegionMeasurer> measurers = new ConcurrentBag<RegionMeasurer>();

			var parallelRegions = regions.AsParallel().Select(x => x);
			parallelRegions.ForAll(region =>
			{
				var measurer = new RegionMeasurer(imageAccessors, region);
				measurers.Add(measurer);
				measurer.Apply();
			});

			Dictionary<Region2d, List<double>> regionValues = new Dictionary<Region2d, List<double>>();
			foreach (Region2d region in regions)
			{
				List<double> values = new List<double>();
				foreach (RegionMeasurer item in measurers)
				{
					// Each RegionMeasurer holds only its own region, so the key check filters out
					// the others. A region measured on 3 channels ends with 15 values.
					if (item.MeasureValues.ContainsKey(region))
					{
						var measureValues = item.MeasureValues[region];
						values.AddRange(measureValues);
					}
				}

				regionValues[region] = values;
			}

			seciton.Stop();
		}

		/// <summary>
		/// Times a per-time-point loop: the channel planes of each time point are measured in
		/// parallel, and the per-region results are rebuilt for each time point.
		/// </summary>
		private void TestMeasure6(ImageAccessor imageAccessor, IList elements)
		{
			TimingSection seciton = new TimingSection(this, 6, "TestMeasure_6: Pallel all sync");
			// create regions
			List<Region2d> regions = new List<Region2d>();
			foreach (GraphicElement item in elements)
			{
				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(item.GetPoints());
				regions.Add(polyRegion);
			}

			ImageSubBlockCollection subBlocks = imageAccessor.Container.SubBlocks;
			List<SubsetBounds> boundses = new List<SubsetBounds>();
			for (int i = 0, imax = subBlocks.Count; i < imax; i++)
			{
				boundses.Add(subBlocks[i].Bounds.Clone());
			}

			SubsetBounds bounds = imageAccessor.Container.Bounds;
			int startC = bounds.StartC;
			int maxC = bounds.SizeC + bounds.StartC;
			for (int tIndex = bounds.StartT; tIndex < bounds.StartT + bounds.SizeT; tIndex++)
			{
				List<ImageAccessor> imageAccessors = new List<ImageAccessor>();
				for (int cIndex = startC; cIndex < maxC; cIndex++)
				{
					SubsetBounds rect = bounds.Clone();
					if (rect.GetValid(ImageDimension.C))
					{
						rect.SetStart(ImageDimension.C, cIndex);
						rect.SetSize(ImageDimension.C, 1);
					}
					if (rect.GetValid(ImageDimension.T))
					{
						rect.SetStart(ImageDimension.T, tIndex);
						rect.SetSize(ImageDimension.T, 1);
					}

					bool isIntersected = false;
					foreach (SubsetBounds item in boundses)
					{
						if (rect.IntersectsWith(item))
						{
							isIntersected = true;
							break;
						}
					}

					if (!isIntersected)
					{
						continue;
					}

					ImageAccessor imageAccessorGray = imageAccessor.CreateAccessor(rect);
					imageAccessors.Add(imageAccessorGray);
				}

				ConcurrentBag<ImageMeasurer> measurers = new ConcurrentBag<ImageMeasurer>();

				var parallelImages = imageAccessors.AsParallel().Select(x => x);
				parallelImages.ForAll(image =>
				{
					var measurer = new ImageMeasurer(image, regions);
					measurers.Add(measurer);
					measurer.Apply();
				});

				// Recreated for each time point, so only one time point's merged values exist at a
				// time.
				Dictionary<Region2d, List<double>> regionValues = new Dictionary<Region2d, List<double>>();
				foreach (Region2d region in regions)
				{
					List<double> values = new List<double>();
					foreach (ImageMeasurer item in measurers)
					{
						var measureValues = item.MeasureValues[region];
						values.AddRange(measureValues);
					}

					regionValues[region] = values;
				}

			}
			seciton.Stop();
		}

		/// <summary>
		/// Times the recorder path plane by plane. It uses a fresh recorder on empty storage, so
		/// the document's stored measurements stay untouched.
		/// </summary>
		private void TestMeasure7(ImageAccessor imageAccessor, IList elements)
		{
			TimingSection seciton = new TimingSection(this, 7, "TestMeasure_7 : Direct all");
			InteractiveMeasurementRecorder recorder = new InteractiveMeasurementRecorder(new InteractiveMeasurementStorage());
			// create regions
			List<Region2d> regions = new List<Region2d>();
			foreach (GraphicElement item in elements)
			{
				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(item.GetPoints());
				regions.Add(polyRegion);
			}

			ImageSubBlockCollection subBlocks = imageAccessor.Container.SubBlocks;
			List<SubsetBounds> boundses = new List<SubsetBounds>();
			for (int i = 0, imax = subBlocks.Count; i < imax; i++)
			{
				boundses.Add(subBlocks[i].Bounds.Clone());
			}

			SubsetBounds bounds = imageAccessor.Container.Bounds;
			int startC = bounds.StartC;
			int maxC = bounds.SizeC + bounds.StartC;
			for (int tIndex = bounds.StartT; tIndex < bounds.StartT + bounds.SizeT; tIndex++)
			{
				for (int cIndex = startC; cIndex < maxC; cIndex++)
				{
					SubsetBounds rect = bounds.Clone();
					if (rect.GetValid(ImageDimension.C))
					{
						rect.SetStart(ImageDimension.C, cIndex);
						rect.SetSize(ImageDimension.C, 1);
					}
					if (rect.GetValid(ImageDimension.T))
					{
						rect.SetStart(ImageDimension.T, tIndex);
						rect.SetSize(ImageDimension.T, 1);
					}

					bool isIntersected = false;
					foreach (SubsetBounds item in boundses)
					{
						if (rect.IntersectsWith(item))
						{
							isIntersected = true;
							break;
						}
					}

					if (!isIntersected)
					{
						continue;
					}

					ImageAccessor imageAccessorGray = imageAccessor.CreateAccessor(rect);

					foreach (GraphicElement item in elements)
					{
						// Only elements showing their measurement are measured, once per
						// overlapping plane.
						if (item.IsMeasurementVisible)
						{
							recorder.MakeMeasurementWithoutElementChange(imageAccessorGray, item, GraphicEditFlags.All, false);
						}
					}
				}
			}
			seciton.Stop();
		}

		/// <summary>
		/// Starts the timed run on a thread-pool thread through BeginInvoke and returns at once.
		/// </summary>
		private void TestMeasure8(ImageAccessor imageAccessor, IList elements)
		{
			AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);
			AsyncMeasureDelegate func = TestMeasure8;
			func.BeginInvoke(asyncOp, imageAccessor, elements, null, null);
		}

		/// <summary>
		/// The timing section is started and stopped on the worker thread, so it spans the whole
		/// TestMeasure8Sync run.
		/// </summary>
		private void TestMeasure8(AsyncOperation asyncOperation, ImageAccessor imageAccessor, IList elements)
		{
			TimingSection seciton = new TimingSection(this, 8, "TestMeasure_8: Pallel all async");
			TestMeasure8Sync(imageAccessor, elements);
			seciton.Stop();
		}

		/// <summary>
		/// Same per-time-point parallel scheme as TestMeasure6, without its own timing section.
		/// </summary>
		private void TestMeasure8Sync(ImageAccessor imageAccessor, IList elements)
		{
			// create regions
			List<Region2d> regions = new List<Region2d>();
			foreach (GraphicElement item in elements)
			{
				Region2d polyRegion = Regions2dOperations.CreateRegionFromPoints(item.GetPoints());
				regions.Add(polyRegion);
			}

			ImageSubBlockCollection subBlocks = imageAccessor.Container.SubBlocks;
			List<SubsetBounds> boundses = new List<SubsetBounds>();
			for (int i = 0, imax = subBlocks.Count; i < imax; i++)
			{
				boundses.Add(subBlocks[i].Bounds.Clone());
			}

			SubsetBounds bounds = imageAccessor.Container.Bounds;
			int startC = bounds.StartC;
			int maxC = bounds.SizeC + bounds.StartC;
			for (int tIndex = bounds.StartT; tIndex < bounds.StartT + bounds.SizeT; tIndex++)
			{
				List<ImageAccessor> imageAccessors = new List<ImageAccessor>();
				for (int cIndex = startC; cIndex < maxC; cIndex++)
				{
					SubsetBounds rect = bounds.Clone();
					if (rect.GetValid(ImageDimension.C))
					{
						rect.SetStart(ImageDimension.C, cIndex);
						rect.SetSize(ImageDimension.C, 1);
					}
					if (rect.GetValid(ImageDimension.T))
					{
						rect.SetStart(ImageDimension.T, tIndex);
						rect.SetSize(ImageDimension.T, 1);
					}

					bool isIntersected = false;
					foreach (SubsetBounds item in boundses)
					{
						if (rect.IntersectsWith(item))
						{
							isIntersected = true;
							break;
						}
					}

					if (!isIntersected)
					{
						continue;
					}

					ImageAccessor imageAccessorGray = imageAccessor.CreateAccessor(rect);
					imageAccessors.Add(imageAccessorGray);
				}

				ConcurrentBag<ImageMeasurer> measurers = new ConcurrentBag<ImageMeasurer>();

				var parallelImages = imageAccessors.AsParallel().Select(x => x);
				parallelImages.ForAll(image =>
				{
					var measurer = new ImageMeasurer(image, regions);
					measurers.Add(measurer);
					measurer.Apply();
				});

				Dictionary<Region2d, List<double>> regionValues = new Dictionary<Region2d, List<double>>();
				foreach (Region2d region in regions)
				{
					List<double> values = new List<double>();
					foreach (ImageMeasurer item in measurers)
					{
						var measureValues = item.MeasureValues[region];
						values.AddRange(measureValues);
					}

					regionValues[region] = values;
				}

			}
		}

		/// <summary>
		/// Measures all regions on one single-channel image. For each region, it stores five values
		/// in the order standard deviation, mean, maximum, minimum, area. MeasureValues stays null
		/// until Apply has run.
		/// </summary>
		private class ImageMeasurer
		{
			private ImageAccessor imageAccessor;
			private IList<Region2d> regions;

			public ImageMeasurer(ImageAccessor imageAccessor, IList<Region2d> regions)
			{
				this.imageAccessor = imageAccessor;
				this.regions = regions;
			}

			public Dictionary<Region2d, List<double>> MeasureValues
			{
				get;
				set;
			}

			public void Apply()
			{
				Measure2dIntensity measurerGray = new Measure2dIntensity();
				Measure2dGeometric measureGeometry = new Measure2dGeometric();

				measurerGray.Image = new Image2d("Dens");
				// The gray component of the accessor is loaded once, and every region is measured
				// against that image.
				measurerGray.Image.SetImage(imageAccessor, ImageComponent.Gray);

				Dictionary<Region2d, List<double>> measureValues = new Dictionary<Region2d, List<double>>();
				foreach (Region2d item in regions)
				{
					measurerGray.Region = item;
					measureGeometry.Region = item;
					double intensityStd = measurerGray.IntensityStd();
					double intensityMean = measurerGray.IntensityMean();
					double intensityMax = measurerGray.IntensityMaximum();
					double intensityMin = measurerGray.IntensityMinimum();
					double area = measureGeometry.Area();

					measureValues[item] = new List<double> { intensityStd, intensityMean, intensityMax, intensityMin, area };
				}

				// Set only after all regions are done, so the dictionary is complete when it is
				// published; the temporary image is then disposed.
				MeasureValues = measureValues;
				measurerGray.Image.Dispose();
			}
		}

		/// <summary>
		/// Measures one region across several images. Values are appended five per image, so with 4
		/// images the list holds 20 values, and the second image's values sit at indexes 5 to 9.
		/// </summary>
		private class RegionMeasurer
		{
			private IList<ImageAccessor> imageAccessors;
			private Region2d region;

			public RegionMeasurer(IList<ImageAccessor> imageAccessors, Region2d region)
			{
				this.imageAccessors = imageAccessors;
				this.region = region;
			}

			public Dictionary<Region2d, List<double>> MeasureValues
			{
				get;
				set;
			}

			public void Apply()
			{
				Measure2dIntensity measurerGray = new Measure2dIntensity();
				Measure2dGeometric measureGeometry = new Measure2dGeometric();
				// Region is fixed for this measurer, while the Image2d is re-pointed at each
				// accessor in turn.
				measurerGray.Region = region;
				measureGeometry.Region = region;
				measurerGray.Image = new Image2d("Dens");

				List<double> values = new List<double>();
				foreach (ImageAccessor imageAccessor in imageAccessors)
				{
					measurerGray.Image.SetImage(imageAccessor, ImageComponent.Gray);

					double intensityStd = measurerGray.IntensityStd();
					double intensityMean = measurerGray.IntensityMean();
					double intensityMax = measurerGray.IntensityMaximum();
					double intensityMin = measurerGray.IntensityMinimum();
					double area = measureGeometry.Area();

					values.AddRange(new List<double> { intensityStd, intensityMean, intensityMax, intensityMin, area });
				}

				// Keyed by its own region, so the merge step in TestMeasure5 finds at most one
				// entry per measurer.
				this.MeasureValues = new Dictionary<Region2d, List<double>>();
				MeasureValues[region] = values;

				measurerGray.Image.Dispose();
			}
		}
		#endregion
	}
}
