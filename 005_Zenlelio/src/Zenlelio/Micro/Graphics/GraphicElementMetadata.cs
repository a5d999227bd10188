using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents metadata for graphic (overlay) objects, i.e. additional
    /// information that can be attached to any graphic object that supports
    /// this interface.
    /// </summary>
    public sealed class GraphicElementMetadata : IXPersistable
    {
        /// <summary>
        /// Indicates which features are supported by the graphic element.
        /// </summary>
        [Flags]
        public enum GraphicElementFeatures
        {
            /// <summary>
            /// Nothing.
            /// </summary>
            None = 0,

            /// <summary>
            /// Graphic element has lines.
            /// </summary>
            HasLines = 1,

            /// <summary>
            /// Graphic element is filled (between lines, as an example).
            /// </summary>
            HasFill = 2,

            /// <summary>
            /// Graphic element has text.
            /// </summary>
            HasText = 4,

            /// <summary>
            /// Graphic element is a element start.
            /// </summary>
            HasLineBegin = 8,

            /// <summary>
            /// Graphic element is a element end.
            /// </summary>
            HasLineEnd = 16,

            /// <summary>
            /// Graphic element has measurement.
            /// </summary>
            HasMeasure = 32,

            /// <summary>
            /// Graphic element has annotation.
            /// </summary>
            HasAnnotation = 64,
            // Names that callers of another version use
            Fill = 1 << 7,
            MoveNavigation = 1 << 8,
            StretchNavigation = 1 << 9,
        }

        /// <summary>
        /// Default metadata.
        /// </summary>
        private static GraphicElementMetadata defaultMetadata =
            new GraphicElementMetadata(GraphicElementFeatures.HasText);

        /// <summary>
        /// Default metadata to be used when a GraphicElementAttribute is created
        /// but no metadata is provided by the user.
        /// </summary>
        private static GraphicElementMetadata fillLineTextMetadata =
            new GraphicElementMetadata(GraphicElementFeatures.HasLines | GraphicElementFeatures.HasFill | GraphicElementFeatures.HasText);

        /// <summary>
        /// These starting features are the same combination that IsDefault checks for.
        /// </summary>
        private GraphicElementFeatures features =
            GraphicElementFeatures.HasLines | GraphicElementFeatures.HasFill | GraphicElementFeatures.HasText;

        /// <summary>
        /// Holds additional values that can be attached to a graphic object.
        /// </summary>
        private CombinedMetadataCollection additionalValues;

        /// <summary>
        /// Initializes a new instance of the GraphicElementMetadata class.
        /// </summary>
        /// <param name="features">Supported features.</param>
        public GraphicElementMetadata(GraphicElementFeatures features)
        {
            this.features = features;
        }

        /// <summary>
        /// Gets a default metadata instance.
        /// </summary>
        public static GraphicElementMetadata Default
        {
            get { return defaultMetadata; }
        }

        /// <summary>
        /// Gets a default metadata instance to be used when a GraphicElementAttribute
        /// is created but no metadata is provided by the user.
        /// </summary>
        public static GraphicElementMetadata FillLineTextMetadata
        {
            get { return fillLineTextMetadata; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has to creation feature.
        /// </summary>
        public bool HasNone
        {
            get { return features == GraphicElementFeatures.None; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has lines.
        /// </summary>
        public bool HasLines
        {
            get { return (features & GraphicElementFeatures.HasLines) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has line start.
        /// </summary>
        public bool HasLineBegin
        {
            get { return (features & GraphicElementFeatures.HasLineBegin) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has line end.
        /// </summary>
        public bool HasLineEnd
        {
            get { return (features & GraphicElementFeatures.HasLineEnd) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has fill.
        /// </summary>
        public bool HasFill
        {
            get { return (features & GraphicElementFeatures.HasFill) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has text.
        /// </summary>
        public bool HasText
        {
            get { return (features & GraphicElementFeatures.HasText) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has annotation.
        /// </summary>
        public bool HasAnnotation
        {
            get { return (features & GraphicElementFeatures.HasAnnotation) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the graphic element has measurement.
        /// </summary>
        public bool HasMeasure
        {
            get { return (features & GraphicElementFeatures.HasMeasure) != 0; }

            set
            {
                if (value)
                {
                    features |= GraphicElementFeatures.HasMeasure;
                }
                else
                {
                    // Clears only the measurement bit; it stays clear when it is already clear.
                    features &= ~GraphicElementFeatures.HasMeasure;
                }
            }
        }

        /// <summary>
        /// Gets or sets measurement element information.
        /// </summary>
        public ElementFeatureInfo ElementInfo { get; set; }

        /// <summary>
        /// Gets a value indicating whether this feature has it's default value.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                // An instance counts as default only with exactly lines, fill and text and no
                // measurement info; this is not the same as the Default instance, which has text
                // only.
                return features == (GraphicElementFeatures.HasLines | GraphicElementFeatures.HasFill | GraphicElementFeatures.HasText) && ElementInfo == null;
            }
        }

        /// <summary>
        /// Gets the collection which holds additional values that can be attached to a graphic object.
        /// </summary>
        public CombinedMetadataCollection AdditionalValues
        {
            get
            {
                // Created on demand.
                if (additionalValues == null)
                {
                    additionalValues = new CombinedMetadataCollection();
                }

                return additionalValues;
            }
        }

        /// <summary>
        /// Saves xml of the element
        /// </summary>
        /// <param name="st">storage</param>
        public void SaveToXml(IXStorage st)
        {
            // Nothing is written when there are no selected features, so LoadFromXml then leaves
            // ElementInfo unchanged.
            if (ElementInfo != null && ElementInfo.SelectedFeatures != null && ElementInfo.SelectedFeatures.Count > 0)
            {
                var features = st.AddElement("Features");

                foreach (FeatureItem item in ElementInfo.SelectedFeatures)
                {
                    var feature = features.AddElement("Feature");
                    feature.AddElementValue("Name", item.Name);

                    // A localized name is stored only when it differs from the current
                    // localization of the name, which keeps files independent of the UI language.
                    string localizeName = Localizer.Instance.GetString("Feature_" + item.Name, item.Name);
                    if (item.LocalizedName != localizeName)
                    {
                        feature.AddElementValue("LocalizedName", item.LocalizedName);
                    }

                    if (item.IsUserDefined)
                    {
                        // An expression is saved only for user-defined features.
                        feature.AddElementValue("IsUserDefined", item.IsUserDefined);
                        feature.AddElementValue("Expression", item.Expression);
                    }

                    if (!string.IsNullOrEmpty(item.DisplayUnit))
                    {
                        feature.AddElementValue("DisplayUnit", item.DisplayUnit);
                    }

                    // IsDisplayEnabled is written only when it is true; a missing element reads
                    // back with the FeatureItem default.
                    if (item.IsDisplayEnabled)
                    {
                        feature.AddElementValue("IsDisplayEnabled", item.IsDisplayEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Loads xml of the element
        /// </summary>
        /// <param name="st">storage</param>
        public void LoadFromXml(IXStorage st)
        {
            var features = st.GetElement("Features");
            if (features != null)
            {
                if (ElementInfo == null)
                {
                    // ElementInfo is created only when the file has a Features element.
                    ElementInfo = new ElementFeatureInfo();
                }

                var featureElements = features.GetElements("Feature");

                if (featureElements != null)
                {
                    // Loaded features replace any existing selection rather than being added to
                    // it.
                    ElementInfo.SelectedFeatures.Clear();

                    foreach (var item in featureElements)
                    {
                        FeatureItem feature = new FeatureItem();
                        // Stored names go through the name converter so that older feature names
                        // map to current ones.
                        feature.Name = MeasurementFeatureNameConverter.ChangeName(item.GetElementValue("Name", feature.Name));
                        ////IsUserDefined
                        if (item.GetElement("IsUserDefined") != null)
                        {
                            feature.IsUserDefined = item.GetElementValue("IsUserDefined", feature.IsUserDefined);
                        }
                        else
                        {
                            // When the flag is absent it is set to false explicitly, so a
                            // FeatureItem default cannot leak in.
                            feature.IsUserDefined = false;
                        }

                        if (item.GetElement("LocalizedName") != null)
                        {
                            feature.LocalizedName = item.GetElementValue("LocalizedName", feature.LocalizedName);
                        }
                        else
                        {
                            // Without a stored localized name, the name is localized again from
                            // the feature name with the same key SaveToXml compares against.
                            feature.LocalizedName = Localizer.Instance.GetString("Feature_" + feature.Name, feature.Name);
                        }

                        if (item.GetElement("Expression") != null)
                        {
                            feature.Expression = item.GetElementValue("Expression", feature.Expression);
                        }

                        if (item.GetElement("DisplayUnit") != null)
                        {
                            feature.DisplayUnit = item.GetElementValue("DisplayUnit", feature.DisplayUnit);
                        }

                        if (item.GetElement("IsDisplayEnabled") != null)
                        {
                            feature.IsDisplayEnabled = item.GetElementValue("IsDisplayEnabled", feature.IsDisplayEnabled);
                        }

                        ElementInfo.SelectedFeatures.Add(feature);
                    }
                }
            }
        }
    }
}
