// Stand-in for LightPathButton of the absent control library Zenlelio.Micro.CoreControls: the button of one device in the light path view, with its header, state symbols (fixed, off, broken, warning, manual, encoded) and the popup it may open.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class LightPathButton : Button
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(LightPathButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty HeaderStringFormatProperty = DependencyProperty.Register("HeaderStringFormat", typeof(string), typeof(LightPathButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsActivatedProperty = DependencyProperty.Register("IsActivated", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsActivationForcedProperty = DependencyProperty.Register("IsActivationForced", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsBrokenReasonProperty = DependencyProperty.Register("IsBrokenReason", typeof(string), typeof(LightPathButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsBrokenSymbolShownProperty = DependencyProperty.Register("IsBrokenSymbolShown", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsFixedProperty = DependencyProperty.Register("IsFixed", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsOffProperty = DependencyProperty.Register("IsOff", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsWarningSymbolShownProperty = DependencyProperty.Register("IsWarningSymbolShown", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsManualSymbolShownProperty = DependencyProperty.Register("IsManualSymbolShown", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsEncodedSymbolShownProperty = DependencyProperty.Register("IsEncodedSymbolShown", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsPopupEnabledProperty = DependencyProperty.Register("IsPopupEnabled", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsPopupUndockingEnabledProperty = DependencyProperty.Register("IsPopupUndockingEnabled", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsPopupDockedProperty = DependencyProperty.Register("IsPopupDocked", typeof(bool), typeof(LightPathButton), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty CheckBoxVisibilityProperty = DependencyProperty.Register("CheckBoxVisibility", typeof(Visibility), typeof(LightPathButton), new FrameworkPropertyMetadata(Visibility.Collapsed));

        private ElementPopup elementPopup;

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string HeaderStringFormat
        {
            get { return (string)GetValue(HeaderStringFormatProperty); }
            set { SetValue(HeaderStringFormatProperty, value); }
        }

        public bool IsActivated
        {
            get { return (bool)GetValue(IsActivatedProperty); }
            set { SetValue(IsActivatedProperty, value); }
        }

        public bool IsActivationForced
        {
            get { return (bool)GetValue(IsActivationForcedProperty); }
            set { SetValue(IsActivationForcedProperty, value); }
        }

        public string IsBrokenReason
        {
            get { return (string)GetValue(IsBrokenReasonProperty); }
            set { SetValue(IsBrokenReasonProperty, value); }
        }

        public bool IsBrokenSymbolShown
        {
            get { return (bool)GetValue(IsBrokenSymbolShownProperty); }
            set { SetValue(IsBrokenSymbolShownProperty, value); }
        }

        public bool IsFixed
        {
            get { return (bool)GetValue(IsFixedProperty); }
            set { SetValue(IsFixedProperty, value); }
        }

        public bool IsOff
        {
            get { return (bool)GetValue(IsOffProperty); }
            set { SetValue(IsOffProperty, value); }
        }

        public bool IsWarningSymbolShown
        {
            get { return (bool)GetValue(IsWarningSymbolShownProperty); }
            set { SetValue(IsWarningSymbolShownProperty, value); }
        }

        public bool IsManualSymbolShown
        {
            get { return (bool)GetValue(IsManualSymbolShownProperty); }
            set { SetValue(IsManualSymbolShownProperty, value); }
        }

        public bool IsEncodedSymbolShown
        {
            get { return (bool)GetValue(IsEncodedSymbolShownProperty); }
            set { SetValue(IsEncodedSymbolShownProperty, value); }
        }

        public bool IsPopupEnabled
        {
            get { return (bool)GetValue(IsPopupEnabledProperty); }
            set { SetValue(IsPopupEnabledProperty, value); }
        }

        public bool IsPopupUndockingEnabled
        {
            get { return (bool)GetValue(IsPopupUndockingEnabledProperty); }
            set { SetValue(IsPopupUndockingEnabledProperty, value); }
        }

        /// <summary>
        /// The button's popup is docked at the button, not floating as a window of its own.
        /// </summary>
        public bool IsPopupDocked
        {
            get { return (bool)GetValue(IsPopupDockedProperty); }
            set { SetValue(IsPopupDockedProperty, value); }
        }

        public Visibility CheckBoxVisibility
        {
            get { return (Visibility)GetValue(CheckBoxVisibilityProperty); }
            set { SetValue(CheckBoxVisibilityProperty, value); }
        }

        /// <summary>
        /// The popup the button opens; a derived button builds it in <see cref="OnSetPopup"/>.
        /// </summary>
        public ElementPopup ElementPopup
        {
            get { return elementPopup; }
            set
            {
                elementPopup = value;
                if (elementPopup != null)
                {
                    elementPopup.PlacementTarget = this;
                }
            }
        }

        /// <summary>
        /// The grid of the button's template that the popup is placed against; the stand-in's
        /// plain template has none, so it stays null.
        /// </summary>
        protected Grid ButtonGrid { get; set; }

        /// <summary>
        /// Called when what the button shows must be set up again.
        /// </summary>
        protected virtual void OnSetButton()
        {
        }

        /// <summary>
        /// Called when the button's popup must be built again.
        /// </summary>
        protected virtual void OnSetPopup()
        {
        }
    }
}
