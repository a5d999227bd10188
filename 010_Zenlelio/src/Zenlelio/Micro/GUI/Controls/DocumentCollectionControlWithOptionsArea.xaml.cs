/*
 * Wraps a document collection control with a collapsible options area docked on the right, and
 * keeps the advanced mode flag in step in both directions. Setting ViewOptionsShowAdvancedMode
 * writes the value to the collapse control's attached ShowAdvancedMode property. Between Loaded
 * and Unloaded, a property descriptor listener copies changes made on the collapse control back.
 * ItemsSource and SelectedItem are exposed as dependency properties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Interaction logic for DocumentCollectionControlWithOptionsArea.xaml
    /// </summary>
    public partial class DocumentCollectionControlWithOptionsArea
    {
        #region Dependency Properties
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DocumentCollectionControlWithOptionsArea),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Two-way by default, so a binding on SelectedItem writes changes back to its source
        /// without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(DocumentCollectionControlWithOptionsArea),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ViewOptionsShowAdvancedModeProperty =
            DependencyProperty.Register("ViewOptionsShowAdvancedMode", typeof(bool), typeof(DocumentCollectionControlWithOptionsArea),
            new FrameworkPropertyMetadata(false, OnViewOptionsShowAdvancedModeChanged));
        #endregion

        #region Fields
        /// <summary>
        /// Cached in OnLoaded and reused by OnUnloaded, so the handler is removed from the same
        /// descriptor it was added to.
        /// </summary>
        private DependencyPropertyDescriptor dependencyPropertyDescriptor;
        #endregion

        #region Constructor
        public DocumentCollectionControlWithOptionsArea()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Properties
        public bool ViewOptionsShowAdvancedMode
        {
            get { return (bool)GetValue(ViewOptionsShowAdvancedModeProperty); }
            set { SetValue(ViewOptionsShowAdvancedModeProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The round trip stops because WPF raises no change callback when a dependency property is
        /// set to the value it already holds. For example, the collapse control becomes true, the
        /// listener sets this property to true, and this callback writes true back with no further
        /// change.
        /// </summary>
        private static void OnViewOptionsShowAdvancedModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DocumentCollectionControlWithOptionsArea;
            if (control == null)
            {
                return;
            }

            control.collapseControl.SetValue(CoreControls.AdvancedContainer.ShowAdvancedModeProperty,
                control.ViewOptionsShowAdvancedMode);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(CoreControls.AdvancedContainer.ShowAdvancedModeProperty, typeof(CoreControls.CollapseControl));
            if (dependencyPropertyDescriptor != null)
            {
                // Removing before adding leaves exactly one subscription when Loaded is raised
                // more than once.
                dependencyPropertyDescriptor.RemoveValueChanged(collapseControl, AdvancedModePropertyDescriptor_ValueChanged);
                dependencyPropertyDescriptor.AddValueChanged(collapseControl, AdvancedModePropertyDescriptor_ValueChanged);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (dependencyPropertyDescriptor != null)
            {
                // Detaches the listener so the descriptor stops calling it after the control
                // leaves the tree; the next Loaded adds it again.
                dependencyPropertyDescriptor.RemoveValueChanged(collapseControl, AdvancedModePropertyDescriptor_ValueChanged);
            }
        }

        private void AdvancedModePropertyDescriptor_ValueChanged(object sender, EventArgs e)
        {
            ViewOptionsShowAdvancedMode = (bool) collapseControl.GetValue(CoreControls.AdvancedContainer.ShowAdvancedModeProperty);
        }
        #endregion
    }
}
