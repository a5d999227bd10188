/*
 * Prepares, inspects and saves image analysis settings: it builds the fixed step sequence and
 * region class trees, and checks that an image's display channels and a mask image's channels
 * cover what the setting's classes, features and conditions need. It also resolves plug-in
 * analysis objects by key. Most routines walk the class tree through GetRegionClassList and read
 * channel names from an image document's display setting, so both sides of each check come from
 * the same sources. Default settings are built, completed with channel names and colours, then
 * saved under the setting folder with a fixed extension. The code generators walk the tree
 * breadth-first, so each class is emitted after its parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Auxiliary functions of analysis setting
    /// </summary>
    public static class ImageAnalysisSettingHelper
    {
        #region Functions
        /// <summary>
        /// Initialize the analysis steps in an image analysis setting
        /// </summary>
        /// <param name="ias">given image analysis setting instance</param>
        public static void InitializeAnalysisSteps(ImageAnalysisSetting ias)
        {
            // The steps are rebuilt in place on the setting's own collection. When the setting has
            // no collection there is nothing to fill, and the current step is left as it was.
            AnalysisStepCollection asc = ias.AnalysisStepCollection;
            if (asc == null)
            {
                return;
            }
            //
            asc.Clear();
            //
            asc.Add(new AnalysisStep("Class", false, false));
            asc.Add(new AnalysisStep("Frame"));
            asc.Add(new AnalysisStep("Segmentation"));
            asc.Add(new AnalysisStep("Condition"));
            asc.Add(new AnalysisStep("Interactive"));
            asc.Add(new AnalysisStep("Features", false, false));
            asc.Add(new AnalysisStep("Measure", false, false));
            //
            if (ias.AnalysisStepCollection.Count > 0)
            {
                // After the adds, the first step ("Class") becomes current, so a freshly
                // initialised setting starts at the class step.
                ias.CurrentAnalysisStep = asc[0];
            }
            else
            {
                ias.CurrentAnalysisStep = null;
            }
        }//InitializeAnalysisSteps

        /// <summary>
        /// Pushes the setting's measure frame and a copy of its region class tree into the
        /// measurement parameters, then lets them recompute. UpdateParameters must come last so
        /// that it sees the copied frame and tree. The tree copy adds children to whatever the
        /// target root already holds.
        /// </summary>
        public static void SetParameters( ImageAnalysisSetting ias, Measure2dParameters mparas )
        {
            // set parameters
            mparas.MeasureFrame = ias.MeasureFrame;

            // Copy region class
            Copy(ias.Root, mparas.RegionClassNodeRoot);

            // update parameters
            mparas.UpdateParameters();

        }// SetParameters

        /// <summary>
        /// Get a new RegionClassNode instance from given RegionClass instance.
        /// </summary>
        /// <param name="rc">given RegionClass instance</param>
        /// <returns>RegionClassNode instance</returns>
        public static RegionClassNode GetRegionClassNode(RegionClass rc)
        {
            // The node starts empty, so the result holds only the copied class and its whole
            // subtree.
            RegionClassNode rcn = new RegionClassNode();
            Copy1(rc, rcn);
            return rcn;
        }//GetRegionClassNode

        /// <summary>
        /// Public entry to the recursive copy. It fills an existing node rather than creating one,
        /// and leaves it untouched when either argument is null.
        /// </summary>
        public static void Copy(RegionClass rc, RegionClassNode rcn)
        {
            Copy1(rc, rcn);
        }//Copy

        /// <summary>
        /// Depth-first copy of one class and its subtree. The five scalar properties are copied
        /// onto the destination; then, for each source child, a new node is created, attached under
        /// the destination and filled recursively. Only name, image channel name, class type, ID
        /// and colour are copied; features, parameters and conditions are not carried into the node
        /// tree. Children are appended, so the destination keeps any parts it already had.
        /// </summary>
        private static void Copy1(RegionClass rcSrc, RegionClassNode rcDst)
        {
            // A null on either side ends this branch without error, which also stops the recursion
            // at that point.
            if (rcSrc == null || rcDst == null)
            {
                return;
            }

            rcDst.Name = rcSrc.Name;
            rcDst.ImageChannelName = rcSrc.ImageChannelName;
            rcDst.RegionClassType = rcSrc.RegionClassType;
            rcDst.ID = rcSrc.ID;
            rcDst.Color = rcSrc.Color;

            foreach (RegionClass rcChildSrc in rcSrc.Parts)
            {
                // The child is attached before it is filled. The order does not change the result,
                // because the recursive call fills the same node through its reference.
                RegionClassNode rcnNew = new RegionClassNode();
                rcDst.Parts.Add(rcnNew);
                Copy1(rcChildSrc, rcnNew);
            }
        }//Copy1

        /// <summary>
        /// Append all the features of a given image analysis setting to the given list
        /// </summary>
        /// <param name="ias"></param>
        /// <param name="mlist"></param>
        internal static void AppendFeatures(ImageAnalysisSetting ias, List<MeasurementFeatureInfo> mlist)
        {
            // Collects the features of every class returned by GetRegionClassList(true, true). The
            // list is appended to, not cleared, and features repeated across classes are all kept.
            IList<RegionClass> list = ias.GetRegionClassList(true, true);
            foreach (RegionClass rc in list)
            {
                foreach (MeasurementFeatureInfo mfi in rc.Features.Features)
                {
                    mlist.Add(mfi);
                }
            }
        }//AppendFeatures

        /// <summary>
        /// Get certain prepare type of given image analysis setting
        /// </summary>
        /// <param name="ias">given analysis setting instance</param>
        /// <returns>FeaturePrepareType</returns>
        public static FeaturePrepareType GetFeaturePrepareType(ImageAnalysisSetting ias)
        {
            // Starting from None means a setting with no features, or only unregistered ones,
            // yields None.
            FeaturePrepareType fpt = FeaturePrepareType.None;

            List<MeasurementFeatureInfo> mlist = new List<MeasurementFeatureInfo>();
            AppendFeatures(ias, mlist);

            // Feature names are looked up in the registry of available region features; names not
            // registered there contribute nothing.
            AvailableMeasurementFeatureInfoCollection amfiCol = FeatureManager.Instance.AvailableRegionFeatures;

            foreach (MeasurementFeatureInfo mfi in mlist)
            {
                if (amfiCol.Contains(mfi.Name))
                {
                    FeaturePrepareType fptTemp = amfiCol[mfi.Name].FeaturePrepareType;
                    // The result is the bitwise union of the prepare flags of all used features.
                    // For example, one feature needing flag A and another needing flag B give A |
                    // B, and a repeated feature adds nothing new.
                    fpt |= fptTemp;
                }
            }

            return fpt;
        }//GetFeaturePrepareType

        /// <summary>
        /// Get region class by segment source type
        /// </summary>
        /// <param name="ias">given analysis setting object</param>
        /// <param name="segmentSourceType">given segment source type </param>
        /// <returns>the first region class matching</returns>
        internal static RegionClass GetRegionClassAtSegmentSourceType(ImageAnalysisSetting ias, SegmentSourceType segmentSourceType)
        {
            // Returns the first class, in GetRegionClassList(true, true) order, whose segment
            // source type matches, or null when none does; later matches are ignored.
            IList<RegionClass> list = ias.GetRegionClassList(true, true);
            foreach (RegionClass rc in list)
            {
                if (rc.SegmentSourceType == segmentSourceType)
                {
                    return rc;
                }
            }//foreach
            return null;
        }//GetRegionClassAtSegmentSourceType

        /// <summary>
        /// Get region class count of given image analysis setting
        /// </summary>
        /// <param name="ias">given analysis setting instance</param>
        /// <returns>count</returns>
        public static int GetSingleRegionClassCount(ImageAnalysisSetting ias)
        {
            // Counts the entries of the (false, true) class list, the same list that
            // SetDefaultImageChannel and PhaseChannelCheck walk; an empty list gives 0.
            int count = 0;
            IList<RegionClass> list = ias.GetRegionClassList(false, true);
            foreach (RegionClass rc in list)
            {
                count++;
            }
            return count;
        }//GetSingleRegionClassCount

        /// <summary>
        /// Is certain flag for remove on or off to all regions
        /// </summary>
        /// <param name="ias">given image analysis setting instance</param>
        /// <param name="isProtected">true or false</param>
        public static void SetProtectedRemove(ImageAnalysisSetting ias, bool isProtected)
        {
            // Passing null as the class makes the overload below start from the root, so the flag
            // covers the whole tree.
            SetProtectedRemove(ias, null, isProtected);
        }//SetProtectedRemove

        /// <summary>
        /// Is certain flag for remove on or off to all regions in a class tree
        /// </summary>
        /// <param name="ias">given image analysis setting instance</param>
        /// <param name="rc">given region class instance</param>
        /// <param name="isProtected">true or false</param>
        public static void SetProtectedRemove(ImageAnalysisSetting ias, RegionClass rc, bool isProtected)
        {
            // A null setting is ignored. A null class is replaced by the setting's root, so the
            // flag is applied across the whole tree.
            if (ias == null)
            {
                return;
            }
            if (rc == null)
            {
                rc = ias.Root;
            }

            // The flag is written onto every class that the subtree's GetRegionClassList(true,
            // true) returns.
            IList<RegionClass> list = rc.GetRegionClassList(true, true);
            foreach (RegionClass region in list)
            {
                region.IsProtectedRemove = isProtected;
            }
        }//SetProtectedRemove

        /// <summary>
        /// Generate the source code of settings
        /// </summary>
        /// <param name="ias">given image analysis setting instance</param>
        /// <param name="pythonCode">true for Python code, false for C# code</param>
        /// <returns>the string as the creation expression</returns>
        public static string GenerateCode(ImageAnalysisSetting ias, bool pythonCode = true)
        {
            // Python is the default target. Both generators share WalkString and differ only in
            // the per-class text they emit.
            if (pythonCode)
            {
                return GeneratePythonCode(ias);
            }
            else
            {
                return GenerateCSharpCode(ias);
            }
        }//GenerateCode

        /// <summary>
        /// Builds the distinct image channels (channel name plus component) used by features and by
        /// min/max conditions. Features are collected first, and each image name is kept once, in
        /// the order it was first seen. A null setting gives an empty array rather than null.
        /// </summary>
        public static FeatureImageChannel[] GetImageNamesRest(ImageAnalysisSetting ias)
        {
            // One keyed collection is shared by both passes, so duplicates are removed across
            // them, and the call order puts feature entries ahead of condition entries.
            FeatureImageChannelCollection featureImageChannels = new FeatureImageChannelCollection();
            if (ias == null)
            {
                return new FeatureImageChannel[] { };
            }
            GetFeatureImageNamesRest(ias, featureImageChannels);
            GetConditionImageNamesRest(ias, featureImageChannels);
            // Copies the entries into an array in insertion order, so the private collection type
            // never leaves this class.
            FeatureImageChannel[] ns = new FeatureImageChannel[featureImageChannels.Count];
            for (int i = 0; i < featureImageChannels.Count; i++)
            {
                ns[i] = featureImageChannels[i];
            }
            return ns;
        }//GetImageNamesRest

        /// <summary>
        /// Keyed by ImageName so that Contains can test for an image before adding it.
        /// KeyedCollection throws on a duplicate key, which is why both collectors call Contains
        /// before every Add.
        /// </summary>
        private class FeatureImageChannelCollection : KeyedCollection<string, FeatureImageChannel>
        {
            protected override string GetKeyForItem(FeatureImageChannel item)
            {
                return (item.ImageName);
            }//
        }//class FeatureImageChannelCollection

        /// <summary>
        /// Walks every feature of every class and adds one entry per distinct image key, skipping
        /// features that have no image channel.
        /// </summary>
        private static void GetFeatureImageNamesRest(ImageAnalysisSetting ias, FeatureImageChannelCollection featureImageChannels)
        {
            IList<RegionClass> list = ias.GetRegionClassList(true, true);
            foreach (RegionClass rc in list)
            {
                foreach (MeasurementFeatureInfo mfi in rc.Features.Features)
                {
                    if (!mfi.HasImageChannel)
                    {
                        continue;
                    }
                    // The key is the literal prefix followed by the channel name and the
                    // component, with no separator; for example, channel name X and component Y
                    // become "$Channel$XY".
                    string imageName = string.Format("{0}{1}{2}", "$Channel$", mfi.ImageChannelName, mfi.ImageComponent);
                    if (featureImageChannels.Contains(imageName))
                    {
                        continue;
                    }
                    // The raw component goes into the key, while the entry stores the component as
                    // converted by ImageComponentHelper.
                    featureImageChannels.Add(new FeatureImageChannel(imageName, mfi.ImageChannelName, ImageComponentHelper.GetImageComponent(mfi.ImageComponent)));
                }
            }
        }//GetFeatureImageNamesRest

        /// <summary>
        /// Adds the image channels used by min/max conditions, skipping keys already added from
        /// features. Merging across both passes therefore depends on GetImageName producing the
        /// same key for the same channel and component as the feature pass.
        /// </summary>
        private static void GetConditionImageNamesRest(ImageAnalysisSetting ias, FeatureImageChannelCollection featureImageChannels)
        {
            IList<RegionClass> list = ias.GetRegionClassList(true, true);

            foreach (RegionClass rc in list)
            {
                // Classes without a condition collection are skipped rather than treated as an
                // error.
                if (rc.Conditions == null)
                {
                    continue;
                }
                foreach (AnalysisConditionBase acb in rc.Conditions)
                {
                    // Only min/max conditions add entries. Each one holds nested collections of
                    // feature min/max items, all of which are walked.
                    AnalysisConditionMinMax acmm = acb as AnalysisConditionMinMax;
                    if (acmm != null)
                    {
                        FeatureMinMaxCollections fmms = acmm.FeatureMinMaxCollections;
                        foreach (FeatureMinMaxCollection fmmCol in fmms.Collection)
                        {
                            foreach (FeatureMinMax fmm in fmmCol.Collection)
                            {
                                if (!fmm.HasImageChannel)
                                {
                                    continue;
                                }
                                string iName = MeasurementFeatureInfo.GetImageName(fmm.ImageChannelName, fmm.ImageComponent);
                                if (featureImageChannels.Contains(iName))
                                {
                                    continue;
                                }
                                featureImageChannels.Add(new FeatureImageChannel(iName, fmm.ImageChannelName, ImageComponentHelper.GetImageComponent(fmm.ImageComponent)));
                            }
                        }
                        continue;
                    }
                    var names = acb.ImageChannelNames;
                }//foreach
            }//foreach
        }//GetConditionImageNamesRest

        /// <summary>
        /// Returns the distinct channel names required by features across all classes. The HashSet
        /// removes duplicates, but its enumeration order is not defined, so callers should not rely
        /// on the order of the result.
        /// </summary>
        internal static IList<string> GetImagesChannelNamesOfFeatures(ImageAnalysisSetting ias)
        {
            HashSet<string> channelNames = new HashSet<string>();
            IList<RegionClass> rcs = ias.GetRegionClassList(true, true);

            foreach (RegionClass rc in rcs)
            {
                IList<string> names = rc.ImagesChannelNamesOfFeatures;
                channelNames.UnionWith(names);
            }//foreach

            List<string> retnames = new List<string>();
            foreach (string name in channelNames)
            {
                retnames.Add(name);
            }//foreach

            return retnames;
        }//GetImagesChannelNamesOfFeatures

        /// <summary>
        /// Same as the feature version, but over the channel names each class reports for its
        /// conditions.
        /// </summary>
        internal static IList<string> GetImagesChannelNamesOfConditions(ImageAnalysisSetting ias)
        {
            HashSet<string> channelNames = new HashSet<string>();
            IList<RegionClass> rcs = ias.GetRegionClassList(true, true);

            foreach (RegionClass rc in rcs)
            {
                IList<string> names = rc.ImagesChannelNamesOfConditions;
                channelNames.UnionWith(names);
            }//foreach

            List<string> retnames = new List<string>();
            foreach (string name in channelNames)
            {
                retnames.Add(name);
            }//foreach

            return retnames;
        }//GetImagesChannelNamesOfConditions

        /// <summary>
        /// Formats the names as one quoted list for messages: names A and B give "'A, B'" and
        /// return 2, and no names give "''" and 0.
        /// </summary>
        internal static int GetImagesChannelNamesOfFeatures(ImageAnalysisSetting ias, out string channelNames)
        {
            var items = GetImagesChannelNamesOfFeatures(ias).ToArray();
            channelNames = "'" + string.Join(", ", items) + "'";
            return items.Length;
        }//GetImagesChannelNamesOfFeatures

        /// <summary>
        /// Same formatting as the feature version, applied to condition channel names.
        /// </summary>
        internal static int GetImagesChannelNamesOfConditions(ImageAnalysisSetting ias, out string channelNames)
        {
            var items = GetImagesChannelNamesOfConditions(ias).ToArray();
            channelNames = "'" + string.Join(", ", items) + "'";
            return items.Length;
        }//GetImagesChannelNamesOfConditions

        /// <summary>
        /// True only when the root has a first child that itself has a first child, so the tree
        /// holds at least one class with a subclass beneath it. Anything shallower returns false.
        /// </summary>
        public static bool HasRegionClassPair(ImageAnalysisSetting ias)
        {
            RegionClass rc = ias.Root;
            if (rc == null)
            {
                return false;
            }
            if (rc.Parts == null)
            {
                return false;
            }
            if (rc.Parts.Count < 1)
            {
                return false;
            }
            // Only the first child at each level is inspected; other branches are not looked at.
            rc = rc.Parts[0];
            if (rc == null)
            {
                return false;
            }
            if (rc.Parts.Count < 1)
            {
                return false;
            }
            rc = rc.Parts[0];
            if (rc == null)
            {
                return false;
            }
            return true;
        }//HasRegionClassPair

        /// <summary>
        /// Fills in default channel names and colours for a setting that has at least a class pair,
        /// saves the setting only if that changed something, and then selects the first region
        /// class. A setting without a class pair is returned unchanged, and nothing is selected.
        /// </summary>
        public static void CompleteImageAnalysisSetting(ImageAnalysisSetting ias, ImageDocument imageDocument)
        {
            if (ias == null)
            {
                return;
            }

            if (!HasRegionClassPair(ias))
            { 
                return; 
            }

            // The modification counter is read before and compared after, so the file is written
            // only when SetDefaultImageChannel actually changed the setting. With a null image
            // document nothing changes, so nothing is saved here.
            int modification = ias.ModificationCount;

            SetDefaultImageChannel(ias, imageDocument);

            if (modification != ias.ModificationCount)
            {
                // The setting's name becomes a full path under the setting folder with the .czias
                // extension.
                string fileName =  GetFullFileName(ias.Name);
                ias.Save(fileName);
            }

            ias.SelectFirstRegionClass();
        }//CompleteImageAnalysisSetting

        /// <summary>
        /// Gives each class in the (false, true) list that has no image channel yet the first
        /// display channel's name and a colour. The colour is the class's own colour unless it is
        /// white; otherwise it is the channel colour, or red if that is white too. For example, a
        /// white class with a blue first channel becomes blue, a white class with a white channel
        /// becomes red, and a green class stays green.
        /// </summary>
        public static void SetDefaultImageChannel(ImageAnalysisSetting ias, ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return;
            }
            if (ias == null)
            {
                return;
            }

            // The document's metadata and display setting must be present; only the channel
            // collection is checked for null.
            DisplaySetting dps = imageDocument.Metadata.DisplaySetting;
            ChannelSettingCollection channelSettingCollection = dps.Channels;

            if (channelSettingCollection == null)
            {
                return;
            }

            // Without any display channel, the fallback name "Class" and the colour green are
            // used.
            string name = "Class";
            System.Windows.Media.Color dspColor = System.Windows.Media.Colors.Green;
            if (channelSettingCollection.Count >= 1)
            {
                name = channelSettingCollection[0].Name;
                dspColor = channelSettingCollection[0].Color;
            }

            IList<RegionClass> list = ias.GetRegionClassList(false, true);
            foreach (RegionClass rc in list)
            {
                // Classes that already have an image channel are left entirely as they are, colour
                // included.
                if (rc.HasImageChannel)
                {
                    continue;
                }
                System.Windows.Media.Color regionClassColor = dspColor;
                if (rc.Color != System.Windows.Media.Colors.White)
                {
                    regionClassColor = rc.Color;
                }
                if (regionClassColor == System.Windows.Media.Colors.White)
                {
                    regionClassColor = System.Windows.Media.Colors.Red;
                }
                rc.ImageChannelName = name;
                rc.Color = regionClassColor;
            }
        }//SetDefaultImageChannel

        /// <summary>
        /// Makes sure a loadable setting file exists. The last used setting, named in the
        /// initialization settings, is opened as a test and closed at once. A default setting is
        /// created and saved when that name is empty, the file is missing or opening throws.
        /// </summary>
        public static void EnsureImageAnalysisSettingFile()
        {
            // The empty default stands for no last setting, which leads straight to creating the
            // default.
            string lastImageAnalysisSetting = InitializationSettings.Instance.GetValue("Measurement", "LastImageAnalysisSetting", string.Empty);

            if (lastImageAnalysisSetting.Length > 0)
            {
                string fileName = GetFullFileName(lastImageAnalysisSetting);
                if (File.Exists(fileName))
                {
                    try
                    {
                        // Opening only tests whether the file loads; the instance is closed right
                        // away and not kept.
                        ImageAnalysisSetting ias = new ImageAnalysisSetting();
                        ias.Open(fileName);
                        ias.Close();
                    }
                    catch
                    {
                        // Any exception while opening is caught and answered with a fresh default
                        // file, which is written under the fixed default name.
                        CreateDefaultImageAnalysisSetting();
                    }
                }
                else
                {
                    CreateDefaultImageAnalysisSetting();
                }
            }
            else
            {
                CreateDefaultImageAnalysisSetting();
            }
        }//EnsureImageAnalysisSettingFile

        /// <summary>
        /// Builds the setting folder path, then the sub folder, then the name, and forces the
        /// .czias extension: "Setting" and "Setting.txt" both end in "Setting.czias". The sub
        /// folder is created here, so the returned path can be written to directly.
        /// </summary>
        private static string GetFullFileName(string fileName)
        {
            string fullfileName = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.FolderIAS), ImageAnalysisSettingCollection.SubFolder + Path.DirectorySeparatorChar + fileName);
            fullfileName = System.IO.Path.ChangeExtension(fullfileName, ".czias");
            ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.FolderIAS, ImageAnalysisSettingCollection.SubFolder);
            return fullfileName;
        }//GetFullFileName

        /// <summary>
        /// Builds the built-in default setting, names it "Setting.czias", completes it without an
        /// image document and saves it under the setting folder. Without a document the completion
        /// changes no channels and only selects the first class, so this save is the one that
        /// writes the file.
        /// </summary>
        public static void CreateDefaultImageAnalysisSetting()
        {
            ImageAnalysisSetting ias = new ImageAnalysisSetting(BuiltinAnalysisSettingType.Default, false);
            if (ias == null)
            {
                return;
            }
            ias.Name = "Setting.czias";
            CompleteImageAnalysisSetting(ias, null);
            string fileName =  GetFullFileName(ias.Name);
            ias.Save(fileName);
        }//CreateDefaultImageAnalysisSetting

        /// <summary>
        /// Check if given image document has all channels needed by used features
        /// </summary>
        /// <param name="ias">given image analysis setting instance</param>
        /// <param name="imageDocument">given image document</param>
        /// <param name="notexistingchannel">not existing channel name (used for info)</param>
        /// <returns>check result</returns>
        public static bool ImagesChannelOfFeaturesCheck(ImageAnalysisSetting ias, ImageDocument imageDocument, out string notexistingchannel)
        {
            // The out text is set first so that every return leaves it defined; it is filled in
            // only when a required channel is missing.
            notexistingchannel = string.Empty;
            if (ias == null)
            {
                return false;
            }

            List<string> channelsNames = new List<string>();
            // Channel names come from the document's display setting. A null document yields an
            // empty list, so any required channel then fails the check.
            GetChannelNames(imageDocument, ref channelsNames);

            IList<string> requiredNames = GetImagesChannelNamesOfFeatures(ias);

            // Stops at the first missing name and reports it in quotes, such as "'X'". A setting
            // whose features need no channels passes for any document.
            foreach (string name in requiredNames)
            {
                if (channelsNames.Contains(name))
                {
                    continue;
                }
                else
                {
                    notexistingchannel = string.Format("'{0}'", name);
                    return false;
                }
            }
            return true;
        }//ImagesChannelOfFeaturesCheck

        /// <summary>
        /// Check if given image channel informations contain all channels needed by used features
        /// </summary>
        /// <param name="ias">given image analysis setting instance</param>
        /// <param name="icis">given image channel informations</param>
        /// <param name="notexistingchannel">not existing channel name (used for info)</param>
        /// <returns>check result</returns>
        public static bool ImagesChannelOfFeaturesCheck(ImageAnalysisSetting ias, List<ImageChannelInformation> icis, out string notexistingchannel)
        {
            // Expects a non-null setting and list; only the channel names that the setting's
            // features require are looked up.
            notexistingchannel = string.Empty;

            IList<string> requiredNames = GetImagesChannelNamesOfFeatures(ias);

            foreach (string name in requiredNames)
            {
                // Membership is decided by ImageChannelInformationComparer applied to an object
                // built from the required name, not by reference equality.
                var comparer = new ImageChannelInformationComparer();
                var ici = new ImageChannelInformation(name, false);
                bool exists = icis.Contains(ici,comparer);
                if (exists)
                {
                    continue;
                }
                else
                {
                    notexistingchannel = string.Format("'{0}'", name);
                    return false;
                }
            }
            return true;
        }//ImagesChannelOfFeaturesCheck


        /// <summary>
        /// Check if given image document has all channels needed by used conditions
        /// </summary>
        /// <param name="ias">given image analysis setting instance</param>
        /// <param name="imageDocument">given image document</param>
        /// <param name="notexistingchannel">not existing channel name (used for info)</param>
        /// <returns>check result</returns>
        public static bool ImagesChannelOfConditionsCheck(ImageAnalysisSetting ias, ImageDocument imageDocument, out string notexistingchannel)
        {
            notexistingchannel = string.Empty;
            if (ias == null)
            {
                return false;
            }

            // Get accessor of first z and first t
            ImageAccessorCollection col = imageDocument.CreateAccessor().Split3d(ImageDimension.None);
            // Only the first XY stack of the 3D split is used, and its channel names are read
            // through its container document. An image that splits into no stacks fails the check,
            // and the document must not be null.
            if (col.Count < 1)
            {
                return false;
            }
            ImageAccessor ia = col[0];

            List<string> channelsNames = new List<string>();
            GetChannelNames(ia, ref channelsNames);

            // The required names come from the classes' condition channel lists; the first missing
            // one is reported in quotes and ends the check.
            IList<string> requiredNames = GetImagesChannelNamesOfConditions(ias);
            IList<RegionClass> list = ias.GetRegionClassList(true, true);

            foreach (string name in requiredNames)
            {
                if (channelsNames.Contains(name))
                {
                    continue;
                }
                else
                {
                    notexistingchannel = string.Format("'{0}'", name);
                    return false;
                }
            }
            return true;
        }//ImagesChannelOfConditionsCheck

        /// <summary>
        /// Check if the channels of the given image document fit 
        /// </summary>
        /// <param name="ias">given analysis setting instance</param>
        /// <param name="imageChannels">given channel settings instance</param>
        /// <param name="maskImageDocument">given image document</param>
        /// <returns>check result</returns>
        public static bool PhaseChannelCheck(ImageAnalysisSetting ias, ChannelSettingCollection imageChannels, ImageDocument maskImageDocument)
        {
            // A null setting or channel collection fails the check. The per-cause flags of the
            // full overload are computed but not returned.
            if (ias == null)
            {
                return false;
            }
            if (imageChannels == null)
            {
                return false;
            }

            bool wrongDensImageChannelNames;
            bool wrongMaskImageChannelNames;

            return PhaseChannelCheck(ias, imageChannels, maskImageDocument, out wrongDensImageChannelNames, out wrongMaskImageChannelNames);
        }//PhaseChannelCheck

        /// <summary>
        /// Check if the channels of the given image document fit 
        /// </summary>
        /// <param name="ias">given analysis setting instance</param>
        /// <param name="imageChannels">given channel settings instance</param>
        /// <param name="maskImageDocument">given image document</param>
        /// <param name="wrongDensImageChannelNames">true if there is at least one not matching density channel name</param>
        /// <param name="wrongMaskImageChannelNames">true if there is at least one not matching mask channel name</param>
        /// <returns>check result</returns>
        public static bool PhaseChannelCheck(ImageAnalysisSetting ias, ChannelSettingCollection imageChannels, ImageDocument maskImageDocument, out bool wrongDensImageChannelNames, out bool wrongMaskImageChannelNames)
        {
            // Both flags start false, so a null setting or a passing check reports no particular
            // cause.
            wrongDensImageChannelNames = false;
            wrongMaskImageChannelNames = false;

            if (ias == null)
            {
                return false;
            }

            List<string> densImageChannelNames = new List<string>();
            List<string> maskImageChannelNames = new List<string>();

            // Mask channel names are gathered only when a mask image is given; without one, only
            // the display channel names are checked.
            if (maskImageDocument != null)
            {
                ImageAnalysisSettingHelper.GetChannelNames(maskImageDocument, ref maskImageChannelNames);
            }

            // Each class's image channel must appear among these names; a null collection leaves
            // this list empty.
            ImageAnalysisSettingHelper.GetChannelNames(imageChannels, ref densImageChannelNames);

            string imageChannelNamesOfIas;
            GetChannelNames(ias, out imageChannelNamesOfIas);
            // Each class of the (false, true) list must use a display channel that exists; with a
            // mask image, its own name must also be a mask channel name. The first failure sets
            // exactly one flag and returns. For example, a class named N on channel C passes
            // against channels [C] and mask channels [N], but fails with the mask flag when the
            // mask has only [M].
            IList<RegionClass> list = ias.GetRegionClassList(false, true);
            foreach (RegionClass rc in list)
            {
                if (!densImageChannelNames.Contains(rc.ImageChannelName))
                {
                    wrongDensImageChannelNames = true;
                    return false;
                }
                if (maskImageDocument != null)
                {
                    if (!maskImageChannelNames.Contains(rc.Name))
                    {
                        wrongMaskImageChannelNames = true;
                        return false;
                    }
                }
            }

            return true;
        }//PhaseChannelCheck

        #region PhaseChannelCheck
        /// <summary>
        /// Check if the channels of the given image document fit and show a message box if not
        /// </summary>
        /// <param name="ias">given analysis setting instance</param>
        /// <param name="imageChannels">given channel settings instance</param>
        /// <param name="maskImageDocument">given image document</param>
        /// <param name="msgBox">flag if message box should be display</param>
        /// <returns>check result</returns>
        public static bool PhaseChannelCheck(ImageAnalysisSetting ias, ChannelSettingCollection imageChannels, ImageDocument maskImageDocument, bool msgBox)
        {
            // A null setting counts as passing here, unlike in the other overloads, so no message
            // is raised for it.
            if (ias == null)
            {
                return true;
            }

            bool wrongDensImageChannelNames;
            bool wrongMaskImageChannelNames;

            bool isCheckOk = PhaseChannelCheck(ias, imageChannels, maskImageDocument, out wrongDensImageChannelNames, out wrongMaskImageChannelNames);
            // Messages are built only when requested and the check failed; without msgBox, a
            // failing check just returns false.
            if (msgBox && !isCheckOk)
            {
                string msg = string.Empty;
                string channelNameList;
                string imageChannelNames;
                int length;
                if (wrongDensImageChannelNames)
                {
                    // The lists show all of the setting's single-class channel names and all image
                    // channel names, not only the missing ones. A count of one or none selects the
                    // singular wording; anything higher selects the plural.
                    length = GetChannelNames(ias, out channelNameList);
                    GetChannelNamesString(imageChannels, out imageChannelNames);
                    if (length <= 1)
                    {
                        msg = Localizer.Instance.GetStringFormat("ImageAnalysisWizard_RunImageChannelCheck", "The channel {0} does not exist in the image (Channel {1}). Please modify.", channelNameList, imageChannelNames);
                    }
                    else
                    {
                        msg = Localizer.Instance.GetStringFormat("ImageAnalysisWizard_RunImageChannelsCheck", "The channels {0} don't exist in the image (Channels {1}). Please modify.", channelNameList, imageChannelNames);
                    }
                }
                if (wrongMaskImageChannelNames && maskImageDocument != null)
                {
                    string regionNameList;
                    string mskImageChannelNames;
                    // For the mask case, the class names are listed against the mask image's
                    // channel names, with the same singular or plural choice.
                    length = GetSingleRegionClassNames(ias, out regionNameList);
                    GetChannelNamesString(maskImageDocument, out mskImageChannelNames);
                    if (length <= 1)
                    {
                        msg = Localizer.Instance.GetStringFormat("ImageAnalysisWizard_RunMaskImageChannelCheck", "The channel {0} does not exist in the mask image (Channel {1}). Please modify the region class name or the name of the mask image channel.", regionNameList, mskImageChannelNames);
                    }
                    else
                    {
                        msg = Localizer.Instance.GetStringFormat("ImageAnalysisWizard_RunMaskImageChannelsCheck", "The channels {0} don't exist in the mask image (Channels {1}). Please modify the region class name(s) or the name(s) of the mask image channel(s).", regionNameList, mskImageChannelNames);
                    }
                }
                // The message goes to the local event log as a critical entry under the
                // application title. Since the check sets at most one flag, msg holds just one of
                // the texts above.
                UserInformation mi = new UserInformation();
                mi.MessageType = UserInformationType.Critical;
                mi.Title = ApplicationInfo.Instance.Title;
                mi.Message = msg;
                LocalEventLog.Instance.Add(mi);
            }
            return isCheckOk;
        }//PhaseChannelCheck
        #endregion PhaseChannelCheck

        #region ChannelNames
        /// <summary>
        /// Get the single region class names of given image analysis...
        /// </summary>
        /// <param name="ias">image analysis setting</param>
        /// <param name="channelNames">string listing region class names</param>
        /// <returns>number of region class names</returns>
        public static int GetSingleRegionClassNames(ImageAnalysisSetting ias, out string channelNames)
        {
            // Same quoted-list format as the channel-name versions: two names give "'A, B'" and
            // return 2.
            var items = GetSingleRegionClassNames(ias).ToArray();
            channelNames = "'" + string.Join(", ", items) + "'";
            return items.Length;
        }//GetSingleRegionClassNames

        /// <summary>
        /// Get the channel names of given image analysis...
        /// </summary>
        /// <param name="ias">image analysis setting</param>
        /// <param name="channelNames">string listing channel names</param>
        /// <returns>number of channel names</returns>
        public static int GetChannelNames(ImageAnalysisSetting ias, out string channelNames)
        {
            // Lists the channel names used by single classes. Duplicates are kept, so two classes
            // on one channel list that channel twice and count 2.
            var items = GetChannelNames(ias).ToArray();
            channelNames = "'" + string.Join(", ", items) + "'";
            return items.Length;
        }//GetChannelNames

        public static IEnumerable<string> GetSingleRegionClassNames(ImageAnalysisSetting imageAnalysisSetting)
        {
            // This is a deferred LINQ query, so the class tree is read each time the result is
            // enumerated; only classes of type Single are kept.
            return from rc in imageAnalysisSetting.GetRegionClassList(true, true)
                   where rc.RegionClassType == RegionClassType.Single
                   select rc.Name;
        }//GetSingleRegionClassNames

        public static IEnumerable<string> GetChannelNames(ImageAnalysisSetting imageAnalysisSetting)
        {
            // Same filter as the name query, but it yields each single class's image channel name,
            // which may repeat or be empty.
            return from rc in imageAnalysisSetting.GetRegionClassList(true, true)
                   where rc.RegionClassType == RegionClassType.Single
                   select rc.ImageChannelName;
        }//GetChannelNames
        #endregion ChannelNames

        #region GetImageProperties
        /// <summary>
        /// Convenience overload for callers that do not need the channel colour; the colour found
        /// is not passed back.
        /// </summary>
        public static bool GetImageProperties(ImageAccessor imageAccessor, ImageDimension imageDimension, string channelName, ref bool isColor, ref PixelType pixelType, ref int validBits)
        {
            System.Windows.Media.Color color = System.Windows.Media.Colors.Yellow;
            return GetImageProperties(imageAccessor, imageDimension, channelName, ref isColor, ref pixelType, ref validBits, ref color);
        }//GetImageProperties

        /// <summary>
        /// Convenience overload that returns only the channel colour; the pixel details are
        /// computed and then dropped.
        /// </summary>
        public static bool GetImageProperties(ImageAccessor imageAccessor, ImageDimension imageDimension, string channelName, ref System.Windows.Media.Color color)
        {
            bool isColor = false;
            PixelType pixelType = 0;
            int validBits = 0;
            return GetImageProperties(imageAccessor, imageDimension, channelName, ref isColor, ref pixelType, ref validBits, ref color);
        }//GetImageProperties
        #endregion GetImageProperties

        /// <summary>
        /// Builds a setting whose measure frame covers the whole image and which holds classCount
        /// class pairs, each with a histogram threshold on the class returned for the pair. IDs go
        /// in pairs: i = 0 uses IDs 1 and 2, i = 1 uses IDs 3 and 4, and each ID also picks its
        /// label colour. Returns null as soon as a pair cannot be added; a classCount of 0 gives a
        /// setting without pairs. The document must not be null, because its bounds size the frame.
        /// </summary>
        public static ImageAnalysisSetting GetDefaultImageAnalysisSetting(ImageDocument imageDocument, int classCount = 1)
        {
            // The first display channel becomes the image channel of every pair, or an empty name
            // when the image has no channels.
            string firstChannelName = GetFirstChannelName(imageDocument);
            ImageAnalysisSetting ias = new ImageAnalysisSetting();
            //
            System.Windows.Int32Rect rect = new System.Windows.Int32Rect(0, 0, imageDocument.Bounds.SizeX, imageDocument.Bounds.SizeY);
            ias.MeasureFrame.Roi = rect;

            for (int i = 0; i < classCount; i++)
            {
                int id1 = 2 * i + 1;
                string name1 = string.Format("classes{0}", id1);
                System.Windows.Media.Color color1 = LabelRegions2d.GetUniqueColor(id1);
                int id2 = id1 + 1;
                string name2 = string.Format("class{0}", id2);
                System.Windows.Media.Color color2 = LabelRegions2d.GetUniqueColor(id2);
                //
                RegionClass rc1 = ias.AddRegionClassPair(name1, id1, color1, name2, id2, color2, firstChannelName);
                if (rc1 == null)
                {
                    return null;
                }
                //
                var apThresholdHistogram1 = new AnalysisParameterThresholdHistogram("ThresholdHistogram1");
                // Lower value 1 and upper value 255 set the threshold band added to each returned
                // class.
                apThresholdHistogram1.ValueLower1 = 1;
                apThresholdHistogram1.ValueUpper1 = 255;
                rc1.Parameters.Add(apThresholdHistogram1);
            }//for
             //
            return ias;
        }//GetDefaultImageAnalysisSetting

        #region ChannelNames
        #region GetChannelNames
        /// <summary>
        /// Returns a new list of the display channel names of the accessor's container document;
        /// the list is empty when the accessor or its channel data is missing.
        /// </summary>
        public static List<string> GetChannelNames(ImageAccessor imageAccessor)
        {
            var channelNames = new List<string>();
            GetChannelNames(imageAccessor, ref channelNames);
            return channelNames;
        }//GetChannelNames

        /// <summary>
        /// Returns a new list of display channel names in channel order; it is empty for a null
        /// document or a missing display setting.
        /// </summary>
        public static List<string> GetChannelNames(ImageDocument imageDocument)
        {
            var channelNames = new List<string>();
            GetChannelNames(imageDocument, ref channelNames);
            return channelNames;
        }//GetChannelNames

        /// <summary>
        /// Joins the channel names in order with no separator: "A" and "BC" give "ABC", and no
        /// channels give an empty string.
        /// </summary>
        public static string GetChannelsKey(ImageDocument imageDocument)
        {
            List<string> channelNames = new List<string>();
            GetChannelNames(imageDocument, ref channelNames);
            string key = string.Empty;
            foreach (string cn in channelNames)
            {
                key += cn;
            }
            return key;
        }//GetChannelsKey

        /// <summary>
        /// All three overloads turn their channel names into "'n1, n2'" and return the count; no
        /// channels give "''" and 0.
        /// </summary>
        public static int GetChannelNamesString(ImageAccessor imageAccessor, out string channelNames)
        {
            var items = GetChannelNames(imageAccessor).ToArray();
            channelNames = "'" + string.Join(", ", items) + "'";
            return items.Length;
        }//GetChannelNames

        public static int GetChannelNamesString(ImageDocument imageDocument, out string channelNames)
        {
            var items = GetChannelNames(imageDocument).ToArray();
            channelNames = "'" + string.Join(", ", items) + "'";
            return items.Length;
        }//GetChannelNames

        public static int GetChannelNamesString(ChannelSettingCollection channels, out string channelNames)
        {
            var items = GetChannelNames(channels).ToArray();
            channelNames = "'" + string.Join(", ", items) + "'";
            return items.Length;
        }//GetChannelNames
        #endregion GetChannelNames

        /// <summary>
        /// Joins the two with an underscore: "x" and "y" give "x_y".
        /// </summary>
        public static string AppendRegionClassName(string text, string regionClassName)
        {
            return text + "_" + regionClassName;
        }//AppendRegionClassName

        /// <summary>
        /// Compares the name against every class except the selected one, so a class that keeps its
        /// own name still counts as unique. The comparison is ordinal and case-sensitive, and a
        /// null setting returns false.
        /// </summary>
        public static bool IsRegionClassNameUnique(ImageAnalysisSetting ias, string regionClassName)
        {
            if (ias == null)
            {
                return false;
            }

            List<string> regionClassNames = new List<string>();

            IList<RegionClass> list = ias.GetRegionClassList(true, true);
            foreach (RegionClass rc in list)
            {
                if (rc == ias.SelectedRegionClass)
                {
                    continue;
                }
                if (rc.Name == regionClassName)
                {
                    return false;
                }
            }
            return true;
        }//IsRegionClassNameUnique
        #endregion ChannelNames

        /// <summary>
        /// Orders names by ascending length and keeps input order among names of equal length. The
        /// distinct lengths are collected and sorted, then the input is scanned once per length.
        /// For example, "abc", "a", "xy", "b" become "a", "b", "xy", "abc". Duplicates are kept,
        /// and a null entry throws when its Length is read.
        /// </summary>
        public static List<string> SortStringsByLength(IEnumerable<string> names1)
        {
            List<int> lengths = new List<int>();
            foreach (string name in names1)
            {
                lengths.Add(name.Length);
            }
            lengths.Sort();

            var lengths2 = new List<int>();
            // A string length is never -1, so the first length is always recorded. After sorting,
            // equal lengths sit next to each other, and only the first of each run is kept.
            int lastLength = -1;
            foreach (int length in lengths)
            {
                if (lastLength != length)
                {
                    lengths2.Add(length);
                }
                lastLength = length;
            }//foreach

            List<string> names2 = new List<string>();
            foreach (var length in lengths2)
            {
                foreach (string name in names1)
                {
                    if (length == name.Length)
                    {
                        names2.Add(name);
                    }
                }//foreach
            }//foreach

            return names2;
        }//SortStringsByLength

        /// <summary>
        /// Returns null when there is no document, no setting attached, or the attached setting is
        /// not an ImageAnalysisSetting. Otherwise it returns the result of Clone() instead of the
        /// document's own instance.
        /// </summary>
        public static ImageAnalysisSetting GetImageAnalysisSetting(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return null;
            }

            if (!imageDocument.HasImageAnalysisSetting)
            {
                return null;
            }

            ImageAnalysisSetting ias = imageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }
            return ias.Clone() as ImageAnalysisSetting;
        }//GetImageAnalysisSetting
        #endregion Functions

        #region GetAnalysisObject
        /// <summary>
        /// Each of these wrappers resolves a plug-in of one analysis category by key, falling back
        /// to that category's default key when the requested key is not registered.
        /// </summary>
        public static AnalysisFrameBase GetAnalysisFrameObject(string source)
        {
            return GetAnalysisObject<AnalysisFrameBase, AnalysisFrameAttribute>(source, "AnalysisFrameDefault");
        }//GetAnalysisFrameObject

        public static AnalysisFeaturesBase GetAnalysisFeaturesObject(string source)
        {
            return GetAnalysisObject<AnalysisFeaturesBase, AnalysisFeaturesAttribute>(source, "AnalysisFeaturesDefault");
        }//GetAnalysisFeaturesObject

        public static AnalysisClassBase GetAnalysisClassObject(string source)
        {
            return GetAnalysisObject<AnalysisClassBase, AnalysisClassAttribute>(source, "AnalysisClassDefault");
        }//GetAnalysisClassObject

        public static AnalysisChannelBase GetAnalysisChannelObject(string source)
        {
            return GetAnalysisObject<AnalysisChannelBase, AnalysisChannelAttribute>(source, "AnalysisChannelDefault");
        }//GetAnalysisChannelObject

        public static AnalysisTilingBase GetAnalysisTilingObject(string source)
        {
            // The tiling fallback key is "AnalysisTiling", without the "Default" suffix the other
            // categories use.
            return GetAnalysisObject<AnalysisTilingBase, AnalysisTilingAttribute>(source, "AnalysisTiling");
        }//GetAnalysisTilingObject

        /// <summary>
        /// Scans the types registered for the attribute type and creates the first one whose
        /// attribute key equals source, then sets its Source. If none matches, it looks for a type
        /// with the default key and, when found, calls itself with the default as both key and
        /// fallback. An unknown source with a registered default therefore returns an instance
        /// whose Source is the default key; if neither is registered, the result is null.
        /// </summary>
        private static AnalysisBaseType GetAnalysisObject<AnalysisBaseType, AnalysisAttributeType>(string source, string defaultSource)
            where AnalysisBaseType : AnalysisBaseBase
            where AnalysisAttributeType : PlugInAttribute
        {
            TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisAttributeType));

            AnalysisBaseType instance = null;
            AnalysisAttributeType a = null;
            bool found = false;
            TypeInformation ti = null;
            foreach (TypeInformation ti2 in types.Values)
            {
                ti = ti2;
                a = ti.Attribute as AnalysisAttributeType;
                // The keys are compared as exact ordinal strings, and the first matching type in
                // the dictionary's enumeration order wins.
                if (source == a.Key)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                object tia = ti.CreateInstance();
                // The created object must derive from the requested base type, or the cast throws.
                instance = (AnalysisBaseType)tia;
                instance.Source = source;
            }
            if (instance == null)
            {
                foreach (TypeInformation ti2 in types.Values)
                {
                    ti = ti2;
                    a = ti.Attribute as AnalysisAttributeType;
                    if (defaultSource == a.Key)
                    {
                        // Passing defaultSource twice makes the inner call find the default in its
                        // first loop, since that key was just seen, so the recursion ends there.
                        instance = GetAnalysisObject<AnalysisBaseType, AnalysisAttributeType>(defaultSource, defaultSource);
                        break;
                    }
                }
            }
            return instance;
        }//GetAnalysisObject
        #endregion GetAnalysisObject

        #region ChannelNames
        #region GetChannelNames
        /// <summary>
        /// The list is cleared before anything else, so even a null accessor leaves it empty rather
        /// than holding old names.
        /// </summary>
        internal static void GetChannelNames(ImageAccessor imageAccessor, ref List<string> channelNames)
        {
            channelNames.Clear();
            if (imageAccessor == null)
            {
                return;
            }
            // The names come from the accessor's container document. If the container is not an
            // ImageDocument, the next call gets null and the list stays empty.
            ImageDocument imageDocument = imageAccessor.Container as ImageDocument;
            GetChannelNames(imageDocument, ref channelNames);
        }//GetChannelNames

        /// <summary>
        /// Reads the display setting's channel names in order; a missing document, display setting
        /// or channel collection leaves the list empty.
        /// </summary>
        internal static void GetChannelNames(ImageDocument imageDocument, ref List<string> channelNames)
        {
            channelNames.Clear();
            if (imageDocument == null)
            {
                return;
            }
            DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
            if (displaySetting == null)
            {
                return;
            }
            ChannelSettingCollection channelSettingCollection = displaySetting.Channels;
            if (channelSettingCollection == null)
            {
                return;
            }

            foreach (ChannelSetting cs in channelSettingCollection)
            {
                channelNames.Add(cs.Name);
            }
        }//GetChannelNames

        internal static void GetChannelNames(ChannelSettingCollection channelSettings, ref List<string> channelNames)
        {
            channelNames.Clear();
            if (channelSettings == null)
            {
                return;
            }
            foreach (ChannelSetting cs in channelSettings)
            {
                channelNames.Add(cs.Name);
            }
        }//GetChannelNames

        /// <summary>
        /// Returns a new list in channel order, empty for a null collection.
        /// </summary>
        internal static List<string> GetChannelNames(ChannelSettingCollection channelSettings)
        {
            var names = new List<string>(); ;
            if (channelSettings == null)
            {
                return names;
            }
            foreach (ChannelSetting cs in channelSettings)
            {
                names.Add(cs.Name);
            }
            return names;
        }//GetChannelNames

        /// <summary>
        /// The first display channel's name, or an empty string when the document has no channels.
        /// </summary>
        internal static string GetFirstChannelName(ImageDocument imageDocument)
        {
            List<string> names = GetChannelNames(imageDocument);
            if (names.Count < 1)
            {
                return string.Empty;
            }
            return names[0];
        }//GetFirstChannelName

        /// <summary>
        /// Returns the display setting's channel collection itself, or null when the document or
        /// its display setting is missing.
        /// </summary>
        public static ChannelSettingCollection GetChannelSettingCollection(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return null;
            }
            DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
            if (displaySetting == null)
            {
                return null;
            }
            return displaySetting.Channels;
        }//GetChannelSettingCollection

        /// <summary>
        /// Maps each channel name to its position. Null entries are skipped but still take up their
        /// index, and a repeated name keeps its last index: channels "A", null, "B", "A" give A→3
        /// and B→2. Unlike the list readers, this returns null, not an empty result, for missing
        /// data.
        /// </summary>
        internal static Dictionary<string, int> GetChannelNamesDictionary(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return null;
            }
            DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
            if (displaySetting == null)
            {
                return null;
            }
            ChannelSettingCollection channelSettingCollection = displaySetting.Channels;
            if (channelSettingCollection == null)
            {
                return null;
            }
            Dictionary<string, int> channelNamesDictionary = new Dictionary<string, int>();

            for (int i = 0; i < channelSettingCollection.Count; i++)
            {
                ChannelSetting s = channelSettingCollection[i];
                if (s != null)
                {
                    channelNamesDictionary[s.Name] = i;
                }
            }
            return channelNamesDictionary;
        }//GetChannelNamesDictionary
        #endregion GetChannelNames

        /// <summary>
        /// Finds the requested channel's 2D plane and fills in its pixel details. The channel's
        /// position in the display setting is used as the index into a 2D split: of the whole
        /// accessor when the dimension is None, otherwise of the first stack of a 3D split. On a
        /// false return, the ref values are left unchanged.
        /// </summary>
        private static bool GetImageProperties(ImageAccessor imageAccessor, ImageDimension imageAccessorDimension, string channelName, ref bool isColor, ref PixelType pixelType, ref int validBits, ref System.Windows.Media.Color color)
        {
            // check image accessor
            if (imageAccessor == null)
            {
                return false;
            }

            // A null or empty channel name fails early, before the document is touched.
            if (string.IsNullOrEmpty(channelName))
            {
                return false;
            }

            // get image document
            ImageDocument imageDocument = imageAccessor.Container as ImageDocument;

            // get display setting
            DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
            if (displaySetting == null)
            {
                return false;
            }

            // check channel name
            ChannelSettingCollection channelSettingCollection = displaySetting.Channels;
            if (channelSettingCollection == null)
            {
                return false;
            }

            // An unknown channel name throws InvalidOperationException instead of returning false,
            // so callers have to deal with both outcomes.
            int channelSettingIndex = channelSettingCollection.IndexOf(channelName);
            if (channelSettingIndex < 0)
            {
                string msg = string.Format("Image doesn't have channel {0}", channelName);
                throw new System.InvalidOperationException(msg);
            }

            // get 2d accessor
            ImageAccessor ia = null;

            switch (imageAccessorDimension)
            {
                case ImageDimension.None:
                    ImageAccessorCollection iac = imageAccessor.Split2d();
                    if (iac.Count < 1)
                    {
                        return false;
                    }
                    // The channel index doubles as the plane index here, which assumes Split2d
                    // returns the planes in display-channel order.
                    ia = iac[channelSettingIndex];
                    break;
                default:
                    ImageAccessorCollection iac3d = imageAccessor.Split3d(imageAccessorDimension);
                    if (iac3d.Count < 1)
                    {
                        return false;
                    }
                    // Only the first stack is used, so the properties describe the first position
                    // along the split dimension.
                    ImageAccessorCollection iac2d = iac3d[0].Split2d();
                    if (iac2d.Count < 1)
                    {
                        return false;
                    }
                    ia = iac2d[channelSettingIndex];
                    break;
            }

            if (ia == null)
            {
                return false;
            }

            // get valid bits
            validBits = 0;
            // The bit count comes from the first available source: the channel metadata's
            // component bit count, then the image-level ComponentBitCount, then the count implied
            // by the pixel type. A recorded 12 wins over the pixel type's own width, which is used
            // only when nothing is recorded.
            if (imageDocument.Metadata.Information.Image.Dimensions.HasChannels)
            {
                // The metadata of channel 0 is read whichever channel was requested.
                Zenlelio.Micro.Metadata.DimensionChannelMetadata dimensionChannelMetadata = imageDocument.Metadata.Information.Image.Dimensions.Channels[0];
                if (dimensionChannelMetadata.HasComponentBitCount)
                {
                    validBits = dimensionChannelMetadata.ComponentBitCount;
                }
            }
            if (validBits == 0)
            {
                if (imageDocument.Metadata.Information.Image.HasValue("ComponentBitCount"))
                {
                    validBits = imageDocument.Metadata.Information.Image.ComponentBitCount;
                }
            }
            if (validBits == 0)
            {
                validBits = PixelHelper.GetComponentBitCount(ia.PixelType);
            }

            // assign 
            isColor = PixelHelper.GetIsColor(ia.PixelType);
            // The colour flag and the component pixel type come from the plane's pixel type; the
            // colour comes from the display channel setting at the same index.
            pixelType = PixelHelper.GetComponentPixelType(ia.PixelType);
            color = channelSettingCollection[channelSettingIndex].Color;

            return true;
        }//GetImageProperties
        #endregion ChannelNames

        #region GenerateCode
        /// <summary>
        /// Emits a C# script that creates a setting, clears it and re-adds every class under its
        /// parent by name, ID and colour, followed by the code of each of its parameters and its
        /// feature variables.
        /// </summary>
        private static string GenerateCSharpCode(ImageAnalysisSetting ias)
        {
            string s = "\r\n";
            s += "ImageAnalysisSetting rch = new ImageAnalysisSetting();\r\n";
            s += "rch.Clear();\r\n";
            s += "RegionClass rc;\r\n";

            string str = WalkString(ias, (parent, child) =>
            {
                System.Windows.Media.Color color = child.Color;
                // The invariant culture keeps the numbers free of locale formatting. Only R, G and
                // B are written, so alpha is not carried over; a pure red class becomes
                // "System.Windows.Media.Color.FromRgb( 255, 0, 0 )".
                string ss = string.Format(CultureInfo.InvariantCulture, "System.Windows.Media.Color.FromRgb( {0}, {1}, {2} )", color.R, color.G, color.B);
                // Each line names the parent and the child, for example parent P and child K with
                // ID 3 give rc=rch.Add("P","K",3,...). Because the parent is found by name, it
                // must already have been added; the breadth-first walk makes sure of that.
                string s1 = string.Format(CultureInfo.InvariantCulture, "\r\nrc=rch.Add(\"{0}\",\"{1}\",{2},{3});\r\n",
                parent.Name, child.Name, child.ID, ss);

                var list = child.Parameters;
                if (list != null)
                {
                    foreach (AnalysisParameterBase apb in list)
                    {
                        // Each parameter's code goes in its own brace block, so any local
                        // variables it declares are limited to that block.
                        s1 += "{\r\n";
                        s1 += apb.GenerateCSharpCode();
                        s1 += "}\r\n";
                    }
                }

                var fvs = child.FeatureVariables;
                // The script clears the class's feature variables before adding them back, so
                // running it leaves exactly the listed variables. The clear is emitted even when
                // the class has none.
                s1 += string.Format("rc.FeatureVariables.Clear();\r\n");
                if (fvs != null)
                {
                    foreach (FeatureVariable fv in fvs)
                    {
                        s1 += string.Format(CultureInfo.InvariantCulture, "rc.FeatureVariables.Add( new FeatureVariable(\"{0}\",FeatureVariableType.{1}));\r\n", fv.Name, fv.TypeName);
                    }
                }
                return s1;
            });

            return s + str;
        }//GenerateCSharpCode

        /// <summary>
        /// Python version of the C# generator: the same statements without semicolons or brace
        /// blocks, with each parameter's code appended directly.
        /// </summary>
        private static string GeneratePythonCode(ImageAnalysisSetting ias)
        {
            string s = "\r\n";
            s += "rch = ImageAnalysisSetting()\r\n";
            s += "rch.Clear()\r\n";

            string str = WalkString(ias, (parent, child) =>
            {
                System.Windows.Media.Color color = child.Color;
                // As in the C# script, the colour is written as R, G and B only.
                string ss = string.Format("Color.FromRgb( {0}, {1}, {2} )", color.R, color.G, color.B);
                string s1 = string.Format("\r\nrc=rch.Add(\"{0}\",\"{1}\",{2},{3})\r\n",
                parent.Name, child.Name, child.ID, ss);

                var list = child.Parameters;
                if (list != null)
                {
                    foreach (AnalysisParameterBase apb in list)
                    {
                        s1 += apb.GeneratePythonCode();
                    }
                }

                var fvs = child.FeatureVariables;
                // As in the C# script, the clear is always emitted, so the class ends with exactly
                // the variables that follow.
                s1 += string.Format("rc.FeatureVariables.Clear()\r\n");
                if (fvs != null)
                {
                    foreach (FeatureVariable fv in fvs)
                    {
                        s1 += string.Format("rc.FeatureVariables.Add( FeatureVariable(\"{0}\",FeatureVariableType.{1}))\r\n", fv.Name, fv.TypeName);
                    }
                }
                return s1;
            });

            return s + str;
        }//GeneratePythonCode

        /// <summary>
        /// Breadth-first walk from the root: every child is queued and passed with its parent to
        /// itemFunc, and the returned texts are joined in visit order. The root is never passed as
        /// a child, so it produces no text itself. For example, Root with child A, which has
        /// children B and C, yields (Root, A), (A, B), (A, C), so parents always come before their
        /// children. A tree with only a root gives just the closing line break.
        /// </summary>
        private static string WalkString(ImageAnalysisSetting ias, Func<RegionClass, RegionClass, string> itemFunc)
        {
            string txt = string.Empty;
            RegionClass root = ias.Root;
            Queue<RegionClass> queue = new Queue<RegionClass>();
            queue.Enqueue(root);
            while (queue.Count != 0)
            {
                RegionClass parent = queue.Dequeue();
                foreach (RegionClass child in parent.Parts)
                {
                    queue.Enqueue(child);
                    txt += itemFunc(parent, child);
                }
            }
            txt += "\r\n";
            return txt;
        }//WalkString
        #endregion GenerateCode
    }//class ImageAnalysisSettingHelper
}//namespace Zenlelio.Micro.Analyzing.Regions
