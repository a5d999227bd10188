// Stand-in for ElementWindow of the absent control library Zenlelio.Micro.CoreControls: the window that hosts a device panel, with a headline (Description), an icon and the status symbols of its frame.
using System.Windows;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// A Window with a headline, an icon and the flags of the window's frame (advanced mode, manual,
    /// encoded, broken and warning symbols). Subclasses fill it in InitializeWindow.
    /// </summary>
    public class ElementWindow : Window
    {
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(ElementWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(object), typeof(ElementWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty AdvancedModeVisibilityProperty =
            DependencyProperty.Register("AdvancedModeVisibility", typeof(Visibility), typeof(ElementWindow), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ShowIVDDWarningMessageProperty =
            DependencyProperty.Register("ShowIVDDWarningMessage", typeof(bool), typeof(ElementWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsManualWarningShownProperty =
            DependencyProperty.Register("IsManualWarningShown", typeof(bool), typeof(ElementWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsManualSymbolShownProperty =
            DependencyProperty.Register("IsManualSymbolShown", typeof(bool), typeof(ElementWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsEncodedSymbolShownProperty =
            DependencyProperty.Register("IsEncodedSymbolShown", typeof(bool), typeof(ElementWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsBrokenSymbolShownProperty =
            DependencyProperty.Register("IsBrokenSymbolShown", typeof(bool), typeof(ElementWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsWarningSymbolShownProperty =
            DependencyProperty.Register("IsWarningSymbolShown", typeof(bool), typeof(ElementWindow), new PropertyMetadata(false));

        /// <summary>
        /// Called once the window's content is set; subclasses set their control and view model first.
        /// </summary>
        public virtual void InitializeWindow()
        {
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public object IconSource
        {
            get { return GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public Visibility AdvancedModeVisibility
        {
            get { return (Visibility)GetValue(AdvancedModeVisibilityProperty); }
            set { SetValue(AdvancedModeVisibilityProperty, value); }
        }

        public bool ShowIVDDWarningMessage
        {
            get { return (bool)GetValue(ShowIVDDWarningMessageProperty); }
            set { SetValue(ShowIVDDWarningMessageProperty, value); }
        }

        public bool IsManualWarningShown
        {
            get { return (bool)GetValue(IsManualWarningShownProperty); }
            set { SetValue(IsManualWarningShownProperty, value); }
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

        public bool IsBrokenSymbolShown
        {
            get { return (bool)GetValue(IsBrokenSymbolShownProperty); }
            set { SetValue(IsBrokenSymbolShownProperty, value); }
        }

        public bool IsWarningSymbolShown
        {
            get { return (bool)GetValue(IsWarningSymbolShownProperty); }
            set { SetValue(IsWarningSymbolShownProperty, value); }
        }
    }
}
