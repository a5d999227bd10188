/*
 * Pairs a DocumentControl with a collapsible options area on its right, and mirrors the advanced
 * mode flag between this control and the collapse control. A change to ViewOptionsShowAdvancedMode
 * is written to the collapse control's attached ShowAdvancedMode property. Between Loaded and
 * Unloaded, a property descriptor listener writes changes made on the collapse control back.
 * DocumentContainer and IsOptionsControlCollapsed are plain dependency properties with no
 * callbacks here. Instances register with ObjectObserver when UI element tracking is on.
 */
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Interaction logic for DocumentControlWithOptionsArea.xaml
    /// </summary>
    public partial class DocumentControlWithOptionsArea
    {
        #region Dependency Properties
        public static readonly DependencyProperty DocumentContainerProperty =
              DependencyProperty.Register(
              "DocumentContainer",
              typeof(DocumentContainer),
              typeof(DocumentControlWithOptionsArea),
              new UIPropertyMetadata(null));

        /// <summary>
        /// Every change, including one that comes back from the listener, runs
        /// OnViewOptionsShowAdvancedModeChanged.
        /// </summary>
        public static readonly DependencyProperty ViewOptionsShowAdvancedModeProperty =
            DependencyProperty.Register("ViewOptionsShowAdvancedMode", typeof(bool), typeof(DocumentControlWithOptionsArea), 
            new FrameworkPropertyMetadata(false, OnViewOptionsShowAdvancedModeChanged));

        public static readonly DependencyProperty IsOptionsControlCollapsedProperty =
           DependencyProperty.Register("IsOptionsControlCollapsed", typeof(bool), typeof(DocumentControlWithOptionsArea), new UIPropertyMetadata(false));
        #endregion

        #region Fields
        /// <summary>
        /// Set on each Loaded and kept for OnUnloaded, which needs the same descriptor to remove
        /// the handler.
        /// </summary>
        private DependencyPropertyDescriptor dependencyPropertyDescriptor;
        #endregion

        #region Constructor
        public DocumentControlWithOptionsArea()
        {
            InitializeComponent();

            // Registration depends on the flag, so the observer sees these controls only while
            // tracking is turned on.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }
        #endregion

        #region Public Properties
        public DocumentContainer DocumentContainer
        {
            get { return (DocumentContainer)GetValue(DocumentContainerProperty); }
            set { SetValue(DocumentContainerProperty, value); }
        }

        public bool ViewOptionsShowAdvancedMode
        {
            get { return (bool)GetValue(ViewOptionsShowAdvancedModeProperty); }
            set { SetValue(ViewOptionsShowAdvancedModeProperty, value); }
        }

        public bool IsOptionsControlCollapsed
        {
            get { return (bool)GetValue(IsOptionsControlCollapsedProperty); }
            set { SetValue(IsOptionsControlCollapsedProperty, value); }
        }
        #endregion

        #region Event Handlers
        private static void OnViewOptionsShowAdvancedModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DocumentControlWithOptionsArea;
            if (control == null)
            {
                return;
            }

            // If the collapse control already holds this value, WPF raises no change and the
            // listener does not fire, which ends the round trip.
            control.collapseControl.SetValue(CoreControls.AdvancedContainer.ShowAdvancedModeProperty,
                control.ViewOptionsShowAdvancedMode);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AdvancedContainer.ShowAdvancedModeProperty, typeof(CollapseControl));
            if (dependencyPropertyDescriptor != null)
            {
                // Removing and then adding leaves a single subscription, even when Loaded is
                // raised again after an unload.
                dependencyPropertyDescriptor.RemoveValueChanged(collapseControl, AdvancedModePropertyDescriptor_ValueChanged);
                dependencyPropertyDescriptor.AddValueChanged(collapseControl, AdvancedModePropertyDescriptor_ValueChanged);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (dependencyPropertyDescriptor != null)
            {
                // Without this, the descriptor would keep calling the handler for a control no
                // longer in the tree; the next Loaded subscribes again.
                dependencyPropertyDescriptor.RemoveValueChanged(collapseControl, AdvancedModePropertyDescriptor_ValueChanged);
            }
        }

        private void AdvancedModePropertyDescriptor_ValueChanged(object sender, EventArgs e)
        {
            // Only mirrors while loaded. A value set on the collapse control while unloaded stays
            // unmirrored until it changes again after Loaded.
            ViewOptionsShowAdvancedMode = (bool) collapseControl.GetValue(AdvancedContainer.ShowAdvancedModeProperty);
        }
        #endregion
    }
}
