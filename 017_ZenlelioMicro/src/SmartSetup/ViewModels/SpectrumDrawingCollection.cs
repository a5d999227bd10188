/*
 * Wraps one spectrum curve as a WPF dependency object, holding its brush, pen, point list and
 * visibility, and groups such drawings in a named observable collection. Each dependency property
 * has a change callback. Every callback first bumps ModificationId through SetModified and then
 * raises INotifyPropertyChanged for its own property. A listener can therefore watch a single
 * integer to learn that any part of a drawing changed. The collection adds only a Name, which is
 * announced through ObservableCollection's protected notification hook.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class SpectrumDrawing : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// The default is null, so assigning a null brush to a new drawing does not run
        /// OnBrushChanged and does not count as a modification.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush",
            typeof(Brush), typeof(SpectrumDrawing),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnBrushChanged)));

        public static readonly DependencyProperty PenProperty =
            DependencyProperty.Register("Pen",
            typeof(Pen), typeof(SpectrumDrawing),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnPenChanged)));

        /// <summary>
        /// Both constructors end up storing sampled points here; the BandSpectrum overload converts
        /// its input before it is assigned.
        /// </summary>
        public static readonly DependencyProperty SpectrumProperty =
            DependencyProperty.Register("Spectrum",
            typeof(IList<Point>), typeof(SpectrumDrawing),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnSpectrumChanged)));

        /// <summary>
        /// Unlike the other properties, this one uses plain PropertyMetadata and defaults to
        /// Visible. Its callback still counts as a modification.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility",
                typeof(Visibility),
                typeof(SpectrumDrawing),
                new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));

        /// <summary>
        /// This counter only grows, once per change through SetModified. Listeners compare it with
        /// the value they last saw.
        /// </summary>
        private int modificationId = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each non-null assignment runs its change callback. A drawing built with a non-null
        /// brush, pen and spectrum therefore starts with ModificationId 3. PropertyChanged has no
        /// subscribers yet, so those notifications go nowhere.
        /// </summary>
        public SpectrumDrawing(Brush brush, Pen pen, IList<Point> spectrum)
        {
            this.Brush = brush;
            this.Pen = pen;
            this.Spectrum = spectrum;
        }

        /// <summary>
        /// Converts the band spectrum into sampled points before storing it, so Spectrum holds a
        /// point list whichever constructor is used.
        /// </summary>
        public SpectrumDrawing(Brush brush, Pen pen, BandSpectrum spectrum)
        {
            this.Brush = brush;
            this.Pen = pen;
            this.Spectrum = SpectrumFactory.CreateSampledSpectrum(spectrum);
        }

        public int ModificationId
        {
            get { return this.modificationId; }
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public Pen Pen
        {
            get { return (Pen)GetValue(PenProperty); }
            set { SetValue(PenProperty, value); }
        }

        public IList<Point> Spectrum
        {
            get { return (IList<Point>)GetValue(SpectrumProperty); }
            set { SetValue(SpectrumProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)this.GetValue(VisibilityProperty); }
            set
            {
                this.SetValue(VisibilityProperty, value);
            }
        }

        /// <summary>
        /// Public so that callers can signal a change the dependency property system cannot see,
        /// such as an in-place edit of the Spectrum list.
        /// </summary>
        public void SetModified()
        {
            modificationId++;
            OnPropertyChanged("ModificationId");
        }

        /// <summary>
        /// Returns quietly when the property is set on some other DependencyObject. ModificationId
        /// is bumped before the Brush notification, so a handler of either event already sees the
        /// new count.
        /// </summary>
        protected static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SpectrumDrawing spectrumDrawing = o as SpectrumDrawing;
            if (spectrumDrawing == null) { return; }

            spectrumDrawing.SetModified();
            spectrumDrawing.OnPropertyChanged("Brush");
        }

        protected static void OnPenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SpectrumDrawing spectrumDrawing = o as SpectrumDrawing;
            if (spectrumDrawing == null) { return; }

            spectrumDrawing.SetModified();
            spectrumDrawing.OnPropertyChanged("Pen");
        }

        protected static void OnSpectrumChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SpectrumDrawing spectrumDrawing = o as SpectrumDrawing;
            if (spectrumDrawing == null) { return; }

            spectrumDrawing.SetModified();
            spectrumDrawing.OnPropertyChanged("Spectrum");
        }

        /// <summary>
        /// Showing or hiding a curve bumps ModificationId in the same way as changing its data or
        /// styling.
        /// </summary>
        protected static void OnVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SpectrumDrawing spectrumDrawing = o as SpectrumDrawing;
            if (spectrumDrawing == null) { return; }

            spectrumDrawing.SetModified();
            spectrumDrawing.OnPropertyChanged("Visibility");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Adds only a Name to the observable collection. Item add and remove notifications come from
    /// the base class.
    /// </summary>
    public class SpectrumDrawingCollection : ObservableCollection<SpectrumDrawing>
    {
        #region Fields

        private string name = string.Empty;

        #endregion Fields

        #region Constructors

        public SpectrumDrawingCollection()
            : base()
        {
        }

        #endregion Constructors

        #region Properties

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                 // ObservableCollection's protected OnPropertyChanged raises PropertyChanged, so
                 // bindings on the collection's Name update.
                 OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
        #endregion Properties
    }
}
