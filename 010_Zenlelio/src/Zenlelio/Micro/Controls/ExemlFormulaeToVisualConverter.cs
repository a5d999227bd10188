/*
 * Renders formulas, or enumerations of formulas, as WPF visuals. For each formula it uses the
 * first renderer in Renderers whose MIME check accepts the content type, and falls back to a text
 * renderer otherwise. A visual is cached per formula only if that formula is in FormulaCollection.
 * A cached entry is dropped when its formula raises a change event, or when the collection is
 * replaced, reset, or loses items. Listeners are weak, so neither the collection nor the formulas
 * keep the converter alive. Every rendering is a DockPanel with a caption taken from
 * ExemlFormulaMimeTypeManager, above a bordered body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;
using Formula = Purl.Net.Exeml.Formula;
using IFreezable = Purl.Net.Exeml.IFreezable;
using ChangedEventManager = Purl.Net.Exeml.ChangedEventManager;

namespace Zenlelio.Micro.Controls {
    [ValueConversion(typeof(IEnumerable<Formula>), typeof(IList<Visual>))]
     [ValueConversion(typeof(Formula), typeof(Visual))]
    public class ExemlFormulaeToVisualConverter : DependencyObject, IValueConverter {
        #region Private Fields

        /// <summary>
        /// Receives collection change events from the current FormulaCollection, if that collection
        /// implements INotifyCollectionChanged.
        /// </summary>
        private readonly WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs> formulaeListener;
        /// <summary>
        /// Registered on each cached formula. When that formula changes, its stale visual is
        /// evicted.
        /// </summary>
        private readonly WeakEventListener<EventArgs> formulaListener;
        private readonly List<IExemlFormulaRenderer> renderers = new List<IExemlFormulaRenderer>();
        /// <summary>
        /// Holds only formulas that were in FormulaCollection when they were rendered. Keys are
        /// matched by the formula's equality.
        /// </summary>
        private readonly Dictionary<Formula, Visual> visualCache = new Dictionary<Formula, Visual>();
        /// <summary>
        /// Accepts every content type, so GetRenderer never returns null.
        /// </summary>
        private readonly IExemlFormulaRenderer fallbackRenderer = new FallbackFormulaRenderer();

        #endregion

        #region Construction

        public ExemlFormulaeToVisualConverter() {
            // avoid strong references, if this becomes the Property value of another instance
            formulaeListener = new WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs>((sender, e) => OnFormulaCollectionChanged(e));
            // The sender is cast to Formula, because this listener is only attached to formulas,
            // in Render.
            formulaListener = new WeakEventListener<EventArgs>((sender, e) => RemoveVisualFromCache((Formula)sender));
            // Only the bitmap renderer is registered by default. Renderers added later through
            // Renderers are checked after it.
            renderers.Add(new BitmapFormulaRenderer());
        }
        #endregion

        #region FormulaCollection DependencyProperty

        /// <summary>
        /// FormulaCollection Dependency Property
        /// </summary>
        public static readonly DependencyProperty FormulaCollectionProperty =
            DependencyProperty.Register("FormulaCollection", typeof(IList<Formula>), typeof(ExemlFormulaeToVisualConverter),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged));


        public IList<Formula> FormulaCollection {
            get { return (IList<Formula>)GetValue(FormulaCollectionProperty); }
            set { SetValue(FormulaCollectionProperty, value); }
        }
        #endregion

        #region Renderer Logic

        /// <summary>
        /// This is the live, mutable list. Order decides priority, because GetRenderer takes the
        /// first match.
        /// </summary>
        public IList<IExemlFormulaRenderer> Renderers {
            get { return renderers; }
        }


        /// <summary>
        /// Tries the formulas in order and skips those whose type the renderer rejects. It returns
        /// the first non-null rendering, or null when none renders or the sequence is empty. Unlike
        /// Render, it does not use the cache.
        /// </summary>
        public static Visual RenderFormulae(IExemlFormulaRenderer renderer, IEnumerable<Formula> formulae) {
            Visual result = null;
            foreach ( Formula formula in formulae ) {
                if ( !renderer.IsMimeTypeSupported(formula.ContentType) ) {
                    continue;
                }
                result = renderer.Render(formula);
                if ( result != null ) {
                    break;
                }
            }
            return result;
        }
        #endregion

        #region Non static public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            object result = null;
            // An enumeration yields a List<Visual> with one entry per formula, in the same order.
            // A single formula yields one Visual. Anything else, including null, yields null.
            if ( value is IEnumerable<Formula> formulaEnumeration ) {
                var renderings = new List<Visual>();
                foreach ( Formula formula in formulaEnumeration ) {
                    renderings.Add(Render(formula));
                }
                result = renderings;
            }
            else if ( value is Formula singleFormula ) {
                result = Render(singleFormula);
            }
            return result;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }

        public Visual Render(Formula formula) {
            // On a miss the formula is always rendered, whether or not it will be cached.
            if ( !visualCache.TryGetValue(formula, out var cachedRendering) ) {
                cachedRendering = GetRenderer(formula.ContentType).Render(formula);
                // Formulas outside the current collection are not cached and are rendered again on
                // every call. The change listener is added before the entry is stored, so a later
                // change removes both.
                if ( FormulaCollection != null &&
                    FormulaCollection.Contains(formula) ) {
                    // store into cache
                    ChangedEventManager.AddListener(formula, formulaListener);
                    visualCache.Add(formula, cachedRendering);
                }
            }
            return cachedRendering;
        }
        #endregion

        #region private Methods

        /// <summary>
        /// Linear search that returns the first registered renderer supporting the type. If none
        /// matches, the fallback is used.
        /// </summary>
        public IExemlFormulaRenderer GetRenderer(string mimeType) {
            IExemlFormulaRenderer specificRenderer = null;
            foreach ( IExemlFormulaRenderer current in renderers ) {
                if ( !current.IsMimeTypeSupported(mimeType) ) {
                    continue;
                }
                specificRenderer = current;
                break;
            }

            return specificRenderer ?? fallbackRenderer;
        }


        /// <summary>
        /// The Viewbox scales its child uniformly, up or down, to fit the available space while
        /// keeping its aspect ratio.
        /// </summary>
        private static Viewbox ViewBoxWrap(UIElement element) {
            return new Viewbox {
                Child = element,
                Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.Both,
            };
        }


        /// <summary>
        /// Moves the weak listener from the old collection to the new one. It then raises a
        /// synthetic Reset, so cached formulas missing from the new collection are evicted at once.
        /// </summary>
        static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var source = (ExemlFormulaeToVisualConverter)d;
            if ( e.OldValue is System.Collections.Specialized.INotifyCollectionChanged oldCollection ) {
                System.Collections.Specialized.CollectionChangedEventManager.RemoveListener(oldCollection, source.formulaeListener);
            }

            if ( e.NewValue is System.Collections.Specialized.INotifyCollectionChanged newCollection ) {
                System.Collections.Specialized.CollectionChangedEventManager.AddListener(newCollection, source.formulaeListener);
            }

            source.OnFormulaCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }


        private void OnFormulaCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            switch ( e.Action ) {
                // Adding or moving items cannot make a cached entry belong to a formula that left
                // the collection, so there is nothing to evict.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                return;
            }

            IEnumerable<Formula> keysToRemove;
            IList<Formula> formulae = FormulaCollection;
            // A null or empty collection means no cached formula is still a member, so every entry
            // is removed.
            if ( formulae == null || formulae.Count == 0 ) {
                // remove all collected items
                keysToRemove = visualCache.Keys;
            }
            else {
                // remove all cached items not anymore contained in current formula collection
                keysToRemove = visualCache.Keys.Except(formulae);
            }

            // ToArray takes a snapshot first. RemoveVisualFromCache changes the dictionary, and
            // enumerating its live Keys while it changes would throw.
            foreach ( Formula keyToRemove in keysToRemove.ToArray() ) {
                RemoveVisualFromCache(keyToRemove);
            }
        }


        private void RemoveVisualFromCache(Formula formula) {
            visualCache.Remove(formula);
            // Detaching stops the formula from notifying this converter after its entry is gone.
            ChangedEventManager.RemoveListener(formula, formulaListener);
        }


        #endregion

        #region Nested Types

        #region abstract FormulaRendererBase

        /// <summary>
        /// Common layout for all renderers. Render builds the caption and border, and subclasses
        /// supply only the body through RenderCore.
        /// </summary>
        private abstract class FormulaRendererBase : IExemlFormulaRenderer {
            #region IExemlFormulaRenderer Member

            public abstract bool IsMimeTypeSupported(string mimetype);

            public Visual Render(Formula formula) {
                var mainPanel = new System.Windows.Controls.DockPanel();
                mainPanel.LastChildFill = true;
                var contentTypeRepresentation = new TextBlock();
                // TryFindResource returns null when the application has no such style, so the
                // caption keeps the default style.
                contentTypeRepresentation.Style = (Style)System.Windows.Application.Current.TryFindResource("TextBlockStyle");
                string contentType = formula.ContentType;
                MimeType mimetype = ExemlFormulaMimeTypeManager.Instance[contentType];
                // Shows the catalogue's display name if there is one, otherwise the raw type. For
                // example, "image/png" becomes "PNG Image", while an uncatalogued type shows as
                // its own string.
                contentTypeRepresentation.Text = mimetype != null && mimetype.DisplayName != null ? mimetype.DisplayName : contentType;
                contentTypeRepresentation.Padding = new Thickness(3);

                mainPanel.Children.Add(contentTypeRepresentation);
                // The caption is docked to the top. LastChildFill lets the border added next take
                // the remaining space.
                System.Windows.Controls.DockPanel.SetDock(contentTypeRepresentation, System.Windows.Controls.Dock.Top);

                var border = new System.Windows.Controls.Border();
                // The border is drawn on the top and sides only, with no bottom edge.
                border.BorderThickness = new Thickness(0.5, 1, 0.5, 0);
                border.BorderBrush = new SolidColorBrush(Colors.Black);
                border.Background = new SolidColorBrush(Colors.White);
                border.CornerRadius = new CornerRadius(5, 5, 2, 2);
                border.Padding = new Thickness(3);
                border.Child = RenderCore(formula);
                mainPanel.Children.Add(border);
                return mainPanel;
            }
            #endregion

            #region Methods

            protected abstract FrameworkElement RenderCore(Formula formula);

            #endregion
        }
        #endregion

        #region BitmapFormulaRenderer

        private sealed class BitmapFormulaRenderer : FormulaRendererBase {
            /// <summary>
            /// Checked by exact, case-sensitive string match against this list.
            /// </summary>
            private static readonly IList<string> supportedTypes = new string[] { "image/jpeg", "image/png", "image/gif", "image/tiff", "image/x-ms-bmp", "image/bmp", "image/vnd.microsoft.icon", "image/vnd.ms-photo" };


            public override bool IsMimeTypeSupported(string mimetype) {
                return supportedTypes.Contains(mimetype);
            }


            protected override FrameworkElement RenderCore(Formula formula) {
                var image = new System.Windows.Controls.Image();
                try {
                    // Any failure, from decoding the content to building the bitmap, is caught.
                    // The image is then null, so the Viewbox gets no child and the body is empty.
                    var stream = new System.IO.MemoryStream(formula.Decode());
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    image.Source = bitmap;
                }
                catch ( System.Exception ) {
                    image = null;
                }
                return ViewBoxWrap(image);
            }
        }
        #endregion

        #region FallbackFormulaRenderer

        private sealed class FallbackFormulaRenderer : FormulaRendererBase {
            #region IExemlFormulaRenderer Member

            /// <summary>
            /// Accepts every type, which makes it the last resort in GetRenderer.
            /// </summary>
            public override bool IsMimeTypeSupported(string mimetype) {
                return true;
            }
            #endregion

            protected override FrameworkElement RenderCore(Formula formula) {
                var text = new TextBlock();
                // Binary content takes precedence over text, and the XML string is used only when
                // neither is set.
                if ( formula.Base64BinaryContent != null ) {
                    // leaf binary content
                    text.Text = "Binary data";
                }
                else if ( formula.TextContent != null ) {
                    // leaf text content
                    text.Text = formula.TextContent;
                }
                else {
                    // container node
                    text.Text = formula.XmlContentAsString;
                }
                int textLength = text.Text.Length;
                // Length decides the layout. Text under 40 characters is scaled in a Viewbox, text
                // from 40 to 200 wraps, and text over 200 keeps its own lines. For example, 30
                // characters are scaled, 120 wrap, and 500 do not wrap.
                text.TextWrapping = textLength > 200 ? TextWrapping.NoWrap : TextWrapping.Wrap;

                text.Foreground = new SolidColorBrush(Colors.Black);
                // provide longer text without viewbox
                return textLength >= 40 ? text : ViewBoxWrap(text);
            }
        }
        #endregion
        #endregion
    }
}
