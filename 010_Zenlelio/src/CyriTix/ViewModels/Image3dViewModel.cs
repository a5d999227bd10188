/*
 * Drives the 3D z-stack view by keeping a shared Render3dSettings object in step with the view in
 * both directions: view-side changes (zoom, operation mode, bounds, rotation ability, channel
 * splitting) are pushed into it, and its PropertyChanged events are routed back through
 * OnRenderSettingChanged. Channel state follows the current display setting: a weak collection
 * listener rebuilds the per-channel render settings whenever the channel list changes, and weak
 * IsSelected listeners recompute whether split and merged views are possible. Series, preview and
 * snapshot actions go through commands that other code assigns and this class holds only weakly.
 * When new data arrives it adopts the document's 3D measurement layer, rotates the view for
 * inverted microscopes and deselects transmitted channels.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

using CyriTix;
using CyriTix.View;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace CyriTix.ViewModels
{
	#region Image3dViewModel

	/// <summary>
	/// Implements a view model representing a zstack 3d view
	/// </summary>
	[DataContextEntry("Image3dViewModel")]
    public class Image3dViewModel : ImageViewModel
    {
		#region Data Members

		/// <summary>
		/// Holds the available commands
		/// </summary>
		private readonly Dictionary<string, WeakReference> commands = new Dictionary<string, WeakReference>();

		/// <summary>
		/// Holds the rendering settings
		/// </summary>
		private readonly Render3dSettings renderSettings = new Render3dSettings();

		/// <summary>
		/// Holds the collection of measurements to apply to the graph layer
		/// </summary>
		private Render3dMeasurableCollection measurements = new Render3dMeasurableCollection();

		/// <summary>
		/// Indicates whether the view can rotate
		/// </summary>
		private bool canRotate = true;

		/// <summary>
		/// Listens to changes to the channel collection
		/// </summary>
		private readonly WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs> channelCollectionListener;

		/// <summary>
		/// Listens to changes of selected channels
		/// </summary>
		private readonly WeakEventListener<PropertyChangedEventArgs> channelSelectedListener;

		/// <summary>
		/// Holds the current display settings
		/// </summary>
		private DisplaySetting currentDisplaySetting;

		/// <summary>
		/// Stored split preference; the public AreChannelsSplit only reports it while
		/// CanSplitChannels is also true, so the flag survives periods when splitting is
		/// impossible.
		/// </summary>
		private bool areChannelsSplit;

		/// <summary>
		/// Indicates if the merged view of the multi-channel 3d view is visible
		/// </summary>
		private bool isMergedViewVisible;

		/// <summary>
		/// Indicates whether full 3d view is enabled
		/// </summary>
		private bool isFull3dViewEnabled;

		#endregion

		#region Constructors & Destructors

		/// <summary>
		/// The constructor
		/// </summary>
		public Image3dViewModel()
			: base(true)
		{
			// Only panning is declared as a base capability; rotation is tracked separately
			// through canRotate, which is read from the render settings' supported features.
			SetCapabilities(ViewCapabilities.Pan);
			// Read before subscribing to RenderSettings, so the initial value comes straight from
			// the current feature flags and OnCanRotateChanged is not raised during construction.
			canRotate = GetCanRotate();

			RenderSettings.PropertyChanged += OnRenderSettingChanged;

			// Auto zoom stays off for this view, and GetAutoZoomFactor returns 1.0 in any case; a
			// zoom factor of 1.0 reaches the renderer as 100 through OnZoomChanged.
			IsAutoZoom = false;
			Zoom = 1.0;

			// full 3d view is currently only enabled if VisArt3d license is present
			SetIsFull3dViewEnabled();

			// The licensor is a long-lived singleton, and this subscription is never removed in
			// the shown code, so the licensor keeps a reference to this view model.
			ZENLicensor.Instance.PropertyChanged += OnZENLicensorPropertyChanged;

			// make sure only channel with select mode are shown
			SupportedChannelColorModes = ChannelColorModes.ColorOrLut | ChannelColorModes.LuminanceLut | ChannelColorModes.ThermographicLut;

			// listen to changes to the display settings
			this.channelCollectionListener = new WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs>(OnChannelCollectionChanged);
			// Weak listeners mean the channel collection and the channel settings do not keep this
			// view model alive through their events.
			this.channelSelectedListener = new WeakEventListener<PropertyChangedEventArgs>(OnChannelSelectedChanged);
			// Covers a display setting that already exists while the base constructor runs; later
			// display settings are wired in InternalSetDisplaySetting.
			if (DisplaySetting != null && DisplaySetting.Channels != null)
			{
				System.Collections.Specialized.CollectionChangedEventManager.AddListener(DisplaySetting.Channels, this.channelCollectionListener);
			}

			// Rotate3d is the starting mouse mode, and it is copied into the render settings so
			// the renderer and the view begin in the same mode.
			OperationMode = ViewOperationModes.Rotate3d;
			RenderSettings.MouseMode = OperationMode;
			// Hides the 2D graphics options and shows the 3D ones; the same visibility registry is
			// then shared with the render settings.
			OptionsVisibilities.RegisterDataContext("Graphics", Visibility.Collapsed);
			OptionsVisibilities.RegisterDataContext("Graphics3D", Visibility.Visible);
			RenderSettings.OptionsVisibilities = OptionsVisibilities;

			// The measurements draw in the renderer's current mode; the "SelectedRenderMode" case
			// of OnRenderSettingChanged keeps the two in step afterwards.
			Measurements.RenderMode = RenderSettings.SelectedRenderMode;
			Measurements.Modified += OnMeasurementsModified;

			// initialize commands
			this.commands.Add("CreateSeriesCommand", null);
			// Every name used by GetCommand must be registered here, because it reads the
			// dictionary through its indexer, which throws for an unknown key; a null entry simply
			// reads back as no command.
			this.commands.Add("StartSeriesPreviewCommand", null);
			this.commands.Add("StopSeriesPreviewCommand", null);
			this.commands.Add("StartNewSnapshotCommand", null);
		}

		#endregion Constructors & Destructors

		#region Properties

		/// <summary>
		/// Gets the rendering settings
		/// </summary>
		[NotNull]
		public Render3dSettings RenderSettings
		{
			get { return this.renderSettings; }
		}

		/// <summary>
		/// Gets the series builder or <c>null</c> if no series builder is available
		/// </summary>
		[CanBeNull]
		public ICommand CreateSeriesCommand
		{
			get { return GetCommand("CreateSeriesCommand"); }
			set { SetCommand("CreateSeriesCommand", value); }
		}

		/// <summary>
		/// Gets the snapshot command for high-resolution export, or <c>null</c> if not currently supported.
		/// </summary>
		[CanBeNull]
		public ICommand StartNewSnapshotCommand
		{
			get { return GetCommand("StartNewSnapshotCommand"); }
			set { SetCommand("StartNewSnapshotCommand", value); }
		}

		/// <summary>
		/// Gets the series preview start command or <c>null</c> if no series preview is available
		/// </summary>
		[CanBeNull]
		public ICommand StartSeriesPreviewCommand
		{
			get { return GetCommand("StartSeriesPreviewCommand"); }
			set { SetCommand("StartSeriesPreviewCommand", value); }
		}

		/// <summary>
		/// Gets the series preview stop command or <c>null</c> if no series preview is available
		/// </summary>
		[CanBeNull]
		public ICommand StopSeriesPreviewCommand
		{
			get { return GetCommand("StopSeriesPreviewCommand"); }
			set { SetCommand("StopSeriesPreviewCommand", value); }
		}

		/// <summary>
		/// Gets whether the view supports rotation.
		/// </summary>
		public bool CanRotate
		{
			get
			{
				return this.canRotate;
			}
			protected set
			{
				if (this.canRotate != value)
				{
					this.canRotate = value;
					OnCanRotateChanged();
				}
			}
		}

		/// <summary>
		/// Determines whether a snapshot can currently be created.
		/// </summary>
		public bool CanCreateSnapshot
		{
			// Snapshot availability is judged by the series command with a null parameter, which
			// matches CreateSnapshot calling CreateSeries(null).
			get { ICommand command = CreateSeriesCommand; return command != null && command.CanExecute(null); }
		}

		/// <summary>
		/// Determines whether the current view can stop playing a series
		/// </summary>
		public bool CanStopPlay
		{
			get { return StopSeriesPreviewCommand != null && StopSeriesPreviewCommand.CanExecute(null); }
		}

		/// <summary>
		/// Gets the measurement collection for this view
		/// </summary>
		[NotNull]
		public Render3dMeasurableCollection Measurements
		{
			get { return this.measurements; }
			private set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// The Modified handler moves from the old collection to the new one, so only the
				// collection currently shown can trigger OnMeasurementsModified; a null value is
				// rejected before anything changes.
				Render3dMeasurableCollection oldValue = Measurements, newValue = value;
				if (!ReferenceEquals(oldValue, newValue))
				{
					oldValue.Modified -= OnMeasurementsModified;
					newValue.Modified += OnMeasurementsModified;
					this.measurements = newValue;
					OnPropertyChanged("Measurements");
				}
			}
		}

		/// <summary>
		/// Gets the selected channels or rather the corresponding view models
		/// </summary>
		[NotNull]
		public IEnumerable<ChannelSetting> SelectedChannels
		{
			get
			{
				// Materialised with ToArray so callers get a snapshot of the selection; with no
				// display setting or no channel list the result is an empty sequence rather than
				// null.
				return DisplaySetting != null && DisplaySetting.Channels != null ? DisplaySetting.Channels.Where(channel => channel.IsSelected).ToArray() : Enumerable.Empty<ChannelSetting>();
			}
		}

		/// <summary>
		/// Gets a display-friendly document to use with the rendering plugin, or <c>null</c> if this view isn't
		/// active.
		/// </summary>
		[CanBeNull]
		public ImageDocument RenderImage
		{
			get
			{
				// An inactive view gives the renderer no image; OnDeactivated, OnIsActiveChanged,
				// OnDataChanged and OnPluginNewBitmapAvailable raise a change for this property so
				// that bindings read it again.
				if (!IsActive)
				{
					return null;
				}

				ImageDocument image = Data as ImageDocument;
				if (image != null && Plugin != null)
				{
					// The plugin is asked for an accessor covering the full image bounds; if it
					// returns no accessor, or the container is not an ImageDocument, the result is
					// null.
					ImageAccessor accessor = Plugin.GetRenderImageAccessor(image.CreateAccessor(), image.Bounds);
					image = accessor?.Container as ImageDocument;
				}
				else
				{
					RenderSettings.IsScalingQuantitative = true;
				}

				return image;
			}
		}

		/// <summary>
		/// Indicates whether full 3d view is enabled depending on the given license packages
		/// </summary>
		public bool IsFull3dViewEnabled
		{
			get { return isFull3dViewEnabled; }
			set
			{
				if (isFull3dViewEnabled != value)
				{
					isFull3dViewEnabled = value;
					OnPropertyChanged("IsFull3dViewEnabled");
				}
			}
		}

		/// <summary>
		/// Indicates if the channels split should be used for the multi channel view
		/// </summary>
		public override bool AreChannelsSplit
		{
			// Effective value: for example, a stored true with only one channel selected reads as
			// false, because GetCanSplitChannels needs at least two selected channels.
			get { return this.areChannelsSplit && CanSplitChannels; }
			set
			{
				// Compares effective values, so assigning true while splitting is unavailable
				// still stores the preference and raises a change, but the getter keeps returning
				// false until CanSplitChannels becomes true.
				var wasSplit = AreChannelsSplit;
				var willBeSplit = value;

				if (wasSplit != willBeSplit)
				{
					// IsMergedViewVisible depends on AreChannelsSplit, so it is sampled before the
					// flag changes and announced separately if its effective value moved too.
					var wasMerged = this.IsMergedViewVisible;

					this.areChannelsSplit = willBeSplit;
					OnPropertyChanged(nameof(AreChannelsSplit));

					if (wasMerged != IsMergedViewVisible)
						OnPropertyChanged(nameof(IsMergedViewVisible));
				}
			}
		}

		/// <summary>
		/// Indicates if the channels merged view should be used for the multi channel view
		/// </summary>
		public bool IsMergedViewVisible
		{
			// The merged view can only be visible inside a split view; the stored flag is
			// remembered while splitting is off.
			get { return this.isMergedViewVisible && AreChannelsSplit; }
			set
			{
				if (this.IsMergedViewVisible != value)
				{
					this.isMergedViewVisible = value;
					OnPropertyChanged("IsMergedViewVisible");
				}
			}
		}

		#endregion Properties

		#region Command-related Helpers

		/// <summary>
		/// Gets the non-null value of the specified weak reference
		/// </summary>
		[CanBeNull]
		private static object GetValue(WeakReference reference)
		{
			// Dead or missing references read as null, so callers treat an unavailable command and
			// a collected one the same way.
			return reference != null && reference.IsAlive ? reference.Target : null;
		}

		/// <summary>
		/// Gets the command stored for the specified name
		/// </summary>
		[CanBeNull]
		private ICommand GetCommand(string name)
		{
			// The indexer throws KeyNotFoundException for names that the constructor did not
			// register.
			var reference = this.commands[name];
			var command = (ICommand)GetValue(reference);

			// Clears the entry for a collected command so that the dead WeakReference is not kept.
			if (command == null)
				this.commands[name] = null;

			return command;
		}

		/// <summary>
		/// Sets the command stored for the specified name
		/// </summary>
		private void SetCommand(string name, ICommand newValue)
		{
			// Compared against the live command, so re-assigning a command that has been collected
			// counts as a change and raises the notification again.
			ICommand oldValue = GetCommand(name);
			if (!ReferenceEquals(newValue, oldValue))
			{
				// Only a weak reference is kept, so whoever assigns the command must hold on to
				// it; once that owner lets go, the property reads null again.
				this.commands[name] = new WeakReference(newValue);
				OnPropertyChanged(name);
			}
		}

		#endregion Command-related Helpers

		#region Methods

		/// <summary>
		/// Determines whether the specified document is valid for a rectangle image view
		/// </summary>
		public static bool SupportsDocument(DocumentBase document)
		{
			var result = false;
			// Accepted only for an image document that is a z-stack, has no pending update, and
			// whose channel range starts at index 0; any other document yields false.
			if (document is ImageDocument image)
			{
				result = true;
				result = result && image.Bounds.IsZStack;
				result = result && document.IsUpdatePending == false;

				result = result && image.Bounds.StartC == 0;
			}

			return result;
		}

		/// <summary>
		/// Gets the 3d view model of the specified document container, or <c>null</c> if there is none
		/// </summary>
		public static Image3dViewModel GetImage3dViewModel(DocumentContainer container)
		{
			if (container == null)
			{
				return null;
			}

			// The container keeps one view info per viewer type, looked up here with this class as
			// the key.
			var viewInfo = container.ViewInfos[typeof(Image3dViewModel)];
			return viewInfo != null ? viewInfo.Viewer as Image3dViewModel : null;
		}

		/// <summary>
		/// Gets the 3d view model of the container holding the specified document, or <c>null</c> if there is none
		/// </summary>
		public static Image3dViewModel GetImage3dViewModel(ImageDocument document)
		{
			// Without an application context or a container area there is nothing to search, so
			// null is returned instead of failing.
			if (ApplicationContext.Current == null || DocumentContainerArea.Instance == null)
			{
				return null;
			}

			DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(document);
			return GetImage3dViewModel(container);
		}

		/// <summary>
		/// Gets the 3d view model of the current document container, or <c>null</c> if there is none
		/// </summary>
		public static Image3dViewModel GetCurrentImage3dViewModel()
		{
			if (ApplicationContext.Current == null || DocumentContainerArea.Instance == null)
			{
				return null;
			}

			DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
			return GetImage3dViewModel(container);
		}

		/// <summary>
		/// Resets the view state of the current view.
		/// </summary>
		public void BrowseHome()
		{
			// Auto rotation is stopped first so that the reset rotation is not immediately changed
			// again; setting Zoom to 1.0 reaches the renderer as 100.
			RenderSettings.IsAutoRotate = false;
			RenderSettings.Rotation = default(Render3dRotation);
			Zoom = 1.0;
		}

		/// <summary>
		/// Passes a snapshot to the generator service
		/// </summary>
		public void CreateSnapshot()
		{
			CreateSeries(null);
		}

		/// <summary>
		/// Determines whether snapshot command is currently available.
		/// </summary>
		public bool CanStartNewSnapshot(Size? fixedResolution)
		{
			// Asks the command with a parameter carrying only the resolution; a missing command
			// gives false.
			return StartNewSnapshotCommand?.CanExecute(new StartNewSnapshotCommandParameters { FixedResolution = fixedResolution }) == true;
		}

		/// <summary>
		/// Produces a new model snapshot at higher quality.
		/// </summary>
		[CanBeNull]
		public Task<ImageDocument> StartNewSnapshot(Size? fixedResolution, CancellationToken? cancellationToken = null)
		{
			// The parameter object goes both ways: it carries the resolution and token in, and the
			// command's Execute is expected to store the resulting task in SnapshotTask, which is
			// returned as is and can itself be null if the command sets nothing.
			var param = new StartNewSnapshotCommandParameters { FixedResolution = fixedResolution, CancellationToken = cancellationToken };
			if (StartNewSnapshotCommand != null && StartNewSnapshotCommand.CanExecute(param))
			{
				StartNewSnapshotCommand.Execute(param);
				return param.SnapshotTask;
			}

			// Null means no snapshot was started, either because no command is assigned or because
			// it refused the parameters.
			return null;
		}

		/// <summary>
		/// Parameters for the <see cref="StartNewSnapshotCommand"/>.
		/// </summary>
		public class StartNewSnapshotCommandParameters
		{
			/// <summary>
			/// If provided, forces a particular output resolution.
			/// </summary>
			public Size? FixedResolution { get; set; }

			/// <summary>
			/// If provided, allows cancellation / externally-governed control-flow.
			/// </summary>
			public CancellationToken? CancellationToken { get; set; }

			/// <summary>
			/// If provided, informs the consumer of the Task associated with the snapshot's processing and eventual production.
			/// </summary>
			public Task<ImageDocument> SnapshotTask { get; set; }
		}

		/// <summary>
		/// Passes snapshot series to generator service
		/// </summary>
		public void CreateSeries(Render3dSeries series)
		{
			// Read once into a local, because every read of the property goes through the weak
			// reference and could return a different result.
			var command = CreateSeriesCommand;
			if (command != null && command.CanExecute(series))
			{
				command.Execute(series);
			}
		}

		/// <summary>
		/// Determines wether it is possible to create a series
		/// </summary>
		public bool CanCreateSeries(Render3dSeries series)
		{
			return CreateSeriesCommand != null && CreateSeriesCommand.CanExecute(series);
		}

		/// <summary>
		/// Passes a render series to the renderer
		/// </summary>
		public void Play(Render3dSeries series)
		{
			// A running preview is stopped before the new one is checked, so an unplayable series
			// still ends the current playback.
			StopPlay();
			var command = StartSeriesPreviewCommand;
			if (command != null && command.CanExecute(series))
			{
				// The series is recorded as selected in the render settings before the preview
				// command starts.
				RenderSettings.Series.SelectedSeries = series;
				command.Execute(series);
			}
		}

		/// <summary>
		/// Determines wether it is possible for this series to be played
		/// </summary>
		public bool CanPlay(Render3dSeries series)
		{
			var command = StartSeriesPreviewCommand;
			return command != null && command.CanExecute(series);
		}

		/// <summary>
		/// Stops rendering a series
		/// </summary>
		public void StopPlay()
		{
			var command = StopSeriesPreviewCommand;
			if (command != null && command.CanExecute(null))
			{
				command.Execute(null);
			}
		}

		/// <summary>
		/// Adds the position currently defined by the render settings to the position list series
		/// </summary>
		public void AddPositionToSeries(int index)
		{
			Render3dPositionListSeries series = RenderSettings.Series.PositionList;
			RenderSettings.Series.SelectedSeries = series;
			// An index of -1 appends: with 3 stored positions the current render state is inserted
			// at index 3; any other index inserts in front of the position at that index.
			series.Insert(index == -1 ? series.Positions.Count : index, RenderSettings);
		}

		/// <summary>
		/// Loads the current position of the position list series into the render settings
		/// </summary>
		public void LoadPositionFromSeries(int index)
		{
			Render3dPositionListSeries series = RenderSettings.Series.PositionList;
			// Copies the stored position at the given index back into the live render settings,
			// which then push the change to the view through OnRenderSettingChanged.
			series.Apply(index, RenderSettings);
		}

		#endregion Methods

		#region Event Processing

		/// <summary>
		/// Called when the view no longer is currently active
		/// </summary>
		protected override void OnDeactivated()
		{
			base.OnDeactivated();

			// force reload of the render image property		
			OnPropertyChanged("RenderImage");
		}

		/// <summary>
		/// Called when the view has changed its activity
		/// </summary>
		protected override void OnIsActiveChanged()
		{
			base.OnIsActiveChanged();

			// force reload of the render image property		
			OnPropertyChanged("RenderImage");
		}

		/// <summary>
		/// Initializes the user interface
		/// </summary>
		protected override void InitializeOverlay(ImageDocument imageDocument)
		{
			Overlay.Initialize(imageDocument);
		}


		/// <summary>
		/// Notifies that a new plugin image may have been rendered.
		/// </summary>
		protected override bool OnPluginNewBitmapAvailable()
		{
			// Scaling is adjusted only when the base reports that it accepted the new bitmap.
			bool success = base.OnPluginNewBitmapAvailable();

			if (success)
			{
				// note: we don't force the scaling onto the rendering plugin to avoid deformation etc.
				var scaling = Scaling.Clone();
				// Stays true only if no dimension of the image uses a reciprocal unit; that result
				// decides whether the renderer treats scaling as quantitative.
				bool hasUnitlessDimensions = true;
				foreach (ImageDimensionRange imageDimensionRange in this.ImageDocumentBounds)
				{
					ImageDimension imageDimension = imageDimensionRange.Dimension;
					UnitItem selectedUnit = scaling[imageDimension];
					if (selectedUnit.IsReciprocal)
					{
						// A reciprocal unit is turned into its inverse spread over the dimension's
						// extent; for example, a dimension 512 pixels long gets the inverse unit
						// divided by 512.
						scaling[imageDimension] = selectedUnit.GetInverse() / imageDimensionRange.Size;
						hasUnitlessDimensions = false;
					}
				}

				RenderSettings.IsScalingQuantitative = hasUnitlessDimensions;

				// The adjusted copy replaces Scaling in one assignment, so the view never exposes
				// a half-converted scaling.
				Scaling = scaling;
				OnPropertyChanged("RenderImage");
			}

			return success;
		}

		/// <summary>
		/// Coerces the specified data object to be valid within the view.
		/// </summary>
		protected override object CoerceData(object value)
		{
			// Anything that is not an ImageDocument is coerced to null, so Data is always either
			// null or an image document.
			return value as ImageDocument;
		}

		/// <summary>
		/// Evaluates whether the plugin has changed the view model to a slice view instead of a virtual 3d view
		/// </summary>
		protected override bool GetIsVisualDimensionCore(ImageDimension dimension)
		{
			// The 3D X axis always counts as visual for this view; every other dimension is left
			// to the base rules.
			if (dimension == ImageDimension.X3d)
			{
				return true;
			}

			return base.GetIsVisualDimensionCore(dimension);
		}

		#endregion Event Processing

		#region Core Methods

		/// <summary>
		///  Automatic zoom is disabled
		/// </summary>
		protected override double GetAutoZoomFactor()
		{
			return 1.0;
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		protected override void RecalcVisualCore()
		{
		}

		/// <summary>
		/// Sets a display setting
		/// </summary>
		protected override void InternalSetDisplaySetting(DisplaySetting displaySetting)
		{
			// remove listener from previous channel collection
			DisplaySetting oldCollection = currentDisplaySetting;
			// The collection listener moves from the previous display setting's channels to the
			// new ones, so only the current channel list can trigger ResetChannelSettings.
			if (oldCollection != null && oldCollection.Channels != null)
			{
				System.Collections.Specialized.CollectionChangedEventManager.RemoveListener(oldCollection.Channels, this.channelCollectionListener);
			}

			// add listenerto the new channel collection
			DisplaySetting newCollection = displaySetting;
			if (newCollection != null && newCollection.Channels != null)
			{
				System.Collections.Specialized.CollectionChangedEventManager.AddListener(newCollection.Channels, this.channelCollectionListener);
			}

			// The base applies the setting before ResetChannelSettings runs, because that method
			// reads the channels through DisplaySetting.
			base.InternalSetDisplaySetting(newCollection);

			// store display setting
			this.currentDisplaySetting = newCollection;

			// reset channel settings
			ResetChannelSettings();
		}

		/// <summary>
		/// Gets called when the selection state of one of the channels is changed
		/// </summary>
		protected override void OnChannelSelectionChanged()
		{
			// Split and merged states are sampled before CanSplitChannels is recomputed, so
			// changes in their effective values can be detected and announced.
			var wasSplit = AreChannelsSplit;
			var wasMerged = IsMergedViewVisible;

			CanSplitChannels = GetCanSplitChannels(); //depends on selection-count and feature-state

			if (wasSplit != AreChannelsSplit)
				OnPropertyChanged(nameof(AreChannelsSplit));
			if (wasMerged != IsMergedViewVisible)
				OnPropertyChanged(nameof(IsMergedViewVisible));

			// SelectedChannels has no backing field, so bindings must be told to read it again
			// after every change of selection.
			OnPropertyChanged("SelectedChannels");
			base.OnChannelSelectionChanged();
		}

		/// <summary>
		/// Invoked when the bounds of the image have been changed
		/// </summary>
		protected override void OnImageDocumentBoundsChanged()
		{
			base.OnImageDocumentBoundsChanged();
			// Keeps the renderer's image bounds equal to the document's bounds each time these
			// change.
			RenderSettings.ImageBounds = ImageDocumentBounds;
		}

		/// <summary>
		/// Handles a data change
		/// </summary>
		protected override void OnDataChanged(object oldData, object newData)
		{
			// save current display type
			ViewOperationModes displayType = OperationMode;

			// The previous operation mode is captured before the base call and restored after it,
			// so changing the data does not change the mouse mode.
			base.OnDataChanged(oldData, newData);

			// re-set display type
			OperationMode = displayType;

			// force reload of the render image
			OnPropertyChanged("RenderImage");

			// handle measurement update
			ImageDocument newDoc = newData as ImageDocument;
			// The new document's 3D measurement collection, if it has one, becomes the active
			// collection through the Measurements setter, which moves the Modified handler.
			if (newDoc != null && newDoc.Metadata != null && newDoc.Metadata.HasLayers)
			{
				var layer = newDoc.Metadata.Layers.OfType<GraphicLayer3D>().FirstOrDefault();
				if (layer != null)
				{
					Measurements = layer.Measurements;
				}
			}

			// handle measurement update
			ImageDocument oldDoc = oldData as ImageDocument;
			// Runs after the new document has been handled: if the current collection still
			// belongs to the old document, meaning the new one supplied none, it is replaced by an
			// empty collection so that edits cannot reach the old document.
			if (oldDoc != null && oldDoc.Metadata != null && oldDoc.Metadata.HasLayers)
			{
				var layer = oldDoc.Metadata.Layers.OfType<GraphicLayer3D>().FirstOrDefault();
				if (layer != null && Measurements == layer.Measurements)
				{
					Measurements = new Render3dMeasurableCollection();
				}
			}

			// check if we need rotation
			if (newDoc != null)
			{
				// update rotation value due to document information
				RenderSettings.Rotation = IsMicroscopeInverted(newDoc) ? new Render3dRotation(ImageDimension.Y3d, 180.0) : default(Render3dRotation);

				// try to select transmitted channels only
				if (newDoc.Metadata.DisplaySetting != null && newDoc.Metadata.DisplaySetting.Channels != null && newDoc.Metadata.DisplaySetting.Channels.Count > 0)
				{
					// Runs only when the channels are mixed: for example, with three channels of
					// which one is transmitted, the other two are selected if neither was
					// selected, and then the transmitted one is deselected; with all or none
					// transmitted nothing changes.
					ChannelSettingCollection channelSettingCollection = newDoc.Metadata.DisplaySetting.Channels;
					// A channel counts as transmitted when the illumination type found in the
					// document metadata for its name is exactly "Transmitted"; a channel with no
					// recorded type is treated as not transmitted.
					ChannelSetting[] transmittedChannels = channelSettingCollection.Where(c => GetIlluminationType(newDoc, c.Name) == "Transmitted").ToArray();
					int count = transmittedChannels.Length;
					if (count > 0 && count < channelSettingCollection.Count)
					{
						// Except is evaluated lazily, so the check for a selected channel and the
						// selection loop both work from the collection as it is at that moment.
						IEnumerable<ChannelSetting> epiChannels = channelSettingCollection.Except(transmittedChannels);
						if (!epiChannels.Any(c => c.IsSelected))
						{
							// no epi channel is selected; select all epi channels
							foreach (ChannelSetting channel in epiChannels)
							{
								// Each change of IsSelected reaches OnChannelSelectionChanged
								// through the weak listeners registered in ResetChannelSettings.
								channel.IsSelected = true;
							}
						}

						// de-selec all transmitted channels
						foreach (ChannelSetting channel in transmittedChannels)
						{
							channel.IsSelected = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when the selection state of a channel has changed
		/// </summary>
		protected virtual void OnChannelSelectedChanged(ChannelSetting source)
		{
			// recalc bits
			OnChannelSelectionChanged();
		}

		/// <summary>
		/// Resets all channel settings
		/// </summary>
		protected void ResetChannelSettings()
		{
			// Starts from every existing per-channel render setting; entries still matched to a
			// channel are taken out of this list, and whatever is left over is released at the
			// end.
			List<Render3dChannelSetting> remove = RenderSettings.ChannelSettings.ToList();
			List<Render3dChannelSetting> resultCollection = new List<Render3dChannelSetting>();

			if (DisplaySetting != null)
			{
				foreach (ChannelSetting item in DisplaySetting.Channels)
				{
					// Existing entries are matched by channel reference, so per-channel render
					// state survives a rebuild; for example, old entries for A and B with channels
					// now B and C keep B, create C with a new IsSelected listener, and drop A
					// together with its listener.
					Render3dChannelSetting result = remove
						.Where(c => c.Channel == item)
						.FirstOrDefault();
					if (result == null)
					{
						// new collection
						result = new Render3dChannelSetting(item);
						System.ComponentModel.PropertyChangedEventManager.AddListener(item, this.channelSelectedListener, "IsSelected");
					}
					else
					{
						// move
						remove.Remove(result);
					}

					resultCollection.Add(result);
				}
			}

			foreach (Render3dChannelSetting item in remove)
			{
				System.ComponentModel.PropertyChangedEventManager.RemoveListener(item.Channel, this.channelSelectedListener, "IsSelected");
				RenderSettings.ChannelSettings.Remove(item);
			}

			// The collection is rebuilt in the order of the display setting's channels, which
			// makes the render settings' channel order follow the display setting.
			RenderSettings.ChannelSettings.Clear();
			foreach (Render3dChannelSetting item in resultCollection)
			{
				RenderSettings.ChannelSettings.Add(item);
			}

			// Split and merge availability depends on the rebuilt channel set, so it is recomputed
			// once the rebuild is complete.
			OnChannelSelectionChanged();
		}

		/// <summary>
		/// Gets called when the channel list has been changed
		/// </summary>
		[Obsolete("This is too fragile in the face of freeze events and similar quirks, use ResetChannelSettings instead.")]
		protected virtual void OnChannelsChanged(IEnumerable<ChannelSetting> removedItems, IEnumerable<ChannelSetting> addedItems)
		{
			// Works incrementally from the removed and added items only, with null items skipped;
			// ResetChannelSettings rebuilds the whole list instead.
			if (removedItems != null)
			{
				foreach (ChannelSetting item in removedItems)
				{
					if (item != null)
					{
						// remove event handler
						System.ComponentModel.PropertyChangedEventManager.RemoveListener(item, this.channelSelectedListener, "IsSelected");
						RenderSettings.ChannelSettings.Remove(item);
					}
				}
			}

			if (addedItems != null)
			{
				foreach (ChannelSetting item in addedItems)
				{
					if (item != null)
					{
						// add event handler
						System.ComponentModel.PropertyChangedEventManager.AddListener(item, this.channelSelectedListener, "IsSelected");
						RenderSettings.ChannelSettings.Add(new Render3dChannelSetting(item));
					}
				}
			}

			OnChannelSelectionChanged();
		}

		/// <summary>
		/// Raised when the image was accessed or changes due to resize/zoom changes
		/// Sets the rendersettings bounds
		/// </summary>
		protected override void OnImageAccessorBoundsChanged()
		{
			// The view's accessor bounds are pushed to the renderer; the opposite direction is
			// handled by the "Bounds" case of OnRenderSettingChanged.
			base.OnImageAccessorBoundsChanged();
			RenderSettings.Bounds = ImageAccessorBounds;
			SetModified();
		}

		/// <summary>
		/// Gets called when the zoom factor is changed
		/// </summary>
		protected override void OnZoomChanged(double oldZoom)
		{
			// The view uses a zoom factor and the renderer a percentage, so a factor of 1.5
			// becomes 150.
			base.OnZoomChanged(oldZoom);

			// just update render setting
			RenderSettings.Zoom = this.Zoom * 100.0;
		}

		/// <summary>
		/// Gets called when a render setting has been changed
		/// </summary>
		protected virtual void OnRenderSettingChanged(string propertyName)
		{
			// A null or empty property name means that every property may have changed, so the
			// method calls itself once for each public property name of Render3dSettings.
			if (string.IsNullOrEmpty(propertyName))
			{
				foreach (var item in typeof(Render3dSettings).GetProperties().Select(pinfo => pinfo.Name))
				{
					OnRenderSettingChanged(item);
				}

				return;
			}

			switch (propertyName)
			{
				case "Bounds":
				{
					var bounds = RenderSettings.Bounds;
					SetImageAccessorBounds(bounds);
				}
				return;
				case "MouseMode":
					// Mouse mode changes made on the renderer side become the view's operation
					// mode; OnOperationModeChanged writes the same value back.
					OperationMode = RenderSettings.MouseMode;
					return;
				case "SelectedRenderMode":
					Measurements.RenderMode = RenderSettings.SelectedRenderMode;
					return;
				case "SupportedFeatures":
					// Both abilities depend on the renderer's feature flags, so they are re-read
					// whenever these change.
					CanRotate = GetCanRotate();
					CanSplitChannels = GetCanSplitChannels();
					return;
				case "SelectedSeries":
					// Choosing another series stops any running preview.
					StopPlay();
					return;
				case "Zoom":
				{
					// Percentage back to factor, for example 250 becomes 2.5; if the view does not
					// keep the assigned value as given, the renderer's percentage is rewritten
					// from the value actually held, so both sides agree.
					double value = RenderSettings.Zoom / 100.0;
					this.Zoom = value;
					if (this.Zoom != value)
					{
						RenderSettings.Zoom = this.Zoom * 100.0;
					}
				}
				return;
			}
		}

		/// <summary>
		/// Called when the view mode changes
		/// </summary>
		protected override void OnOperationModeChanged(ViewOperationModes oldValue, ViewOperationModes newValue)
		{
			// set the render settings mouse mode
			RenderSettings.MouseMode = newValue;

			// Entering measure mode makes the measurements visible; leaving that mode does not
			// hide them again.
			if (newValue == ViewOperationModes.Measure)
			{
				Measurements.IsVisible = true;
			}

			base.OnOperationModeChanged(oldValue, newValue);
		}

		/// <summary>
		/// Gets called when the view is allowed to rotate. 
		/// </summary>
		protected virtual void OnCanRotateChanged()
		{
			// Losing rotation support stops auto rotation and, if the view was in rotate mode,
			// falls back to the drag hand.
			if (!CanRotate)
			{
				RenderSettings.IsAutoRotate = false;
				if (OperationMode == ViewOperationModes.Rotate3d)
					OperationMode = ViewOperationModes.DragHand;
			}

			OnPropertyChanged("CanRotate");
		}

		#endregion Core Methods

		#region Event handler

		/// <summary>
		/// Listener for measurements
		/// </summary>
		private void OnMeasurementsModified(object sender, EventArgs e)
		{
			ImageDocument image = Data as ImageDocument;
			if (image != null)
			{
				// A document without a 3D graphic layer gets one that holds the current
				// measurements, so the edits are stored with the document; if a layer already
				// exists, none is added.
				GraphicLayerCollection layers = image.Metadata.Layers;
				if (layers.OfType<GraphicLayer3D>().Count() == 0)
				{
					layers.Add(new GraphicLayer3D(Measurements));
				}

				// Both the view and the document are marked modified, so the measurement edit
				// counts as an unsaved change.
				SetModified();
				SetDocumentModified();
			}
		}

		/// <summary>
		/// Listener for changed selected channels
		/// </summary>
		private void OnChannelSelectedChanged(object sender, PropertyChangedEventArgs args)
		{
			// The weak listener is registered only on ChannelSetting instances in
			// ResetChannelSettings and OnChannelsChanged, so the sender always has this type.
			ChannelSetting item = (ChannelSetting)sender;
			OnChannelSelectedChanged(item);
		}

		/// <summary>
		/// Listener for channel collection changes
		/// </summary>
		private void OnChannelCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
			// update channels
			ResetChannelSettings();
		}

		/// <summary>
		/// Handles changes of the render settings
		/// </summary>
		private void OnRenderSettingChanged(object sender, PropertyChangedEventArgs args)
		{
			OnRenderSettingChanged(args.PropertyName);
		}

		/// <summary>
		/// Detect changes in license state
		/// </summary>
		private void OnZENLicensorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Either licence flag triggers a re-evaluation, but the result depends only on
			// IsEnabledVisArt3d.
			if (e.PropertyName == nameof(ZENLicensor.IsEnabledVisArt3d) || e.PropertyName == nameof(ZENLicensor.IsEnabledZENlite))
			{
				SetIsFull3dViewEnabled();
			}
		}

		/// <summary>
		/// Detect whether rotation is supported
		/// </summary>
		private bool GetCanRotate()
		{
			// True when the Rotation flag is set among the renderer's supported features.
			return (RenderSettings.SupportedFeatures & Render3dFeatures.Rotation) != 0;
		}

		/// <summary>
		/// Splitting needs at least two selected channels, which is what Skip(1).Any() tests, and
		/// the ChannelSplitting feature flag from the renderer.
		/// </summary>
		private bool GetCanSplitChannels()
		{
			return SelectedChannels.Skip(1).Any() && ((RenderSettings.SupportedFeatures & Render3dFeatures.ChannelSplitting) != 0);
		}

		/// <summary>
		/// Enables the full 3d view if the VisArt3d license is present
		/// </summary>
		private void SetIsFull3dViewEnabled()
		{
			IsFull3dViewEnabled = ZENLicensor.Instance.IsEnabledVisArt3d;
		}
		#endregion Event handler

		private static bool IsMicroscopeInverted(ImageDocument image)
		{
			// default value
			bool microscopeInverted = false;

			// Reads IsInverted from the Microscope entry of the document's hardware settings; when
			// that entry is missing the microscope counts as not inverted.
			IXStorage storage = GetHardwareSettingStorage(image, "Microscope");
			if (storage != null)
			{
				microscopeInverted = storage.GetElementValue("IsInverted", false);
			}

			return microscopeInverted;
		}

		/// <summary>
		/// Gets the Xml node associated to the hardware setting storage.
		/// </summary>
		[CanBeNull]
		private static IXStorage GetHardwareSettingStorage(ImageDocument image)
		{
			// A null image gives null; otherwise the HardwareSetting element of the document
			// information storage is returned.
			return image?.Metadata.Information.Storage.GetElement("HardwareSetting");
		}

		/// <summary>
		/// Retrieves the hardware setting configured at the given hardware storage path
		/// </summary>
		/// <param name="image">Image document</param>
		/// <param name="storagePath">Storage path of the hardware setting</param>
		/// <returns>Hardware stored at the given storage path or <c>null</c>.</returns>
		[CanBeNull]
		private static IXStorage GetHardwareSettingStorage(ImageDocument image, string storagePath)
		{
			IXStorage hardwareSetting = GetHardwareSettingStorage(image);

			if (hardwareSetting == null)
				return null;

			// The storage path is resolved relative to the HardwareSetting element, and an unknown
			// path yields null.
			return hardwareSetting.FindPath(storagePath);
		}

		/// <summary>
		/// Finds the metadata XML Channel elements whose Name attribute equals the channel name,
		/// follows ContrastMethod to IlluminationType, and returns the first non-blank value
		/// trimmed, or null when there is none.
		/// </summary>
		[CanBeNull]
		private static string GetIlluminationType(ImageDocument image, string channelName)
		{
			var storage = image.Metadata.Storage;
			// get channel
			var e = (System.Xml.Linq.XElement)storage.StorageElement;
			var node = e.Descendants("Channel")
				.Where(e0 => (string)e0.Attribute("Name") == channelName)
				.Select(e1 => e1.Element("ContrastMethod")).WhereNotNull()
				.Select(e2 => e2.Element("IlluminationType"))
				.Where(e2 => e2 != null && !string.IsNullOrWhiteSpace(e2.Value))
				.Select(e2 => e2.Value.Trim());
			return node.FirstOrDefault();
		}
    }

	#endregion Image3dViewModel
}
