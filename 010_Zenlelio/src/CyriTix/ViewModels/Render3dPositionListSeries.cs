/*
 * Keeps an ordered list of camera view states, each stored as the XML element of a serialized
 * settings object with its RenderMode attribute removed, so no stored position carries a render
 * mode of its own. Settings objects become XML on the way in (Insert, the indexer setter, Paste)
 * and are rebuilt from XML on the way out (the indexer getter, Apply). The clipboard commands
 * exchange these elements as one wrapped XML string, and the move commands shift a single
 * neighbour across the selected span. The animated-feature flags are filtered through the render
 * mode, the image bounds and the preview state before they are reported, and both the flags and
 * the positions round-trip through XML.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    /// <summary>Defines a series of repositionings of virtual 3D-camera positions.</summary>
    [XmlRoot(Namespace = "http://www.zenlelio.de/micro/imaging/view/3D/2011", ElementName = Render3dPositionListSeries.XmlElementName)]
    public sealed class Render3dPositionListSeries : Render3dSeries
    {
        #region Private Fields

        /// <summary>The namespace-qualified name of the topmost XML-element of a serialized instance.</summary>
        internal const string XmlElementName = "PositionListSeries";

        /// <summary>The namespace-qualified name of the wrapping XML-element of the serialized {ViewSettings3D} items.</summary>
        private const string PositionsXmlElementName = "Positions";

        /// <summary>The supported XML-attribute names corresponding to animation properties.</summary>
        private static readonly string[] animatableProperties = 
            typeof(Render3dPositionListSeries).GetProperties()
            .Where(p => p.Name.EndsWith("Animatable"))
            .Select(p => p.Name)
            .ToArray();

        /// <summary>The supported XML-attribute names corresponding to animation properties.</summary>
        private static readonly string[] animatedProperties =
            typeof(Render3dPositionListSeries).GetProperties()
            .Where(p => p.Name.EndsWith("Animated"))
            .Select(p => p.Name)
            .ToArray();

        /// <summary>The supported animatable features.</summary>
        private static readonly Render3dFeatures[] animatableFeatures = new[]
        {
            Render3dFeatures.Lighting, 
            Render3dFeatures.Transparency, 
            Render3dFeatures.Background, 
            Render3dFeatures.Time, 
            Render3dFeatures.View,
            Render3dFeatures.Clipping,
            Render3dFeatures.IsoSurfaces,
        };

        /// <summary>The collection of serialized <see cref="Render3dSettings"/> instances.</summary>
        private readonly ObservableCollection<XElement> settingList = new ObservableCollection<XElement>();

        /// <summary>The current value of the <see cref="AnimatedFeatures"/> property.</summary>
        private Render3dFeatures animatedFeatures =
            Render3dFeatures.Rotation |
            Render3dFeatures.Clipping |
            Render3dFeatures.Transparency |
            Render3dFeatures.IsoSurfaces |
            Render3dFeatures.SurfaceLighting |
            Render3dFeatures.BackgroundColor |
            Render3dFeatures.BackgroundDistance |
            Render3dFeatures.BackgroundSwitch |
            Render3dFeatures.LightSourceBrightness |
            Render3dFeatures.LightSourceAngle |
            Render3dFeatures.LightSourceDistance |
            Render3dFeatures.PerspectiveProjection |
            Render3dFeatures.ScalingZ |
            Render3dFeatures.Zoom;

        /// <summary>The current value of the <see cref="ImageBounds"/> property.</summary>
        private SubsetBounds imageBounds;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>Initializes a new instance of the <see cref="Render3dPositionListSeries"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <seealso cref="Name"/>
        public Render3dPositionListSeries(string name)
        {
            // The list starts empty, so the series is not ready and preview is off until positions
            // are added.
            Name = name;

            IsReady = false;
            // Every change to the list (add, remove, move, replace, clear) does three things. WPF
            // commands re-query their CanExecute state, so the cut, paste and move buttons update.
            // IsReady becomes true only with at least two positions, so a single position never
            // counts as ready. "Item[]" tells bindings on the indexer to read it again.
            settingList.CollectionChanged += new NotifyCollectionChangedEventHandler((_, __) => { CommandManager.InvalidateRequerySuggested(); IsReady = Positions.Count > 1; OnPropertyChanged("Item[]"); });

            IsPreviewEnabled = false;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>Gets the list of positions for repositioning the virtual 3D-camera.</summary>
        [NotNull]
        public IList Positions
        {
            // Returns the live collection of XElement nodes, not settings objects; anything added
            // directly must be an XElement, since Copy casts the selection and WriteXmlCore
            // enumerates the items as XElement.
            get { return settingList; }
        }

        /// <summary>Gets the list of features that are animated between subsequent positions.</summary>
        /// <value>The list of features that are animated between subsequent positions.</value>
        /// <remarks>The value of this property contains all 'Abnimated...' values as per <see cref="AnimatableFeatures"/>.</remarks>
        public Render3dFeatures AnimatedFeatures
        {
            get
            {
                // The stored flags are first cut down to what the render mode supports for the
                // current image bounds, and then to the currently animatable features. For
                // example, if Clipping is stored but GetIsFeatureAnimatable reports false for it,
                // the getter omits Clipping.
                Render3dFeatures value = animatedFeatures & this.RenderMode.GetSupportedFeatures(ImageBounds);
                return value & AnimatableFeatures;
            }
            private set
            {
                // Compares against the raw backing field, not the filtered getter, and then
                // re-raises every property, because each Is...Animated value and PreviewFeatures
                // are derived from these flags.
                if (animatedFeatures != value)
                {
                    animatedFeatures = value;
                    RaiseAllPropertiesChanged();
                }
            }
        }

        /// <summary>Gets the list of features that can be animated.</summary>
        /// <value>The list of features that can be animated.</value>
        /// <remarks>The value of this property contains some 'Abnimated...' values as per <see cref="AnimatedFeatures"/>.</remarks>
        private Render3dFeatures AnimatableFeatures
        {
            get
            {
                // Folds the fixed candidate list into one flag value, keeping only the candidates
                // that pass GetIsFeatureAnimatable; if none pass, the result is None.
                return animatableFeatures
                    .Where(GetIsFeatureAnimatable)
                    .Aggregate(Render3dFeatures.None, (current, f) => current | f);
            }
        }

        /// <summary>Gets the set of features that are animated between subsequent positions.</summary>
        public Render3dFeatures PreviewFeatures
        {
            // Narrows the animated flags to the render mode's fast features, using the
            // GetFastFeatures overload that takes no image bounds.
            get { return AnimatedFeatures & this.RenderMode.GetFastFeatures(); }
        }

        /// <summary>Gets or sets a value indicating whether the illumination is animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the illumination is animated; otherwise, <see langword="false">false</see>.</value>
        /// <remarks>This property has no effect, if the value of the <see cref="IsLightingAnimatable"/> property is <see langword="false">false</see>.</remarks>
        public bool IsLightingAnimated
        {
            // Each Is...Animated getter reads the filtered AnimatedFeatures, so it reports false
            // whenever the feature is not currently animatable, even if it was switched on.
            get { return (AnimatedFeatures & Render3dFeatures.Lighting) != 0; }
            // The setters pass their own property name so that SetFeatureAnimated raises the
            // notification under the name bindings listen for.
            set { SetFeatureAnimated(Render3dFeatures.Lighting, "IsLightingAnimated", value); }
        }

        /// <summary>Gets a value indicating whether the illumination can be animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the illumination can be animated; otherwise, <see langword="false">false</see>.</value>
        public bool IsLightingAnimatable
        {
            // Each Is...Animatable getter defers to GetIsFeatureAnimatable, so its answer depends
            // on the render mode, the image bounds, the preview state and, for Time, the hardware
            // mode.
            get { return GetIsFeatureAnimatable(Render3dFeatures.Lighting); }
        }

        /// <summary>Gets or sets a value indicating whether the transparency is animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the transparency is animated; otherwise, <see langword="false">false</see>.</value>
        /// <remarks>This property has no effect, if the value of the <see cref="IsTransparencyAnimatable"/> property is <see langword="false">false</see>.</remarks>
        public bool IsTransparencyAnimated
        {
            get { return (AnimatedFeatures & Render3dFeatures.Transparency) != 0; }
            set { SetFeatureAnimated(Render3dFeatures.Transparency, "IsTransparencyAnimated", value); }
        }

        /// <summary>Gets a value indicating whether the transparency can be animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the transparency can be animated; otherwise, <see langword="false">false</see>.</value>
        public bool IsTransparencyAnimatable
        {
            get { return GetIsFeatureAnimatable(Render3dFeatures.Transparency); }
        }

        /// <summary>Gets or sets a value indicating whether the background is animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the background is animated; otherwise, <see langword="false">false</see>.</value>
        /// <remarks>This property has no effect, if the value of the <see cref="IsBackgroundAnimatable"/> property is <see langword="false">false</see>.</remarks>
        public bool IsBackgroundAnimated
        {
            get { return (AnimatedFeatures & Render3dFeatures.Background) != 0; }
            set { SetFeatureAnimated(Render3dFeatures.Background, "IsBackgroundAnimated", value); }
        }

        /// <summary>Gets a value indicating whether the background can be animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the background can be animated; otherwise, <see langword="false">false</see>.</value>
        public bool IsBackgroundAnimatable
        {
            get { return GetIsFeatureAnimatable(Render3dFeatures.Background); }
        }

        /// <summary>Gets or sets a value indicating whether the time is animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the time is animated; otherwise, <see langword="false">false</see>.</value>
        /// <remarks>This property has no effect, if the value of the <see cref="IsTimeAnimatable"/> property is <see langword="false">false</see>.</remarks>
        public bool IsTimeAnimated
        {
            get { return (AnimatedFeatures & Render3dFeatures.Time) != 0; }
            set { SetFeatureAnimated(Render3dFeatures.Time, "IsTimeAnimated", value); }
        }

        /// <summary>Gets a value indicating whether the time can be animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the time can be animated; otherwise, <see langword="false">false</see>.</value>
        public bool IsTimeAnimatable
        {
            // Time additionally needs a hardware render mode, whatever the feature sets report.
            get { return GetIsFeatureAnimatable(Render3dFeatures.Time); }
        }

        /// <summary>Gets or sets a value indicating whether the camera position as such is animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the camera position as such is animated; otherwise, <see langword="false">false</see>.</value>
        /// <remarks>This property has no effect, if the value of the <see cref="IsViewAnimatable"/> property is <see langword="false">false</see>.</remarks>
        public bool IsViewAnimated
        {
            get { return (AnimatedFeatures & Render3dFeatures.View) != 0; }
            set { SetFeatureAnimated(Render3dFeatures.View, "IsViewAnimated", value); }
        }

        /// <summary>Gets a value indicating whether the camera position as such can be animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the camera position as such can be animated; otherwise, <see langword="false">false</see>.</value>
        public bool IsViewAnimatable
        {
            get { return GetIsFeatureAnimatable(Render3dFeatures.View); }
        }

        /// <summary>Gets or sets a value indicating whether the clipping is animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the clipping is animated; otherwise, <see langword="false">false</see>.</value>
        /// <remarks>This property has no effect, if the value of the <see cref="IsClippingAnimatable"/> property is <see langword="false">false</see>.</remarks>
        public bool IsClippingAnimated
        {
            get { return (AnimatedFeatures & Render3dFeatures.Clipping) != 0; }
            set { SetFeatureAnimated(Render3dFeatures.Clipping, "IsClippingAnimated", value); }
        }

        /// <summary>Gets a value indicating whether the clipping can be animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the clipping can be animated; otherwise, <see langword="false">false</see>.</value>
        public bool IsClippingAnimatable
        {
            get { return GetIsFeatureAnimatable(Render3dFeatures.Clipping); }
        }

        /// <summary>Gets or sets a value indicating whether the iso-surfaces are animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the iso-surfaces are animated; otherwise, <see langword="false">false</see>.</value>
        /// <remarks>This property has no effect, if the value of the <see cref="IsIsoSurfacesAnimatable"/> property is <see langword="false">false</see>.</remarks>
        public bool IsIsoSurfacesAnimated
        {
            get { return (AnimatedFeatures & Render3dFeatures.IsoSurfaces) != 0; }
            set { SetFeatureAnimated(Render3dFeatures.IsoSurfaces, "IsIsoSurfacesAnimated", value); }
        }

        /// <summary>Gets a value indicating whether the iso-surfaces can be animated throughout consecutive animation steps.</summary>
        /// <value><see langword="true">true</see> if the iso-surfaces can be animated; otherwise, <see langword="false">false</see>.</value>
        public bool IsIsoSurfacesAnimatable
        {
            get { return GetIsFeatureAnimatable(Render3dFeatures.IsoSurfaces); }
        }

        /// <summary>Gets a value indicating whether calling <see cref="RemoveAll"/> is allowed.</summary>
        /// <value><see langword="true">true</see> if the <see cref="RemoveAll"/> is allowed; otherwise, <see langword="false">false</see>.</value>
        public bool CanRemoveAll
        {
            // True with at least one position; an empty list has nothing to remove.
            get { return Positions.Count > 0; }
        }

        /// <summary>Gets a value indicating whether a preview version of the animation is supported by the current configuration.</summary>
        /// <value><see langword="true">true</see> if the preview is supported; otherwise, <see langword="false">false</see>.</value>
        public override bool IsPreviewReady
        {
            // Besides the base conditions, a preview needs at least one animated feature that the
            // render mode can draw quickly.
            get { return base.IsPreviewReady && PreviewFeatures != Render3dFeatures.None; }
        }

        /// <summary>Gets or sets the bounds of the original image domain.</summary>
        /// <value>The current <see cref="SubsetBounds"/> value covering the source image domain.</value>
        [CanBeNull]
        internal SubsetBounds ImageBounds
        {
            get { return imageBounds; }
            set
            {
                // This is a reference comparison, so assigning a different but equal bounds object
                // still raises the notifications.
                if (!ReferenceEquals(ImageBounds, value))
                {
                    imageBounds = value;
                    // The bounds feed GetSupportedFeatures and GetFastFeatures, so every derived
                    // feature property may change.
                    RaiseAllPropertiesChanged();
                }
            }
        }

        /// <summary>Gets the <see cref="Render3dSettings"/> instance associated with the specified <paramref name="index"/>.</summary>
        /// <param name="index">The zero-based index of the desired <see cref="Render3dSettings"/> instance.</param>
        /// <returns>The <see cref="Render3dSettings"/> instance associated with the specified <paramref name="index"/>.</returns>
        /// <seealso cref="Count"/>
        [NotNull]
        public Render3dSettings this[int index]
        {
            get
            {
                // Each access builds a fresh settings object from the stored XML, so changing the
                // returned object does not alter the series; a change must be written back through
                // the setter.
                var result = new Render3dSettings();
                Apply(index, result);        // DCB render mode not set here on purpose
                return result;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Serializes the value and removes its RenderMode attribute, the same
                // normalization that Insert applies.
                XDocument document = value.CreateDocument();
                XAttribute a = (document.Root == null) ? null : document.Root.Attribute("RenderMode");

                if (a != null)
                {
                    a.Remove();
                }

                // Replacing an element raises CollectionChanged, which refreshes IsReady and the
                // "Item[]" binding; an index outside 0..Count-1 makes the collection throw.
                settingList[index] = document.Root;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>A deep copy of the current instance.</summary>
        /// <returns>A new instance with the same property values as the current instance.</returns>
        public override Render3dSeries Clone()
        {
            // Copies by a round trip through XML: the flags and positions are written into a
            // wrapper element and read back into a new instance with the same name.
            var wrapper = new XElement(XName.Get(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011"));
            this.WriteToElement(wrapper);

            var result = new Render3dPositionListSeries(this.Name);
            result.ReadFromElement(wrapper);
            return result;
        }

        /// <summary>Applies the setting at the specified index to the specified target.</summary>
        /// <param name="index">The zero-based index of the desired position.</param>
        /// <param name="target">The element instance to write the setting to.</param>
        /// <seealso cref="Insert"/>
        /// <seealso cref="Add"/>
        public void Apply(int index, Render3dSettings target)
        {
            // The index must lie in 0..Count-1, or the collection throws.
            XElement element = settingList[index];

            using (XmlReader reader = element.CreateReader())
            {
                // MoveToContent advances to the root element, so ReadXml starts on the stored
                // settings element instead of the reader's initial state.
                reader.MoveToContent();
                target.ReadXml(reader, true);
            }
        }

        /// <summary>Appends the specified item to the series of render states.</summary>
        /// <param name="item">The render state to add.</param>
        /// <remarks>This method is equivalent to calling <see cref="Insert"/> with the item index set to the <c>Count</c> property.</remarks>
        public void Add([NotNull] Render3dSettings item)
        {
            // Appending is an insert at index Count, the one position past the end that Insert
            // allows.
            Insert(Positions.Count, item);
        }

        /// <summary>Inserts an item to the series of render state at the specified index.</summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The render state to insert.</param>
        public void Insert(int index, [NotNull] Render3dSettings item)
        {
            // Valid indices run from 0 to Count inclusive; for example, with 3 positions, index 3
            // appends and index 4 throws.
            if ((index < 0) || (index > Positions.Count))
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The settings are captured as XML at this point, so later changes to item do not
            // reach the series.
            XDocument document = item.CreateDocument();
            XAttribute a = (document.Root == null) ? null : document.Root.Attribute("RenderMode");

            if (a != null)
            {
                // With the attribute removed, the stored position carries no render mode of its
                // own.
                a.Remove();
            }

            // The insert raises CollectionChanged, which updates IsReady and the command states.
            settingList.Insert(index, document.Root);
        }

        /// <summary>Determines whether <see cref="Paste"/> would succeed.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <returns><see langword="true">true</see> if <see cref="Paste"/> would succeed; otherwise, <see langword="false">false</see>.</returns>
        /// <remarks>
        /// This method returns <see langword="true">true</see> if the text-form of <see cref="Render3dSettings"/>
        /// instances are found on the <see cref="Clipboard">system Clipboard</see>. The clipboard is queried using
        /// <see cref="Clipboard.GetText(TextDataFormat)">GetText method</see> with the data format set to
        /// <see cref="TextDataFormat.UnicodeText">UnicodeText</see>.
        /// </remarks>
        public bool CanPaste(IList selection)
        {
            bool result = false;

            // Only Unicode text is considered; any other clipboard content yields false.
            if (Clipboard.ContainsText(TextDataFormat.UnicodeText))
            {
                string dataString = Clipboard.GetText(TextDataFormat.UnicodeText);

                if (!string.IsNullOrWhiteSpace(dataString))
                {
                    // The check is purely textual: after trimming, the text must open and close
                    // with the wrapper element that Copy writes, and the XML itself is not parsed
                    // here.
                    dataString = dataString.Trim();
                    result = dataString.StartsWith("<Render3dPositionListSeriesClipboard") && dataString.EndsWith("</Render3dPositionListSeriesClipboard>");
                }
            }

            return result;
        }

        /// <summary>Pastes the clipboard contents at the position of the specified selection.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <remarks>Reads the XML content found on the <see cref="Clipboard">Clipboard</see> and inserts its contents at the first selected position, or at the end of the <see cref="Positions"/> collection if nothing is selected.</remarks>
        public void Paste(IList selection)
        {
            if (CanPaste(selection))
            {
                int min;

                // Without a selection the pasted items go to the end; with one, they go before the
                // first selected position, so selecting indices 2 and 5 inserts at 2.
                if (!GetIndexRange(selection, out min, out _))
                {
                    min = Positions.Count;
                }

                // The clipboard text is read a second time here, after CanPaste has checked it.
                string dataString = Clipboard.GetText(TextDataFormat.UnicodeText);

                using (var textReader = new System.IO.StringReader(dataString))
                using (var reader = XmlReader.Create(textReader))
                {
                    // Walks the whole text. The wrapper start tag and any other node that is not a
                    // settings element are stepped over one node at a time, while each settings
                    // element is parsed and inserted.
                    while (!reader.EOF)
                    {
                        if (reader.IsStartElement("Render3dSettings", "http://www.zenlelio.de/micro/imaging/view/3D/2011"))
                        {
                            var item = new Render3dSettings();
                            item.ReadXml(reader, false);        // DCB render mode not set here on purpose
                            // The post-increment keeps the pasted items in clipboard order: the
                            // first goes to min, the next to min+1, and each insert pushes the
                            // previously selected items further down.
                            Insert(min++, item);
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                }
            }
        }

        /// <summary>Determines whether <see cref="Cut"/> would succeed.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <returns><see langword="true">true</see> if <see cref="Cut"/> would succeed; otherwise, <see langword="false">false</see>.</returns>
        public bool CanCut(IList selection)
        {
            // Cut is allowed exactly when both copy and delete are, which here means a non-null,
            // non-empty selection.
            return CanCopy(selection) && CanDelete(selection);
        }

        /// <summary>Copies the current selection to the <see cref="Clipboard">Clipboard</see> and removes it from the <see cref="Positions"/> collection.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <exception cref="System.Runtime.InteropServices.COMException">The Clipboard could not be emptied.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">The data could not be placed on the Clipboard.</exception>
        /// <seealso cref="Copy"/>
        /// <seealso cref="Delete"/>
        public void Cut(IList selection)
        {
            // Because copying comes first, a clipboard call that throws stops the method before
            // Delete, and the positions stay in the list.
            Copy(selection);
            Delete(selection);
        }

        /// <summary>Determines whether <see cref="Copy"/> would succeed.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <returns><see langword="true">true</see> if <see cref="Copy"/> would succeed; otherwise, <see langword="false">false</see>.</returns>
        public bool CanCopy(IList selection)
        {
            // Only the selection's size is checked; its items are not matched against Positions.
            return (selection != null) && (selection.Count > 0);
        }

        /// <summary>Copies the current selection to the <see cref="Clipboard">Clipboard</see>.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <exception cref="System.Runtime.InteropServices.COMException">The Clipboard could not be emptied.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">The data could not be placed on the Clipboard.</exception>
        /// <remarks>Writes the format-free XML-representation of the selected <see cref="Render3dSettings"/> to the <see cref="Clipboard">system Clipboard</see>.</remarks>
        public void Copy(IList selection)
        {
            if ((selection != null) && (selection.Count > 0))
            {
                // CanPaste looks for this wrapper's name at the start and end of the clipboard
                // text.
                var wrapper = new XElement(XName.Get("Render3dPositionListSeriesClipboard", "http://www.zenlelio.de/micro/imaging/view/3D/2011"));

                // The selected items must be XElement instances, or Cast throws; they are written
                // in selection order, not list order.
                foreach (XElement element in selection.Cast<XElement>())
                {
                    // Adds a deep copy, so the clipboard wrapper never holds the nodes stored in
                    // Positions.
                    wrapper.Add(new XElement(element));
                }

                // Writes one unindented line and drops the namespace declarations repeated on the
                // child elements, so the text starts directly with the wrapper tag.
                string dataString = wrapper.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
                Clipboard.SetText(dataString, TextDataFormat.UnicodeText);
            }
        }

        /// <summary>
        /// Moves the selected elements up by one position.
        /// </summary>
        /// <param name="selection">The base selection to operate on.</param>
        public void MoveUpByLine(IList selection)
        {
            // Works on the span min..max, not on individual items: the position just above the
            // span is removed and reinserted at max, which after the removal is just below the
            // span. Example: A B C D with B and C selected (min 1, max 2); removing A gives B C D,
            // and inserting at 2 gives B C A D.
            if (GetIndexRange(selection, out int min, out int max) && (min > 0))
            {
                object item = Positions[min - 1];
                Positions.RemoveAt(min - 1);
                Positions.Insert(max, item);
            }
        }

        /// <summary>Determines whether the current selection can be moved up by one position.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        public bool CanMoveUpByLine(IList selection)
        {
            // Needs a non-empty selection whose first index is not already the top.
            return GetIndexRange(selection, out int min, out _) && (min > 0);
        }

        /// <summary>Moves the selected elements down by one position.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        public void MoveDownByLine(IList selection)
        {
            // Mirror of MoveUpByLine: the position just below the span is removed and reinserted
            // at min. Example: A B C D with B and C selected (min 1, max 2); removing D gives A B
            // C, and inserting at 1 gives A D B C.
            if (GetIndexRange(selection, out int min, out int max) && (max < (Positions.Count - 1)))
            {
                object item = Positions[max + 1];
                Positions.RemoveAt(max + 1);
                Positions.Insert(min, item);
            }
        }

        /// <summary>Determines whether the current selection can be moved down by one position.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        public bool CanMoveDownByLine(IList selection)
        {
            // Needs a non-empty selection whose last index is above the final position.
            return GetIndexRange(selection, out int _, out int max) && (max < (Positions.Count - 1));
        }

        /// <summary>Deletes the selected items.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <seealso cref="CanDelete"/>
        public void Delete(IList selection)
        {
            if (CanDelete(selection))
            {
                // The selection is copied to an array first, so the enumeration is not disturbed
                // if removing items also changes the selection list itself.
                foreach (object item in selection.Cast<object>().ToArray())
                {
                    // An item that is not in Positions is passed over by Remove without error.
                    Positions.Remove(item);
                }
            }
        }

        /// <summary>Determines whether the specified <paramref name="selection"/> can be deleted.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <returns><see langword="true">true</see> if <see cref="Delete"/> would succeed; otherwise, <see langword="false">false</see>.</returns>
        public bool CanDelete(IList selection)
        {
            return (selection != null) && (selection.Count > 0);
        }

        /// <summary>Deletes all positions.</summary>
        /// <seealso cref="CanRemoveAll"/>
        public void RemoveAll()
        {
            // Clear raises a reset notification, so IsReady drops to false and the command states
            // refresh.
            Positions.Clear();
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Produces, for example, "3 Positions/100 Frames".
            var result = new StringBuilder();
            result.Append(Positions.Count).Append(" Positions");
            result.Append('/');
            result.Append(NumberOfFrames).Append(" Frames");
            return result.ToString();
        }

        /// <summary>Writes a namespace-universal XML-fragment of the effective content.</summary>
        /// <param name="writer">The XML-writer to write the result to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <see langword="null">null</see>.</exception>
        /// <remarks>The XML-representation of the instance is embedded into a <see cref="XmlElementName">wrapping DOM-element</see>.</remarks>
        public override void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The element is written in the series namespace under the constant name, and WriteXml
            // writes the content inside it.
            writer.WriteStartElement(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011");
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>Called when the value of the <see cref="Render3dSeries.RenderMode"/> property was changed.</summary>
        /// <param name="oldValue">The previous value of the <b>RenderMode</b> property.</param>
        /// <param name="newValue">The current value of the <b>RenderMode</b> property.</param>
        internal override void OnRenderModeChanged(Render3dMode oldValue, Render3dMode newValue)
        {
            // The render mode determines the supported and fast features, so every animatable,
            // animated and preview property may change.
            base.OnRenderModeChanged(oldValue, newValue);
            RaiseAllPropertiesChanged();
        }

        #endregion Internal Methods

        #region Protected Methods

        /// <summary>Reads an element in a namespace-independent manner.</summary>
        /// <param name="reader">The XML-reader to read from.</param>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null">null</see>.</exception>
        protected override void ReadXmlCore(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            Type type = GetType();

            // read core element
            while (reader.MoveToNextAttribute())
            {
                // Only attributes named like a public property ending in "Animated"
                // (IsLightingAnimated, IsTimeAnimated and the others) are applied, and any other
                // attribute is ignored. The property names are therefore the XML attribute names,
                // so renaming such a property changes the file format.
                if (animatedProperties.Contains(reader.LocalName))
                {
                    // Sets the value through the public property, so SetFeatureAnimated and its
                    // notifications run; a value that is not an XML boolean such as "true" or "1"
                    // makes XmlConvert throw.
                    type.GetProperty(reader.LocalName).SetValue(this, XmlConvert.ToBoolean(reader.Value), null);
                }
            }

            // read sub-elements (e.g. positions)
            reader.MoveToElement();

            // An empty element has no positions, so it is consumed and the current list is left
            // unchanged.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // The whole series element is loaded into a separate tree; the closing tag of the
            // series element is consumed afterwards by ReadEndElement.
            var subtreeElement = XElement.Load(reader.ReadSubtree());
            var positions = subtreeElement.Element(XName.Get(PositionsXmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011"));

            // Without a Positions child the existing list is kept; with one, it replaces the list
            // completely, even if it holds no settings elements.
            if (positions != null)
            {
                Positions.Clear();

                // Only settings elements in the series namespace are taken, and other children are
                // skipped.
                foreach (XElement position in positions.Elements(XName.Get("Render3dSettings", "http://www.zenlelio.de/micro/imaging/view/3D/2011")))
                {
                    XAttribute modeAttribute = position.Attribute("RenderMode");
                    if (modeAttribute != null)
                    {
                        // Same normalization as Insert, so loaded positions never keep a
                        // RenderMode attribute.
                        modeAttribute.Remove();
                    }

                    // Each Add raises CollectionChanged, so IsReady and the command states follow
                    // the growing list.
                    Positions.Add(position);
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>Writes an element in a namespace-independent manner.</summary>
        /// <param name="writer">The XML-writer to write to.</param>
        protected override void WriteXmlCore(XmlWriter writer)
        {
            Type type = GetType();

            // write core element
            foreach (string property in animatedProperties)
            {
                // Writes one boolean attribute per "Animated" property using the filtered getters,
                // so a feature that is switched on but not animatable under the current render
                // mode, bounds or preview state is saved as false.
                writer.WriteAttributeString(property, XmlConvert.ToString((bool)type.GetProperty(property).GetValue(this, null)));
            }

            // write sub-elements (e.g. positions)
            if (Positions.Count > 0)
            {
                // The Positions wrapper is written only for a non-empty list; when it is absent on
                // reading, the reader's existing list is left untouched.
                writer.WriteStartElement(PositionsXmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011");

                foreach (XElement item in Positions)
                {
                    // Each stored element, already free of RenderMode, is written unchanged.
                    item.WriteTo(writer);
                }

                writer.WriteEndElement();
            }
        }

        #endregion Protected Methods

        #region Overrides

        /// <summary>Raises the <see cref="Render3dSeries.IsPreviewEnabledChanged"/> event.</summary>
        protected override void OnIsPreviewEnabledChanged()
        {
            // The preview state switches GetIsFeatureAnimatable between fast and supported
            // features, so all derived properties are re-raised before the base raises the event.
            RaiseAllPropertiesChanged();
            base.OnIsPreviewEnabledChanged();
        }

        #endregion Overrides

        #region Private Methods

        /// <summary>Indicates that all property values must be re-evaluated.</summary>
        private void RaiseAllPropertiesChanged()
        {
            // An empty property name tells WPF bindings that every property of the object may have
            // changed.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>Specifies the animation status of the specified feature.</summary>
        /// <param name="feature">The feature to change.</param>
        /// <param name="propertyName">The name of the corresponding property of the current instance.</param>
        /// <param name="value">The new animation status of the specified <paramref name="feature"/> (<see langword="true">true</see>: is animated).</param>
        private void SetFeatureAnimated(Render3dFeatures feature, string propertyName, bool value)
        {
            // Acts only when the stored bit differs from the requested value: the XOR is true for
            // stored-off with requested-on and for stored-on with requested-off, so a repeated set
            // raises nothing.
            if (((animatedFeatures & feature) != 0) ^ value)
            {
                if (value)
                {
                    // The assignment goes through the private setter, which stores the
                    // flags and re-raises all properties.
                    AnimatedFeatures = animatedFeatures | feature;
                }
                else
                {
                    AnimatedFeatures = animatedFeatures & ~feature;
                }

                // The specific name is raised as well, for listeners that filter by property name.
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>Determines whether the specified physical feature animated.</summary>
        /// <param name="feature">The feature.</param>
        /// <returns>
        ///   <c>true</c> if the specified physical feature animated; otherwise, <c>false</c>.
        /// </returns>
        private bool GetIsFeatureAnimatable(Render3dFeatures feature)
        {
            // In preview mode only features the render mode can draw quickly count; otherwise any
            // feature it supports for the current image bounds counts.
            bool result = IsPreviewEnabled
                ? (((RenderMode.GetFastFeatures(ImageBounds) & feature) != 0))
                : (((RenderMode.GetSupportedFeatures(ImageBounds) & feature) != 0));
            
            // Time is animatable only in a hardware render mode, whatever the feature sets report.
            if ((feature == Render3dFeatures.Time) && !RenderMode.IsHardwareMode())
            {
                result = false;
            }

            return result;
        }

        /// <summary>Computes the union of the indices of the currently selected items - irrespective of its contiguity.</summary>
        /// <param name="selection">The base selection to operate on.</param>
        /// <param name="min">The index of the first selected item.</param>
        /// <param name="max">The index of the last selected item.</param>
        /// <returns><see langword="true">true</see> if <paramref name="selection"/> is not empty; otherwise, <see langword="false">false</see>.</returns>
        private bool GetIndexRange(IList selection, out int min, out int max)
        {
            bool result = false;

            // Sentinel values that the first real index replaces, so min and max mean something
            // only when the method returns true.
            min = int.MaxValue;
            max = -1;

            if ((selection != null) && (selection.Count > 0))
            {
                // Gaps are ignored: indices 4, 1 and 3 give min 1 and max 4, which the move
                // commands treat as one span.
                foreach (object item in selection)
                {
                    int index = Positions.IndexOf(item);
                    min = Math.Min(min, index);
                    max = Math.Max(max, index);
                }

                // True for any non-empty selection; a null or empty selection leaves the sentinels
                // in place and returns false.
                result = true;
            }

            return result;
        }

        #endregion Private Methods
    }
}
