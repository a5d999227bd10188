/*
 * Lets the user pick a pixel from a 2D image view and shows the result. A button click captures
 * the mouse and shows a pipette cursor. The next mouse press outside this control releases
 * capture, finds the Image2dViewControl under the pointer and switches its view model to PickPixel
 * mode, remembering the previous mode. When that view model reports PickedPixelInfo, a clone goes
 * into PixelPositionInfo and Deactivate restores the old mode; if nothing arrives, the deactivator
 * timer does the same after 200 ms. Every way out of a pick ends in Deactivate, which undoes
 * capture, cursor, handler, mode and timer together.
 */
namespace CyriTix.Controls
{
    using System;
    using Zenlelio.Micro;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix.View;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Resources;

    using Cursors = Zenlelio.Micro.Resources.Cursors;

    /// <summary>
    /// Control for displaying the pixel position.
    /// </summary>
    public partial class PixelPositionPickerControl
    {
        #region Miscellaneous

        /// <summary>
        /// How long to wait until picker exits because no pixel number is available
        /// </summary>
        private const int DeactivatorTimeoutMilliseconds = 200;

        /// <summary>
        /// Exits PickPixel-Mode
        /// </summary>
        private readonly DispatcherTimer deactivator;

        /// <summary>
        /// Keep old mode
        /// </summary>
        private ViewOperationModes oldMode;

        /// <summary>
        /// Current pickPixelViewModel
        /// </summary>
        private Image2dViewModel pickPixelViewModel;

        #endregion Miscellaneous

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "PixelPositionPickerControl" /> class.
        /// </summary>
        public PixelPositionPickerControl()
        {
            InitializeComponent();
            // Losing capture for any reason, including the explicit release in OnPreviewMouseDown,
            // ends the armed state through Deactivate.
            LostMouseCapture += DeactivatePicker;

            // This DispatcherTimer overload starts the timer at once, so its first tick, 200 ms
            // after construction, runs Deactivate, which stops it. After that it only runs between
            // the Start in PickPixelPositionFrom and the next Deactivate, which limits how long a
            // view stays in PickPixel mode without a pick.
            this.deactivator =
                new DispatcherTimer(
                    TimeSpan.FromMilliseconds(DeactivatorTimeoutMilliseconds),
                    DispatcherPriority.Background,
                    DeactivatePicker,
                    Dispatcher.CurrentDispatcher);
        }

        #endregion Constructors and Destructors

        #region Public Properties

        #region PixelPositionInfo

        /// <summary>
        /// Provides the pixel position info model
        /// </summary>
        public static readonly DependencyProperty PixelPositionInfoProperty =
            DependencyProperty.Register("PixelPositionInfo", typeof(PixelPositionInfo), typeof(PixelPositionPickerControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Provides the pixel position info model
        /// </summary>
        public PixelPositionInfo PixelPositionInfo
        {
            // Set by OnPickPixelViewModelPropertyChanged to a Clone() of the view model's
            // PickedPixelInfo, and null until a pick delivers a value.
            get { return (PixelPositionInfo)GetValue(PixelPositionInfoProperty); }
            set { SetValue(PixelPositionInfoProperty, value); }
        }

        #endregion PixelPositionInfo

        #region PropertyName

        /// <summary>
        /// Provides a Property-Name which is shown above the control.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register("PropertyName", typeof(string), typeof(PixelPositionPickerControl), new PropertyMetadata(null));

        /// <summary>
        /// Provides a Property-Name which is shown above the control.
        /// </summary>
        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        #endregion PropertyName

        /// <summary>
        /// Visibility of Coordinates of the control
        /// </summary>
        public static DependencyProperty CoordinateVisibilityProperty =
            DependencyProperty.Register("CoordinateVisibility", typeof(Visibility), typeof(PixelPositionPickerControl), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Visibility of Values of the control
        /// </summary>
        public static DependencyProperty ValueVisibilityProperty =
            DependencyProperty.Register("ValueVisibility", typeof(Visibility), typeof(PixelPositionPickerControl), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets Visibility of coordinates of the control
        /// </summary>
        public Visibility CoordinateVisibility
        {
            get { return (Visibility)GetValue(CoordinateVisibilityProperty); }
            set { SetValue(CoordinateVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets Visibility of values of the control
        /// </summary>
        public Visibility ValueVisibility
        {
            get { return (Visibility)GetValue(ValueVisibilityProperty); }
            set { SetValue(ValueVisibilityProperty, value); }
        }

        #endregion Public Properties

        #region Private Methods and Operators

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <param name="image2DViewControl">The image2 d view control.</param>
        /// <returns>Image2dViewModel.</returns>
        private static Image2dViewModel GetViewModel(Image2dViewControl image2DViewControl)
        {
            // Returns null when the view's DataContext is not a ViewInfo, which
            // PickPixelPositionFrom treats as no usable view.
            var viewInfo = image2DViewControl.DataContext as ViewInfo;
            return viewInfo == null ? null : (Image2dViewModel)viewInfo.Viewer;
        }

        /// <summary>
        /// Captures the mouse.
        /// </summary>
        private void Activate()
        {
            // The handler and pipette cursor are only installed when CaptureMouse succeeds, so a
            // refused capture leaves the control unarmed and the button can be clicked again. The
            // outside-press handler fires only while this control holds capture.
            if (CaptureMouse())
            {
                Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, OnPreviewMouseDown);
                Mouse.OverrideCursor = Cursors.Pipette;
            }
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ActivatePicker(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// Releases the mouse capture.
        /// </summary>
        private void Deactivate()
        {
            // The button press, capture loss, timer tick and picked result all end here. Each step
            // also works when its part was never set up, because WPF ignores a release without
            // capture and the removal of a handler that was never added.
            Mouse.OverrideCursor = null;
            ReleaseMouseCapture();
            Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(this, OnPreviewMouseDown);

            // The mode is restored only when a view model is stored, so a Deactivate before any
            // pick writes oldMode to no view.
            Image2dViewModel image2DContext = this.pickPixelViewModel;
            if (image2DContext != null)
            {
                image2DContext.OperationMode = this.oldMode;
                image2DContext.PropertyChanged -= OnPickPixelViewModelPropertyChanged;
                this.pickPixelViewModel = null;
            }

            // Stopping here means a later pick starts a fresh 200 ms window.
            this.deactivator.Stop();
        }

        /// <summary>
        /// Handles the LostMouseCapture event of the PixelPositionPickerControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void DeactivatePicker(object sender, EventArgs e)
        {
            Deactivate();
        }

        /// <summary>
        /// Stops Focusing the PickedPixelControl
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ReleaseMouseCapture raises LostMouseCapture, which already runs Deactivate through
            // the handler attached in the constructor.
            ReleaseMouseCapture();

            var hitElement = Mouse.DirectlyOver as DependencyObject;
            // Walks up from the hit element, so a press on any child of an Image2dViewControl
            // counts. A press elsewhere yields null, which leads to the warning in
            // PickPixelPositionFrom.
            var image2DViewControl = hitElement == null ? null : hitElement.FindAncestor<Image2dViewControl>();   
            // Must run before PickPixelPositionFrom: Deactivate clears pickPixelViewModel and
            // stops the timer, so calling it afterwards would cancel the session just begun.
            Deactivate();

            PickPixelPositionFrom(image2DViewControl);
        }

        /// <summary>
        /// Pick pixel position from an image 2d view
        /// </summary>
        /// <param name="image2DViewControl">The image2 d view control.</param>
        private void PickPixelPositionFrom([CanBeNull] Image2dViewControl image2DViewControl)
        {
            // success stays false when there is no view control or no view model behind it, and
            // both cases log the same localized warning.
            var success = false;
            if (image2DViewControl != null)
            {
                Image2dViewModel image2DContext = GetViewModel(image2DViewControl);
                if (image2DContext != null)
                {
                    // oldMode is a single field, so only one view is in a pick session at a time.
                    // The Deactivate in OnPreviewMouseDown restores any earlier view before this
                    // overwrites the field.
                    oldMode = image2DContext.OperationMode;
                    image2DContext.OperationMode = ViewOperationModes.PickPixelValues;
                    image2DContext.PropertyChanged += OnPickPixelViewModelPropertyChanged;
                    this.pickPixelViewModel = image2DContext;

                    // From here the view model has 200 ms to raise a PickedPixelInfo change;
                    // otherwise the timer tick restores oldMode and leaves PixelPositionInfo
                    // unchanged.
                    this.deactivator.Start();
                    success = true;
                }
            }

            if (!success)
            {
                string message = Localizer.Instance.GetString("PixelPositionControl_PleaseActivateThe2DView", "Please activate the 2D View.");
                UserInformation info = new UserInformation(UserInformationType.Warning, message);
                LocalEventLog.Instance.Add(info);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Image2dViewModel-Control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnPickPixelViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var image2DViewModel = (Image2dViewModel)sender;
            // Other property changes on the view model are ignored and keep the session open.
            if (e.PropertyName == "PickedPixelInfo")
            {
                var pickedPixelInfo = image2DViewModel.PickedPixelInfo;
                if (pickedPixelInfo != null)
                {
                    // A clone is stored rather than the view model's own instance. A null
                    // PickedPixelInfo leaves the previous value in place.
                    PixelPositionInfo = (PixelPositionInfo)pickedPixelInfo.Clone();
                }

                // Runs for null and non-null results alike, so the first PickedPixelInfo
                // notification always ends the session.
                Deactivate();
            }
        }

        #endregion Private Methods and Operators
    }
}
