/*
 * Builds a WPF view of a microscope's light paths from an XML configuration and a device manager.
 * Setting DataXml parses it, creates one view model per configured device, connects the devices
 * and redraws; a new manager only reconnects, and mapping, root or display options only redraw.
 * Drawing runs five steps over shared node, arrow and button lists: walk each path type from the
 * root assigning grid cells, push apart colliding branches, make coordinates non-negative, create
 * buttons, and place buttons, arrows and the root icon on a canvas. One stack panel holds the
 * progress, canvas, leftover and error elements, shown through bindings on initialization and
 * availability.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.CoreControls.Converters;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Utilities;
using ValueConverters = Zenlelio.Micro.CoreControls.ValueConverters;

namespace Zenlelio.Micro.Devices.Controls
{
    /// <summary>
    /// Controls for displaying a light path.
    /// </summary>
    public class LightPathControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region constant fields

        /// <summary>
        /// Width and height of button container grid.
        /// </summary>
        internal const int GridX = 70;

        /// <summary>
        /// Size of one grid cell in pixels. Step5DrawLightPath multiplies a node's normalized grid
        /// coordinates by GridX and GridY, so a node at (2, 1) is placed at left 140, top 70. The
        /// same values pad the computed canvas size and space the stage, focus and autofocus
        /// buttons around the specimen.
        /// </summary>
        internal const int GridY = 70;

        /// <summary>
        /// Width and height of button.
        /// </summary>
        internal const int ButtonWidth = 36;

        /// <summary>
        /// Width and height of button.
        /// </summary>
        internal const int ButtonHeight = 36;

        /// <summary>
        /// Height of buttons with heading taken into account.
        /// </summary>
        internal const int ButtonHeightWithHeading = 49;

        /// <summary>
        /// Shifting of checkboxes in control
        /// </summary>
        internal const int CheckBoxShift = 15;

        /// <summary>
        /// The light arrow spacing between two light path buttons of the same grid size.
        /// </summary>
        internal const int LightArrowSpacing = 0;

        /// <summary>
        /// The light arrow offset for height occupied by the headings of the ExtendedLightPathButtons.
        /// </summary>
        internal const int LightArrowOffset = 0;

        #endregion

        #region private fields

        /// <summary>
        /// Device view models built by GenerateViewModels. It stays null until a configuration
        /// yields at least one device, which is why every handler checks for null before iterating.
        /// Each entry holds a connected device, so entries are disconnected before they are removed
        /// or replaced.
        /// </summary>
        private ObservableCollection<DeviceViewModelBase> viewModels;
        /// <summary>
        /// Children reported to WPF through the VisualChildrenCount and GetVisualChild overrides.
        /// The constructor puts exactly one StackPanel here, and the rest of the class reaches it
        /// as GetVisualChild(0).
        /// </summary>
        private VisualCollection visualChildren;
        /// <summary>
        /// Canvas holding the placed light path buttons, arrows and root decorations. It is created
        /// once in AddLightPathControls and is cleared and refilled on every rebuild.
        /// </summary>
        private Canvas lightPathCanvas;
        /// <summary>
        /// Parsed form of DataXml, null when DataXml is null or empty. It is kept so that the
        /// device manager, initialization and mapping handlers can rebuild the microscope
        /// configuration, and so ConnectDevice can push configuration into devices.
        /// </summary>
        private IXStorage dataXmlStorage;
        /// <summary>
        /// Backing value of IsLightPathAvailable; its change notifications drive the visibility
        /// bindings of the canvas, the leftover panel, the separator and the error panel.
        /// </summary>
        private bool isLightPathAvailable;
        /// <summary>
        /// True while the non-button canvas children have been moved right by CheckBoxShift for
        /// visible check boxes. It prevents the shift from being applied twice when the handler
        /// runs again in the same state, for example when IsPopupUndockingEnabled changes, since
        /// that property reuses the same handler.
        /// </summary>
        private bool isShifted;
        /// <summary>
        /// Mouse position inside the scroll viewer at the moment a drag-to-scroll began.
        /// </summary>
        private Point scrollStartPoint;
        /// <summary>
        /// Scroll offsets at the start of the drag. PreviewMouseMove adds the total mouse travel to
        /// these, not to the current offsets, so the content follows the pointer without
        /// accumulating error.
        /// </summary>
        private Point scrollStartOffset;
        /// <summary>
        /// Grid nodes keyed by component id, filled by Step1CollectNodes across all path types of
        /// one build. A device reached by several paths keeps the single node created on its first
        /// visit. Steps 2, 3 and 5 read and modify these nodes.
        /// </summary>
        private Dictionary<ComponentId, LightPathNode> listOfAllNodes = new Dictionary<ComponentId, LightPathNode>();
        /// <summary>
        /// Arrows to draw, as (from, to, path type), where from is the last visible node before the
        /// target. The same pair can appear once per path type, which produces parallel arrows
        /// between two buttons.
        /// </summary>
        private List<Tuple<ComponentId, ComponentId, LightPathType>> listofAllArrows = new List<Tuple<ComponentId, ComponentId, LightPathType>>();
        /// <summary>
        /// Buttons created by Step4FillButtonCollection for every displayable device, whether or
        /// not the button ends up on the canvas. GetAssignedLightPathButton searches this list, and
        /// the leftover panel and the check box handler iterate it.
        /// </summary>
        private List<ExtendedLightPathButton> buttonCollection = new List<ExtendedLightPathButton>();

        #endregion

        #region private static fields

        /// <summary>
        /// The default error message.
        /// </summary>
        private static string defaultErrorMessage = Localizer.Instance.GetString("LightPathControl_Error", "No light path possible due to missing microscope configuration or device manager connection!");

        /// <summary>
        /// Identifies the <see cref="DataXml"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataXmlProperty =
            DependencyProperty.Register("DataXml", typeof(string),
                typeof(LightPathControl), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDataXmlChanged));

        /// <summary>
        /// Identifies the <see cref="DeviceManager"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DeviceManagerProperty =
            DependencyProperty.Register("DeviceManager", typeof(IDeviceManager),
                typeof(LightPathControl), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDeviceManagerChanged));

        /// <summary>
        /// Identifies the <see cref="IsMicroscopeInitialized"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMicroscopeInitializedProperty =
            DependencyProperty.Register("IsMicroscopeInitialized", typeof(bool),
                typeof(LightPathControl), new FrameworkPropertyMetadata(false, OnIsMicroscopeInitializedChanged));

        /// <summary>
        /// Identifies the <see cref="AreButtonCheckBoxesVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AreButtonCheckBoxesVisibleProperty =
            DependencyProperty.Register("AreButtonCheckBoxesVisible", typeof(bool),
                typeof(LightPathControl), new FrameworkPropertyMetadata(false, OnAreButtonCheckboxesVisibleChanged));

        /// <summary>
        /// Identifies the <see cref="LightPathMapping"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LightPathMappingProperty =
            DependencyProperty.Register("LightPathMapping", typeof(LightPathMapping),
                typeof(LightPathControl), new FrameworkPropertyMetadata(LightPathMapping.DefaultMapping,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnLightPathBasisChanged));

        /// <summary>
        /// Identifies the <see cref="RootDeviceId"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RootDeviceIdProperty =
            DependencyProperty.Register("RootDeviceId", typeof(ComponentId),
                typeof(LightPathControl), new FrameworkPropertyMetadata(ComponentIds.Specimen,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnLightPathBasisChanged));

        /// <summary>
        /// Identifies the <see cref="MicroscopeDevicesRootId"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MicroscopeDevicesRootIdProperty =
            DependencyProperty.Register("MicroscopeDevicesRootId", typeof(ComponentId),
                typeof(LightPathControl), new FrameworkPropertyMetadata(ComponentIds.Specimen,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnDataXmlChanged));

        /// <summary>
        /// Identifies the <see cref="UseDefaultRootIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UseDefaultRootIconProperty =
            DependencyProperty.Register("UseDefaultRootIcon", typeof(bool),
                typeof(LightPathControl), new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnLightPathBasisChanged));

        /// <summary>
        /// Identifies the <see cref="ErrorMessage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string),
                typeof(LightPathControl),
                new FrameworkPropertyMetadata(defaultErrorMessage));

        /// <summary>
        /// Identifies the <see cref="ShowServoStops"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowServoStopsProperty =
            DependencyProperty.Register("ShowServoStops", typeof(bool),
                typeof(LightPathControl), new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnLightPathBasisChanged));

        /// <summary>
        /// Identifies the <see cref="IsPopupUndockingEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPopupUndockingEnabledProperty =
            DependencyProperty.Register("IsPopupUndockingEnabled", typeof(bool),
                typeof(LightPathControl), new FrameworkPropertyMetadata(true,
                    OnAreButtonCheckboxesVisibleChanged));

        #endregion

        #region private types

        /// <summary>
        /// Selects which grid coordinates MoveNodeCoordinates changes: Vertical moves only Y,
        /// Horizontal only X and Diagonal both.
        /// </summary>
        private enum NodeMovementAxis
        {
            Vertical,
            Horizontal,
            Diagonal
        }

        /// <summary>
        /// Grid node of one device in the light path graph. It stores the parent it was reached
        /// from during the walk, the heading under which it was reached, whether it occupies a
        /// cell, its integer grid position, and the ids of the children first discovered from it.
        /// </summary>
        private class LightPathNode
        {
            #region private member fields

            /// <summary>
            /// Component id of the node this one was first reached from, or null for the root.
            /// FillItemPredecessors follows these links to build the ancestor chain used for
            /// overlap resolution.
            /// </summary>
            private ComponentId parentComponentId;
            private ComponentId componentId;
            /// <summary>
            /// Heading assigned by the predecessor. None means the node shares its predecessor's
            /// cell. Step2ResolveOverlaps compares the headings of two forks to decide which branch
            /// to move.
            /// </summary>
            private LightPathHeading heading;
            /// <summary>
            /// Visibility taken from the mapping, lowered to Hidden for servos when ShowServoStops
            /// is false. Only Visible nodes take a grid step, collide, receive arrows and are
            /// placed on the canvas.
            /// </summary>
            private Visibility visibility;
            /// <summary>
            /// Ids of the nodes created while walking from this node. A node reached again later is
            /// not added, so these links form a tree even when paths share devices.
            /// MoveNodeCoordinates recurses through them.
            /// </summary>
            private List<ComponentId> successorNodes = new List<ComponentId>();
            /// <summary>
            /// Grid position in cells. It is relative to the root at (0, 0) during collection and
            /// is made non-negative by Step3NormalizeCoordinates.
            /// </summary>
            private int coordinateX;
            private int coordinateY;

            #endregion member fields

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the<see cref="LightPathNode"/> class.
            /// </summary>
            /// <param name="parentComponentId">The parent component id.</param>
            /// <param name="componentId">Component id</param>
            /// <param name="heading">Heading</param>
            /// <param name="visibility">Visibility</param>
            public LightPathNode(ComponentId parentComponentId, ComponentId componentId, LightPathHeading heading,
                Visibility visibility)
            {
                this.parentComponentId = parentComponentId;
                this.componentId = componentId;
                this.heading = heading;
                this.visibility = visibility;
            }

            #endregion Constructor

            #region public properties

            public ComponentId ParentComponentId
            {
                get { return this.parentComponentId; }
            }

            public ComponentId ComponentId
            {
                get { return this.componentId; }
            }

            public LightPathHeading Heading
            {
                get { return this.heading; }
            }

            public Visibility Visibility
            {
                get { return this.visibility; }
                set { this.visibility = value; }
            }

            public int CoordinateX
            {
                get { return this.coordinateX; }
                set { this.coordinateX = value; }
            }

            public int CoordinateY
            {
                get { return this.coordinateY; }
                set { this.coordinateY = value; }
            }

            public List<ComponentId> SuccessorNodes
            {
                get { return this.successorNodes; }
            }

            #endregion public properties
        }

        #endregion
        
            #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LightPathControl"/> class.
        /// </summary>
        public LightPathControl()
        {
            // Passing this control as the parent makes it the visual parent of every element added
            // to the collection. The VisualChildrenCount and GetVisualChild overrides expose only
            // these children.
            this.visualChildren = new VisualCollection(this);

            // The single root panel. Children stack in the order they are added below: progress
            // grid, scroll viewer, separator, leftover panel, then error panel.
            StackPanel visual = new StackPanel();
            this.visualChildren.Add(visual);

            // Each Add method does nothing on a null panel. They create named elements that later
            // code finds with FindVisualChild, such as progressIndicatorGrid, separatorLine and
            // leftovers.
            this.AddProgressIndicator(visual);
            this.AddLightPathControls(visual);
            this.AddErrorControl(visual);
        }

        #endregion

        #region public events

        /// <summary> 
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the data XML represeting the structure of the microscope.
        /// </summary>
        /// <value>The data XML.</value>
        public string DataXml
        {
            get { return (string)GetValue(DataXmlProperty); }
            set { SetValue(DataXmlProperty, value); }
        }

        /// <summary>
        /// Gets or sets the device manager.
        /// </summary>
        /// <value>The device manager.</value>
        public IDeviceManager DeviceManager
        {
            get { return (IDeviceManager)GetValue(DeviceManagerProperty); }
            set { SetValue(DeviceManagerProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the microscope is initialized (hardware is running).
        /// </summary>
        /// <value>
        /// <c>true</c> if the microscope is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsMicroscopeInitialized
        {
            get { return (bool)GetValue(IsMicroscopeInitializedProperty); }
            set { SetValue(IsMicroscopeInitializedProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the light path is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if the light path is available; otherwise, <c>false</c>.
        /// </value>
        public bool IsLightPathAvailable
        {
            get { return this.isLightPathAvailable; }
            private set
            {
                // PropertyChanged is raised only on a real change. This avoids refreshing the
                // visibility multi-bindings when SetIsLightPathAvailable recomputes the same
                // value.
                if (value != this.isLightPathAvailable)
                {
                    this.isLightPathAvailable = value;
                    this.OnPropertyChanged("IsLightPathAvailable");
                }
            }
        }

        /// <summary>
        /// Gets the device view models.
        /// </summary>
        /// <value>The device view models.</value>
        public ObservableCollection<DeviceViewModelBase> ViewModels
        {
            // Null until the first successful GenerateViewModels. After that the same collection
            // instance is cleared and refilled in place, and PropertyChanged for ViewModels is
            // raised after each refill.
            get { return this.viewModels; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button checboxes visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the button checboxes visible; otherwise, <c>false</c>.
        /// </value>
        public bool AreButtonCheckBoxesVisible
        {
            get { return (bool)GetValue(AreButtonCheckBoxesVisibleProperty); }
            set { SetValue(AreButtonCheckBoxesVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the light path mapping.
        /// </summary>
        /// <value>
        /// The light path mapping.
        /// </value>
        public LightPathMapping LightPathMapping
        {
            get { return (LightPathMapping)GetValue(LightPathMappingProperty); }
            set { SetValue(LightPathMappingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the root device id.
        /// </summary>
        /// <value>
        /// The root device id.
        /// </value>
        public ComponentId RootDeviceId
        {
            get { return (ComponentId)GetValue(RootDeviceIdProperty); }
            set { SetValue(RootDeviceIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the microscope devices root id.
        /// </summary>
        /// <value>
        /// The microscope devices root id.
        /// </value>
        public ComponentId MicroscopeDevicesRootId
        {
            get { return (ComponentId)GetValue(MicroscopeDevicesRootIdProperty); }
            set { SetValue(MicroscopeDevicesRootIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the default root icon if root device is not specimen.
        /// </summary>
        /// <value><c>true</c> if to use the default root icon; otherwise, <c>false</c>.</value>
        public bool UseDefaultRootIcon
        {
            get { return (bool)GetValue(UseDefaultRootIconProperty); }
            set { SetValue(UseDefaultRootIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the error message to display.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show servo stops.
        /// </summary>
        /// <value><c>true</c> if [show servo stops]; otherwise, <c>false</c>.</value>
        public bool ShowServoStops
        {
            get { return (bool)GetValue(ShowServoStopsProperty); }
            set { SetValue(ShowServoStopsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether popup undocking is enabled.
        /// </summary>
        /// <value><c>true</c> if [popup undocking is enabled]; otherwise, <c>false</c>.</value>
        public bool IsPopupUndockingEnabled
        {
            get { return (bool)GetValue(IsPopupUndockingEnabledProperty); }
            set { SetValue(IsPopupUndockingEnabledProperty, value); }
        }

        #endregion

        #region protected properties
        /// <summary>
        /// Defines the number of child elements.
        /// </summary>
        protected override int VisualChildrenCount
        {
            // One after construction, since the constructor adds only the root StackPanel.
            get { return this.visualChildren.Count; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) disconnects and disposes all device view models; GC.SuppressFinalize
            // then skips finalization for this object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a child visual of the control's own visual collection.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>Returns a child visual.</returns>
        protected override Visual GetVisualChild(int index)
        {
            // An index past the end returns null instead of throwing. Internal callers rely on
            // GetVisualChild(0) returning the root StackPanel.
            if (this.visualChildren.Count > index)
            {
                return this.visualChildren[index];
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="LightPathControl"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path does any work. Each device is disconnected before its view
            // model is disposed, and the collection is then emptied so later handlers find nothing
            // to reconnect.
            if (disposing && this.viewModels != null)
            {
                foreach (DeviceViewModelBase viewModel in this.viewModels)
                {
                    if (viewModel.Device != null)
                    {
                        viewModel.Device.Disconnect();
                    }
                    viewModel.Dispose();
                }

                this.viewModels.Clear();
            }
        }

        #endregion

        #region private static event handling

        /// <summary>
        /// Called when the data XML changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">Event data</param>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Reviewed.")]
        private static void OnDataXmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Also registered for MicroscopeDevicesRootId, so changing the device root id repeats
            // this full sequence: disconnect, reparse, recreate view models, reconnect and redraw.
            LightPathControl lightPathControl = d as LightPathControl;
            if (lightPathControl != null)
            {
                // The old devices are disconnected before GenerateViewModels replaces their view
                // models.
                if (lightPathControl.viewModels != null && lightPathControl.viewModels.Count > 0)
                {
                    foreach (DeviceViewModelBase viewModel in lightPathControl.viewModels)
                    {
                        if (viewModel.Device != null)
                        {
                            viewModel.Device.Disconnect();
                        }
                    }
                }

                // A null or empty DataXml clears the storage. GetMicroscopeConfiguration then
                // returns null, and SetIsLightPathAvailable shows the error panel.
                if (!string.IsNullOrEmpty(lightPathControl.DataXml))
                {
                    lightPathControl.dataXmlStorage = XStorage.Parse(lightPathControl.DataXml);
                }
                else
                {
                    lightPathControl.dataXmlStorage = null;
                }

                MicroscopeConfiguration microscopeConfiguration = GetMicroscopeConfiguration(lightPathControl.dataXmlStorage);
                // The device set is collected from MicroscopeDevicesRootId, while the drawing
                // later starts from RootDeviceId. These are separate properties and can hold
                // different ids.
                System.Collections.Generic.Dictionary<ComponentId, Device> listOfDevices = Microscope.GetAllDevices(microscopeConfiguration, lightPathControl.MicroscopeDevicesRootId);

                // GenerateViewModels returns without touching the collection when there are no
                // devices or no view model types. In that case the loop below works on whatever
                // collection existed before.
                lightPathControl.GenerateViewModels(listOfDevices);
                if (lightPathControl.viewModels != null && lightPathControl.viewModels.Count > 0)
                {
                    foreach (DeviceViewModelBase viewModel in lightPathControl.viewModels)
                    {
                        if (viewModel.Device != null)
                        {
                            // The XML has just changed, so updateConfiguration is true. Each
                            // device takes its settings from dataXmlStorage before it connects to
                            // the current DeviceManager.
                            lightPathControl.ConnectDevice(viewModel.Device, lightPathControl.DeviceManager, true);
                        }
                    }
                }

                // The path is drawn before availability is set. The canvas stays hidden until both
                // IsMicroscopeInitialized and IsLightPathAvailable are true.
                lightPathControl.EstablishLightPath(lightPathControl.viewModels, microscopeConfiguration);
                lightPathControl.SetIsLightPathAvailable(microscopeConfiguration);
            }
        }

        /// <summary>
        /// Called when the device manager is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">Event data.</param>
        private static void OnDeviceManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LightPathControl lightPathControl = d as LightPathControl;
            if (lightPathControl != null)
            {
                IDeviceManager oldDeviceManager = e.OldValue as IDeviceManager;
                // Devices are disconnected only when an old manager existed. ConnectDevice never
                // calls Connect with a null manager, so without a previous manager there is
                // nothing to disconnect.
                if (oldDeviceManager != null && lightPathControl.viewModels != null && lightPathControl.viewModels.Count > 0)
                {
                    foreach (DeviceViewModelBase viewModel in lightPathControl.viewModels)
                    {
                        if (viewModel.Device != null)
                        {
                            viewModel.Device.Disconnect();
                        }
                    }
                }

                IDeviceManager newDeviceManager = e.NewValue as IDeviceManager;
                if (newDeviceManager != null && lightPathControl.viewModels != null && lightPathControl.viewModels.Count > 0)
                {
                    foreach (DeviceViewModelBase viewModel in lightPathControl.viewModels)
                    {
                        if (viewModel.Device == null)
                        {
                            continue;
                        }

                        // For a HardwareSetting manager each device is first deactivated,
                        // connected once to DeviceManager.Instance without a configuration update,
                        // and disconnected again. It is then connected to the new manager below,
                        // where ConnectDevice also calls Simulate for a HardwareSetting.
                        if (newDeviceManager is HardwareSetting)
                        {
                            viewModel.Device.IsActivated = false;
                            lightPathControl.ConnectDevice(viewModel.Device, Devices.DeviceManager.Instance, false);
                            viewModel.Device.Disconnect();
                        }

                        // Every view model's device is connected to the new manager. The light
                        // path is not rebuilt; only availability is recomputed, because it depends
                        // on DeviceManager being set.
                        lightPathControl.ConnectDevice(viewModel.Device, newDeviceManager, false);
                    }
                }
                lightPathControl.SetIsLightPathAvailable(GetMicroscopeConfiguration(lightPathControl.dataXmlStorage));
            }
        }

        /// <summary>
        /// Called when the microscope is initialized (hardware is running).
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">Event data.</param>
        private static void OnIsMicroscopeInitializedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LightPathControl lightPathControl = d as LightPathControl;
            if (lightPathControl != null)
            {
                // True stops the indicator animation and rechecks availability, since the canvas
                // and error panel appear only after initialization. False restarts the animation,
                // and the progress grid shows again through its visibility binding.
                if ((bool)e.NewValue)
                {
                    lightPathControl.SetProgressIndicator(lightPathControl.GetVisualChild(0) as StackPanel, false);
                    lightPathControl.SetIsLightPathAvailable(GetMicroscopeConfiguration(lightPathControl.dataXmlStorage));
                }
                else
                {
                    lightPathControl.SetProgressIndicator(lightPathControl.GetVisualChild(0) as StackPanel, true);
                }
            }
        }

        /// <summary>
        /// Called when the button checkboxes visibility is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">Event data.</param>
        private static void OnAreButtonCheckboxesVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LightPathControl lightPathControl = d as LightPathControl;
            if (lightPathControl != null && lightPathControl.lightPathCanvas != null)
            {

                // Rebinding switches every button between check box mode and normal mode. Because
                // IsPopupUndockingEnabled uses this handler too, changing it updates each button's
                // undocking flag, while the isShifted checks below make the shift part a no-op.
                foreach (ExtendedLightPathButton lightPathButton in lightPathControl.buttonCollection)
                {
                    lightPathControl.SetActivationBinding(lightPathButton);
                }

                // Buttons are not moved, only the other canvas children: arrows, the root icon and
                // the specimen background. For example, an arrow at left 70 moves to 85 when check
                // boxes appear and back to 70 when they disappear.
                if (lightPathControl.AreButtonCheckBoxesVisible)
                {
                    if (lightPathControl.isShifted == false)
                    {
                        foreach (UIElement uiElement in lightPathControl.lightPathCanvas.Children)
                        {
                            if (!(uiElement is ExtendedLightPathButton))
                            {
                                Canvas.SetLeft(uiElement, Canvas.GetLeft(uiElement) + CheckBoxShift);
                            }
                        }

                        lightPathControl.isShifted = true;
                    }
                }
                else
                {
                    if (lightPathControl.isShifted)
                    {
                        foreach (UIElement uiElement in lightPathControl.lightPathCanvas.Children)
                        {
                            if (!(uiElement is ExtendedLightPathButton))
                            {
                                Canvas.SetLeft(uiElement, Canvas.GetLeft(uiElement) - CheckBoxShift);
                            }
                        }

                        lightPathControl.isShifted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the LightPathBasis like root device id is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">Event data.</param>
        private static void OnLightPathBasisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LightPathControl lightPathControl = d as LightPathControl;
            if (lightPathControl != null)
            {
                // Shared by LightPathMapping, RootDeviceId, UseDefaultRootIcon and ShowServoStops.
                // It redraws from the existing view models and a configuration rebuilt from
                // dataXmlStorage, without reconnecting devices, and does nothing while there are
                // no view models.
                lightPathControl.EstablishLightPath(lightPathControl.ViewModels, GetMicroscopeConfiguration(lightPathControl.dataXmlStorage));
            }
        }

        #endregion

        #region private static methods

        /// <summary>
        /// Gets the microscope configuration.
        /// </summary>
        /// <param name="storage">XML storage</param>
        /// <returns>Microscope configuration.</returns>
        private static MicroscopeConfiguration GetMicroscopeConfiguration(IXStorage storage)
        {
            // Accepts either the microscope element itself or any XML that contains it. When the
            // top element's Id attribute differs from the microscope id, the element with that id
            // is looked up instead.
            IXStorage cameraInformationStorage = storage;
            if (cameraInformationStorage != null)
            {
                string id = cameraInformationStorage.GetAttributeValue("Id", string.Empty);
                if (id != ComponentIds.Microscope.Id)
                {
                    cameraInformationStorage = cameraInformationStorage.FindElementById(ComponentIds.Microscope.Id);
                }
            }

            // Null for missing storage or a document without the microscope element. Callers treat
            // null as "no light path" and as an upright, non-inverted stand.
            if (cameraInformationStorage == null)
            {
                return null;
            }

            MicroscopeConfiguration microscopeConfiguration = new MicroscopeConfiguration();
            microscopeConfiguration.LoadFromXml(cameraInformationStorage);
            return microscopeConfiguration;
        }

        /// <summary>
        /// Determines whether the device is in the obsevation and reflected light paths.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <returns>
        /// <c>true</c> if the device is in the observation and reflected light paths; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsDeviceInObservationAndReflectedLightPath(LightPathDevice device)
        {
            // True only when the device has a predecessor in both the observation and the
            // reflected path, and the two predecessors compare equal. DrawLightPathArrow then
            // offsets the two arrows into this device by 3 pixels in opposite directions so they
            // do not overlap.
            return device.GetLightPath(LightPathType.Observation).Predecessor != null
                && device.GetLightPath(LightPathType.Reflected).Predecessor != null
                && device.GetLightPath(LightPathType.Observation).Predecessor == device.GetLightPath(LightPathType.Reflected).Predecessor;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Sets the is light path available property.
        /// </summary>
        /// <param name="microscopeConfiguration">Microscope configuration.</param>
        private void SetIsLightPathAvailable(MicroscopeConfiguration microscopeConfiguration)
        {
            // Availability needs a configuration, its IsAvailable flag and a DeviceManager. A
            // missing manager alone is enough to show the error panel.
            this.IsLightPathAvailable = microscopeConfiguration != null && microscopeConfiguration.IsAvailable && this.DeviceManager != null;

            // The configuration's own IsBrokenReason replaces the default text only when the path
            // is unavailable and the configuration is marked broken with a non-empty reason. Every
            // other case, including an available path, resets ErrorMessage to the default text.
            if (!this.IsLightPathAvailable && microscopeConfiguration != null && microscopeConfiguration.IsBroken && !string.IsNullOrEmpty(microscopeConfiguration.IsBrokenReason))
            {
                this.ErrorMessage = microscopeConfiguration.IsBrokenReason;
            }
            else
            {
                this.ErrorMessage = defaultErrorMessage;
            }
        }

        /// <summary>
        /// Adds the progress indicator.
        /// </summary>
        /// <param name="parentPanel">Parent panel.</param>
        private void AddProgressIndicator(StackPanel parentPanel)
        {
            if (parentPanel == null)
            {
                return;
            }

            Grid grid = new Grid();
            // The grid is named so that SetProgressIndicator can find it again with
            // FindVisualChild.
            grid.Name = "progressIndicatorGrid";
            parentPanel.Children.Add(grid);
            grid.Uid = "LightPath_Grid_Uid";

            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            Binding visibilityBinding = new Binding("IsMicroscopeInitialized");
            visibilityBinding.Source = this;

            // With the negate parameter, the grid is bound to show while the microscope is not yet
            // initialized. This is the opposite condition to the canvas and error panel bindings.
            visibilityBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            visibilityBinding.ConverterParameter = "negate";

            grid.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            ProgressIndicator progressIndicator = new ProgressIndicator();
            // A layout transform scales the layout size as well as the rendering, so the indicator
            // takes twice the space in the grid.
            progressIndicator.LayoutTransform = new ScaleTransform(2, 2);
            progressIndicator.Margin = new Thickness(0, 10, 0, 5);
            progressIndicator.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetRow(progressIndicator, 0);

            TextBlock initializationTextBlock = new TextBlock();
            // TryFindResource returns null when no TextBlockStyle is reachable from this control.
            // In that case the text keeps its default style.
            Style style = this.TryFindResource("TextBlockStyle") as Style;
            if (style != null)
            {
                initializationTextBlock.Style = style;
            }

            initializationTextBlock.HorizontalAlignment = HorizontalAlignment.Center;

            initializationTextBlock.Margin = new Thickness(0, 0, 0, 5);
            initializationTextBlock.Text = Localizer.Instance.GetString("LightPathControl_InitializingHardware", "Initializing Hardware...");
            Grid.SetRow(initializationTextBlock, 1);

            // Placement comes from the row assignments, not from the insertion order: the
            // indicator is in row 0, above the text in row 1.
            grid.Children.Add(initializationTextBlock);
            grid.Children.Add(progressIndicator);

            // The indicator starts running, matching the default false value of
            // IsMicroscopeInitialized.
            this.SetProgressIndicator(parentPanel, true);
        }


        /// <summary>
        /// Adds the light path controls.
        /// </summary>
        /// <param name="parentPanel">Parent panel.</param>
        [SuppressMessage("Microsoft.Reliability","CA2000: DisposeObjectsBeforeLosingScope",Justification="Objects are referenced in visual tree.")]
        private void AddLightPathControls(StackPanel parentPanel)
        {
            if (parentPanel == null)
            {
                return;
            }

            // The canvas and the leftover panel share this multi-binding with the "and" parameter.
            // They appear only when the microscope is initialized and a light path is available,
            // which is the complement of the error panel's condition once initialized.
            MultiBinding visibilityMultiBinding = new MultiBinding();
            visibilityMultiBinding.Converter = ValueConverters.MultiBoolsToVisibilityCollapsed;
            visibilityMultiBinding.ConverterParameter = "and";

            Binding initializedBinding = new Binding();
            initializedBinding.Source = this;
            initializedBinding.Mode = BindingMode.OneWay;
            initializedBinding.Path = new PropertyPath("IsMicroscopeInitialized");

            visibilityMultiBinding.Bindings.Add(initializedBinding);

            Binding isLightPathAvailableBinding = new Binding();
            isLightPathAvailableBinding.Source = this;
            isLightPathAvailableBinding.Mode = BindingMode.OneWay;
            isLightPathAvailableBinding.Path = new PropertyPath("IsLightPathAvailable");

            visibilityMultiBinding.Bindings.Add(isLightPathAvailableBinding);

            this.lightPathCanvas = new Canvas();
            this.lightPathCanvas.Uid = "LightPath_CanvasUid";
            this.lightPathCanvas.HorizontalAlignment = HorizontalAlignment.Left;
            this.lightPathCanvas.VerticalAlignment = VerticalAlignment.Top;
            this.lightPathCanvas.Margin = new Thickness(5, 0, 0, -15);


            // Add ScrollViewer for root device because its aligning elements over full width 
            // disables horizontal scolling  
            ScrollViewer scrollViewer = new ExtendedScrollViewer();
            // Preview events tunnel from the root downward, so the scroll viewer sees presses
            // before the child buttons do. The handlers act only on background hits, which leaves
            // button clicks alone.
            scrollViewer.PreviewMouseDown += this.CanvasScrollViewer_PreviewMouseDown;
            scrollViewer.PreviewMouseMove += this.CanvasScrollViewer_PreviewMouseMove;
            scrollViewer.PreviewMouseUp += this.CanvasScrollViewer_PreviewMouseUp;

            // Set a name and uid for unit tests
            scrollViewer.Name = "lightPathScrollViewer";
            scrollViewer.Uid = "LightPath_ScrollViewerUid";
            Helpers.SetPrivateField(scrollViewer, false, "_flags", 0);
            // Only horizontal scrolling is offered. Step5DrawLightPath sets the canvas height
            // explicitly so the full height is laid out.
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollViewer.SetBinding(VisibilityProperty, visibilityMultiBinding);

            parentPanel.Children.Add(scrollViewer);

            scrollViewer.Content = this.lightPathCanvas;

            SeparatorLine horizontalLine = new SeparatorLine();
            horizontalLine.Name = "separatorLine";
            horizontalLine.LineMode = LineModes.PointEachFourth;
            horizontalLine.Margin = new Thickness(5, 1, 5, 6);
            // The separator starts collapsed. EstablishLightPath binds its visibility only when
            // both the canvas and the leftover panel have content.
            horizontalLine.Visibility = Visibility.Collapsed;
            parentPanel.Children.Add(horizontalLine);

            // Receives the buttons of collapsed devices that are not on the canvas;
            // EstablishLightPath clears and refills it on each build.
            WrapPanel leftoversPanel = new WrapPanel();
            leftoversPanel.Name = "leftovers";
            leftoversPanel.Uid = "LightPath_Leftovers_PanelUid";
            leftoversPanel.Orientation = Orientation.Horizontal;
            leftoversPanel.Margin = new Thickness(5, 0, 0, 0);
            leftoversPanel.SetBinding(VisibilityProperty, visibilityMultiBinding);

            parentPanel.Children.Add(leftoversPanel);
        }



        /// <summary>
        /// Occurs when a mouse button is pressed over the scroll viewer.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.
        /// </param>
        private void CanvasScrollViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;

            // A drag starts only from the scroll viewer background or from the rectangle named
            // specimenBG, never from a button. It also requires the content to be larger than the
            // viewport in at least one direction.
            if (scrollViewer.IsMouseOver
                && (e.OriginalSource == scrollViewer ||
                    (e.OriginalSource is Rectangle && ((Rectangle)e.OriginalSource).Name == "specimenBG"))
                && (scrollViewer.ExtentWidth > scrollViewer.ViewportWidth ||
                    scrollViewer.ExtentHeight > scrollViewer.ViewportHeight))
            {
                // The start point and offsets are stored so each move can be computed from the
                // drag start. Capturing the mouse keeps move and up events arriving at the scroll
                // viewer even after the pointer leaves it.
                this.scrollStartPoint = e.GetPosition(scrollViewer);
                this.scrollStartOffset.X = scrollViewer.HorizontalOffset;
                this.scrollStartOffset.Y = scrollViewer.VerticalOffset;

                // Update the cursor if can scroll or not.
                this.Cursor = Cursors.Hand;

                // Set extended scroll viewer to capture mouse using mouse down event.
                scrollViewer.CaptureMouse();
            }
        }

        /// <summary>
        /// Occurs when the mouse moves over the scroll viewer; scrolls the view while the mouse is captured.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="T:System.Windows.Input.MouseEventArgs" /> that contains the event data.
        /// </param>
        private void CanvasScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // Cursor feedback is recomputed on every move, independently of dragging: a hand over
            // draggable background, otherwise the arrow.
            if (scrollViewer.IsMouseOver
                && (e.OriginalSource == scrollViewer ||
                    (e.OriginalSource is Rectangle && ((Rectangle)e.OriginalSource).Name == "specimenBG"))
                && (scrollViewer.ExtentWidth > scrollViewer.ViewportWidth ||
                    scrollViewer.ExtentHeight > scrollViewer.ViewportHeight))
            {
                this.Cursor = Cursors.Hand;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }

            // The offset moves opposite to the pointer. Starting at x 200 with a horizontal offset
            // of 50, moving to x 150 gives a delta of 50 and scrolls to offset 100. ScrollViewer
            // clamps offsets to its scrollable range.
            if (scrollViewer.IsMouseCaptured)
            {
                // Get the new scroll position.
                Point point = e.GetPosition(scrollViewer);

                // Determine the new amount to scroll.
                Point delta = new Point(this.scrollStartPoint.X - point.X, this.scrollStartPoint.Y - point.Y);

                // Scroll to the new position.
                scrollViewer.ScrollToHorizontalOffset(this.scrollStartOffset.X + delta.X);
                scrollViewer.ScrollToVerticalOffset(this.scrollStartOffset.Y + delta.Y);
            }
        }

        /// <summary>
        /// Occurs when a mouse button is released over the scroll viewer.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.
        /// </param>
        private void CanvasScrollViewer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // Only a drag started by PreviewMouseDown is ended here. Clicks that never captured
            // the mouse pass through untouched.
            if (scrollViewer.IsMouseCaptured)
            {
                this.Cursor = Cursors.Arrow;
                scrollViewer.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Adds the error control.
        /// </summary>
        /// <param name="parentPanel">Parent panel.</param>
        private void AddErrorControl(StackPanel parentPanel)
        {
            if (parentPanel == null)
            {
                return;
            }

            // Horizontal panel holding an information control and the error text. It is shown when
            // the microscope is initialized but no light path is available.
            StackPanel errorControl = new StackPanel()
            {
                Name = "errorControl",
            };

            parentPanel.Children.Add(errorControl);
            errorControl.Orientation = Orientation.Horizontal;

            MultiBinding visibilityMultiBinding = new MultiBinding();
            visibilityMultiBinding.Converter = ValueConverters.MultiBoolsToVisibilityCollapsed;
            visibilityMultiBinding.ConverterParameter = "and";

            Binding initializedBinding = new Binding();
            initializedBinding.Source = this;
            initializedBinding.Mode = BindingMode.OneWay;
            initializedBinding.Path = new PropertyPath("IsMicroscopeInitialized");

            visibilityMultiBinding.Bindings.Add(initializedBinding);

            Binding notCreateableBinding = new Binding();
            notCreateableBinding.Source = this;
            notCreateableBinding.Mode = BindingMode.OneWay;
            notCreateableBinding.Path = new PropertyPath("IsLightPathAvailable");
            // Inverting availability makes this panel's "and" condition true exactly when the
            // canvas condition is false after initialization.
            notCreateableBinding.Converter = ValueConverters.InvertBool;

            visibilityMultiBinding.Bindings.Add(notCreateableBinding);
            errorControl.SetBinding(UIElement.VisibilityProperty, visibilityMultiBinding);

            GeneralSystemInformation generalSystemInformation = new GeneralSystemInformation();
            generalSystemInformation.VerticalAlignment = VerticalAlignment.Center;
            generalSystemInformation.Margin = new Thickness(0, 0, 5, 0);
            errorControl.Children.Add(generalSystemInformation);

            TextBlock noLightPath = new TextBlock();
            noLightPath.Name = "noLightTextBlock";
            noLightPath.Uid = "LightPath_NoLightTextBlock";

            Style style = this.TryFindResource("TextBlockStyle") as Style;
            if (style != null)
            {
                noLightPath.Style = style;
            }

            noLightPath.VerticalAlignment = VerticalAlignment.Center;
            // The text is capped at 300 pixels and wraps, so a long IsBrokenReason grows downward
            // instead of widening the control.
            noLightPath.MaxWidth = 300;
            noLightPath.TextWrapping = TextWrapping.Wrap;

            // The text is bound to ErrorMessage, so text set by SetIsLightPathAvailable appears
            // without touching this element again.
            Binding bindingText = new Binding("ErrorMessage");
            bindingText.Source = this;

            noLightPath.SetBinding(TextBlock.TextProperty, bindingText);
            errorControl.Children.Add(noLightPath);
        }

        /// <summary>
        /// Sets the progress indicator.
        /// </summary>
        /// <param name="parentPanel">Parent panel.</param>
        /// <param name="isRunning">if set to <c>true</c> the progress indicator is running.</param>
        private void SetProgressIndicator(StackPanel parentPanel, bool isRunning)
        {
            if (parentPanel == null)
            {
                return;
            }
            // The grid is found by the name given in AddProgressIndicator, and the indicator by
            // its type. If either is missing, the call does nothing.
            Grid grid = parentPanel.FindVisualChild("progressIndicatorGrid") as Grid;
            if (grid != null)
            {
                ProgressIndicator progressIndicator = grid.FindVisualChild(typeof(ProgressIndicator)) as ProgressIndicator;
                if (progressIndicator != null)
                {
                    progressIndicator.IsRunning = isRunning;
                }
            }
        }

        /// <summary>
        /// Establishes the light path.
        /// </summary>
        /// <param name="data">Microscope devices.</param>
        /// <param name="microscopeConfiguration">Microscope configuration.</param>
        private void EstablishLightPath(ObservableCollection<DeviceViewModelBase> data, MicroscopeConfiguration microscopeConfiguration)
        {
            // Without view models the method returns and leaves any earlier drawing on the canvas
            // unchanged.
            if (this.VisualChildrenCount == 0
                || data == null
                || data.Count == 0)
            {
                return;
            }

            StackPanel parentPanel = this.GetVisualChild(0) as StackPanel;
            if (parentPanel == null)
            {
                return;
            }

            // The inverted flag is passed to every mapping lookup and flips the offset signs of
            // shared observation and reflected arrows. Without a configuration the stand is
            // treated as upright.
            bool inverted = microscopeConfiguration != null ?
                microscopeConfiguration.Stand.HasFlag(StandCharacteristic.Inverted) : false;

            // All per-build state is reset first: the nodes, the arrows and the headings the
            // mapping records during this walk.
            this.listOfAllNodes.Clear();
            this.listofAllArrows.Clear();
            this.LightPathMapping.ActuallyAssignedHeadings.Clear();

            foreach (DeviceViewModelBase deviceViewModel in data)
            {
                // Only the first view model whose device's primary id matches RootDeviceId's
                // primary id starts the walk. If none matches, no nodes are collected and only
                // leftover buttons end up shown.
                if (deviceViewModel.Device != null && deviceViewModel.Device.ComponentId.Primary == this.RootDeviceId.Primary)
                {
                    // Step 1: Collect the nodes
                    this.Step1CollectNodes(LightPathType.Observation, deviceViewModel.Device as LightPathDevice, null, LightPathHeading.None, LightPathHeading.None, inverted, null);
                    // All path types share listOfAllNodes, so a device already placed by an
                    // earlier path keeps that position. Observation is walked first and therefore
                    // fixes the positions of shared devices.
                    this.Step1CollectNodes(LightPathType.Transmitted, deviceViewModel.Device as LightPathDevice, null, LightPathHeading.None, LightPathHeading.None, inverted, null);
                    this.Step1CollectNodes(LightPathType.Reflected, deviceViewModel.Device as LightPathDevice, null, LightPathHeading.None, LightPathHeading.None, inverted, null);
                    // The oblique path is walked only for the MTBObject root.
                    if (this.RootDeviceId.Primary == "MTBObject")
                    {
                        this.Step1CollectNodes(LightPathType.Oblique, deviceViewModel.Device as LightPathDevice, null, LightPathHeading.None, LightPathHeading.None, inverted, null);
                    }
                    break;
                }
            }

            // Step 2: Resolve possible overlaps. Find the second succcessor that is moved (in a loop)
            this.Step2ResolveOverlaps();

            // Step 3: Normalize the coordinates
            this.Step3NormalizeCoordinates();

            // Step 4: Fill the button collection
            this.Step4FillButtonCollection(data, inverted);

            // Step 5: Draw the lightpath with the buttons and arrows
            this.Step5DrawLightPath(inverted);

            // Finally draw the devices (leftovers) that are not connected to the light path
            WrapPanel leftOvers = parentPanel.FindVisualChild("leftovers") as WrapPanel;

            // A button goes to the leftover panel when the mapping collapses its device for the
            // Normal path type and the button is not already on the canvas. Hidden devices never
            // got a button in Step 4, so they appear nowhere.
            if (leftOvers != null)
            {
                leftOvers.Children.Clear();

                foreach (ExtendedLightPathButton lightPathButton in this.buttonCollection)
                {
                    Visibility visibility = this.LightPathMapping.GetDeviceVisibility(lightPathButton.ViewModel.Device.ComponentId.Primary, LightPathType.Normal, inverted);

                    if (visibility == Visibility.Collapsed && !this.lightPathCanvas.Children.Contains(lightPathButton))
                    {
                        leftOvers.Children.Add(lightPathButton);
                    }
                }
            }

            // Show or hide separator line
            SeparatorLine separatorLine = parentPanel.FindVisualChild("separatorLine") as SeparatorLine;

            if (separatorLine != null)
            {
                // Only when both areas have content does the separator follow the same "and"
                // condition as the canvas. Otherwise the local Collapsed value replaces any
                // binding set by an earlier build.
                if (leftOvers != null && leftOvers.Children.Count > 0 && this.lightPathCanvas.Children.Count > 0)
                {
                    MultiBinding multiBinding = new MultiBinding();
                    multiBinding.Converter = ValueConverters.MultiBoolsToVisibilityCollapsed;
                    multiBinding.ConverterParameter = "and";

                    Binding initializedBinding = new Binding();
                    initializedBinding.Source = this;
                    initializedBinding.Mode = BindingMode.OneWay;
                    initializedBinding.Path = new PropertyPath("IsMicroscopeInitialized");

                    multiBinding.Bindings.Add(initializedBinding);

                    Binding isLightPathAvailableBinding = new Binding();
                    isLightPathAvailableBinding.Source = this;
                    isLightPathAvailableBinding.Mode = BindingMode.OneWay;
                    isLightPathAvailableBinding.Path = new PropertyPath("IsLightPathAvailable");

                    multiBinding.Bindings.Add(isLightPathAvailableBinding);

                    separatorLine.SetBinding(UIElement.VisibilityProperty, multiBinding);
                }
                else
                {
                    separatorLine.Visibility = Visibility.Collapsed;
                }
            }

            // Raising ActualPosition for every changer device after all buttons and arrows are
            // bound makes the bound views read the current position.
            foreach (ExtendedLightPathButton lightPathButton in this.buttonCollection)
            {
                ChangerViewModel changerViewModel = lightPathButton.ViewModel as ChangerViewModel;
                if (changerViewModel != null)
                {
                    lightPathButton.ViewModel.Device.RaisePropertyChanged("ActualPosition");
                }
            }
        }

        /// <summary>
        /// Step 1: Collect the nodes
        /// </summary>
        /// <param name="lightPathType">Type of the light path.</param>
        /// <param name="currentDevice">The current device.</param>
        /// <param name="predecessorNode">Predecessor node.</param>
        /// <param name="assignedHeading">The assigned heading received from predecessor node.</param>
        /// <param name="previousHeading">The predecessor device heading from current device point of view.</param>
        /// <param name="isInverted">if set to <c>true</c> the stand is inverted.</param>
        /// <param name="lastVisiblePredecessorNode">The last visible node in the sequence to the root node.</param>
        private void Step1CollectNodes(LightPathType lightPathType, LightPathDevice currentDevice, LightPathNode predecessorNode, LightPathHeading assignedHeading, LightPathHeading previousHeading, bool isInverted, LightPathNode lastVisiblePredecessorNode)
        {
            // A null device ends the branch. This also covers a root device that is not a
            // LightPathDevice, because the caller passes the result of an as cast.
            if (currentDevice == null)
            {
                return;
            }

            // Visibility is looked up per path type, so a device can be visible in one path and
            // not in another. Only the value from the first visit is stored on the node.
            Visibility visibility = this.LightPathMapping.GetDeviceVisibility(currentDevice.ComponentId.Primary, lightPathType, isInverted);

            LightPathNode lightPathNode = null;

            // On the first visit the node is created, linked under its predecessor and given a
            // cell. Later visits from other branches or path types reuse the node and its cell
            // unchanged, but still add an arrow and continue into the successors.
            if (!this.listOfAllNodes.ContainsKey(currentDevice.ComponentId))
            {
                // Create a node for the current device
                lightPathNode = new LightPathNode(predecessorNode != null ? predecessorNode.ComponentId : null, currentDevice.ComponentId, assignedHeading, visibility);
                this.listOfAllNodes.Add(currentDevice.ComponentId, lightPathNode);

                if (predecessorNode != null && !predecessorNode.SuccessorNodes.Contains(lightPathNode.ComponentId))
                {
                    predecessorNode.SuccessorNodes.Add(lightPathNode.ComponentId);
                }

                // With servo stops switched off, a visible servo becomes Hidden. It then takes no
                // cell, gets no arrow and has no button, and arrows pass from the node before it
                // to the node after it.
                if (!this.ShowServoStops && currentDevice is Servo && lightPathNode.Visibility == Visibility.Visible)
                {
                    lightPathNode.Visibility = Visibility.Hidden;
                }

                // Calculate the coordinate
                if (predecessorNode == null)
                {
                    // The root of the first path type walked sits at (0, 0). Later path types find
                    // that node already present and reuse it.
                    lightPathNode.CoordinateX = 0;
                    lightPathNode.CoordinateY = 0;
                }
                else
                {
                    // Each heading moves one cell in its compass direction, with y growing
                    // southward, but only for visible nodes. From a predecessor at (0, 0), a
                    // visible node heading West lands at (-1, 0) and one heading NorthEast at (1,
                    // -1). A hidden or collapsed node stays at (0, 0) and leaves the step to its
                    // successor.
                    switch (assignedHeading)
                    {
                        case LightPathHeading.None: // Device is the same as predecessor position
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX;
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY;
                            break;
                        case LightPathHeading.North:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX;
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY - (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            break;
                        case LightPathHeading.NorthWest:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX - (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY - (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            break;
                        case LightPathHeading.West:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX - (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY;
                            break;
                        case LightPathHeading.East:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX + (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY;
                            break;
                        case LightPathHeading.South:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX;
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY + (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            break;
                        case LightPathHeading.SouthEast:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX + (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY + (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            break;
                        case LightPathHeading.NorthEast:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX + (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY - (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            break;
                        case LightPathHeading.SouthWest:
                            lightPathNode.CoordinateX = predecessorNode.CoordinateX - (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            lightPathNode.CoordinateY = predecessorNode.CoordinateY + (lightPathNode.Visibility == Visibility.Visible ? 1 : 0);
                            break;
                    }
                }
            }
            else
            {
                // Node already exists
                lightPathNode = this.listOfAllNodes[currentDevice.ComponentId];
            }

            // Each arrow starts at the last visible node on the way from the root, skipping hidden
            // ones: for A visible, B hidden and C visible, the walk records an arrow from A to C.
            // Hidden nodes and the root get no incoming arrow.
            if (lastVisiblePredecessorNode != null && lightPathNode != null && lightPathNode.Visibility == Visibility.Visible)
            {
                this.listofAllArrows.Add(new Tuple<ComponentId, ComponentId, LightPathType>(lastVisiblePredecessorNode.ComponentId, lightPathNode.ComponentId, lightPathType));
            }

            // Records, per component id, the heading of the first visit in this build. The mapping
            // is asked for successor headings right after.
            if (!this.LightPathMapping.ActuallyAssignedHeadings.ContainsKey(currentDevice.ComponentId.Id))
            {
                this.LightPathMapping.ActuallyAssignedHeadings[currentDevice.ComponentId.Id] = assignedHeading;
            }

            // The mapping returns one heading per successor, matched by index. Successors beyond
            // the list's length inherit this node's assigned heading, and this node's heading is
            // passed down to them as their previous heading.
            List<LightPathHeading> successorHeadings = this.LightPathMapping.GetSuccessorHeadings(currentDevice, assignedHeading, previousHeading, lightPathType, isInverted);

            // Process the successors
            ObservableCollection<LightPathDevice> successors = currentDevice.GetLightPath(lightPathType).Successors;
            for (int i = 0; i < successors.Count; i++)
            {
                LightPathDevice predecessor = successors[i];

                LightPathHeading headingForSuccessor = assignedHeading;
                if (successorHeadings.Count > i)
                {
                    headingForSuccessor = successorHeadings[i];
                }

                // The last visible predecessor passed on is this node when it is visible,
                // otherwise the one this node inherited, so arrows bridge any run of hidden nodes.
                this.Step1CollectNodes(lightPathType, predecessor, lightPathNode, headingForSuccessor, assignedHeading, isInverted, lightPathNode.Visibility == Visibility.Visible ? lightPathNode : lastVisiblePredecessorNode);
            }
        }

        /// <summary>
        /// Step 2: Resolve possible overlaps. Find the second succcessor that is moved (in a loop).
        /// </summary>
        private void Step2ResolveOverlaps()
        {
            // The loop repeats until no two visible nodes share a cell, or until the first
            // collision of a pass was already handled in an earlier pass. Every continuing pass
            // records a new distinct pair in overLaps, and pairs are finite, so the loop ends.
            bool doOverLapCheck = true;

            List<Tuple<ComponentId, ComponentId>> overLaps = new List<Tuple<ComponentId, ComponentId>>();

            while (doOverLapCheck)
            {
                List<Tuple<ComponentId, ComponentId>> overLapInCurrentIteration = new List<Tuple<ComponentId, ComponentId>>();

                // Every ordered pair of nodes is compared. The unordered Contains check keeps (A,
                // B) and (B, A) as one entry. Only the first collision is acted on per pass, so
                // the order in which collisions are resolved follows the dictionary's enumeration
                // order.
                foreach (KeyValuePair<ComponentId, LightPathNode> nodeEntry in this.listOfAllNodes)
                {
                    foreach (KeyValuePair<ComponentId, LightPathNode> otherNodeEntry in this.listOfAllNodes)
                    {
                        if (nodeEntry.Key != otherNodeEntry.Key
                            && nodeEntry.Value.Visibility == Visibility.Visible
                            && otherNodeEntry.Value.Visibility == Visibility.Visible
                            && nodeEntry.Value.CoordinateX == otherNodeEntry.Value.CoordinateX
                            && nodeEntry.Value.CoordinateY == otherNodeEntry.Value.CoordinateY
                            && !this.Contains(overLapInCurrentIteration, nodeEntry.Key, otherNodeEntry.Key))
                        {
                            overLapInCurrentIteration.Add(new Tuple<ComponentId, ComponentId>(nodeEntry.Key, otherNodeEntry.Key));
                        }
                    }
                }

                doOverLapCheck = overLapInCurrentIteration.Count > 0;

                if (doOverLapCheck)
                {
                    // Seeing the first collision again means the earlier pass did not separate it,
                    // so the remaining overlaps are left as they are.
                    if (this.Contains(overLaps, overLapInCurrentIteration[0].Item1, overLapInCurrentIteration[0].Item2))
                    {
                        return;
                    }

                    overLaps.Add(overLapInCurrentIteration[0]);

                    // Fill the item predecessors
                    List<ComponentId> itemOnePredecessors = new List<ComponentId>();
                    // Each chain starts with the colliding node itself and ends at the root, for
                    // example [E, C, A, Root] and [F, D, A, Root].
                    this.FillItemPredecessors(overLapInCurrentIteration[0].Item1, itemOnePredecessors);
                    List<ComponentId> itemTwoPredecessors = new List<ComponentId>();
                    this.FillItemPredecessors(overLapInCurrentIteration[0].Item2, itemTwoPredecessors);

                    LightPathNode fork = null;
                    LightPathNode otherFork = null;

                    // Finds the first common ancestor that is not a colliding node itself (i and j
                    // above 0) and takes the entries just before it as the two forks, the children
                    // of that ancestor leading to each node. In the example A is common, giving
                    // forks C and D. Setting i past the end stops the outer loop as well.
                    for (int i = 0; i < itemOnePredecessors.Count; i++)
                    {
                        for (int j = 0; j < itemTwoPredecessors.Count; j++)
                        {
                            if (itemOnePredecessors[i] == itemTwoPredecessors[j] && i > 0 && j > 0)
                            {
                                fork = this.listOfAllNodes[itemOnePredecessors[i - 1]];
                                otherFork = this.listOfAllNodes[itemTwoPredecessors[j - 1]];
                                i = itemOnePredecessors.Count;
                                break;
                            }
                        }
                    }

                    // Moves only when the two branches left the common ancestor under different
                    // headings and neither fork lies on the other's chain, which excludes a node
                    // colliding with its own ancestor line. A North or South fork is preferred,
                    // the first fork before the other. If neither qualifies nothing moves, and the
                    // next pass ends the loop on the repeated pair.
                    if (fork != null && otherFork != null
                        && fork.Heading != otherFork.Heading && !itemTwoPredecessors.Contains(fork.ComponentId) && !itemOnePredecessors.Contains(otherFork.ComponentId))
                    {
                        LightPathNode nodeToMove = null;

                        if (fork.Heading == LightPathHeading.South || fork.Heading == LightPathHeading.North)
                        {
                            nodeToMove = fork;
                        }
                        else if (otherFork.Heading == LightPathHeading.South || otherFork.Heading == LightPathHeading.North)
                        {
                            nodeToMove = otherFork;
                        }

                        if (nodeToMove != null)
                        {
                            // Move it vertically
                            this.MoveNodeCoordinates(nodeToMove, NodeMovementAxis.Vertical);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Contains.
        /// </summary>
        /// <param name="listOfOverlaps">list of overlaps</param>
        /// <param name="nodeId">The node id.</param>
        /// <param name="otherNodeId">The other node id.</param>
        private bool Contains(List<Tuple<ComponentId, ComponentId>> listOfOverlaps, ComponentId nodeId, ComponentId otherNodeId)
        {
            // Treats each pair as unordered, so (A, B) matches (B, A). The scan is linear and
            // returns false for an empty list.
            foreach (Tuple<ComponentId, ComponentId> tuple in listOfOverlaps)
            {
                if ((tuple.Item1 == nodeId && tuple.Item2 == otherNodeId) || (tuple.Item1 == otherNodeId && tuple.Item2 == nodeId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the item predecessors.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="itemPredecessors">The item predecessors.</param>
        private void FillItemPredecessors(ComponentId item, List<ComponentId> itemPredecessors)
        {
            // Appends the item and then its ancestors by following ParentComponentId up to the
            // root, whose parent is null. An id with no node is still appended but ends the chain.
            if (ComponentId.IsNullOrEmpty(item))
            {
                return;
            }

            itemPredecessors.Add(item);

            if (this.listOfAllNodes.ContainsKey(item))
            {
                LightPathNode node = this.listOfAllNodes[item];
                if (!ComponentId.IsNullOrEmpty(node.ParentComponentId))
                {
                    this.FillItemPredecessors(node.ParentComponentId, itemPredecessors);
                }
            }
        }

        /// <summary>
        /// Moves the coordinates of a given node including its succeccors.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="axis">Node movement axis.</param>
        private void MoveNodeCoordinates(LightPathNode node, NodeMovementAxis axis)
        {
            // Each coordinate moves one cell away from zero, decided separately per node: y 1
            // becomes 2 while y -1 becomes -2, and 0 becomes 1. A subtree spanning both sides of
            // the root row therefore spreads apart rather than shifting as a block. Coordinates
            // are still root-relative at this point.
            if (axis == NodeMovementAxis.Horizontal || axis == NodeMovementAxis.Diagonal)
            {
                node.CoordinateX += node.CoordinateX >= 0 ? 1 : -1;
            }

            if (axis == NodeMovementAxis.Vertical || axis == NodeMovementAxis.Diagonal)
            {
                node.CoordinateY += node.CoordinateY >= 0 ? 1 : -1;
            }

            // The move covers the whole subtree recorded in SuccessorNodes. Nodes that were first
            // reached through other parents are not moved.
            foreach (ComponentId componentId in node.SuccessorNodes)
            {
                this.MoveNodeCoordinates(this.listOfAllNodes[componentId], axis);
            }
        }

        /// <summary>
        /// Normalize the coordinates
        /// </summary>
        private void Step3NormalizeCoordinates()
        {
            // Get smallest coordinates
            int smallestX = 0;
            // Both minima start at 0, so only negative coordinates cause a shift. X values -2, 0
            // for the root and 1 become 0, 2 and 3; an all non-negative layout is left as is.
            int smallestY = 0;

            foreach (KeyValuePair<ComponentId, LightPathNode> entry in this.listOfAllNodes)
            {
                if (entry.Value.CoordinateX < smallestX)
                {
                    smallestX = entry.Value.CoordinateX;
                }

                if (entry.Value.CoordinateY < smallestY)
                {
                    smallestY = entry.Value.CoordinateY;
                }
            }

            foreach (KeyValuePair<ComponentId, LightPathNode> entry in this.listOfAllNodes)
            {
                // Math.Abs of a minimum that is at most 0 equals its negation, so this adds how
                // far the smallest value lies below zero.
                entry.Value.CoordinateX += Math.Abs(smallestX);
                entry.Value.CoordinateY += Math.Abs(smallestY);
            }
        }

        /// <summary>
        /// Step 4: Fill the button collection
        /// </summary>
        /// <param name="data">The data of the simulated microscope.</param>
        /// <param name="isInverted">Indicating whether the stand is inverted.</param> 
        private void Step4FillButtonCollection(ObservableCollection<DeviceViewModelBase> data, bool isInverted)
        {
            // All buttons are recreated on each build. The old buttons are dropped from the list;
            // the canvas and the leftover panel are cleared elsewhere before new buttons are
            // added.
            this.buttonCollection.Clear();

            foreach (DeviceViewModelBase deviceViewModel in data)
            {
                if (deviceViewModel.Device != null)
                {
                    Visibility visibility = this.LightPathMapping.GetDeviceVisibility(deviceViewModel.Device.ComponentId.Primary, LightPathType.Normal, isInverted);

                    // Hidden for the Normal path type means no button at all. Collapsed devices
                    // keep a button so they can appear in the leftover panel.
                    if (visibility == Visibility.Hidden)
                    {
                        // Hidden controls should not be in the button collection
                        continue;
                    }

                    // With ShowServoStops off, servos get no button, matching Step 1, which hides
                    // them and bridges arrows over them.
                    if (!this.ShowServoStops && deviceViewModel.Device is Servo)
                    {
                        continue;
                    }

                    // Create a light path button and fill the button collection
                    ExtendedLightPathButton lightPathButton = new ExtendedLightPathButton();
                    // The Uid embeds the component id's string form, which gives each device's
                    // button its own identifier.
                    lightPathButton.Uid = "LightPath_" + deviceViewModel.Device.ComponentId + "_ButtonUid";
                    lightPathButton.ViewModel = deviceViewModel;
                    this.SetActivationBinding(lightPathButton);

                    Binding headerBinding = new Binding();
                    headerBinding.Source = lightPathButton.ViewModel;
                    headerBinding.Path = new PropertyPath("Header");
                    lightPathButton.SetBinding(LightPathButton.HeaderProperty, headerBinding);

                    // The broken symbol shows while the view model's IsAlive is false, and the
                    // broken reason comes from its configuration.
                    Binding isBrokenBinding = new Binding();
                    isBrokenBinding.Source = lightPathButton.ViewModel;
                    isBrokenBinding.Path = new PropertyPath("IsAlive");
                    isBrokenBinding.Converter = ValueConverters.InvertBool;
                    lightPathButton.SetBinding(LightPathButton.IsBrokenSymbolShownProperty, isBrokenBinding);

                    Binding brokenReasonBinding = new Binding();
                    brokenReasonBinding.Source = lightPathButton.ViewModel;
                    brokenReasonBinding.Path = new PropertyPath("BindableBaseConfiguration.IsBrokenReason");
                    lightPathButton.SetBinding(LightPathButton.IsBrokenReasonProperty, brokenReasonBinding);

                    Binding warningBinding = new Binding();
                    warningBinding.Source = lightPathButton.ViewModel;
                    warningBinding.Path = new PropertyPath("IsWarningShown");
                    lightPathButton.SetBinding(LightPathButton.IsWarningSymbolShownProperty, warningBinding);

                    Binding toolTipBinding = new Binding();
                    toolTipBinding.Source = lightPathButton.ViewModel;
                    toolTipBinding.Path = new PropertyPath("ToolTip");
                    lightPathButton.SetBinding(FrameworkElement.ToolTipProperty, toolTipBinding);

                    // Tooltips are enabled only when the converter accepts the ToolTip string.
                    Binding toolTipVisibilityBinding = new Binding();
                    toolTipVisibilityBinding.Source = lightPathButton.ViewModel;
                    toolTipVisibilityBinding.Converter = new ToolTipStringToBoolConverter();
                    toolTipVisibilityBinding.Path = new PropertyPath("ToolTip");
                    lightPathButton.SetBinding(ToolTipService.IsEnabledProperty, toolTipVisibilityBinding);

                    // This is the explicit mode to actually show an empty toolTip
                    lightPathButton.SetValue(ToolTipService.ShowOnDisabledProperty, true);

                    // IsEnabled is an "or" of two inverted flags. A button is therefore disabled
                    // only when its device is connected to a hardware setting and is also disabled
                    // in the settings editor; either condition alone leaves it enabled.
                    MultiBinding multiBinding = new MultiBinding();
                    multiBinding.Converter = ValueConverters.MultiBoolsToBool;
                    multiBinding.ConverterParameter = "or";

                    Binding componentBinding = new Binding();
                    componentBinding.Source = lightPathButton.ViewModel;
                    componentBinding.Path = new PropertyPath("IsConnectedToHardwareSetting");
                    componentBinding.Converter = ValueConverters.InvertBool;
                    multiBinding.Bindings.Add(componentBinding);

                    Binding settingsEditorBinding = new Binding();
                    settingsEditorBinding.Source = lightPathButton.ViewModel.LightPathButtonInformation;
                    settingsEditorBinding.Path = new PropertyPath("IsDisabledInSettingsEditor");
                    settingsEditorBinding.Converter = ValueConverters.InvertBool;
                    multiBinding.Bindings.Add(settingsEditorBinding);

                    lightPathButton.SetBinding(UIElement.IsEnabledProperty, multiBinding);

                    // Buttons start at the canvas origin. Step 5 and DrawAreaAroundSpecimen set
                    // the real position of every button placed on the canvas.
                    Canvas.SetLeft(lightPathButton, 0);
                    Canvas.SetTop(lightPathButton, 0);

                    this.buttonCollection.Add(lightPathButton);
                }
            }
        }

        /// <summary>
        /// Sets the activation binding.
        /// </summary>
        /// <param name="lightPathButton">Light path button.</param>
        private void SetActivationBinding(ExtendedLightPathButton lightPathButton)
        {
            // In check box mode IsActivated is bound two-way, so ticking a button writes back to
            // the view model. IsActivationForced follows the view model and undocking is turned
            // off. In normal mode only the IsActivated binding is removed; an earlier
            // IsActivationForced binding stays.
            if (this.AreButtonCheckBoxesVisible)
            {
                Binding activatedBinding = new Binding();
                activatedBinding.Mode = BindingMode.TwoWay;
                activatedBinding.Source = lightPathButton.ViewModel;
                activatedBinding.Path = new PropertyPath("IsActivated");
                lightPathButton.SetBinding(LightPathButton.IsActivatedProperty, activatedBinding);

                Binding activationForcedBinding = new Binding();
                activationForcedBinding.Source = lightPathButton.ViewModel;
                activationForcedBinding.Path = new PropertyPath("IsActivationForced");
                lightPathButton.SetBinding(LightPathButton.IsActivationForcedProperty, activationForcedBinding);

                lightPathButton.IsPopupUndockingEnabled = false;
                lightPathButton.CheckBoxVisibility = Visibility.Visible;
            }
            else
            {
                BindingOperations.ClearBinding(lightPathButton, LightPathButton.IsActivatedProperty);

                // Undocking needs both the control-wide flag and the device's own IsFloatable
                // flag.
                lightPathButton.IsPopupUndockingEnabled = this.IsPopupUndockingEnabled &&
                                                          lightPathButton.ViewModel.LightPathButtonInformation.IsFloatable;

                lightPathButton.CheckBoxVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Step 5: Draw the lightpath with the buttons and arrows
        /// </summary>
        /// <param name="isInverted">Indicating whether the stand is inverted.</param>
        private void Step5DrawLightPath(bool isInverted)
        {
            // Everything from the previous build is removed, including arrows, the root icon and
            // the specimen background, before nodes are placed again.
            this.lightPathCanvas.Children.Clear();

            // Add the light path buttons
            foreach (KeyValuePair<ComponentId, LightPathNode> entry in this.listOfAllNodes)
            {
                ExtendedLightPathButton lightPathButton = this.GetAssignedLightPathButton(entry.Value.ComponentId);
                if (lightPathButton != null)
                {
                    // Only Visible nodes are placed, at cell times grid size: a node at (2, 1)
                    // goes to left 140, top 70. Non-visible nodes that have a button still get
                    // their visibility, heading and successor headings written, so the button
                    // information matches the walk.
                    if (entry.Value.Visibility == Visibility.Visible)
                    {
                        // Only add the buttons that are nodes of the light path
                        this.lightPathCanvas.Children.Add(lightPathButton);
                        Canvas.SetLeft(lightPathButton, GridX * entry.Value.CoordinateX);
                        Canvas.SetTop(lightPathButton, GridY * entry.Value.CoordinateY);
                    }

                    // Fill the light path information
                    lightPathButton.ViewModel.LightPathButtonInformation.ButtonVisibility = entry.Value.Visibility;
                    lightPathButton.ViewModel.LightPathButtonInformation.ButtonHeading = entry.Value.Heading;
                    foreach (ComponentId sucessorComponentId in entry.Value.SuccessorNodes)
                    {
                        // Successor headings are keyed by the successor's primary id. The root
                        // icon logic below reads them to decide which way the icon faces.
                        lightPathButton.ViewModel.LightPathButtonInformation.SuccessorHeadings[sucessorComponentId.Primary] = this.listOfAllNodes[sucessorComponentId].Heading;
                    }
                }
            }

            // Draw the arrows
            foreach (Tuple<ComponentId, ComponentId, LightPathType> arrowInformation in this.listofAllArrows)
            {
                // An endpoint without a button, such as a skipped servo or a Hidden device,
                // produces no arrow, because GetAssignedLightPathButton returns null for it.
                this.DrawLightPathArrow(this.GetAssignedLightPathButton(arrowInformation.Item1), this.GetAssignedLightPathButton(arrowInformation.Item2), arrowInformation.Item3, isInverted);
            }

            // Draw the microscope (stage, focus, condenser focus, hardware/focus stabilizer) and the area around the specimen
            ExtendedLightPathButton rootButton = this.GetAssignedLightPathButton(this.RootDeviceId);
            // This runs before the size calculation, so the stage, focus and autofocus buttons it
            // adds, and any shift it applies, are counted in the canvas size.
            this.DrawAreaAroundSpecimen(rootButton);

            // Set canvas size
            double canvasWidth = 0;
            double canvasHeight = 0;

            // Calculate light path size
            foreach (UIElement uiElement in this.lightPathCanvas.Children)
            {
                // Width ends as the largest left position plus one cell, and height as the largest
                // top position plus one cell. Children at left 0, 70 and 140 give a width of 210,
                // which becomes 209 below. Arrows count too, at their predecessor's position.
                if (Canvas.GetLeft(uiElement) > (canvasWidth - GridX))
                {
                    canvasWidth = Canvas.GetLeft(uiElement) + GridX;
                }

                if (Canvas.GetTop(uiElement) > (canvasHeight - GridY))
                {
                    canvasHeight = Canvas.GetTop(uiElement) + GridY;
                }
            }

            // The scrollviewer will stop as soon as it reaches an element's border, so -1 to fix this 
            this.lightPathCanvas.Width = Math.Max(0, canvasWidth - 1);
            this.lightPathCanvas.Height = canvasHeight;

            // Draw ecliptic shading around specimen, so it´s easier for the user to distinguish it from
            // other light path devices.
            if (rootButton != null)
            {
                // The background is added after sizing, so it does not enlarge the canvas. It
                // starts 3 pixels below the root button, is at least 365 pixels wide, lies behind
                // everything at Z index -2, and carries the name that drag-to-scroll treats as
                // background.
                if (this.RootDeviceId.Primary == "MTBObject")
                {
                    // Draw rectangle behind specimen

                    double SpecimenBGTop = Canvas.GetTop(rootButton) + 3;

                    Rectangle specimenBG = new Rectangle();
                    specimenBG.Name = "specimenBG";
                    specimenBG.Height = 56;
                    specimenBG.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "LightPathControl_SpecimenBG");
                    specimenBG.Width = Math.Max(365, this.lightPathCanvas.Width);
                    specimenBG.SetValue(Canvas.ZIndexProperty, -2);
                    specimenBG.Margin = new Thickness(-5, 0, 0, 0);
                    Canvas.SetTop(specimenBG, SpecimenBGTop);
                    this.lightPathCanvas.Children.Add(specimenBG);
                }

                ContentControl iconRootButton = null;
                double topRootIcon = Canvas.GetTop(rootButton);
                double leftRootIcon = Canvas.GetLeft(rootButton);
                // With UseDefaultRootIcon an icon replaces the root button; otherwise the root
                // stays an ordinary button.
                if (this.UseDefaultRootIcon)
                {
                    if (this.RootDeviceId.Primary != "MTBObject")
                    {
                        iconRootButton = ResourceLocator.CreateIcon("PathOfLightMicroscopeManager") as ContentControl;
                        // Place ContentControl for icon padded on left side of buffer and vertically
                        // aligned with button
                        if (iconRootButton != null)
                        {
                            // The icon is mirrored when the root's successors head West and none
                            // head East, and is then moved right by a button width plus a margin:
                            // 6 + 36 = 42 pixels with check boxes, 21 + 36 = 57 without. Otherwise
                            // it moves left by 7 or 22. Each pair differs by 15, the
                            // CheckBoxShift.
                            if (rootButton.ViewModel.LightPathButtonInformation.SuccessorHeadings.ContainsValue(LightPathHeading.West) && !rootButton.ViewModel.LightPathButtonInformation.SuccessorHeadings.ContainsValue(LightPathHeading.East))
                            {
                                iconRootButton.RenderTransform = new ScaleTransform(-1.9, 1.9);
                                leftRootIcon += (rootButton.CheckBoxVisibility == Visibility.Visible) ?
                                                (6 + ButtonWidth + LightArrowSpacing) :
                                                (21 + ButtonWidth + LightArrowSpacing);
                            }
                            else
                            {
                                iconRootButton.RenderTransform = new ScaleTransform(1.9, 1.9);
                                leftRootIcon += (rootButton.CheckBoxVisibility == Visibility.Visible) ?
                                                (-7 - LightArrowSpacing) : (-22 - LightArrowSpacing);
                            }
                        }
                    }
                    else
                    {
                        // For the MTBObject root the specimen icon is placed 14 pixels lower, and
                        // 7 pixels right with check boxes or 8 pixels left without, again a
                        // difference of 15.
                        iconRootButton = ResourceLocator.CreateIcon("PathOfLightSpecimen") as ContentControl;
                        // Place ContentControl for icon padded on left side of buffer and vertically
                        // aligned with button
                        if (iconRootButton != null)
                        {
                            topRootIcon += 14;
                            leftRootIcon += (rootButton.CheckBoxVisibility == Visibility.Visible) ?
                                            7 : -8;
                        }
                    }
                }

                // When an icon exists, the root button leaves the canvas and the icon takes its
                // place at Z index -1, above the specimen background. Arrows keep the positions
                // computed from the root button. If the icon resource is missing, the root button
                // stays.
                if (iconRootButton != null)
                {
                    this.lightPathCanvas.Children.Remove(rootButton);
                    iconRootButton.SetValue(Canvas.ZIndexProperty, -1);
                    Canvas.SetTop(iconRootButton, topRootIcon);
                    Canvas.SetLeft(iconRootButton, leftRootIcon);
                    this.lightPathCanvas.Children.Add(iconRootButton);
                }
            }
        }

        /// <summary>
        /// Draws the light path arrow.
        /// </summary>
        /// <param name="predecessorButton">The predecessor button.</param>
        /// <param name="currentButton">The current button.</param>
        /// <param name="lightPathType">Type of the light path.</param>
        /// <param name="isInverted">Indicating whether the stand is inverted.</param>
        private void DrawLightPathArrow(ExtendedLightPathButton predecessorButton, ExtendedLightPathButton currentButton, LightPathType lightPathType, bool isInverted)
        {
            // An arrow needs a button and a light path device at both ends. A target whose heading
            // is None shares its predecessor's cell, so there is nothing to draw between them.
            if (predecessorButton == null || currentButton == null)
            {
                return;
            }

            LightPathDevice predecessorLightPathDevice = predecessorButton.ViewModel.Device as LightPathDevice;
            if (predecessorLightPathDevice == null)
            {
                return;
            }

            LightPathDevice currentLightPathDevice = currentButton.ViewModel.Device as LightPathDevice;
            if (currentLightPathDevice == null)
            {
                return;
            }

            if (currentButton.ViewModel.LightPathButtonInformation.ButtonHeading == LightPathHeading.None)
            {
                return;
            }

            // Draw the arrow
            LightPathArrow lightPathArrow = new LightPathArrow();
            lightPathArrow.SnapsToDevicePixels = true;
            lightPathArrow.IsArrowHeadEnabled = false;
            lightPathArrow.ArrowShaftThickness = 1;

            // Arrows leaving a Specimen predecessor start 30 pixels below that button's top. This
            // shift is used only by the North, NorthWest and NorthEast headings.
            int shift = 0;
            if (predecessorLightPathDevice is Specimen)
            {
                shift = 30;
            }

            // While check boxes are visible, arrows are placed 15 pixels right of the
            // predecessor's left edge, the same offset the check box handler applies to existing
            // arrows.
            int checkBoxShift = 0;
            if (this.AreButtonCheckBoxesVisible)
            {
                checkBoxShift = LightPathControl.CheckBoxShift;
            }

            // Arrow heads are drawn only for links into or out of the listed device kinds and
            // links touching the root; other links are plain lines.
            if (predecessorLightPathDevice is ReflectorChanger ||
                predecessorLightPathDevice is Shutter ||
                currentLightPathDevice is Shutter ||
                predecessorLightPathDevice.ComponentId.Primary == this.RootDeviceId.Primary ||
                currentLightPathDevice.ComponentId.Primary == this.RootDeviceId.Primary ||
                currentLightPathDevice is ImagingDevice ||
                currentLightPathDevice is Eyepiece ||
                currentLightPathDevice is AOTF)
            {
                lightPathArrow.IsArrowHeadEnabled = true;
            }

            this.lightPathCanvas.Children.Add(lightPathArrow);

            // The brush combines wavelength, intensity and the target's heading through the
            // gradient converter. Thickness and the fluorescence flag come from separate bindings
            // on the same light path object.
            MultiBinding arrowBrushBinding = new MultiBinding();

            Binding wavelengthCollectionBinding = new Binding();
            Binding intensityBinding = new Binding();
            Binding intensityTowardPredecessorBinding = new Binding();

            Binding headingBinding = new Binding();
            headingBinding.Source = currentButton.ViewModel.LightPathButtonInformation;
            headingBinding.Path = new PropertyPath("ButtonHeading");

            Binding fluoBinding = new Binding();

            // Observation reads the values arriving from the predecessor; the other path types
            // read the values travelling toward it. For thickness, observation uses the plain
            // intensity and the others use their maximal intensity.
            switch (lightPathType)
            {
                case LightPathType.Transmitted:
                    wavelengthCollectionBinding.Source = currentLightPathDevice.TransmittedLightPath;
                    wavelengthCollectionBinding.Path = new PropertyPath("WavelengthTowardPredecessor");
                    intensityBinding.Source = currentLightPathDevice.TransmittedLightPath;
                    intensityBinding.Path = new PropertyPath("IntensityTowardPredecessor");
                    intensityTowardPredecessorBinding.Source = currentLightPathDevice.TransmittedLightPath;
                    intensityTowardPredecessorBinding.Path = new PropertyPath("MaximalIntensityTowardPredecessor");
                    fluoBinding.Source = currentLightPathDevice.TransmittedLightPath;
                    fluoBinding.Path = new PropertyPath("WavelengthTowardPredecessor");
                    break;
                case LightPathType.Reflected:
                    wavelengthCollectionBinding.Source = currentLightPathDevice.ReflectedLightPath;
                    wavelengthCollectionBinding.Path = new PropertyPath("WavelengthTowardPredecessor");
                    intensityBinding.Source = currentLightPathDevice.ReflectedLightPath;
                    intensityBinding.Path = new PropertyPath("IntensityTowardPredecessor");
                    intensityTowardPredecessorBinding.Source = currentLightPathDevice.ReflectedLightPath;
                    intensityTowardPredecessorBinding.Path = new PropertyPath("MaximalIntensityTowardPredecessor");
                    fluoBinding.Source = currentLightPathDevice.ReflectedLightPath;
                    fluoBinding.Path = new PropertyPath("WavelengthTowardPredecessor");
                    break;
                case LightPathType.Observation:
                    wavelengthCollectionBinding.Source = currentLightPathDevice.ObservationPath;
                    wavelengthCollectionBinding.Path = new PropertyPath("WavelengthFromPredecessor");
                    intensityBinding.Source = currentLightPathDevice.ObservationPath;
                    intensityBinding.Path = new PropertyPath("IntensityFromPredecessor");
                    intensityTowardPredecessorBinding.Source = currentLightPathDevice.ObservationPath;
                    intensityTowardPredecessorBinding.Path = new PropertyPath("IntensityFromPredecessor");
                    fluoBinding.Source = currentLightPathDevice.ObservationPath;
                    fluoBinding.Path = new PropertyPath("WavelengthFromPredecessor");
                    break;
                case LightPathType.Oblique:
                    wavelengthCollectionBinding.Source = currentLightPathDevice.ObliqueLightPath;
                    wavelengthCollectionBinding.Path = new PropertyPath("WavelengthTowardPredecessor");
                    intensityBinding.Source = currentLightPathDevice.ObliqueLightPath;
                    intensityBinding.Path = new PropertyPath("IntensityTowardPredecessor");
                    intensityTowardPredecessorBinding.Source = currentLightPathDevice.ObliqueLightPath;
                    intensityTowardPredecessorBinding.Path = new PropertyPath("MaximalIntensityTowardPredecessor");
                    fluoBinding.Source = currentLightPathDevice.ObliqueLightPath;
                    fluoBinding.Path = new PropertyPath("WavelengthTowardPredecessor");
                    break;
            }

            arrowBrushBinding.Bindings.Add(wavelengthCollectionBinding);
            arrowBrushBinding.Bindings.Add(intensityBinding);
            arrowBrushBinding.Bindings.Add(headingBinding);
            arrowBrushBinding.Converter = new WavelengthCollectionToLinearGradientConverter();
            lightPathArrow.SetBinding(LightPathArrow.ArrowBrushProperty, arrowBrushBinding);

            intensityTowardPredecessorBinding.Converter = new LightPathIntensityToStrokeThicknessConverter();
            lightPathArrow.SetBinding(LightPathArrow.ArrowShaftThicknessProperty, intensityTowardPredecessorBinding);

            fluoBinding.Converter = new WavelengthCollectionToFluorescenceBoolConverter();
            lightPathArrow.SetBinding(LightPathArrow.IsFluorescenceWavelengthProperty, fluoBinding);

            int shiftCorrection = 0;

            // If we need to join multiple arrow sets at one node
            if (IsDeviceInObservationAndReflectedLightPath(currentLightPathDevice))
            {
                if (lightPathType == LightPathType.Observation)
                {
                    shiftCorrection = 3 * (isInverted ? -1 : 1);
                }
                else if (lightPathType == LightPathType.Reflected)
                {
                    shiftCorrection = -3 * (isInverted ? -1 : 1);
                }
            }

            // Place arrow on ButtonGrid border
            double x = 0;
            double x2 = 0;
            double y = 0;
            double y2 = 0;

            // Endpoints are relative to the predecessor's top-left corner and are computed from
            // the absolute distance between the two buttons on each axis.
            double buttonOffsetX = Math.Abs(Canvas.GetLeft(currentButton) - Canvas.GetLeft(predecessorButton));
            double buttonOffsetY = Math.Abs(Canvas.GetTop(currentButton) - Canvas.GetTop(predecessorButton));

            // Worked cases with the predecessor at top 140. A North target at top 70 gives a
            // distance of 70, so y runs from 0 to -(70 - 49) = -21, ending at 119, the target's
            // top plus ButtonHeightWithHeading. A South target at top 210 runs from y 49 to 70.
            // For a horizontal distance of 70, East runs from x 36 to 70 and West from 0 to -34,
            // the target's right edge.
            switch (currentButton.ViewModel.LightPathButtonInformation.ButtonHeading)
            {
                case LightPathHeading.North:
                    x = x2 = ButtonWidth / 2 + shiftCorrection;
                    y = shift;
                    y2 = -(buttonOffsetY - ButtonHeightWithHeading - 0);
                    break;

                case LightPathHeading.South:
                    x = x2 = ButtonWidth / 2 - shiftCorrection;
                    y = buttonOffsetY - (buttonOffsetY - ButtonHeightWithHeading - 0);
                    y2 = buttonOffsetY - 0;
                    break;

                case LightPathHeading.West:
                    // Horizontal arrows sit 18 + 49 - 36 = 31 pixels below the button top, minus
                    // the shaft thickness as it stands here, plus any offset for a shared
                    // observation and reflected link.
                    y = y2 = ButtonWidth / 2 + shiftCorrection + ButtonHeightWithHeading - ButtonHeight - lightPathArrow.ArrowShaftThickness + LightArrowOffset;
                    x = 0;
                    x2 = -buttonOffsetX + ButtonWidth + LightArrowSpacing;
                    break;

                case LightPathHeading.East:
                    y = y2 = ButtonWidth / 2 + shiftCorrection + ButtonHeightWithHeading - ButtonHeight - lightPathArrow.ArrowShaftThickness + LightArrowOffset;
                    x = ButtonWidth;
                    x2 = buttonOffsetX - LightArrowSpacing;
                    break;

                case LightPathHeading.SouthWest:
                    x = 0;
                    x2 = -buttonOffsetX + ButtonWidth + LightArrowSpacing;
                    y = buttonOffsetY - (buttonOffsetY - ButtonHeightWithHeading - 0);
                    y2 = buttonOffsetY - 0;
                    break;

                case LightPathHeading.SouthEast:
                    x = ButtonWidth;
                    x2 = buttonOffsetX - LightArrowSpacing;
                    y = buttonOffsetY - (buttonOffsetY - ButtonHeightWithHeading - 0);
                    y2 = buttonOffsetY - 0;
                    break;

                case LightPathHeading.NorthWest:
                    x = 0;
                    x2 = -buttonOffsetX + ButtonWidth + LightArrowSpacing;
                    y = shift;
                    y2 = -(buttonOffsetY - ButtonHeightWithHeading - 0);
                    break;

                case LightPathHeading.NorthEast:
                    x = ButtonWidth;
                    x2 = buttonOffsetX - LightArrowSpacing;
                    y = shift;
                    y2 = -(buttonOffsetY - ButtonHeightWithHeading - 0);
                    break;
            }

            // Observation arrows run from predecessor to target; every other type swaps the
            // endpoints, so its arrow runs from target to predecessor.
            if (lightPathType == LightPathType.Observation)
            {
                lightPathArrow.X1 = x;
                lightPathArrow.X2 = x2;
                lightPathArrow.Y1 = y;
                lightPathArrow.Y2 = y2;
            }
            else
            {
                lightPathArrow.X1 = x2;
                lightPathArrow.X2 = x;
                lightPathArrow.Y1 = y2;
                lightPathArrow.Y2 = y;
            }

            // Mirror the arrow head at direction change
            if (shiftCorrection == 0 && lightPathArrow.X2 < lightPathArrow.X1)
            {
                // The head is mirrored when the finished arrow points left, except for offset
                // observation and reflected pairs.
                lightPathArrow.IsArrowHeadMirrored = true;
            }

            // The arrow is placed at its predecessor's canvas position. As a non-button child, it
            // is moved by the check box handler together with the other such children.
            Canvas.SetLeft(lightPathArrow, Canvas.GetLeft(predecessorButton) + checkBoxShift);
            Canvas.SetTop(lightPathArrow, Canvas.GetTop(predecessorButton));
        }

        /// <summary>
        /// Draws the area around the specimen.
        /// </summary>
        /// <param name="rootButton">The root button.</param>
        private void DrawAreaAroundSpecimen(ExtendedLightPathButton rootButton)
        {
            // Applies only to a root whose device is the Specimen. The surrounding buttons are
            // added to the canvas whether or not they were light path nodes, which also keeps them
            // out of the leftover panel.
            if (rootButton == null || rootButton.ViewModel.Device.ComponentId != ComponentIds.Specimen)
            {
                return;
            }

            foreach (ExtendedLightPathButton lightPathButton in this.buttonCollection)
            {
                if (lightPathButton.ViewModel.Device.ComponentId == ComponentIds.Stage)
                {
                    // The stage goes one cell right of the root and the focus two cells right,
                    // each 4 pixels lower than the root.
                    Canvas.SetLeft(lightPathButton, Canvas.GetLeft(rootButton) + GridX);
                    Canvas.SetTop(lightPathButton, Canvas.GetTop(rootButton) + 4);
                    this.lightPathCanvas.Children.Add(lightPathButton);
                }
                else if (lightPathButton.ViewModel.Device.ComponentId == ComponentIds.Focus)
                {
                    //Focus button in TLTransmitted is of height 49 instead of 40, but lightbulb buttons should
                    //still be in one line, so we can't just set top of the buttons to the top of the specimen.
                    Canvas.SetTop(lightPathButton, Canvas.GetTop(rootButton) + 4);
                    Canvas.SetLeft(lightPathButton, Canvas.GetLeft(rootButton) + 2 * GridX);
                    this.lightPathCanvas.Children.Add(lightPathButton);
                }
                else if (lightPathButton.ViewModel.Device.ComponentId == ComponentIds.FocusStabilizer
                    || lightPathButton.ViewModel.Device.ComponentId == ComponentIds.HardwareAutofocus)
                {
                    Canvas.SetTop(lightPathButton, Canvas.GetTop(rootButton) + 4);
                    Canvas.SetLeft(lightPathButton, Canvas.GetLeft(rootButton) - GridX);
                    this.lightPathCanvas.Children.Add(lightPathButton);

                    // After the focus stabilizer or hardware autofocus is placed one cell left of
                    // the root, any child at a negative left moves everything right by one cell. A
                    // root at left 0 puts the new button at -70; the shift brings it to 0 and the
                    // root to 70.
                    double minLeft = double.MaxValue;
                    foreach (UIElement uiElement in this.lightPathCanvas.Children)
                    {
                        if (Canvas.GetLeft(uiElement) < minLeft)
                        {
                            minLeft = Canvas.GetLeft(uiElement);
                        }
                    }

                    if (minLeft < 0)
                    {
                        foreach (UIElement uiElement in this.lightPathCanvas.Children)
                        {
                            Canvas.SetLeft(uiElement, Canvas.GetLeft(uiElement) + GridX);
                        }
                    }
                }
                else if (lightPathButton.ViewModel.Device.ComponentId == ComponentIds.CondenserFocus)
                {
                    //Focus button in TLTransmitted is of height 49 instead of 40, but lightbulb buttons should
                    //still be in one line, so we can't just set top of the buttons to the top of the specimen.
                    Canvas.SetTop(lightPathButton, Canvas.GetTop(rootButton) + 4);
                    // Condenser focus goes 210 pixels, three grid cells, right of the root, beyond
                    // the stage and focus positions.
                    Canvas.SetLeft(lightPathButton, Canvas.GetLeft(rootButton) + 210);
                    this.lightPathCanvas.Children.Add(lightPathButton);
                }
            }
        }

        /// <summary>
        /// Gets the assigned light path button.
        /// </summary>
        /// <param name="componentId">The id of light path button.</param>
        /// <returns>
        /// Light path button with the given id. If not found empty.
        /// </returns>
        private ExtendedLightPathButton GetAssignedLightPathButton(ComponentId componentId)
        {
            // Linear search by full component id equality. Returns null for an empty id or for a
            // device without a button, such as a Hidden device or a skipped servo; callers treat
            // null as "draw nothing".
            if (ComponentId.IsNullOrEmpty(componentId))
            {
                return null;
            }

            foreach (ExtendedLightPathButton lightPathButton in this.buttonCollection)
            {
                if (lightPathButton.ViewModel.Device.ComponentId == componentId)
                {
                    return lightPathButton;
                }
            }

            return null;
        }

        /// <summary>
        /// Connects the device.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="deviceManager">Device manager.</param>
        /// <param name="updateConfiguration">if set to <c>true</c> the device is configurated.</param>
        private void ConnectDevice(Devices.Device device, IDeviceManager deviceManager, bool updateConfiguration)
        {
            // Configuration is pushed before connecting, so the device connects with the settings
            // from the current XML. Without storage the device keeps its existing configuration.
            if (updateConfiguration && this.dataXmlStorage != null)
            {
                device.UpdateConfiguration(this.dataXmlStorage);
            }

            if (deviceManager != null)
            {
                // Both resynchronize calls run only when a manager is given, and always after
                // Connect. With a null manager the device is left unconnected.
                device.Connect(deviceManager);
                device.ResynchronizeActualParameters();
                device.Resynchronize();
            }

            // For a HardwareSetting manager the device is additionally switched to simulation with
            // an empty argument.
            if (deviceManager is HardwareSetting)
            {
                device.Simulate(string.Empty);
            }
        }

        /// <summary>
        /// Generates the view models.
        /// </summary>
        /// <param name="devices">Microscope devices.</param>
        private void GenerateViewModels(Dictionary<ComponentId, Zenlelio.Micro.Devices.Device> devices)
        {
            // Returns before touching viewModels when there are no devices or no types carrying
            // DeviceViewModelAttribute. The previous collection and its connections then remain.
            if (devices == null || devices.Count == 0)
            {
                return;
            }

            // get the required types
            TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(DeviceViewModelAttribute));

            if (types == null)
            {
                return;
            }

            // generate or clear the devices collection
            if (this.viewModels == null)
            {
                this.viewModels = new ObservableCollection<DeviceViewModelBase>();
            }

            // clear existing items
            for (int i = this.viewModels.Count - 1; i >= 0; i--)
            {
                if (this.viewModels[i].Device != null)
                {
                    this.viewModels[i].Device.Disconnect();
                }

                this.viewModels[i].Dispose();
                this.viewModels.RemoveAt(i);
            }

            // generate new items
            foreach (KeyValuePair<ComponentId, Zenlelio.Micro.Devices.Device> entry in devices)
            {
                // Generic devices always get a GenericDeviceViewModel, without an attribute
                // lookup.
                if (entry.Value is GenericDevice)
                {
                    GenericDeviceViewModel genericDeviceViewModel = new GenericDeviceViewModel();
                    genericDeviceViewModel.Device = (GenericDevice)(object)entry.Value;
                    this.viewModels.Add(genericDeviceViewModel);

                    continue;
                }

                // find the type for the device type
                TypeInformation foundTypeInformation = null;
                // The first type whose attribute Device string equals the device key's primary id,
                // compared ordinally and case-sensitively, wins. Devices with no matching type get
                // no view model and so no button.
                foreach (TypeInformation typeInformation in types.Values)
                {
                    DeviceViewModelAttribute deviceViewModelAttribute = typeInformation.Attribute as DeviceViewModelAttribute;
                    if (deviceViewModelAttribute != null && entry.Key.Primary.Equals(deviceViewModelAttribute.Device, StringComparison.Ordinal))
                    {
                        foundTypeInformation = typeInformation;
                        break;
                    }
                }

                // if we have found information, go for it
                if (foundTypeInformation != null)
                {
                    // Instances that cannot be cast to DeviceViewModelBase are dropped. An
                    // instance that already holds a device keeps it; otherwise it receives the
                    // configured device only if that is a LightPathDevice.
                    if (foundTypeInformation.CreateInstance() is DeviceViewModelBase deviceViewModelBase)
                    {
                        // Attach the device to the viewmodel
                        if (deviceViewModelBase.Device == null && entry.Value is LightPathDevice)
                        {
                            deviceViewModelBase.Device = entry.Value as LightPathDevice;
                        }

                        this.viewModels.Add(deviceViewModelBase);
                    }
                }
            }

            // Dependent actions run only after all view models exist, so each view model is handed
            // the complete list.
            foreach (DeviceViewModelBase deviceViewModel in this.viewModels)
            {
                deviceViewModel.PerformDependentViewModelsAction(this.viewModels);
            }

            // Notifies listeners of ViewModels after the collection has been refilled.
            this.OnPropertyChanged("ViewModels");
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property thath was changed.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local avoids a race in which the last subscriber is removed
            // between the null check and the call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
