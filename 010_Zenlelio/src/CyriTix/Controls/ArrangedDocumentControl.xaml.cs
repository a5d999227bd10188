/*
 * Shows one arranged image document in an Image2dViewControl, with a position bar for time, focus,
 * cursor coordinates and channel values, and two crosshair lines on the image. Setting
 * ArrangedDocument creates the document's viewer if it has none, then adopts that
 * Image2dViewModel. It records the first time point and focus position as zero references and
 * fills the time and z labels. Property changes of the document and the view model come through
 * one listener into OnObservedObjectPropertyChanged, which passes them on by sender. When position
 * data is enabled, each mouse move copies the view model's pixel info into the document. A
 * "PixelPositionInfo" notification from the document then drives ShowPixelPositionData. Listening
 * is switched off while the control is hidden and switched on again when it becomes visible.
 */
using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;

namespace CyriTix.Controls
{
    //-------------------------------	ArrangedDocumentControl	-----------------------
    /// <summary>
    /// Interaction logic for ArrangedDocumentControl.xaml
    /// </summary>
    public partial class ArrangedDocumentControl : ExtendedUserControl, IPropertyChangedHandler
    {
        #region	Members
        /// <summary>
        /// Layer for horizontal and vertical lines for interactive pixel position data information.
        /// </summary>
        private const string PixelPositionLayerUsage = "PixelPositionLayer";

        /// <summary>
        /// Layer for horizontal and vertical lines for interactive pixel position data information.
        /// </summary>
        GraphicLayer pixelPositionLayer;

        /// <summary>
        /// The horizontal line for interactive pixel position data information.
        /// </summary>
        LineGraphics horizontalLine = new LineGraphics();
        /// <summary>
        /// The vertical line for interactive pixel position data information.
        /// </summary>
        LineGraphics verticalLine = new LineGraphics();

        /// <summary>
        /// The arranged document which is represented by the control.
        /// </summary>
        private ArrangedDocument arrangedDocument;
        /// <summary>
        /// The image view model.
        /// </summary>
        private Image2dViewModel image2dView;

        /// <summary>
        /// The time should be represented as the zero point of the processing.
        /// </summary>
        private DateTime startTime = DateTime.MinValue;

        /// <summary>
        /// The focus position should be represented as the zero point of the processing.
        /// </summary>
        private double startFocusPosition = Double.NaN;

        /// <summary>
        /// The object which is registered to all properties changed events of the arranged document and its viewer
        /// </summary>
        private WeakPropertyChangedEventListener listener;
        #endregion

        #region	Construction and Destruction
        /// <summary>
        /// Constructor.
        /// </summary>
        public ArrangedDocumentControl()
        {
            this.InitializeComponent();

            this.InitializePositionLines();

            // The lines are styled before any document arrives. The binding then makes the
            // DataContext's IsPositionDataDisplayed decide whether mouse moves are tracked.
            this.SetBindings();
        }
        #endregion

        #region	Properties
        /// <summary>
        /// The ArrangedDocument dependency property.
        /// </summary>
        public static readonly DependencyProperty ArrangedDocumentProperty =
            DependencyProperty.Register("ArrangedDocument",
                                        typeof(object), typeof(ArrangedDocumentControl),
                                        new UIPropertyMetadata(null, ArrangedDocument_Changed));

        /// <summary>
        /// Gets or sets the ArrangedDocument dependency property.
        /// </summary>
        public object ArrangedDocument
        {
            // Typed as object so any value can be set; anything that is not an ArrangedDocument is
            // treated as null in ArrangedDocument_Changed.
            get { return this.GetValue(ArrangedDocumentControl.ArrangedDocumentProperty); }
            set { this.SetValue(ArrangedDocumentControl.ArrangedDocumentProperty, value); }
        }

        /// <summary>
        /// The IsPositionDataDisplayed dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPositionDataDisplayedProperty =
            DependencyProperty.Register("IsPositionDataDisplayed",
                                        typeof(bool), typeof(ArrangedDocumentControl),
                                        new UIPropertyMetadata(false, IsPositionDataDisplayed_Changed));

        /// <summary>
        /// Gets or sets the IsPositionDataDisplayed dependency property.
        /// </summary>
        public bool IsPositionDataDisplayed
        {
            get { return (bool)this.GetValue(ArrangedDocumentControl.IsPositionDataDisplayedProperty); }
            set { this.SetValue(ArrangedDocumentControl.IsPositionDataDisplayedProperty, value); }
        }
        #endregion

        #region	IPropertyChangedHandler Members
        /// <summary>
        /// Notifies the IPropertyChangedHandler instance that a property of the observed object changed.
        /// </summary>
        void IPropertyChangedHandler.OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications come from the single shared listener, so the sender tells which object
            // changed. A sender that is neither the current document nor the current view model is
            // ignored.
            if (sender == null)
            {
                return;
            }

            if (sender == this.arrangedDocument)
            {
                this.OnArrangedDocumentPropertyChanged(e.PropertyName);
            }
            else if (sender == this.image2dView)
            {
                this.OnImage2dViewPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Helper method to make the time the document which contains a sequence with the difference between two dateitme arguments.
        /// </summary>
        private static string GetFormattedTime(DateTime dateTime0, DateTime dateTime1)
        {
            // The difference is dateTime1 minus dateTime0, so a time before the start gives a
            // negative span.
            TimeSpan timeSpan = dateTime1 - dateTime0;
            string timeFormatString = ImageAccessor.AdjustTimeSpanFormat(timeSpan, "{0}");
            // The format returned by AdjustTimeSpanFormat is wrapped as a composite item, "{0:" +
            // format + "}", and applied to the span with the current culture.
            string formatString = "{0:" + timeFormatString + "}";
            return String.Format(CultureInfo.CurrentCulture, formatString, timeSpan);
        }
        /// <summary>
        /// Helper method to make the position on z represented from the position difference between two doubles.
        /// </summary>
        private static string GetFormattedZPosition(double positionInMicrometers0, double positionInMicrometers1)
        {
            // The value is the offset from the start focus position in micrometres.
            // DistanceUnitItem then picks a suggested unit for that size.
            double difference = positionInMicrometers1 - positionInMicrometers0;
            DistanceUnitItem unitItem = DistanceUnitItem.FromMicrometers(difference);
            // A zero difference is always shown in µm rather than in the suggested unit.
            string format = (DoubleUtility.IsZero(difference)) ? "µm" : unitItem.SuggestedUnitFormat;
            // At most two decimals and no trailing zeros: 1.5 is shown as "1.5" and 2.0 as "2".
            string numericFormatString = "0.##";
            FormattedValue formattedValue = unitItem.GetFormattedValue(format, numericFormatString, CultureInfo.CurrentCulture);
            return formattedValue.Text;
        }
        #endregion

        /// <summary>
        /// Called when [arranged document changed].
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ArrangedDocument_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ArrangedDocumentControl control = d as ArrangedDocumentControl;
            // Runs for every change of the dependency property, including the change to null made
            // by the close button, which releases the old document and view.
            control.InternalSetArrangedDocument(control.ArrangedDocument as ArrangedDocument);
        }

        /// <summary>
        /// Called when IsPositionDataDisplayProperty changed.
        /// </summary>
        private static void IsPositionDataDisplayed_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ArrangedDocumentControl control = d as ArrangedDocumentControl;
            // Removing first means the handler is attached at most once. Removing a handler that
            // is not attached does nothing, so this is harmless on the first call.
            control.viewControl.MouseMove -= control.OnMouseMove;
            if (control.IsPositionDataDisplayed)
            {
                control.viewControl.MouseMove += control.OnMouseMove;
            }
        }

        /// <summary>
        /// Handles the arranged document property changed event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnArrangedDocumentPropertyChanged(string propertyName)
        {
            // A new pixel position only redraws labels and lines while the document says position
            // data is displayed.
            if (propertyName.Equals("PixelPositionInfo", StringComparison.Ordinal))
            {
                if (this.arrangedDocument.IsPixelPositionDataDisplayed)
                {
                    this.ShowPixelPositionData();
                }
            }

            else if (propertyName.Equals("Viewer", StringComparison.Ordinal))
            {
                // The document got a different viewer, so listening and the z and t references
                // move to the new view model.
                this.InternalSetImage2dView(this.arrangedDocument.Viewer as Image2dViewModel);
            }

            else if (propertyName.Equals("IsPixelPositionDataDisplayed", StringComparison.Ordinal))
            {
                this.OnIsPixelPositionDataDisplayedChanged();
            }
        }

        /// <summary>
        /// Handles the image2ddata property changed event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnImage2dViewPropertyChanged(string propertyName)
        {
            // A new current image means a different time point or focus plane, so the z and t
            // labels are recomputed.
            if (propertyName.Equals("CurrentImageAccessor", StringComparison.Ordinal))
            {
                this.UpdatePositionLabelsZAndT(this.image2dView);
            }
        }

        /// <summary>
        /// Handles the IsPixelPositionDataDisplayed property changed event of the arranged document.
        /// </summary>
        private void OnIsPixelPositionDataDisplayedChanged()
        {
            if (this.arrangedDocument == null)
            {
                return;
            }

            // The view model is read from the document each time rather than from the image2dView
            // field.
            Image2dViewModel image2dView = this.arrangedDocument.Viewer as Image2dViewModel;
            if (image2dView == null)
            {
                return;
            }

            GraphicLayerCollection graphicLayerCollection = image2dView.Overlay.Layers;

            // The layer is created and set up only once per view model; later calls reuse the cached
            // layer and only add or remove the lines.
            if (this.pixelPositionLayer == null)
            {
                image2dView.Overlay.IsDocumentModificationEnabled = false;

                // ensure usage and index
                this.pixelPositionLayer = graphicLayerCollection.EnsureLayer(PixelPositionLayerUsage, 0);

                // set name and flags
                this.pixelPositionLayer.Name = PixelPositionLayerUsage;
                // System and ExcludeFromSpecialArrangements are set together with IsVisible on the
                // crosshair layer.
                this.pixelPositionLayer.LayerFlags = (GraphicLayerFlags.Visible | GraphicLayerFlags.ExcludeFromSpecialArrangements | GraphicLayerFlags.System);

                // also set inactive opacity
                this.pixelPositionLayer.InactiveOpacity = 1.0;
            }

            GraphicLayer layer = this.pixelPositionLayer;
            // Showing adds both lines to the layer. Hiding removes each line only if the layer
            // holds it, so a hide without a previous show does nothing.
            if (arrangedDocument.IsPixelPositionDataDisplayed)
            {
                layer.Elements.Add(this.verticalLine);
                layer.Elements.Add(this.horizontalLine);
            }

            else
            {
                if (layer.Elements.Contains(this.verticalLine))
                {
                    layer.Elements.Remove(this.verticalLine);
                }
                if (layer.Elements.Contains(this.horizontalLine))
                {
                    layer.Elements.Remove(this.horizontalLine);
                }
            }
        }

        /// <summary>
        /// Updates the position labels for z and t, only displays whatever the document contains.
        /// </summary>
        /// <param name="view">The view.</param>
        private void UpdatePositionLabelsZAndT(Image2dViewModel view)
        {
            // Both panels are collapsed first, so a null view, a null accessor or a document with
            // neither dimension leaves both hidden.
            this.timePositionPanel.Visibility = Visibility.Collapsed;
            this.zStackPositionPanel.Visibility = Visibility.Collapsed;

            if (view == null)
            {
                return;
            }

            ImageAccessor accessor = view.CurrentImageAccessor;
            if (accessor == null)
            {
                return;
            }

            SubsetBounds bounds = view.ImageDocumentBounds;
            if (bounds.IsTimeLapse)
            {
                this.timePositionPanel.Visibility = Visibility.Visible;
                DateTime time = accessor.AcquisitionTime;
                // DateTime.MinValue marks an unknown time. If the start or the current time is
                // unknown, the panel is shown but keeps its previous text.
                if (this.startTime != DateTime.MinValue &&
                    time != System.DateTime.MinValue)
                {
                    timePositionLabel.Text = GetFormattedTime(this.startTime, time);
                }
            }

            if (bounds.IsZStack)
            {
                this.zStackPositionPanel.Visibility = Visibility.Visible;
                double focusPosition = accessor.FocusPosition;
                // NaN marks an unknown focus position; as with time, the label keeps its old text
                // unless both values are known.
                if (!Double.IsNaN(this.startFocusPosition) &&
                    !Double.IsNaN(focusPosition))
                {
                    zPositionLabel.Text = GetFormattedZPosition(this.startFocusPosition, focusPosition);
                }
            }
        }

        /// <summary>
        /// Gets the start values for the zero position of z and t.
        /// </summary>
        /// <param name="view">The view.</param>
        private void GetStartValuesForZAndTPosition(Image2dViewModel view)
        {
            // Without a view or data the old references stay as they were, so labels keep using
            // the previous start values.
            if (view == null ||
                view.Data == null)
            {
                return;
            }

            ImageDocument document = view.Data as ImageDocument;
            // The current accessor bounds come from Clone(), then StartT and StartZ are set to 0.
            // The accessor made from them reads the first time point and first focus plane at the
            // current position in the other dimensions.
            SubsetBounds bounds = view.ImageAccessorBounds.Clone();
            bounds.StartT = 0;
            bounds.StartZ = 0;

            // BoundsOrigin.Document makes the zero start values count from the document's origin,
            // not from the current subset.
            ImageAccessor accessor = document.CreateAccessor(bounds, BoundsOrigin.Document);
            this.startTime = accessor.AcquisitionTime;
            this.startFocusPosition = accessor.FocusPosition;
        }

        /// <summary>
        /// Initializes the position lines.
        /// </summary>
        private void InitializePositionLines()
        {
            // Both lines are white at half opacity; their coordinates are set only later, in
            // ShowPixelPositionData.
            this.horizontalLine.Stroke = Brushes.White;
            this.horizontalLine.Opacity = 0.5;
            this.verticalLine.Stroke = Brushes.White;
            this.verticalLine.Opacity = 0.5;
        }

        /// <summary>
        /// Sets the bindings.
        /// </summary>
        private void SetBindings()
        {
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            // The binding has no explicit source, so it resolves IsPositionDataDisplayed on the
            // DataContext, and the change callback runs whenever that value changes. OneWay means
            // the control never writes back.
            binding.Path = new PropertyPath("IsPositionDataDisplayed");
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.SetBinding(ArrangedDocumentControl.IsPositionDataDisplayedProperty, binding);
        }

        /// <summary>
        /// Handles the arranged document.
        /// </summary>
        private void InternalSetArrangedDocument(ArrangedDocument arrangedDocument)
        {
            // Stop listening to the old document before the field is replaced; afterwards the old
            // reference is lost.
            this.StopListening(this.arrangedDocument);

            this.arrangedDocument = arrangedDocument;
            if (this.arrangedDocument != null)
            {
                // A document without a viewer gets one here, so a shown document always has a
                // viewer when one can be created.
                if (this.arrangedDocument.Viewer == null)
                {
                    this.arrangedDocument.Viewer = ArrangedDocumentHelper.CreateViewerForArrangedDocument(this.arrangedDocument);
                }

                this.InternalSetImage2dView(this.arrangedDocument.Viewer as Image2dViewModel);
            }

            else
            {
                this.InternalSetImage2dView(null);
            }

            // Started last, after the viewer is assigned, so the viewer assignment above is not
            // handled a second time as a "Viewer" change. StartListening does nothing for null.
            this.StartListening(this.arrangedDocument);
        }

        /// <summary>
        /// Handles the image view.
        /// </summary>
        private void InternalSetImage2dView(Image2dViewModel view)
        {
            // Same order as for the document: stop on the old view, replace it, start on the new
            // one.
            this.StopListening(this.image2dView);

            this.image2dView = view;
            this.pixelPositionLayer = null;

            this.StartListening(this.image2dView);

            if (this.image2dView != null)
            {
                // Start values must be read before the labels are updated, because the labels show
                // differences from them.
                this.GetStartValuesForZAndTPosition(this.image2dView);
                this.UpdatePositionLabelsZAndT(this.image2dView);
            }
        }

        /// <summary>
        /// Event handling for close button clicks.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The document is removed from the split viewer's collection only when the DataContext
            // is a MultiImageSplitViewModel. Clearing ArrangedDocument happens in every case.
            MultiImageSplitViewModel splittedViewer = this.DataContext as MultiImageSplitViewModel;
            if (splittedViewer != null)
            {
                splittedViewer.ArrangedDocuments.Remove(this.arrangedDocument);
            }

            // Goes through ArrangedDocument_Changed, which stops listening to the document and its
            // view and clears both fields.
            this.ArrangedDocument = null;
        }

        /// <summary>
        /// Called when [mouse move].
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.arrangedDocument == null)
            {
                return;
            }

            Image2dViewModel viewModel = this.arrangedDocument.Viewer as Image2dViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Attached only while IsPositionDataDisplayed is true. The view model's pixel info gets
            // its Scaling from the view model and is then stored in the document.
            viewModel.PixelPositionInfo.Scaling = viewModel.Scaling;
            this.arrangedDocument.PixelPositionInfo = viewModel.PixelPositionInfo;
        }

        /// <summary>
        /// Called when mouse is entering
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (this.arrangedDocument != null && this.IsPositionDataDisplayed)
            {
                this.arrangedDocument.IsPixelPositionDataDisplayed = true;
            }
        }

        /// <summary>
        /// Called when mouse leaves control
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.arrangedDocument != null)
            {
                this.arrangedDocument.IsPixelPositionDataDisplayed = false;
            }
        }

        /// <summary>
        /// Called when arranged document control visibility property changed.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While hidden, no document or view notifications arrive, so labels and lines are not
            // updated until the control is visible again.
            if (this.IsVisible)
            {
                this.RegisterToPropertyChangedEvents();
            }

            else
            {
                this.UnregisterFromPropertyChangedEvents();
            }
        }

        /// <summary>
        /// Unregister the arranged document control from the properties changed events of the arranged document and its viewer.
        /// </summary>
        private void UnregisterFromPropertyChangedEvents()
        {
            // The fields are kept; only the listening stops, so RegisterToPropertyChangedEvents
            // can resume with the same objects.
            this.StopListening(this.arrangedDocument);
            this.StopListening(image2dView);
        }

        /// <summary>
        /// Register the arranged document control to the properties changed events of the arranged document and its viewer.
        /// </summary>
        private void RegisterToPropertyChangedEvents()
        {
            this.StartListening(this.arrangedDocument);
            this.StartListening(this.image2dView);
        }

        /// <summary>
        /// Shows the pixel position data.
        /// </summary>
        private void ShowPixelPositionData()
        {
            if (this.arrangedDocument == null)
            {
                return;
            }

            // With no pixel info nothing changes, and labels and lines keep their last values.
            PixelPositionInfo pixelPositionInfo = this.arrangedDocument.PixelPositionInfo;
            if (pixelPositionInfo != null)
            {
                double x = pixelPositionInfo.X;
                double y = pixelPositionInfo.Y;

                Scaling scaling = pixelPositionInfo.Scaling;
                // An axis whose unit is a DistanceUnitItem shows the scaled text; otherwise the
                // raw coordinate is shown in pixels.
                if (scaling != null && scaling["X"] is DistanceUnitItem)
                {
                    this.xPositionLabel.Text = pixelPositionInfo.ScaledX;
                }
                else
                {
                    // The cast truncates toward zero and the localized pixel word is appended: x =
                    // 12.7 is shown as "12 pixel".
                    this.xPositionLabel.Text = ((Int32)x).ToString() + " " + pixelString;
                }

                if (scaling != null && scaling["Y"] is DistanceUnitItem)
                {
                    this.yPositionLabel.Text = pixelPositionInfo.ScaledY;
                }
                else
                {
                    this.yPositionLabel.Text = ((Int32)y).ToString() + " " + pixelString;
                }

                if (pixelPositionInfo.Pixel != null)
                {
                    // Cleared before building, so channels from an earlier position do not remain.
                    // When Pixel is null the old text is kept.
                    this.pixelValueLabel.Text = string.Empty;
                    PixelInfoGroup pixelInfoGroup = pixelPositionInfo.Pixel as PixelInfoGroup;
                    if (pixelInfoGroup != null)
                    {
                        for (int i = 0; i < pixelInfoGroup.Count; i++)
                        {
                            PixelInfo info = pixelInfoGroup[i];

                            string shortName = info.ChannelSetting.ShortName;
                            string pixelValue = info.Pixel.ToString();

                            // Channels are listed in group order as short name and value,
                            // separated by "; " with none after the last, for example "C1: 120;
                            // C2: 87".
                            this.pixelValueLabel.Text += shortName + ": " + pixelValue;
                            if (i < pixelInfoGroup.Count - 1)
                            {
                                this.pixelValueLabel.Text += "; ";
                            }
                        }
                    }
                }

                Image2dViewModel image2dView = this.arrangedDocument.Viewer as Image2dViewModel;
                if (image2dView != null)
                {
                    SubsetBounds bounds = image2dView.ImageDocumentBounds;

                    double originX = 0.0;
                    double originY = 0.0;
                    double directionX = 1.0;
                    double directionY = 1.0;
                    // Without scaling the origin is 0 and the direction is +1. A direction of 0 is
                    // also treated as +1, so only a negative direction flips an axis.
                    if (scaling != null)
                    {
                        UnitItem unitItemX = scaling["X"];
                        originX = unitItemX.Origin;
                        if (unitItemX.Direction != 0)
                        {
                            directionX = unitItemX.Direction;
                        }

                        UnitItem unitItemY = scaling["Y"];
                        originY = unitItemY.Origin;
                        if (unitItemY.Direction != 0)
                        {
                            directionY = unitItemY.Direction;
                        }
                    }

                    // The coordinate is shifted by the unit origin and must lie in [StartX, StartX
                    // + SizeX). Example: x = 40, originX = 10, StartX = 30, SizeX = 100 gives 50,
                    // which is inside, so X1 = 20. With a negative direction X1 becomes 100 − 20 =
                    // 80. Outside the range, the line keeps its last position.
                    if (x + originX >= bounds.StartX && x + originX < bounds.StartX + bounds.SizeX)
                    {
                        this.verticalLine.X1 = x + originX - bounds.StartX;
                        if (directionX < 0)
                        {
                            this.verticalLine.X1 = bounds.SizeX - this.verticalLine.X1;
                        }

                        // A vertical line across the full image height at the computed column.
                        this.verticalLine.X2 = this.verticalLine.X1;
                        this.verticalLine.Y1 = 0.0;
                        this.verticalLine.Y2 = bounds.SizeY;
                    }

                    // Same rule for rows: the shifted y must lie in [StartY, StartY + SizeY). It
                    // is converted to a row relative to StartY, and mirrored within SizeY when
                    // directionY is negative.
                    if (y + originY >= bounds.StartY && y + originY < bounds.StartY + bounds.SizeY)
                    {
                        this.horizontalLine.Y1 = y + originY - bounds.StartY;
                        if (directionY < 0)
                        {
                            this.horizontalLine.Y1 = bounds.SizeY - this.horizontalLine.Y1;
                        }

                        // A horizontal line across the full image width at the computed row.
                        this.horizontalLine.Y2 = this.horizontalLine.Y1;
                        this.horizontalLine.X1 = 0.0;
                        this.horizontalLine.X2 = bounds.SizeX;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the listening to the source of the properties changed events.
        /// </summary>
        /// <param name="source">The source.</param>
        private void StartListening(INotifyPropertyChanged source)
        {
            if (source != null)
            {
                // One listener, created on first use with this control as handler, serves both the
                // document and the view model.
                if (this.listener == null)
                {
                    this.listener = new WeakPropertyChangedEventListener(this);
                }

                this.listener.StartListening(source);
            }
        }

        /// <summary>
        /// Stops the listening to the source of the properties changed events.
        /// </summary>
        /// <param name="source">The source.</param>
        private void StopListening(INotifyPropertyChanged source)
        {
            // Does nothing when the source is null or no listener was ever created.
            if (source != null && this.listener != null)
            {
                this.listener.StopListening(source);
            }
        }

        /// <summary>
        /// Localizable Strings
        /// </summary>
        private static string unitDays = Localizer.Instance.GetString("ArrangedDocumentControl_UnitDays", "days");
        private static string unitHours = Localizer.Instance.GetString("ArrangedDocumentControl_UnitHours", "h");
        private static string unitMinutes = Localizer.Instance.GetString("ArrangedDocumentControl_UnitMinutes", "min");
        /// <summary>
        /// The localized word appended after truncated pixel coordinates in ShowPixelPositionData,
        /// with "pixel" as the fallback text.
        /// </summary>
        private static string pixelString = Localizer.Instance.GetString("ArrangedDocumentControl_Pixel", "pixel");
    }
}
