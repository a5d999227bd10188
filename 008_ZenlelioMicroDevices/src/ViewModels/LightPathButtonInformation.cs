/*
 * What a device's light path button shows and does, filled by the device view model in
 * InitializeLightPathButtonInformation and read by the light path control, its buttons and the
 * device windows. Icons are given as sources ("assembly;type") and created on request by GetIcon;
 * each created icon is announced through IconCreated (the icon is the sender), so that the view
 * model can bind it. The light path control writes back where it placed the button
 * (ButtonHeading, ButtonVisibility) and the heading of each successor, by its primary id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// Appearance and behaviour of a device's light path button.
    /// </summary>
    public class LightPathButtonInformation : INotifyPropertyChanged
    {
        private readonly List<string> iconSources = new List<string>();

        private readonly Dictionary<string, LightPathHeading> successorHeadings = new Dictionary<string, LightPathHeading>();

        private string popupHeadline;

        private LightPathButtonBehaviour lightPathButtonBehaviour;

        private string controlSource;

        private Visibility advancedModeVisibility = Visibility.Collapsed;

        private Visibility buttonVisibility = Visibility.Visible;

        private LightPathHeading buttonHeading = LightPathHeading.None;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by GetIcon with the new icon as sender.
        /// </summary>
        public event EventHandler IconCreated;

        public string PopupHeadline
        {
            get { return this.popupHeadline; }
            set { this.popupHeadline = value; this.OnPropertyChanged("PopupHeadline"); }
        }

        public LightPathButtonBehaviour LightPathButtonBehaviour
        {
            get { return this.lightPathButtonBehaviour; }
            set { this.lightPathButtonBehaviour = value; this.OnPropertyChanged("LightPathButtonBehaviour"); }
        }

        /// <summary>
        /// The control that the popup shows ("assembly;type").
        /// </summary>
        public string ControlSource
        {
            get { return this.controlSource; }
            set { this.controlSource = value; this.OnPropertyChanged("ControlSource"); }
        }

        public Visibility AdvancedModeVisibility
        {
            get { return this.advancedModeVisibility; }
            set { this.advancedModeVisibility = value; this.OnPropertyChanged("AdvancedModeVisibility"); }
        }

        /// <summary>
        /// Whether the popup opens in advanced mode.
        /// </summary>
        public bool ShowAdvancedMode { get; set; }

        public Visibility ButtonVisibility
        {
            get { return this.buttonVisibility; }
            set { this.buttonVisibility = value; this.OnPropertyChanged("ButtonVisibility"); }
        }

        /// <summary>
        /// Where the light path control placed the button, relative to its predecessor.
        /// </summary>
        public LightPathHeading ButtonHeading
        {
            get { return this.buttonHeading; }
            set { this.buttonHeading = value; this.OnPropertyChanged("ButtonHeading"); }
        }

        /// <summary>
        /// Heading of each successor on the drawing, by the successor's primary id.
        /// </summary>
        public Dictionary<string, LightPathHeading> SuccessorHeadings
        {
            get { return this.successorHeadings; }
        }

        /// <summary>
        /// Text of a button whose behaviour is Text.
        /// </summary>
        public string NoIconText { get; set; }

        public bool ShowManualWarningMessage { get; set; }

        public bool ShowIVDDWarningMessage { get; set; }

        public bool IsDisabledInSettingsEditor { get; set; }

        /// <summary>
        /// Whether the popup may be undocked into a window of its own.
        /// </summary>
        public bool IsFloatable { get; set; } = true;

        /// <summary>
        /// Adds an icon ("assembly;type"); the first one is the button's.
        /// </summary>
        public void AddIconSource(string iconSource)
        {
            this.iconSources.Add(iconSource);
        }

        public int GetIconCount()
        {
            return this.iconSources.Count;
        }

        /// <summary>
        /// Creates the icon with the given index (null when its type can't be created) and
        /// raises IconCreated for it.
        /// </summary>
        public ContentControl GetIcon(int index)
        {
            ContentControl icon = Helpers.ObjectFromSource(this.iconSources[index]) as ContentControl;
            if (icon != null)
            {
                EventHandler handler = this.IconCreated;
                if (handler != null)
                {
                    handler(icon, EventArgs.Empty);
                }
            }

            return icon;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
