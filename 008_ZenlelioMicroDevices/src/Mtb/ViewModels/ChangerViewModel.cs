/*
 * Keeps a light-path changer's selected element and its direction icon in step with the device.
 * Device property changes (ActualPosition, Configuration, DeviceManagerObject) arrive in
 * Device_PropertyChanged and lead to SetSelectedChangerItem. That method reads the device's
 * current element, raises notifications and recomputes the eight compass visibilities in
 * SetIconVisibilities. The light-path button is set up with a PathOfLightMirror icon source, and
 * once the icon is created its direction properties are bound to those visibilities, so later
 * recomputations reach it through property-change notifications. Choosing an element in the UI
 * goes the other way: its name and position are written to the device and ApplyDevice is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    public class ChangerViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Element last read from the device or chosen in the UI; SetSelectedChangerItem writes it
        /// directly, bypassing the property setter.
        /// </summary>
        private ChangerElementConfiguration selectedChangerItem;
        private Visibility westVisibility;
        private Visibility eastVisibility;
        private Visibility northVisibility;
        private Visibility southVisibility;
        private Visibility southWestVisibility;
        private Visibility southEastVisibility;
        private Visibility northWestVisibility;
        private Visibility northEastVisibility;
        /// <summary>
        /// Headings collected by SetIconVisibilities; created on first use, then cleared and
        /// refilled on each call instead of reallocated.
        /// </summary>
        private List<LightPathHeading> headings;
        /// <summary>
        /// Hides the base Device with a cast to Changer; a null base device stays null, while any
        /// other device type makes the getter throw InvalidCastException.
        /// </summary>
        public new Changer Device
        {
            get { return (Changer)base.Device; }
            set { base.Device = value; }
        }

        public ChangerConfiguration Configuration
        {
            get { return Device.Configuration; }
        }

        public override string Header
        {
            get
            {
                // Falls back to an empty string while no element is selected, for example when the
                // device's CurrentChangerItem is null.
                if (SelectedChangerItem != null)
                {
                    return SelectedChangerItem.Name;
                }
                return string.Empty;
            }
        }

        public ChangerElementConfiguration SelectedChangerItem
        {
            get { return selectedChangerItem; }
            set
            {
                // A null value is ignored, so the field keeps its last element. Otherwise the
                // element's UniqueName and Position go to the device before ApplyDevice. No
                // notification is raised here, so SelectedChangerItem, Header and the icons
                // refresh only when SetSelectedChangerItem next runs, for instance after the
                // device reports ActualPosition.
                if (value != null)
                {
                    selectedChangerItem = value;
                    Device.PositionName = selectedChangerItem.UniqueName;
                    Device.Position = selectedChangerItem.Position;
                    ApplyDevice();
                }
            }
        }
        public bool IsEnabled
        {
            get
            {
                // True when the manager object is a HardwareSetting, whatever the motorization, or
                // when motorization is Manual or Motorized; any other mode on a
                // non-HardwareSetting manager gives false. Re-raised on Configuration and
                // DeviceManagerObject changes.
                return Device.DeviceManagerObject is HardwareSetting ||
                    Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Manual ||
                    Device.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }
        /// <summary>
        /// Each of the eight visibilities raises PropertyChanged on every set, even when unchanged;
        /// the names raised must match the PropertyPath strings in
        /// LightPathButtonInformation_IconCreated.
        /// </summary>
        public Visibility WestVisibility
        {
            get { return westVisibility; }
            set
            {
                westVisibility = value;
                OnPropertyChanged("WestVisibility");
            }
        }

        public Visibility EastVisibility
        {
            get { return eastVisibility; }
            set
            {
                eastVisibility = value;
                OnPropertyChanged("EastVisibility");
            }
        }

        public Visibility NorthVisibility
        {
            get { return northVisibility; }
            set
            {
                northVisibility = value;
                OnPropertyChanged("NorthVisibility");
            }
        }

        public Visibility SouthVisibility
        {
            get { return southVisibility; }
            set
            {
                southVisibility = value;
                OnPropertyChanged("SouthVisibility");
            }
        }

        public Visibility SouthEastVisibility
        {
            get { return southEastVisibility; }
            set
            {
                southEastVisibility = value;
                OnPropertyChanged("SouthEastVisibility");
            }
        }

        public Visibility SouthWestVisibility
        {
            get { return southWestVisibility; }
            set
            {
                southWestVisibility = value;
                OnPropertyChanged("SouthWestVisibility");
            }
        }

        public Visibility NorthEastVisibility
        {
            get { return northEastVisibility; }
            set
            {
                northEastVisibility = value;
                OnPropertyChanged("NorthEastVisibility");
            }
        }

        public Visibility NorthWestVisibility
        {
            get { return northWestVisibility; }
            set
            {
                northWestVisibility = value;
                OnPropertyChanged("NorthWestVisibility");
            }
        }

        protected override void OnDeviceChanged()
        {
            // Resyncs the selected element, header and icons from the device after the base
            // handling.
            base.OnDeviceChanged();
            SetSelectedChangerItem();
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                SetSelectedChangerItem();
            }
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                // The default view is shared by everything bound to ChangerElements, so sorting it
                // lists elements by Position everywhere. The count check keeps repeated
                // Configuration changes from stacking duplicate sort descriptions; a new
                // ChangerElements collection gets a fresh view and is sorted again.
                var enumerableView = (CollectionView)CollectionViewSource.GetDefaultView(Configuration.ChangerElements);
                if (enumerableView.SortDescriptions.Count == 0)
                {
                    enumerableView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Position", System.ComponentModel.ListSortDirection.Ascending));
                }
                SetSelectedChangerItem();
                // Motorization is part of the configuration, so IsEnabled may have changed.
                OnPropertyChanged("IsEnabled");
            }
            else if (e.PropertyName.Equals("DeviceManagerObject", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Rebuilds the headings the icon should show and maps them onto the eight visibilities;
        /// with no device it returns and leaves them untouched.
        /// </summary>
        protected virtual void SetIconVisibilities()
        {
            if (Device == null)
            {
                return;
            }
            if (headings == null)
            {
                headings = new List<LightPathHeading>();
            }
            else
            {
                headings.Clear();
            }
            var headingBase = LightPathButtonInformation.ButtonHeading;
            // The heading opposite the button's own heading is always added first, whichever
            // element is selected.
            var oppositeHeading = LightPathMapping.GetOppositeHeading(headingBase);
            headings.Add(oppositeHeading);
            // Each element type adds the headings of its successors, looked up in
            // SuccessorHeadings by id; an id missing from that map adds nothing.
            if (SelectedChangerItem is MirrorConfiguration)
            {
                var mirrorElement = (MirrorConfiguration)SelectedChangerItem;
                if (LightPathButtonInformation.SuccessorHeadings.ContainsKey(mirrorElement.SuccessorId))
                {
                    headings.Add(LightPathButtonInformation.SuccessorHeadings[mirrorElement.SuccessorId]);
                }
            }
            else if (SelectedChangerItem is ComponentIdConfiguration)
            {
                var portDirectionElement = (ComponentIdConfiguration)SelectedChangerItem;
                if (LightPathButtonInformation.SuccessorHeadings.ContainsKey(portDirectionElement.ComponentId))
                {
                    headings.Add(LightPathButtonInformation.SuccessorHeadings[portDirectionElement.ComponentId]);
                }
            }
            else if (SelectedChangerItem is BeamSplitterConfiguration)
            {
                var beamSplitterElement = (BeamSplitterConfiguration)SelectedChangerItem;

                // A ratio of exactly 0 drops the first successor and exactly 1 drops the second,
                // so 0.5 shows both, 1 only Successor1Id's heading and 0 only Successor2Id's. The
                // color beam splitter below has no ratio and shows every mapped successor.
                if (beamSplitterElement.SplittingRatioSuccessor1 != 0d &&
                    LightPathButtonInformation.SuccessorHeadings.ContainsKey(beamSplitterElement.Successor1Id))
                {
                    headings.Add(LightPathButtonInformation.SuccessorHeadings[beamSplitterElement.Successor1Id]);
                }
                if (beamSplitterElement.SplittingRatioSuccessor1 != 1d &&
                    LightPathButtonInformation.SuccessorHeadings.ContainsKey(beamSplitterElement.Successor2Id))
                {
                    headings.Add(LightPathButtonInformation.SuccessorHeadings[beamSplitterElement.Successor2Id]);
                }
            }
            else if (SelectedChangerItem is ColorBeamSplitterConfiguration)
            {
                var colorbeamSplitterElement = (ColorBeamSplitterConfiguration)SelectedChangerItem;
                if (LightPathButtonInformation.SuccessorHeadings.ContainsKey(colorbeamSplitterElement.Successor1Id))
                {
                    headings.Add(LightPathButtonInformation.SuccessorHeadings[colorbeamSplitterElement.Successor1Id]);
                }
                if (LightPathButtonInformation.SuccessorHeadings.ContainsKey(colorbeamSplitterElement.Successor2Id))
                {
                    headings.Add(LightPathButtonInformation.SuccessorHeadings[colorbeamSplitterElement.Successor2Id]);
                }
            }
            else if (SelectedChangerItem is SpectralInfluencerConfiguration)
            {
                // Adds the button's own heading. The fallback below does the same for any other or
                // null selection, except in a BaseportViewModel.
                headings.Add(headingBase);
            }
            else if (!(this is BaseportViewModel))
            {
                // The button is on the primary heading of the light path button. So add value for dock marker "below" the light path button
                headings.Add(headingBase);
            }

            // Example: if the opposite heading is West and a mirror's successor maps to North,
            // only West and North become Visible and the other six Collapsed; duplicates do no
            // harm because only membership is tested.
            WestVisibility = headings.Contains(LightPathHeading.West) ? Visibility.Visible : Visibility.Collapsed;
            EastVisibility = headings.Contains(LightPathHeading.East) ? Visibility.Visible : Visibility.Collapsed;
            NorthVisibility = headings.Contains(LightPathHeading.North) ? Visibility.Visible : Visibility.Collapsed;
            SouthVisibility = headings.Contains(LightPathHeading.South) ? Visibility.Visible : Visibility.Collapsed;
            SouthWestVisibility = headings.Contains(LightPathHeading.SouthWest) ? Visibility.Visible : Visibility.Collapsed;
            SouthEastVisibility = headings.Contains(LightPathHeading.SouthEast) ? Visibility.Visible : Visibility.Collapsed;
            NorthWestVisibility = headings.Contains(LightPathHeading.NorthWest) ? Visibility.Visible : Visibility.Collapsed;
            NorthEastVisibility = headings.Contains(LightPathHeading.NorthEast) ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The control source is one string: the assembly name and the ChangerControl full type
            // name joined by a semicolon. The handler is removed before it is added, so repeated
            // initialization never subscribes it twice.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.ExtendedDeviceDependentIcon;
            LightPathButtonInformation.ControlSource = typeof(ChangerViewModel).Assembly.GetName().Name + ";" + typeof(Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl).FullName;
            LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightMirror");
        }

        protected virtual void LightPathButtonInformation_IconCreated(object sender, EventArgs e)
        {
            var mirror = sender as PathOfLightMirror;
            if (mirror == null)
            {
                return;
            }
            // Each binding uses this view model as Source, so every OnPropertyChanged from
            // SetIconVisibilities updates the matching direction on the icon; a path string that
            // matches no property fails silently and leaves that direction at its default.
            var westBinding = new Binding { Source = this, Path = new PropertyPath("WestVisibility") };
            mirror.SetBinding(PathOfLightMirror.WestVisibilityProperty, westBinding);
            var eastBinding = new Binding { Source = this, Path = new PropertyPath("EastVisibility") };
            mirror.SetBinding(PathOfLightMirror.EastVisibilityProperty, eastBinding);
            var northBinding = new Binding { Source = this, Path = new PropertyPath("NorthVisibility") };
            mirror.SetBinding(PathOfLightMirror.NorthVisibilityProperty, northBinding);
            var southBinding = new Binding { Source = this, Path = new PropertyPath("SouthVisibility") };
            mirror.SetBinding(PathOfLightMirror.SouthVisibilityProperty, southBinding);
            var southWestBinding = new Binding { Source = this, Path = new PropertyPath("SouthWestVisibility") };
            mirror.SetBinding(PathOfLightMirror.SouthWestVisibilityProperty, southWestBinding);
            var southEastBinding = new Binding { Source = this, Path = new PropertyPath("SouthEastVisibility") };
            mirror.SetBinding(PathOfLightMirror.SouthEastVisibilityProperty, southEastBinding);
            var northWestBinding = new Binding { Source = this, Path = new PropertyPath("NorthWestVisibility") };
            mirror.SetBinding(PathOfLightMirror.NorthWestVisibilityProperty, northWestBinding);
            var northEastBinding = new Binding { Source = this, Path = new PropertyPath("NorthEastVisibility") };
            mirror.SetBinding(PathOfLightMirror.NorthEastVisibilityProperty, northEastBinding);
        }
        /// <summary>
        /// Copies the device's current element straight into the field instead of using the setter,
        /// so reflecting device state never writes PositionName and Position back or calls
        /// ApplyDevice. A null element is accepted and leaves Header empty, and both notifications
        /// are raised before the icon refresh.
        /// </summary>
        private void SetSelectedChangerItem()
        {
            if (Device == null)
            {
                return;
            }
            selectedChangerItem = Device.CurrentChangerItem;
            OnPropertyChanged("SelectedChangerItem");
            OnPropertyChanged("Header");
            SetIconVisibilities();
        }
    }
}
