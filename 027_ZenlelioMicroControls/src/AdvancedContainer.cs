/*
 * Hosts one piece of content and carries five inheritable WPF properties (advanced-mode display,
 * advanced-mode use, a check-box visibility, a used flag and a title icon) that flow down to the
 * elements inside it. Each CLR wrapper writes its dependency property and then raises
 * PropertyChanged under the property's name. The event fires on every wrapper set, even when the
 * value does not change. Writes made through bindings, styles or inheritance go straight to the
 * dependency property, so they raise only WPF's own change notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


//CUSTOM CONTROLS
// link
// http://msdn.microsoft.com/en-us/library/ms752325.aspx#simple_properties
// http://www.codeproject.com/KB/WPF/SHINE_WPF_PART4.aspx

// Implementing INotyfiPropertyChanged
// http://msdn.microsoft.com/en-us/library/ms743695.aspx





namespace Zenlelio.Micro.CoreControls
{
    
    public class AdvancedContainer : ContentControl, INotifyPropertyChanged
      {
         /// <summary>
         /// Registered with Inherits, so any descendant reading this property gets the value of its
         /// nearest ancestor that sets it, here false unless set.
         /// </summary>
         public static readonly DependencyProperty ShowAdvancedModeProperty = DependencyProperty.RegisterAttached("ShowAdvancedMode", typeof(bool), typeof(AdvancedContainer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
         public static readonly DependencyProperty UseAdvancedModeProperty = DependencyProperty.RegisterAttached("UseAdvancedMode", typeof(bool), typeof(AdvancedContainer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
         /// <summary>
         /// The default is Hidden rather than Collapsed, so the check box keeps its layout space
         /// while invisible.
         /// </summary>
         public static readonly DependencyProperty EnabledCheckBoxVisibilityProperty = DependencyProperty.RegisterAttached("EnabledCheckBoxVisibility", typeof(Visibility), typeof(AdvancedContainer), new FrameworkPropertyMetadata(Visibility.Hidden, FrameworkPropertyMetadataOptions.Inherits));
         public static readonly DependencyProperty IsUsedProperty = DependencyProperty.RegisterAttached("IsUsed", typeof(bool), typeof(AdvancedContainer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
         public static readonly DependencyProperty TitleIconProperty = DependencyProperty.RegisterAttached("TitleIcon", typeof(object), typeof(AdvancedContainer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));


        /// <summary>
        /// The dependency property is written first, so a PropertyChanged handler that reads
        /// ShowAdvancedMode already sees the new value.
        /// </summary>
        public bool ShowAdvancedMode { get { return (bool)this.GetValue(ShowAdvancedModeProperty); } set { this.SetValue(ShowAdvancedModeProperty, value); OnPropertyChanged("ShowAdvancedMode", value); } }
        public bool UseAdvancedMode { get { return (bool)this.GetValue(UseAdvancedModeProperty); } set { this.SetValue(UseAdvancedModeProperty, value); OnPropertyChanged("UseAdvancedMode", value); } }
        public Visibility EnabledCheckBoxVisibility {get { return (Visibility)this.GetValue(EnabledCheckBoxVisibilityProperty); } set { this.SetValue(EnabledCheckBoxVisibilityProperty, value); OnPropertyChanged("EnabledCheckBoxVisibility", value); }}
        public bool IsUsed { get { return (bool)this.GetValue(IsUsedProperty); } set { this.SetValue(IsUsedProperty, value); OnPropertyChanged("IsUsed", value); } }

        public object TitleIcon { get { return this.GetValue(TitleIconProperty); } set { this.SetValue(TitleIconProperty, value); OnPropertyChanged("TitleIcon", value); } }

        // implementation of INotifyPropertyChanged interface
        // link
        // http://msdn.microsoft.com/en-us/library/ms743695.aspx

        /// <summary>
        /// Values of an advanced-mode visibility: None shows no advanced-mode toggle.
        /// </summary>
        public static class AdvancedMode
        {
            /// <summary>
            /// A const, so it can be used in switch cases and attribute arguments.
            /// </summary>
            public const Visibility None = Visibility.Collapsed;
        }

        #region PropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String s, object value)
        {
            // With no subscribers the event field is null, and invoking it would throw a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(s));
            }
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        #endregion

       

    }

}
