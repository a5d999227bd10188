// Stand-in for ElementPopup of the absent control library Zenlelio.Micro.CoreControls: the popup that shows a control (its Content) beside the element that opened it.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// A Popup whose Content is shown in an ElementContentPresenter, with a headline
    /// (Description), an icon and the flags of the popup's frame.
    /// </summary>
    public class ElementPopup : Popup
    {
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(ElementPopup), new PropertyMetadata(null));

        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(object), typeof(ElementPopup), new PropertyMetadata(null));

        public static readonly DependencyProperty IsFloatableProperty =
            DependencyProperty.Register("IsFloatable", typeof(bool), typeof(ElementPopup), new PropertyMetadata(false));

        public static readonly DependencyProperty AdvancedModeVisibilityProperty =
            DependencyProperty.Register("AdvancedModeVisibility", typeof(Visibility), typeof(ElementPopup), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ShowIVDDWarningMessageProperty =
            DependencyProperty.Register("ShowIVDDWarningMessage", typeof(bool), typeof(ElementPopup), new PropertyMetadata(false));

        public static readonly DependencyProperty IsManualWarningShownProperty =
            DependencyProperty.Register("IsManualWarningShown", typeof(bool), typeof(ElementPopup), new PropertyMetadata(false));

        public static readonly DependencyProperty IsManualSymbolShownProperty =
            DependencyProperty.Register("IsManualSymbolShown", typeof(bool), typeof(ElementPopup), new PropertyMetadata(false));

        public static readonly DependencyProperty IsEncodedSymbolShownProperty =
            DependencyProperty.Register("IsEncodedSymbolShown", typeof(bool), typeof(ElementPopup), new PropertyMetadata(false));

        private readonly ElementContentPresenter presenter = new ElementContentPresenter();

        public ElementPopup()
        {
            Child = presenter;
        }

        /// <summary>
        /// The element shown in the popup (callers read its focus, mouse-over and enabled state).
        /// </summary>
        public UIElement Content
        {
            get { return presenter.Content as UIElement; }
            set { presenter.Content = value; }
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

        /// <summary>
        /// Whether the popup may be undocked into a window of its own.
        /// </summary>
        public bool IsFloatable
        {
            get { return (bool)GetValue(IsFloatableProperty); }
            set { SetValue(IsFloatableProperty, value); }
        }

        /// <summary>
        /// Visibility of the advanced-mode toggle in the popup's frame.
        /// </summary>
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
    }
}
