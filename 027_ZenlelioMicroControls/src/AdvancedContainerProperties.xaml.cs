/*
 * Holds two bool dependency properties, IsUsed and BindableIsUsed, on a content control and keeps
 * them equal. Whenever either one changes, OnPropertyChanged copies the new value into the other.
 * A change made through either property therefore shows up in both.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for AdvancedContainerProperties.xaml
    /// </summary>
    public partial class AdvancedContainerProperties : System.Windows.Controls.ContentControl
    {


         /// <summary>
         /// No default is given in the metadata, so the bool starts as false. The same applies to
         /// BindableIsUsed below.
         /// </summary>
         public static readonly DependencyProperty IsUsedProperty = DependencyProperty.Register("IsUsed", typeof(bool),
                                                                                                                              typeof(AdvancedContainerProperties),
                                                                                                                              new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

       
        public static readonly DependencyProperty BindableIsUsedProperty = DependencyProperty.Register("BindableIsUsed", typeof(bool),
                                                                                                                                typeof(AdvancedContainerProperties),
                                                                                                                                new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        

        public bool IsUsed
        {
            get { return (bool)GetValue(IsUsedProperty); }
            set {  SetValue(IsUsedProperty, value); }
        }

        public bool BindableIsUsed
        {
            get { return (bool)GetValue(BindableIsUsedProperty); }
            set { SetValue(BindableIsUsedProperty, value); }
        }

        /// <summary>
        /// Eventhandler for a changed property value
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// eventhandler for a property changed event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Properties are matched by their registered name strings, so renaming a registration
            // requires changing these literals too.
            if (e.Property.Name == "IsUsed")
            {
                // The inequality check ends the mirroring. Setting BindableIsUsed here re-enters
                // OnPropertyChanged for BindableIsUsed. At that point both values are equal, so
                // nothing more is set and the loop stops after one extra call.
                if (BindableIsUsed != IsUsed)
                {
                    BindableIsUsed =  IsUsed;
                }
            }
            if (e.Property.Name == "BindableIsUsed")
            {
                if (BindableIsUsed != IsUsed)
                {
                    // This is the mirror of the branch above. Setting IsUsed re-enters once, finds
                    // the two values equal and stops.
                    IsUsed = BindableIsUsed;
                }
            }
        }

        public AdvancedContainerProperties()
        {
            InitializeComponent();
            
        }
    }
}
