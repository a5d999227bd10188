/*
 * Exposes an image-analysis setting to scripts and COM clients by wrapping one core
 * ImageAnalysisSetting, held in the ias field, to which every property and method forwards.
 * Private switch mappings translate script-facing enum values to and from core enums, and each
 * mapping sends unlisted values to a fixed fallback. Region classes are created as pairs, a
 * Regions class with its Region part, and are later reached by name through small wrapper objects
 * that hold this setting. GetCode walks the current class tree and writes script lines for the
 * pairs, colours, channels and features. It then places that text on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;
using Enumerations = Zenlelio.Micro.Scripting.Enumerations;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Processing;
using System.ComponentModel;
using Zenlelio.Micro.Scripting.Enumerations;
using System.Text;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Derives from StandardOleMarshalObject, so COM clients reach the object through the standard
    /// OLE marshaler instead of the free-threaded marshaler, and calls are marshaled to the thread
    /// that created it.
    /// </summary>
    public class ZenImageAnalysisSetting : StandardOleMarshalObject
    {
        #region construction

        /// <summary>
        /// Chains to the type-based constructor with Default, so a parameterless instance wraps the
        /// built-in default setting; GetImageAnalysisSetting relies on this and then swaps in
        /// another core object.
        /// </summary>
        public ZenImageAnalysisSetting()
            : this(ZenAnalysisSettingType.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenImageAnalysisSetting"/> class.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        public ZenImageAnalysisSetting(ZenAnalysisSettingType settingType)
        {
            // Each script-facing type selects the built-in type of the same name, and any unlisted
            // value, including Default itself, falls to BuiltinAnalysisSettingType.Default. The
            // ias field initializer runs before this body, so the object it created is replaced
            // here.
            switch (settingType)
            {
                case ZenAnalysisSettingType.ExternalMask:
                    ias = new ImageAnalysisSetting(BuiltinAnalysisSettingType.ExternalMask);
                    break;
                case ZenAnalysisSettingType.Empty:
                    ias = new ImageAnalysisSetting(BuiltinAnalysisSettingType.Empty);
                    break;
                case ZenAnalysisSettingType.Binary:
                    ias = new ImageAnalysisSetting(BuiltinAnalysisSettingType.Binary);
                    break;
                case ZenAnalysisSettingType.WholeImage:
                    ias = new ImageAnalysisSetting(BuiltinAnalysisSettingType.WholeImage);
                    break;
                default:
                    ias = new ImageAnalysisSetting(BuiltinAnalysisSettingType.Default);
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenImageAnalysisSetting"/> class.
        /// </summary>
        /// <param name="segmenterName">Name of the segmenter.</param>
        public ZenImageAnalysisSetting(string segmenterName)
        {
            // The segmenter name is passed to the core unchanged; GetCode later reads the
            // segmenter source back from the script description and emits a call to this
            // constructor.
            ias = new ImageAnalysisSetting(segmenterName);
        }

        /// <summary>
        /// Gets the image analysis setting of the given image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>Returns the image analysis setting of the given image. Returns <c>null</c>, if the images has no analyzsis setting).</returns>
        public ZenImageAnalysisSetting GetImageAnalysisSetting(ZenImage image)
        {
            // A null image returns null before the helper is ever called.
            if (image == null)
            {
                return null;
            }
            ImageAnalysisSetting ias = ImageAnalysisSettingHelper.GetImageAnalysisSetting(image.Core);
            // The helper reports a missing setting as null, which is passed on, so callers must
            // test the result before use.
            if (ias == null)
            {
                return null;
            }
            // The default constructor first builds a Default core setting, then the object
            // initializer replaces it with the image's setting; the private field is reachable
            // here because this code runs inside the class.
            return new ZenImageAnalysisSetting() { ias = ias };
        }

        #endregion

        #region members

        #region image analysis settings
        /// <summary>
        /// Access to underlying <see cref="ImageAnalysisSetting"/> object.
        /// </summary>
        [ComVisible(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ImageAnalysisSetting Core
        {
            get { return ias; }
            // Replacing the core object redirects every later call on this wrapper, because all
            // members read ias at call time.
            set { ias = value; }
        }
        /// <summary>
        /// Enables or disables subdividing the image into smaller tiles before measurement/segmentation.
        /// </summary>
        public ZenImageAnalysisTilingMode TilingMode
        {
            // The getter maps core Tiling to Tiling and every other mode to NoTiling, so reading
            // a TilingDefault or AutoTiling setting and writing it back stores NoTiling.
            get
            { return ImageAnalysisTilingMode2ZenImageAnalysisTilingMode(ias.TilingMode); }
            set
            { ias.TilingMode = ZenImageAnalysisTilingMode2ImageAnalysisTilingMode(value); }
        }
        /// <summary>
        /// Sets the image tile size in pixels if image subdividing is enabled.
        /// </summary>
        public int TileSize
        {
            get
            { return ias.TileSize; }
            set
            { ias.TileSize = value; }
        }
        /// <summary>
        /// Gets or sets the maximum particle size.
        /// </summary>
        public double MaxParticleSize
        {
            get
            { return ias.MaxParticleSize; }
            set
            { ias.MaxParticleSize = value; }
        }
        /// <summary>
        /// Gets or sets whether frame graphics are generated.
        /// </summary>
        internal bool GenerateFrameGraphics
        {
            // Internal and not visible to scripts; it forwards straight to the core flag.
            get
            { return ias.GenerateFrameGraphics; }
            set
            { ias.GenerateFrameGraphics = value; }
        }
        #endregion

        #region region class support

        public ZenRegionClass GetRegionClass(string regionClassName)
        {
            // The type comes from GetRegionClassType, whose mapping turns every core type other
            // than Regions into Region. Only a name the core reports as Regions is rejected here.
            var rct = GetRegionClassType(regionClassName);
            if (rct != ZenRegionClassType.Region)
            {
                throw new ArgumentException("The region class is not of 'ZenRegionClassType.Region' type.");
            }
            // Each call creates a new wrapper holding this setting and the name, so two calls
            // return distinct objects for the same class.
            return new ZenRegionClass(this) { Name = regionClassName };
        }

        public ZenRegionsClass GetRegionsClass(string regionsClassName)
        {
            // Only the core Regions type passes, so any other type reported for the name raises
            // ArgumentException.
            var rct = GetRegionClassType(regionsClassName);
            if (rct != ZenRegionClassType.Regions)
            {
                throw new ArgumentException("The region class is not of 'ZenRegionClassType.Regions' type.");
            }
            return new ZenRegionsClass(this) { Name = regionsClassName };
        }

        #endregion

        #region core support

        /// <summary>
        /// Resets the Image Analysis Setting.
        /// </summary>
        public void Reset()
        {
            // Resets through the current core object, so ias still refers to the same instance
            // afterwards.
            ias.Reset();
        }

        /// <summary>
        /// Loads a Image Analysis Setting from file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void Load(string fileName)
        {
            // Loads through the current core object rather than replacing it, so ias keeps
            // referring to the same instance.
            this.Core.Load(fileName);
        }

        /// <summary>
        /// Loads a Image Analysis Setting from file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="dir">Profile or user directory.</param>
        public void Load(string fileName, ZenImageAnalysisSettingDirectory dir)
        {
            // The directory maps Workgroup to Workgroup and every other value to User.
            this.Core.Load(fileName, ZenImageAnalysisSettingDirectory2ImageAnalysisSettingDirectory(dir));
        }

        /// <summary>
        /// Saves a Image Analysis Setting.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void Save(string fileName)
        {
            this.Core.Save(fileName);
        }

        /// <summary>
        /// Saves a Image Analysis Setting.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="dir">Profile or user directory.</param>
        public void Save(string fileName, ZenImageAnalysisSettingDirectory dir)
        {
            // Uses the same directory mapping as Load, so an unlisted directory value saves under
            // User.
            this.Core.Save(fileName, ZenImageAnalysisSettingDirectory2ImageAnalysisSettingDirectory(dir));
        }

        /// <summary>
        /// Adds the analyzer protocol step.
        /// </summary>
        public void AddAnalyzerStep(ZenAnalyzerStepAddType analyzerStepType)
        {
            this.Core.AddAnalyzerStep(ZenAnalyzerStepAddType2AnalyzerStepAddType(analyzerStepType));
        }

        /// <summary>
        /// Removes the analyzer protocol step.
        /// </summary>
        public void RemoveAnalyzerStep(ZenAnalyzerStepRemoveType analyzerStepType)
        {
            this.Core.RemoveAnalyzerStep(ZenAnalyzerStepRemoveType2AnalyzerStepRemoveType(analyzerStepType));
        }

        /// <summary>
        /// Sets the analyzer protocol step.
        /// </summary>
        /// <param name="analyzerStepType">Type of the analyzer step.</param>
        /// <param name="mustexecute">if set to <c>true</c> [mustexecute].</param>
        /// <param name="isinteractive">if set to <c>true</c> [isinteractive].</param>
        public void SetAnalyzerStep(ZenAnalyzerStepType analyzerStepType, bool mustexecute, bool isinteractive)
        {
            // The script step names differ from the core ones: Class selects SplitFraction, Frame
            // selects Segmentation, Interactive selects MeasurementInternal and TilingSetup
            // selects Tiling. An unlisted value selects None.
            this.Core.SetAnalyzerStep(ZenAnalyzerStepType2AnalyzerStepType(analyzerStepType), mustexecute, isinteractive);
        }

        #endregion

        #region Advanced Stuff

        /// <summary>
        /// Adds a Regions class and its Region part from the core's template without a parent name;
        /// GetCode emits this five-argument form when a Regions class's parent is the root.
        /// </summary>
        public void AddRegionClassPair(string regionsClassName, int regionsClassID, string regionClassName, int regionClassID, string imageChannelName)
        {
            ias.AddRegionClassPairFromTemplate(regionsClassName, regionsClassID, regionClassName, regionClassID, imageChannelName);
        }

        /// <summary>
        /// Works like the five-argument form, but passes a parent class name first; GetCode emits
        /// it for any Regions class whose parent is not the root.
        /// </summary>
        public void AddRegionClassPair(string parentClassName, string regionsClassName, int regionsClassID, string regionClassName, int regionClassID, string imageChannelName)
        {
            ias.AddRegionClassPairFromTemplate(parentClassName, regionsClassName, regionsClassID, regionClassName, regionClassID, imageChannelName);
        }

        public void RemoveRegionClass(string className)
        {
            // Removal is delegated to the core's RemoveNodeComplete and is keyed only by class
            // name.
            ias.RemoveNodeComplete(className);
        }

        /// <summary>
        /// Gets all names of the all available region classes.
        /// </summary>
        public string[] GetRegionClassNames()
        {
            // Names come from the core's GetRegionClassNamesExceptRoot and are copied into a fresh
            // array, so later changes to the setting do not alter the returned array.
            IEnumerable<string> enumRC = ias.GetRegionClassNamesExceptRoot();
            return (IEnumerableToStringArray(enumRC));
        }

        /// <summary>
        /// Gets all names of the all available region classes.
        /// </summary>
        public string[] GetRegionClassNames(ZenRegionClassType type)
        {
            // The filter type is mapped first, and any value other than Regions becomes Region.
            RegionClassType rct = ZenRegionClassType2RegionClassType(type);
            IEnumerable<string> enumRC = ias.GetRegionClassNames(rct);
            return (IEnumerableToStringArray(enumRC));
        }
        /// <summary>
        /// IEnumerable<string> -> string[] 
        /// </summary>
        /// <param name="ienumerable">The ienumerable.</param>
        /// <returns></returns>
        private string[] IEnumerableToStringArray(IEnumerable<string> ienumerable)
        {
            // The sequence is walked twice, once to size the array and once to fill it, so it must
            // yield the same items in both passes. With three names, the first pass gives count 3,
            // the array gets length 3 and the second pass writes indexes 0, 1 and 2. A second pass
            // that yields more items than the first would run past the array's end.
            int count = 0;
            foreach (var item in ienumerable)
            {
                count++;
            }
            string[] ret = new string[count];
            // count is reset so it can serve as the write index for the second pass.
            count = 0;
            foreach (var item in ienumerable)
            {
                ret[count] = item;
                count++;
            }
            return (ret);
        }

        public ZenRegionClassType GetRegionClassType(string className)
        {
            // The result is Regions only when the core reports Regions, and Region in every other
            // case.
            RegionClassType rct = ias.GetRegionClassType(className);
            ZenRegionClassType ret = RegionClassType2ZenRegionClassType(rct);
            return (ret);
        }

        /// <summary>
        /// The internal accessors from here on read or write one attribute of a class by name on
        /// the core and are not exposed to scripts.
        /// </summary>
        internal void SetRegionClassID(string className, int id)
        {
            ias.SetRegionClassID(className, id);
        }

        internal int GetRegionClassID(string className)
        {
            int id = ias.GetRegionClassID(className);
            return (id);
        }

        internal void SetRegionClassColor(string className, Color color)
        {
            // The full Color is stored, but GetCode writes only its R, G and B bytes, so alpha is
            // not reproduced in generated code.
            ias.SetRegionClassColor(className, color);
        }

        internal Color GetRegionClassColor(string className)
        {
            Color color = ias.GetRegionClassColor(className);
            return (color);
        }

        internal void SetRegionClassImageChannelName(string className, string imageChannelName)
        {
            ias.SetRegionClassImageChannelName(className, imageChannelName);
        }

        internal string GetRegionClassImageChannelName(string className)
        {
            string name = ias.GetRegionClassImageChannelName(className);
            return name;
        }

        public void ClearFeatures()
        {
            // Clears measurement features on every class; the overload that takes a name limits
            // this to that class, and the draw-feature pair below works the same way.
            ias.ClearFeatures();
        }

        internal void ClearFeatures(string className)
        {
            ias.ClearFeatures(className);
        }

        public void ClearDrawFeatures()
        {
            ias.ClearDrawFeatures();
        }

        internal void ClearDrawFeatures(string className)
        {
            ias.ClearDrawFeatures(className);
        }

        public void CopyFeaturesToAllRegionClasses(string classNameSource)
        {
            // Copies the source class's features to the other classes; the mode argument selects
            // measurement features here and draw features in CopyDrawFeaturesToAllRegionClasses.
            ias.CopyFeatures(classNameSource, CopyFeaturesModes.Features);
        }

        public void CopyDrawFeaturesToAllRegionClasses(string classNameSource)
        {
            ias.CopyFeatures(classNameSource, CopyFeaturesModes.DrawFeatures);
        }

        #endregion

        #region Code Gen

        public string GetCode()
        {
            StringBuilder sb = new StringBuilder();
            // The segmenter source is quoted into the first emitted line, which creates a setting
            // from that source.
            string source = ias.ScriptDescription.SegmenterSource;
            // pythonCode is fixed to true, so line ends are empty and display flags are written as
            // True.
            bool pythonCode = true;
            if (pythonCode)
            {
                // With source S, the first line reads ias=ZenImageAnalysisSetting("S") followed by
                // CRLF.
                sb.AppendFormat("ias=ZenImageAnalysisSetting(\"{0}\")\r\n", source);
            }
            else
            {
                sb.AppendFormat("ZenImageAnalysisSetting ias=new ZenImageAnalysisSetting(\"{0}\");\r\n");
            }
            // The generated script clears features and draw features right after construction, so
            // only the features appended below remain on each class.
            sb.AppendFormat("ias.ClearFeatures()\r\n");
            sb.AppendFormat("ias.ClearDrawFeatures()\r\n");
            // Only Regions entries are handled at the top level, and each of their parts is
            // emitted as one pair, so Region classes appear in the output only through their
            // Regions parent.
            var list = ias.GetRegionClassList(true, true);
            foreach (var item1 in list)
            {
                if (item1.RegionClassType == RegionClassType.Collection)
                {
                    foreach (var item2 in item1.Parts)
                    {
                        AppendRegionClassCode(sb, item1, item2, pythonCode);
                    }
                }
            }
            string ret = sb.ToString();
            // WPF Clipboard.SetText needs an STA thread, so calling GetCode from another thread
            // throws before the text is returned.
            System.Windows.Clipboard.SetText(ret);
            return ret;
        }

        private static string GetLineEnd(bool pythonCode)
        {

            // Python statements take no terminator; the C# form ends with a semicolon.
            if (pythonCode)
            {
                return ("");
            }
            return (";");
        }

        private void AppendRegionClassCode(StringBuilder sb, RegionClass rc1, RegionClass rc2, bool pythonCode)
        {

            // The parent lookup picks the overload: a Regions class directly under the root
            // produces the five-argument call, and a nested one produces the six-argument call
            // with the parent's name first. For classes A (ID 1) and B (ID 2) under the root, with
            // channel C, the line reads ias.AddRegionClassPair("A", 1, "B", 2, "C").
            RegionClass parent = ias.GetRegionClassParent(rc1.ID);
            if (parent == ias.Root)
            {
                sb.AppendFormat("ias.AddRegionClassPair(\"{0}\", {1}, \"{2}\", {3}, \"{4}\"){5}\r\n",
                    rc1.Name, rc1.ID, rc2.Name, rc2.ID, rc2.ImageChannelName, GetLineEnd(pythonCode));
            }
            else
            {
                sb.AppendFormat("ias.AddRegionClassPair(\"{0}\", \"{1}\", {2}, \"{3}\", {4}, \"{5}\"){6}\r\n",
                    parent.Name, rc1.Name, rc1.ID, rc2.Name, rc2.ID, rc2.ImageChannelName, GetLineEnd(pythonCode));
            }
            // These lookups throw ArgumentException if rc1 is not reported as Regions or rc2 is
            // reported as Regions, which stops generation before this pair's colour lines are
            // written.
            ZenRegionsClass zrc1 = GetRegionsClass(rc1.Name);
            ZenRegionClass zrc2 = GetRegionClass(rc2.Name);
            Color c1 = rc1.Color;
            // Only R, G and B are written: for pure red the text is ZenColor.FromRgb( 255, 0, 0 ),
            // and any alpha value is dropped.
            string cc1 = string.Format("ZenColor.FromRgb( {0}, {1}, {2} )", c1.R, c1.G, c1.B);
            sb.AppendFormat("ias.GetRegionsClass(\"{0}\").Color={1}{2}\r\n", rc1.Name, cc1, GetLineEnd(pythonCode));
            // The Regions class's features are written between its colour line and the part's
            // lines, so each class's settings stay grouped in the output.
            AppendFeatures(sb, rc1, pythonCode);
            Color c2 = rc2.Color;
            string cc2 = string.Format("ZenColor.FromRgb( {0}, {1}, {2} )", c2.R, c2.G, c2.B);
            sb.AppendFormat("ias.GetRegionClass(\"{0}\").Color={1}{2}\r\n", rc2.Name, cc2, GetLineEnd(pythonCode));
            sb.AppendFormat("ias.GetRegionClass(\"{0}\").ImageChannelName=\"{1}\"{2}\r\n", rc2.Name, rc2.ImageChannelName, GetLineEnd(pythonCode));
            AppendFeatures(sb, rc2, pythonCode);
        }

        private void AppendFeatures(StringBuilder sb, RegionClass rc, bool pythonCode)
        {
            // A feature is classified only by whether its name appears in an enum's name list,
            // checked in order: geometric, then image, then intensity for features with an image
            // channel. The image feature names are shared by both branches.
            List<string> imageFeaturesNames = new List<string>();
            foreach (string name in Enum.GetNames(typeof(ZenImageFeatures)))
            {
                imageFeaturesNames.Add(name);
            }

            // Any type other than Region is treated as a Regions class and written through
            // GetRegionsClass with the Regions feature enums.
            if (rc.RegionClassType != RegionClassType.Single)
            {
                List<string> geoFeaturesNames = new List<string>();
                foreach (string name in Enum.GetNames(typeof(ZenRegionsFeaturesGeometric)))
                {
                    geoFeaturesNames.Add(name);
                }
                List<string> intFeaturesNames = new List<string>();
                foreach (string name in Enum.GetNames(typeof(ZenRegionsFeaturesIntensity)))
                {
                    intFeaturesNames.Add(name);
                }
                foreach (MeasurementFeatureInfo mfi in rc.Features.Features)
                {
                    // A display-enabled feature gets a trailing True argument before the closing
                    // parenthesis; otherwise the call closes right after its arguments. For a
                    // geometric feature F on class A with display on, the line reads
                    // ias.GetRegionsClass("A").AddFeature(ZenRegionsFeaturesGeometric.F, True).
                    string defineRest = (mfi.IsDisplayEnabled ? (pythonCode ? ", True)" : ", true)") : ")");
                    // Find, if the RegionsClass features is geometric.
                    if (geoFeaturesNames.Contains(mfi.Name))
                    {
                        sb.AppendFormat("ias.{0}(\"{1}\").AddFeature({2}.{3}{4}{5}\r\n",
                            "GetRegionsClass", rc.Name, "ZenRegionsFeaturesGeometric", mfi.Name, defineRest, GetLineEnd(pythonCode));
                    }
                    else if (imageFeaturesNames.Contains(mfi.Name))
                    {
                        sb.AppendFormat("ias.{0}(\"{1}\").AddFeature({2}.{3}{4}{5}\r\n",
                            "GetRegionsClass", rc.Name, "ZenImageFeatures", mfi.Name, defineRest, GetLineEnd(pythonCode));
                    }
                    else if (mfi.HasImageChannel)
                    {
                        // A name that matches neither list is written as an intensity feature,
                        // with its channel name as the second argument, only when it carries an
                        // image channel. A feature with no channel and no matching name produces
                        // no line.
                        sb.AppendFormat("ias.{0}(\"{1}\").AddFeature({2}.{3}, \"{4}\"{5}{6}\r\n",
                            "GetRegionsClass", rc.Name, "ZenRegionsFeaturesIntensity", mfi.Name, mfi.ImageChannelName, defineRest, GetLineEnd(pythonCode));
                    }
                }
            }
            else
            {
                // Region classes are checked against their own geometric, intensity and draw enum
                // name lists instead of the Regions ones.
                List<string> geoFeaturesNames = new List<string>();
                List<string> intFeaturesNames = new List<string>();
                List<string> drawFeaturesNames = new List<string>();
                foreach (string name in Enum.GetNames(typeof(ZenRegionFeaturesGeometric)))
                {
                    geoFeaturesNames.Add(name);
                }
                foreach (string name in Enum.GetNames(typeof(ZenRegionFeaturesIntensity)))
                {
                    intFeaturesNames.Add(name);
                }
                foreach (string name in Enum.GetNames(typeof(ZenRegionFeaturesDraw)))
                {
                    drawFeaturesNames.Add(name);
                }
                foreach (MeasurementFeatureInfo mfi in rc.Features.Features)
                {
                    string defineRest = (mfi.IsDisplayEnabled ? (pythonCode ? ", True)" : ", true)") : ")");
                    if (geoFeaturesNames.Contains(mfi.Name))
                    {
                        sb.AppendFormat("ias.{0}(\"{1}\").AddFeature({2}.{3}{4}{5}\r\n",
                            "GetRegionClass", rc.Name, "ZenRegionFeaturesGeometric", mfi.Name, defineRest, GetLineEnd(pythonCode));
                    }
                    else if (imageFeaturesNames.Contains(mfi.Name))
                    {
                        sb.AppendFormat("ias.{0}(\"{1}\").AddFeature({2}.{3}{4}{5}\r\n",
                            "GetRegionClass", rc.Name, "ZenImageFeatures", mfi.Name, defineRest, GetLineEnd(pythonCode));
                    }
                    else if (mfi.HasImageChannel)
                    {
                        // Red, Green and Blue are written as an explicit ZenImageComponent
                        // argument, and any other component string is left out of the call; the
                        // match is on exact, case-sensitive strings.
                        bool explicitCompoment = false; // default can be ommitted 
                        switch (mfi.ImageComponent)
                        {
                            case "Red":
                            case "Green":
                            case "Blue":
                                explicitCompoment = true;
                                break;
                        }
                        if (explicitCompoment)
                        {
                            sb.AppendFormat("ias.{0}(\"{1}\").AddFeature({2}.{3}, \"{4}\", ZenImageComponent.{5}{6}{7}\r\n",
                                "GetRegionClass", rc.Name, "ZenRegionFeaturesIntensity", mfi.Name, mfi.ImageChannelName, mfi.ImageComponent, defineRest, GetLineEnd(pythonCode));
                        }
                        else
                        {
                            sb.AppendFormat("ias.{0}(\"{1}\").AddFeature({2}.{3}, \"{4}\"{5}{6}\r\n",
                                "GetRegionClass", rc.Name, "ZenRegionFeaturesIntensity", mfi.Name, mfi.ImageChannelName, defineRest, GetLineEnd(pythonCode));
                        }
                    }
                }
                // Draw features are emitted only for Region classes; the Regions branch writes
                // none.
                foreach (MeasurementFeatureInfo mfi in rc.DrawFeatures.Features)
                {
                    string defineRest = (mfi.IsDisplayEnabled ? (pythonCode ? ", True)" : ", true)") : ")");
                    sb.AppendFormat("ias.{0}(\"{1}\").AddDrawFeature({2}.{3}{4}{5}\r\n",
                        "GetRegionClass", rc.Name, "ZenDrawFeatures", mfi.Name, defineRest, GetLineEnd(pythonCode));
                }
            }
        }
        #endregion
        #endregion

        #region framework methods

        /// <summary>
        /// Gray and every unlisted core component map to Gray, and the reverse mapping mirrors
        /// this, so the four listed values round-trip unchanged.
        /// </summary>
        internal static ZenImageComponent ImageComponent2ZenImageComponent(ImageComponent type)
        {
            ZenImageComponent ret;
            switch (type)
            {
                case ImageComponent.Blue: ret = ZenImageComponent.Blue; break;
                case ImageComponent.Green: ret = ZenImageComponent.Green; break;
                case ImageComponent.Red: ret = ZenImageComponent.Red; break;
                case ImageComponent.Gray:
                default:
                    ret = ZenImageComponent.Gray; break;
            }
            return (ret);
        }

        internal static ImageComponent ZenImageComponent2ImageComponent(ZenImageComponent type)
        {
            ImageComponent ret;
            switch (type)
            {
                case ZenImageComponent.Blue: ret = ImageComponent.Blue; break;
                case ZenImageComponent.Green: ret = ImageComponent.Green; break;
                case ZenImageComponent.Red: ret = ImageComponent.Red; break;
                case ZenImageComponent.Gray:
                default:
                    ret = ImageComponent.Gray; break;
            }
            return (ret);
        }

        /// <summary>
        /// MeasureFrame maps to MeasureFrame, and every other value maps to ImageChannel, in both
        /// directions.
        /// </summary>
        internal static ZenSegmentSourceType SegmentSourceType2ZenSegmentSourceType(SegmentSourceType type)
        {
            ZenSegmentSourceType ret;
            switch (type)
            {
                case SegmentSourceType.MeasureFrame: ret = ZenSegmentSourceType.MeasureFrame; break;
                case SegmentSourceType.ImageChannel:
                default:
                    ret = ZenSegmentSourceType.ImageChannel; break;
            }
            return (ret);
        }

        internal static SegmentSourceType ZenSegmentSourceType2SegmentSourceType(ZenSegmentSourceType type)
        {
            SegmentSourceType ret;
            switch (type)
            {
                case ZenSegmentSourceType.MeasureFrame: ret = SegmentSourceType.MeasureFrame; break;
                case ZenSegmentSourceType.ImageChannel:
                default:
                    ret = SegmentSourceType.ImageChannel; break;
            }
            return (ret);
        }

        /// <summary>
        /// RegionClassType -- > ZenRegionClassType
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static private ZenRegionClassType RegionClassType2ZenRegionClassType(RegionClassType type)
        {
            ZenRegionClassType ret;
            switch (type)
            {
                case RegionClassType.Collection: ret = ZenRegionClassType.Regions; break;
                case RegionClassType.Single:
                default:
                    ret = ZenRegionClassType.Region; break;
            }
            return (ret);
        }

        /// <summary>
        /// ZenRegionClassType -- > RegionClassType
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static private RegionClassType ZenRegionClassType2RegionClassType(ZenRegionClassType type)
        {
            RegionClassType ret;
            switch (type)
            {
                case ZenRegionClassType.Regions: ret = RegionClassType.Collection; break;
                case ZenRegionClassType.Region:
                default:
                    ret = RegionClassType.Single; break;
            }
            return (ret);
        }

        /// <summary>
        /// ImageAnalysisTilingMode -- > ZenImageAnalysisTilingMode
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static private ZenImageAnalysisTilingMode ImageAnalysisTilingMode2ZenImageAnalysisTilingMode(ImageAnalysisTilingMode type)
        {
            ZenImageAnalysisTilingMode ret;
            switch (type)
            {
                case ImageAnalysisTilingMode.Tiling: ret = ZenImageAnalysisTilingMode.Tiling; break;

                case ImageAnalysisTilingMode.NoTiling:
                default:
                    ret = ZenImageAnalysisTilingMode.NoTiling; break;
            }
            return (ret);
        }

        /// <summary>
        /// ZenImageAnalysisTilingMode -- > ImageAnalysisTilingMode
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static private ImageAnalysisTilingMode ZenImageAnalysisTilingMode2ImageAnalysisTilingMode(ZenImageAnalysisTilingMode type)
        {
            // This wrapper can store only Tiling or NoTiling, because every value other than
            // Tiling becomes NoTiling.
            ImageAnalysisTilingMode ret;
            switch (type)
            {
                case ZenImageAnalysisTilingMode.Tiling: ret = ImageAnalysisTilingMode.Tiling; break;
                case ZenImageAnalysisTilingMode.NoTiling:
                default:
                    ret = ImageAnalysisTilingMode.NoTiling; break;
            }
            return (ret);
        }

        /// <summary>
        /// ZenAnalyzerStepType -- > AnalyzerStepType
        /// </summary>
        private static AnalyzerStepType ZenAnalyzerStepType2AnalyzerStepType(ZenAnalyzerStepType type)
        {
            AnalyzerStepType ret;
            switch (type)
            {
                case ZenAnalyzerStepType.Class: ret = AnalyzerStepType.Class; break;
                case ZenAnalyzerStepType.Condition: ret = AnalyzerStepType.Condition; break;
                case ZenAnalyzerStepType.Features: ret = AnalyzerStepType.Features; break;
                case ZenAnalyzerStepType.Frame: ret = AnalyzerStepType.Frame; break;
                case ZenAnalyzerStepType.Interactive: ret = AnalyzerStepType.Interactive; break;
                case ZenAnalyzerStepType.TilingSetup: ret = AnalyzerStepType.TilingSetup; break;
                default:
                    ret = (AnalyzerStepType)Enum.Parse(typeof(AnalyzerStepType), type.ToString()); break;
            }
            return (ret);
        }

        static private AnalyzerStepAddType ZenAnalyzerStepAddType2AnalyzerStepAddType(ZenAnalyzerStepAddType type)
        {
            AnalyzerStepAddType ret = AnalyzerStepAddType.TilingSetup;
            return (ret);
        }

        private static AnalyzerStepRemoveType ZenAnalyzerStepRemoveType2AnalyzerStepRemoveType(ZenAnalyzerStepRemoveType type)
        {
            // ret starts as TilingSetup, so TilingSetup and any value not matched by the cases below
            // yield TilingSetup.
            AnalyzerStepRemoveType ret = AnalyzerStepRemoveType.TilingSetup;
            switch (type)
            {
                case ZenAnalyzerStepRemoveType.Class: ret = AnalyzerStepRemoveType.Class; break;
                case ZenAnalyzerStepRemoveType.Features: ret = AnalyzerStepRemoveType.Features; break;
                case ZenAnalyzerStepRemoveType.Frame: ret = AnalyzerStepRemoveType.Frame; break;
                case ZenAnalyzerStepRemoveType.TilingSetup: ret = AnalyzerStepRemoveType.TilingSetup; break;
            }
            return (ret);
        }

        private static ImageAnalysisSettingDirectory ZenImageAnalysisSettingDirectory2ImageAnalysisSettingDirectory(ZenImageAnalysisSettingDirectory type)
        {
            ImageAnalysisSettingDirectory ret;
            switch (type)
            {
                case ZenImageAnalysisSettingDirectory.Workgroup: ret = ImageAnalysisSettingDirectory.Workgroup; break;
                case ZenImageAnalysisSettingDirectory.User:
                default:
                    ret = ImageAnalysisSettingDirectory.User; break;
            }
            return (ret);
        }

        private static ZenFrameMode FrameMode2ZenFrameMode(FrameMode type)
        {
            ZenFrameMode ret;
            switch (type)
            {
                // Cut is the fallback for unlisted values in both frame-mode mappings, and the
                // other two values round-trip unchanged.
                case FrameMode.Inside: ret = ZenFrameMode.Inside; break;
                case FrameMode.InsideOn: ret = ZenFrameMode.InsideOn; break;
                case FrameMode.Cut:
                default:
                    ret = ZenFrameMode.Cut; break;
            }
            return (ret);
        }

        private static FrameMode ZenFrameMode2FrameMode(ZenFrameMode type)
        {
            FrameMode ret;
            switch (type)
            {
                case ZenFrameMode.Inside: ret = FrameMode.Inside; break;
                case ZenFrameMode.InsideOn: ret = FrameMode.InsideOn; break;
                case ZenFrameMode.Cut:
                default:
                    ret = FrameMode.Cut; break;
            }
            return (ret);
        }

        #endregion

        /// <summary>
        /// The single core object every member forwards to; this initializer runs before each
        /// constructor body, and the type-based and name-based constructors then replace it.
        /// </summary>
        private ImageAnalysisSetting ias = new ImageAnalysisSetting();

        #region object based
        /// <summary>
        /// Gets or sets the mode of the measure frame.
        /// </summary>
        /// <value>The measure frame mode.</value>
        public ZenFrameMode MeasureFrameMode
        {
            // Reads and writes go to the core's MeasureFrame each time, so no frame state is kept
            // in this wrapper.
            get { return FrameMode2ZenFrameMode(this.Core.MeasureFrame.FrameMode); }
            set { this.Core.MeasureFrame.FrameMode = ZenFrameMode2FrameMode(value); }
        }

        public bool IsFrameMaximize
        {
            get { return this.Core.MeasureFrame.IsFrameMaximize; }
            set { this.Core.MeasureFrame.IsFrameMaximize = value; }
        }

        /// <summary>
        /// Gets the frame graphics object.
        /// </summary>
        /// <value>The frame graphics object.</value>
        public ZenGraphics FrameGraphics
        {
            get
            {
                // Each read builds a new ZenGraphics that wraps every element of the frame layer
                // with the "Edit" argument, so changing the frame means assigning a collection to
                // the setter.
                ZenGraphics ret = new ZenGraphics();
                GraphicLayer glay = this.Core.MeasureFrame.GraphicLayer;
                GraphicElementCollection gec = glay.Elements;
                foreach (GraphicElement ge in gec)
                {
                    ZenGraphic zge = new ZenGraphic(ge, "Edit");
                    ret.Add(zge);
                }
                return (ret);
            }
            set
            {
                ZenGraphics zg = value;
                GraphicLayer glay = this.Core.MeasureFrame.GraphicLayer;
                GraphicElementCollection gec = glay.Elements;
                // The layer is cleared before the loop, so afterwards it holds exactly the Core
                // elements of the assigned collection, in enumeration order.
                gec.Clear();
                foreach (ZenGraphic zge in zg)
                {
                    gec.Add(zge.Core);
                }
            }
        }
        #endregion
    }
}
