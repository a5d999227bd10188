/*
 * A list box that can scroll each newly selected item into view after the normal selection
 * handling, controlled by the ScrollSelectedItemIntoView flag. Changes to that flag pass through a
 * static callback to an instance method that checks the property name.
 */
namespace Zenlelio.Micro.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using System.Windows.Controls.Primitives;


    public partial class ObbevikListBox : ListBox
    {
        #region Dependency/Routed Properties:

        /// <summary>
        /// Defaults to false, so the list does not scroll on selection unless the flag is set.
        /// </summary>
        public static readonly DependencyProperty ScrollSelectedItemIntoViewProperty =
            DependencyProperty.Register("ScrollSelectedItemIntoView", typeof(bool), typeof(ObbevikListBox), new UIPropertyMetadata(false, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Called if the appearance changes.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObbevikListBox)d).UpdateStyle(e.Property.Name);
        }

        private void UpdateStyle(String Name)
        {
            if (Name == "ScrollSelectedItemIntoView")
            {
            }
        }
        #endregion

        #region Initializing:
        public ObbevikListBox()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties:
        public bool ScrollSelectedItemIntoView
        {
            get { return (bool)GetValue(ScrollSelectedItemIntoViewProperty); }
            set { SetValue(ScrollSelectedItemIntoViewProperty, value); }
        }
        #endregion
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // The base call runs first, so SelectedItem already holds the new selection when it is
            // scrolled to.
            if (ScrollSelectedItemIntoView)
                this.ScrollIntoView(SelectedItem);
        }
    }
}
