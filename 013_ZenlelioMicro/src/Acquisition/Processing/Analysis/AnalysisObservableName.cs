/*
 * Builds the names under which measurement values are exposed, each a region class identifier
 * paired with a feature identifier. Region classes of collection type from an image analysis
 * setting are paired with their features, and region layers from an interactive measurement
 * setting are expanded per element, selected feature and channel. Names compare by value on both
 * identifiers, so they can be deduplicated and used as keys. Scripts are rewritten so that dotted
 * and bracketed layer names become the underscore forms that the normal layer names use. A lazily
 * created C# code provider is shared by every identifier check.
 */
namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// The analysis observable name.
    /// </summary>
    public sealed class AnalysisObservableName : IEquatable<AnalysisObservableName>
    {
        /// <summary>
        /// The provider.
        /// </summary>
        private static readonly Lazy<CodeDomProvider> provider = new Lazy<CodeDomProvider>(() => CodeDomProvider.CreateProvider("cs"));

        /// <summary>
        /// The feature identifier.
        /// </summary>
        private readonly string featureIdentifier;

        /// <summary>
        /// The region class identifier.
        /// </summary>
        private readonly string regionClassIdentifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisObservableName"/> class.
        /// </summary>
        /// <param name="regionClassIdentifier">
        /// The region class identifier.
        /// </param>
        /// <param name="featureIdentifier">
        /// The feature identifier.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="regionClassIdentifier"/> is <see langword="null"/>. Thrown if <paramref name="featureIdentifier"/> is <see langword="null"/>.
        /// </exception>
        private AnalysisObservableName([NotNull] string regionClassIdentifier, [NotNull] string featureIdentifier)
        {
            // Both identifiers are required because equality, hashing and ToString all read them
            // without null checks.
            if (regionClassIdentifier == null)
            {
                throw new ArgumentNullException("regionClassIdentifier");
            }

            if (featureIdentifier == null)
            {
                throw new ArgumentNullException("featureIdentifier");
            }

            // Only the two identifiers are set here; the display names stay null unless a factory
            // method assigns them afterwards through an object initializer.
            this.regionClassIdentifier = regionClassIdentifier;
            this.featureIdentifier = featureIdentifier;
        }

        /// <summary>
        /// Gets the feature identifier.
        /// </summary>
        [NotNull]
        public string FeatureIdentifier
        {
            get
            {
                return this.featureIdentifier;
            }
        }

        /// <summary>
        /// Gets the feature display name.
        /// </summary>
        [LocalizationRequired(true)]
        public string FeatureDisplayName { get; private set; }

        /// <summary>
        /// Gets the region class display name.
        /// </summary>
        public string RegionClassDisplayName { get; private set; }

        /// <summary>
        /// Gets the region class identifier.
        /// </summary>
        [NotNull]
        public string RegionClassIdentifier
        {
            get
            {
                return this.regionClassIdentifier;
            }
        }

        /// <summary>
        /// The get available observable names.
        /// </summary>
        /// <param name="imageAnalysisSetting">
        /// The image analyze setting.
        /// </param>
        /// <returns>
        /// The <see cref="AnalysisObservableName[]"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="imageAnalysisSetting"/> is <see langword="null"/>.
        /// </exception>
        public static AnalysisObservableName[] GetAvailableObservableNames(
            [NotNull] ImageAnalysisSetting imageAnalysisSetting)
        {
            if (imageAnalysisSetting == null)
            {
                throw new ArgumentNullException("imageAnalysisSetting");
            }

            // Only region classes of collection type contribute, and each of their features yields
            // one name; Distinct relies on Equals and GetHashCode, so two entries whose
            // identifiers match collapse into one even if their display names differ.
            var names =
                (from item in imageAnalysisSetting.GetRegionClassList(true, true)
                 where item.RegionClassType == RegionClassType.Collection
                 from feature in item.Features.Features
                 select ConstructObservableName(item, feature)).Distinct();
            return names.ToArray();
        }

        /// <summary>
        /// The get available rois observable names.
        /// </summary>
        /// <param name="interactiveMeasurementSetting">
        /// The interactive measurement setting.
        /// </param>
        /// <returns>
        /// The <see cref="AnalysisObservableName[]"/>.
        /// </returns>
        public static AnalysisObservableName[] GetAvailableRoisObservableNames(
            [NotNull] InteractiveMeasurementSetting interactiveMeasurementSetting)
        {
            // Unlike GetAvailableObservableNames, a missing setting or layer list yields an empty
            // array rather than an exception.
            if (interactiveMeasurementSetting == null || interactiveMeasurementSetting.RoisLayers == null)
            {
                return new AnalysisObservableName[0];
            }

            var names = new List<AnalysisObservableName>();
            foreach (var layer in interactiveMeasurementSetting.RoisLayers)
            {
                // The dotted and bracketed form is built here; these are the names that
                // NormalizeScripts looks for in scripts.
                names.AddRange(ConstructRoisObservableNames(layer, interactiveMeasurementSetting.ChannelCount));
            }

            return names.ToArray();
        }

        /// <summary>
        /// The get available normal rois observable names.
        /// </summary>
        /// <param name="interactiveMeasurementSetting">
        /// The interactive measurement setting.
        /// </param>
        /// <returns>
        /// The <see cref="AnalysisObservableName[]"/>.
        /// </returns>
        public static AnalysisObservableName[] GetAvailableNormalRoisObservableNames(
            [NotNull] InteractiveMeasurementSetting interactiveMeasurementSetting)
        {
            // Same guard as GetAvailableRoisObservableNames, so callers can treat both lists
            // alike.
            if (interactiveMeasurementSetting == null || interactiveMeasurementSetting.RoisLayers == null)
            {
                return new AnalysisObservableName[0];
            }

            var names = new List<AnalysisObservableName>();
            foreach (var layer in interactiveMeasurementSetting.RoisLayers)
            {
                // The underscore form is built here, the same text that NormalizeScript
                // substitutes for the dotted form.
                names.AddRange(ConstructNormalRoisObservableNames(layer, interactiveMeasurementSetting.ChannelCount));
            }

            return names.ToArray();
        }

        /// <summary>
        /// The construct rois observable name.
        /// </summary>
        /// <param name="layerUsage">
        /// The layer usage.
        /// </param>
        /// <param name="roiId">
        /// The roi id.
        /// </param>
        /// <param name="featureName">
        /// The feature name.
        /// </param>
        /// <param name="channelId">
        /// The channel id.
        /// </param>
        /// <returns>
        /// The <see cref="AnalysisObservableName"/> .
        /// </returns>
        public static AnalysisObservableName ConstructRoisObservableName(string layerUsage, string roiId, string featureName, string channelId)
        {
            // For example, usage "Cell", roi "3", feature "Area" and channel "1" give region
            // "ROIS.Cell[3]" and feature "Area[1]", printed by ToString as "ROIS.Cell[3].Area[1]".
            // No display names are set.
            var region = "ROIS." + layerUsage;
            var regionClassIdentifier = region + "[" + roiId + "]";
            var featureIdentifier = featureName + "[" + channelId + "]";
            return new AnalysisObservableName(regionClassIdentifier, featureIdentifier);
        }

        /// <summary>
        /// The normalize script.
        /// </summary>
        /// <param name="scripts">
        /// The scripts.
        /// </param>
        /// <param name="analysisScript">
        /// The image analysis script.
        /// </param>
        /// <returns>
        /// The <see cref="string[]"/>.
        /// </returns>
        public static string[] NormalizeScripts(string[] scripts, ImageAnalysisScript analysisScript)
        {
            // On these early exits the caller's own array instance is returned, not a copy.
            if (scripts == null || scripts.Length == 0 || analysisScript == null
                || analysisScript.InteractiveMeasurementSetting == null)
            {
                return scripts;
            }

            // The dotted layer names of the current setting decide which texts get replaced; with
            // no layers nothing can match, so the input is returned unchanged.
            var roisObservableNames = GetAvailableRoisObservableNames(analysisScript.InteractiveMeasurementSetting);

            if (roisObservableNames.Length == 0)
            {
                return scripts;
            }

            // Results go into a new array of the same length, so the input array is left
            // untouched.
            var result = new string[scripts.Length];
            for (
                var parameterIndex = 0;
                parameterIndex < scripts.Length;
                parameterIndex++)
            {
                result[parameterIndex] = NormalizeScript(scripts[parameterIndex], roisObservableNames);
            }

            return result;
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool Equals(AnalysisObservableName other)
        {
            // Comparison is ordinal and case-sensitive on the two identifiers only; display names
            // play no part.
            return other != null && this.RegionClassIdentifier == other.RegionClassIdentifier
                   && this.FeatureIdentifier == other.FeatureIdentifier;
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // An exact type match is required; a null argument was already rejected above.
            if (obj.GetType() != typeof(AnalysisObservableName))
            {
                return false;
            }

            return this.Equals((AnalysisObservableName)obj);
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing. The first hash is multiplied by 397 and XORed
            // with the second, so swapping the two identifiers usually changes the result.
            unchecked
            {
                var hashCode = this.RegionClassIdentifier.GetHashCode();
                hashCode = (hashCode * 397) ^ this.FeatureIdentifier.GetHashCode();

                return hashCode;
            }
        }

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            // The region and feature are joined with a dot, e.g. "Nuclei" and "Area" give
            // "Nuclei.Area".
            return this.RegionClassIdentifier + "." + this.FeatureIdentifier;
        }

        /// <summary>
        /// The construct observable name.
        /// </summary>
        /// <param name="regionClass">
        /// The region class.
        /// </param>
        /// <param name="feature">
        /// The feature.
        /// </param>
        /// <returns>
        /// The <see cref="AnalysisObservableName"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="regionClass"/> is <see langword="null"/>. Thrown if <paramref name="feature"/> is <see langword="null"/>.
        /// </exception>
        [NotNull]
        internal static AnalysisObservableName ConstructObservableName(
            [NotNull] RegionClass regionClass,
            [NotNull] MeasurementFeatureInfo feature)
        {
            if (regionClass == null)
            {
                throw new ArgumentNullException("regionClass");
            }

            if (feature == null)
            {
                throw new ArgumentNullException("feature");
            }

            // Two arguments select the params overload of Normalize: the region class name is
            // preferred, falling back to its ID in invariant digits; the feature name falls back
            // to "UnnamedFeature" when blank or null.
            var observableName = new AnalysisObservableName(Normalize(regionClass.Name, regionClass.ID.ToString(CultureInfo.InvariantCulture)), 
                Normalize(ConstructFeatureName(feature), "UnnamedFeature"));

            // Display names keep the raw, unnormalized texts, so they may differ from the
            // identifiers.
            observableName.FeatureDisplayName = feature.NameLocalized;
            observableName.RegionClassDisplayName = regionClass.Name;

            return observableName;
        }

        /// <summary>
        /// The is valid identifier.
        /// </summary>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal static bool IsValidIdentifier([NotNull] string identifier)
        {
            // The provider is created on first use and then reused; it applies C# identifier
            // rules, so keywords such as "class" are rejected.
            return provider.Value.IsValidIdentifier(identifier);
        }

        /// <summary>
        /// The construct feature name.
        /// </summary>
        /// <param name="feature">
        /// The feature.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        [CanBeNull]
        private static string ConstructFeatureName([NotNull] MeasurementFeatureInfo feature)
        {
            // When Name is null the localized name is used as is; otherwise the non-blank parts
            // among Name, channel name and component are joined with "_", e.g. "Area", "Red" and a
            // null component give "Area_Red".
            var featureName = feature.Name == null ? feature.NameLocalized : string.Join(
                "_", 
                new[] { feature.Name, feature.ImageChannelName, feature.ImageComponent }.Where(
                    s => !string.IsNullOrWhiteSpace(s)));
            return featureName;
        }

        /// <summary>
        /// Turns the first non-blank candidate into a valid C# identifier, changing as little as
        /// possible; this overload runs only for calls with two or more arguments, since a single
        /// string binds to Normalize(string).
        /// </summary>
        [NotNull]
        private static string Normalize([NotNull] params string[] possibleNames)
        {
            // The candidates are tried in order, so earlier ones win whenever they contain any
            // non-whitespace character.
            var name = possibleNames.First(n => !string.IsNullOrWhiteSpace(n));

            if (name == null)
            {
                throw new ArgumentException(
                    "One of the possible names must be non-null and non-whitespace.", 
                    "possibleNames");
            }

            name = name.Trim();

            // A trimmed name that is already valid is returned without change.
            if (IsValidIdentifier(name))
            {
                return name;
            }

            var builder = new StringBuilder(name);

            // A leading digit gets an underscore in front rather than being replaced, so "3D Area"
            // becomes "_3D_Area"; any other non-letter first character is overwritten with '_'.
            if (char.IsDigit(builder[0]))
            {
                builder.Insert(0, '_');
            }
            else if (!char.IsLetter(builder[0]))
            {
                builder[0] = '_';
            }

            // The loop starts at 1 because the first character was handled above; after an insert,
            // index 1 holds the original leading digit, which is kept.
            for (var i = 1; i < builder.Length; i++)
            {
                if (!char.IsLetterOrDigit(builder[i]))
                {
                    builder[i] = '_';
                }
            }

            var normalized = builder.ToString();

            // A name that is still invalid here is typically a keyword, which the character pass
            // leaves as it was; "class" becomes the verbatim identifier "@class".
            if (IsValidIdentifier(normalized))
            {
                return normalized;
            }
            
            normalized = "@" + normalized;
            return normalized;
        }

        /// <summary>
        /// The normalize script.
        /// </summary>
        /// <param name="script">
        /// The script.
        /// </param>
        /// <param name="roisObservableNames">
        /// The rois observable names.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string NormalizeScript(string script, AnalysisObservableName[] roisObservableNames)
        {
            // An empty script or an empty name list leaves nothing to do.
            if (string.IsNullOrEmpty(script) || roisObservableNames == null || roisObservableNames.Length == 0)
            {
                return script;
            }

            // Each quoted sub script is masked by a key while the names are normalized; a script
            // without quotes is left as it is.
            var subScriptDictionary = new Dictionary<string, string>();
            // The key base is the current time as a long time string, and a counter makes each key
            // within one call distinct.
            var randomName = DateTime.Now.ToLongTimeString();
            var number = 0;
            // Each double-quoted span, matched lazily from one quote to the next, is replaced by a
            // key and its content stored, so text inside quotes is shielded from the name
            // replacements below.
            var normalizedScript = Regex.Replace(
                script,
                "\"(.*?)\"",
                match =>
                {
                    var key = randomName + "_" + number++;
                    subScriptDictionary[key] = match.Groups[1].Value;
                    return "\"" + key + "\"";
                });

            // Names are visited from last to first. The layer-wide name, e.g. "ROIS.Cell", comes
            // first in the list, so element names like "ROIS.Cell[3]" are rewritten to
            // "ROIS_Cell_3_" before the shorter prefix is handled and could break them apart.
            for (var observableNameIndex = roisObservableNames.Length - 1;
                 observableNameIndex >= 0;
                 observableNameIndex--)
            {
                var roisObservableName = roisObservableNames[observableNameIndex];
                // Single-argument Normalize only swaps dots and brackets for underscores, giving
                // the same text that ConstructNormalRoisObservableNames builds.
                var normalizedRoisObservableName = NormalizeRoisObservableName(roisObservableName);
                // String.Replace is ordinal and matches anywhere in the text, not only whole
                // tokens; a feature such as "Area.Count" becomes "Area_Count" and "Area[1]"
                // becomes "Area_1_".
                normalizedScript = normalizedScript.Replace(
                    roisObservableName.RegionClassIdentifier,
                    normalizedRoisObservableName.RegionClassIdentifier);
                normalizedScript = normalizedScript.Replace(
                    roisObservableName.FeatureIdentifier,
                    normalizedRoisObservableName.FeatureIdentifier);
            }

            // The stored quoted contents are put back in place of their keys, restoring the
            // original quoted text.
            foreach (var subscript in subScriptDictionary.Keys)
            {
                normalizedScript = normalizedScript.Replace("\"" + subscript + "\"", "\"" + subScriptDictionary[subscript] + "\"");
            }

            return normalizedScript;
        }

        /// <summary>
        /// The normalize rois observable name.
        /// </summary>
        /// <param name="roisObservableName">
        /// The rois observable name.
        /// </param>
        /// <returns>
        /// The <see cref="AnalysisObservableName"/>.
        /// </returns>
        private static AnalysisObservableName NormalizeRoisObservableName(
            [NotNull] AnalysisObservableName roisObservableName)
        {
            // A null input yields null rather than an exception.
            if (roisObservableName == null)
            {
                return null;
            }

            // One argument binds to Normalize(string), not the params overload, so no identifier
            // validation or "@" prefix is applied here.
            var regionClassIdentifier = Normalize(roisObservableName.RegionClassIdentifier);

            var featureIdentifier = Normalize(roisObservableName.FeatureIdentifier);

            // Display names are carried over, so only the identifiers change.
            return new AnalysisObservableName(regionClassIdentifier, featureIdentifier)
                       {
                           RegionClassDisplayName = roisObservableName.RegionClassDisplayName,
                           FeatureDisplayName = roisObservableName.FeatureDisplayName
                       };
        }

        /// <summary>
        /// Maps the dotted form to the underscore form by swapping '.', '[' and ']' for '_' and
        /// trimming; "ROIS.Cell[3]" becomes "ROIS_Cell_3_". Null or empty input yields an empty
        /// string.
        /// </summary>
        private static string Normalize([NotNull] string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            var splitName = name.Replace('.', '_');
            splitName = splitName.Replace('[', '_');
            splitName = splitName.Replace(']', '_');
            splitName = splitName.Trim();
            return splitName;
        }

        /// <summary>
        /// Each layer yields a layer-wide "Count" name, then for each element with element info,
        /// per selected feature, a "&lt;feature&gt;.Count" name and one "&lt;feature&gt;[i]" name
        /// per channel from 1 to channelsCount, and finally a "Ratio" name. One element with 2
        /// features and 3 channels gives 1 + 2 × (1 + 3) + 1 = 10 names.
        /// </summary>
        private static List<AnalysisObservableName> ConstructRoisObservableNames([NotNull] GraphicLayer layer, int channelsCount)
        {
            if (layer == null)
            {
                return null;
            }

            var names = new List<AnalysisObservableName>();
            var region = "ROIS." + layer.Usage;
            // The display name is built from localized text and the layer's localized usage, while
            // the identifier uses the raw usage.
            var regionClass = Localizer.Instance.GetString("S_ROIS", "ROIS") + "." + layer.UsageLocalizedString;
            var observableName = new AnalysisObservableName(region, "Count")
                                     {
                                         RegionClassDisplayName = regionClass,
                                         FeatureDisplayName = Localizer.Instance.GetString("S_Count", "Count")
                                     };
            names.Add(observableName);

            foreach (var element in layer.Elements)
            {
                // Elements without element info produce no names at all, not even "Ratio".
                if (element.Metadata.ElementInfo == null)
                {
                    continue;
                }

                // Element-level names use the bracketed identifier as their display name too.
                var regionPart = region + "[" + element.DisplayId + "]";
                foreach (var featureItem in element.Metadata.ElementInfo.SelectedFeatures)
                {
                    observableName = new AnalysisObservableName(regionPart, featureItem.Name + ".Count")
                                         {
                                             RegionClassDisplayName = regionPart,
                                             FeatureDisplayName = featureItem.LocalizedName + "." + Localizer.Instance.GetString("S_Count", "Count")
                                         };
                    names.Add(observableName);
                    // Channels are numbered from 1; a channel count of zero or less adds no
                    // per-channel names.
                    for (int i = 1; i <= channelsCount; i++)
                    {
                        observableName = new AnalysisObservableName(
                            regionPart, 
                            featureItem.Name + "[" + i + "]")
                                         {
                                             RegionClassDisplayName = regionPart,
                                             FeatureDisplayName = featureItem.LocalizedName + "[" + i + "]"
                                         };
                        names.Add(observableName);
                    }
                }

                observableName = new AnalysisObservableName(regionPart, "Ratio")
                                     {
                                         RegionClassDisplayName = regionPart,
                                         FeatureDisplayName = Localizer.Instance.GetString("S_Ratio", "Ratio")
                                     };
                names.Add(observableName);
            }

            return names;
        }

        /// <summary>
        /// Same layout as ConstructRoisObservableNames, but the identifiers are written directly in
        /// the underscore form that NormalizeScript produces, so a rewritten script refers to
        /// exactly these names.
        /// </summary>
        private static List<AnalysisObservableName> ConstructNormalRoisObservableNames([NotNull] GraphicLayer layer, int channelsCount)
        {
            if (layer == null)
            {
                return null;
            }

            var names = new List<AnalysisObservableName>();
            var region = "ROIS_" + layer.Usage;
            var regionClass = Localizer.Instance.GetString("S_ROIS", "ROIS") + "_" + layer.UsageLocalizedString;
            var observableName = new AnalysisObservableName(region, "Count")
                                     {
                                         RegionClassDisplayName = regionClass,
                                         FeatureDisplayName = Localizer.Instance.GetString("S_Count", "Count")
                                     };
            names.Add(observableName);

            foreach (var element in layer.Elements)
            {
                if (element.Metadata.ElementInfo == null)
                {
                    continue;
                }

                // For usage "Cell" and element "3" this gives "ROIS_Cell_3_", equal to
                // Normalize("ROIS.Cell[3]").
                var regionPart = region + "_" + element.DisplayId + "_";
                foreach (var featureItem in element.Metadata.ElementInfo.SelectedFeatures)
                {
                    // The display name keeps the bracketed form so users see the same labels as
                    // for the dotted names.
                    observableName = new AnalysisObservableName(regionPart, featureItem.Name + "_Count")
                    {
                        RegionClassDisplayName = region + "[" + element.DisplayId + "]",
                        FeatureDisplayName = featureItem.LocalizedName + "." + Localizer.Instance.GetString("S_Count", "Count")
                    };
                    names.Add(observableName);
                    for (int i = 1; i <= channelsCount; i++)
                    {
                        // "Area" on channel 2 becomes "Area_2_", matching the normalized form of
                        // "Area[2]".
                        observableName = new AnalysisObservableName(
                            regionPart,
                            featureItem.Name + "_" + i + "_")
                        {
                            RegionClassDisplayName = region + "[" + element.DisplayId + "]",
                            FeatureDisplayName = featureItem.LocalizedName + "[" + i + "]"
                        };
                        names.Add(observableName);
                    }
                }

                // Unlike the feature names, the "Ratio" entry shows the underscore identifier as
                // its region display name.
                observableName = new AnalysisObservableName(regionPart, "Ratio")
                {
                    RegionClassDisplayName = regionPart,
                    FeatureDisplayName = Localizer.Instance.GetString("S_Ratio", "Ratio")
                };
                names.Add(observableName);
            }

            return names;
        }
    }
}
