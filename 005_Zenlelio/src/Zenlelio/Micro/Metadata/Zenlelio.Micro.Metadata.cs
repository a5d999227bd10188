/*
 * Converts image-file tags into a structured image metadata store: objective, tube lens,
 * microscope and detector entries, per-channel dimension and display settings, SIM,
 * shuttle-and-find and SEM appliance sections, and per-subblock stage, focus and time fields. The
 * public entry points walk a tag collection and drop tags with empty values or tags on the skip
 * lists. Each remaining tag goes to MapTagToMetadata, and a tag it does not recognise is stored as
 * a custom attribute under its key. The subblock pass also fills the channel at channelIndex
 * through UpdateDisplaySettingAndDimensionChannelsFromTags, only the first time that index appears
 * in the caller's list. Instrument entries are opened under fixed ids, so repeated tags overwrite
 * one shared entry instead of adding new ones.
 */
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Processing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Stateless static converter. Every method receives the target metadata objects as arguments,
    /// so the only state shared between calls lives in the store, the subblock entries and the
    /// index list that the caller passes in.
    /// </summary>
    public static class TagsToMetadataConverter
    {
        /// <summary>
        /// Fixed id used for every objective Open and Find call. As a result, tags from the main
        /// pass and from all subblocks write into one objective entry, and
        /// UpdateDisplaySettingAndDimensionChannelsFromTags can look that entry up later to fill
        /// only the fields that are still missing.
        /// </summary>
        private const string INSTRUMENTOBJECTIVEID = "Objective:1";
        /// <summary>
        /// Fixed id for the single tube lens entry that SetOptovarMagnificationInMetadata fills
        /// from the Optovar tag.
        /// </summary>
        private const string INSTRUMENTOPTOVARID = "Tubelens:1";
        /// <summary>
        /// Fixed id for the single microscope entry, which receives both the name and the
        /// Upright/Inverted type and is referenced from the image information.
        /// </summary>
        private const string INSTRUMENTMICROSCOPEID = "Microscope:1";
        /// <summary>
        /// Fixed id for the SIM device entry. The same string is copied directly into a channel's
        /// SIM device reference, so the entry and the reference always match.
        /// </summary>
        private const string INSTRUMENTSIMDEVICEID = "SIMDevice:1";

        /// <summary>
        /// Sets the image metadata from zvi tags for the zvi image designed by InstrumentType.Camera.
        /// Preconditioned the image is created newly by its definition from the ZviImageDefinition structure.
        /// ImageMetadata.ImageEntries.Count is zero (no DataModels) and ImageMetadata.MetadataNodes.Count is zero.
        /// </summary>
        /// <param name="zviTags">InstrumentType.Camera zvi tags</param>
        /// <param name="imageMetadata">New created metadata container to store the extracted zvi tags</param>
        public static void SetImageMetadataFromZviTags(ZviTagCollection zviTags, ImageMetadataStore imageMetadata)
        {
            // A null collection leaves the store unchanged, and no helper is created.
            if (zviTags == null)
            {
                return;
            }

            // The helper is bound to the image-level store. Document, user and institution tags
            // are written through its ImageNode, and objective magnification and focus depth go to
            // the storages it opens.
            HardwareDataHelper hardwareDataHelper = new HardwareDataHelper(imageMetadata);

            foreach (ZviTag zviTag in zviTags)
            {
                // GetTagValue(ZviTag) returns null both for a null value and for a value whose
                // string form is empty, so tags with blank text are neither mapped nor stored as
                // custom attributes.
                object value = GetTagValue(zviTag);
                if (value == null)
                {
                    continue;
                }

                // The skip list holds tags that are read elsewhere and tags that are not carried
                // over. Examples are the display mapping and multichannel tags used per channel,
                // the stage and focus positions copied to subblocks, and the index, count and
                // file-bookkeeping values.
                if (SkipMainTag((ZviTagIds)zviTag.Id))
                {
                    continue;
                }

                // MapTagToMetadata returns false only from its default branch. An id that has a
                // case which does nothing, such as CondenserContrast, still returns true and is
                // therefore dropped instead of becoming a custom attribute.
                if (!MapTagToMetadata(zviTag, zviTags, hardwareDataHelper, imageMetadata))
                {
                    // The key must be non-empty, because its first character is read. A key that
                    // does not start with a letter gets a "T_" prefix, so a key "3D" is stored as
                    // "T_3D".
                    string key = zviTag.Key;
                    if (!char.IsLetter(key[0]))
                    {
                        key = string.Format("T_{0}", key);
                    }

                    // The indexer assignment means a later tag with the same key overwrites an
                    // earlier one. The stored text is the value object's ToString result, not the
                    // tag's StringValue.
                    imageMetadata.CustomAttributes[key] = value.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the FocusPosition tag's double value, or NaN when the tag is absent or holds
        /// NaN, so callers test the result with double.IsNaN. The collection must be non-null,
        /// because Contains is called on it directly.
        /// </summary>
        public static double GetFocusPositionFromTags(ZviTagCollection zviTags)
        {
            double focusPos = GetTagValue(zviTags,ZviTagIds.FocusPosition, double.NaN);
            return focusPos;
        }


        /// <summary>
        /// Sets the channel and image metadata from zvi tags for each zvi subblock designed by InstrumentType.Camera.
        /// Preconditioned the image and all subblocks are created newly by its definition from the ZviImageDefinition structure.
        /// ImageMetadata.ImageEntries.Count is zero (no DataModels) and ImageMetadata.MetadataNodes.Count is zero.
        /// </summary>
        /// <param name="zviTags">Zvi tag collection of a subblock</param>
        /// <param name="channelIndex">Subblock index C</param>
        /// <param name="subBlockMetadata">The subblock metadata entry to fill </param>
        /// <param name="imageMetadata">New created metadata container to store the extracted zvi tags</param>
        public static void SetSubBlockAndImageMetadataFromZviTags(ZviTagCollection zviTags, int channelIndex, ImageSubBlockMetadata subBlockMetadata, ImageMetadataStore imageMetadata, PixelType pixelType,
            int validBitsPerPixel, List<int> channelIndicesUsed)
        {
            // Convenience overload: there are no root tags to fall back on for exposure, detector
            // and reflector, and usesJpegCompression is false, so the display mapping is taken
            // from the tags.
            SetSubBlockAndImageMetadataFromZviTags(zviTags, null, channelIndex, subBlockMetadata, imageMetadata, pixelType,
            validBitsPerPixel, channelIndicesUsed, false);
        }
        /// <summary>
        /// Each tag first passes through a switch that copies acquisition time, stage, focus and
        /// working distance straight into the subblock entry. The tag may then also be routed to
        /// the per-channel metadata node. After the loop, the dimension channel and display setting
        /// for channelIndex are filled from the same collection.
        /// </summary>
        public static void SetSubBlockAndImageMetadataFromZviTags(ZviTagCollection zviTags, ZviTagCollection rootTags, int channelIndex, ImageSubBlockMetadata subBlockMetadata, ImageMetadataStore imageMetadata, PixelType pixelType,
            int validBitsPerPixel, List<int> channelIndicesUsed, bool usesJpegCompression)
        {
            if (zviTags == null)
            {
                return;
            }

            // Set to true when a metadata node for this channel already exists. From then on
            // isChannelTag is false for every later tag, so a second subblock of the same channel
            // adds nothing more to that node.
            bool wasChannelTagsOpened = false;
            // Bounds that constrain only the C index. They are used both to look up and to open
            // the per-channel metadata node.
            SubsetBounds subSetBounds = new SubsetBounds();
            subSetBounds.StartC = channelIndex;
            // Both stay null until the first channel tag arrives, so a channel node is opened only
            // for subblocks that carry at least one channel tag.
            HardwareDataHelper hardwareDataHelper = null;
            ImageMetadataNode channelTags = null;

            foreach (ZviTag zviTag in zviTags)
            {
                object value = GetTagValue(zviTag);
                if (value == null)
                {
                    continue;
                }

                // This switch does not end processing of the tag; the tag continues to the filters
                // below. StageX, StageY and FocusPosition are later dropped by SkipChannelTag, so
                // they land only on the subblock entry.
                switch ((ZviTagIds)zviTag.Id)
                {
                    case ZviTagIds.CameraImageAcquisitionTime:
                        subBlockMetadata.AcquisitionTime = zviTag.DateTimeValue;
                        break;
                    case ZviTagIds.StageXPosition:
                        subBlockMetadata.StageXPosition = zviTag.DoubleValue;
                        break;
                    case ZviTagIds.StageYPosition:
                        subBlockMetadata.StageYPosition = zviTag.DoubleValue;
                        break;
                    case ZviTagIds.FocusPosition:
                        subBlockMetadata.FocusPosition = zviTag.DoubleValue;
                        break;

                    case ZviTagIds.SEMStageXPosition:
                        // Only SEMStageXPosition triggers this call here. It records "SEM" in the
                        // shuttle-and-find calibration, and only when the collection holds
                        // TagCorrMicHolderPosition1 or User1 and no type has been set yet.
                        SetMicroscopeType("SEM", zviTags, imageMetadata);
                        // SEM positions and working distance are multiplied by 10^6, so a tag
                        // value of 0.0125 is stored as 12500.
                        subBlockMetadata.StageXPosition = zviTag.DoubleValue * Math.Pow(10, 6);
                        break;
                    case ZviTagIds.SEMStageYPosition:
                        subBlockMetadata.StageYPosition = zviTag.DoubleValue * Math.Pow(10, 6);
                        break;
                    case ZviTagIds.SEMWorkingDistance:
                        subBlockMetadata.WorkingDistance = zviTag.DoubleValue * Math.Pow(10, 6);
                        break;

                    case ZviTagIds.SEMDate:
                        // SEMTime is read from the same subblock collection and comes back as an
                        // empty string when it is missing or blank.
                        string semTime = GetTagValue(zviTags, ZviTagIds.SEMTime, string.Empty);
                        // The combined date and time is kept only when parsing does not yield
                        // DateTime.MinValue; otherwise the earlier acquisition time remains.
                        SetAcquisitionTimeFromSEMDate(subBlockMetadata, zviTag.StringValue, semTime);
                        break;
                }

                // Tag id 65612 skips both the skip list and the channel check. It is handed to
                // MapTagToMetadata with the helper as it stands at this point, and the result is
                // ignored, so an unmapped value is not stored as an attribute.
                if (zviTag.Id == 65612)
                {
                    MapTagToMetadata(zviTag, zviTags, hardwareDataHelper, imageMetadata);
                    continue;
                }

                // SkipChannelTag is the main skip list plus the document and user tags. Those tags
                // are filled at image level by SetImageMetadataFromZviTags and would otherwise be
                // repeated per channel.
                if (SkipChannelTag((ZviTagIds)zviTag.Id))
                {
                    continue;
                }

                // Only the ids in IsChannelTag reach the channel node. Any other tag in a subblock
                // has effect only through the direct-field switch above or the display update
                // after the loop.
                bool isChannelTag = !wasChannelTagsOpened && IsChannelTag((ZviTagIds)zviTag.Id);

                if (isChannelTag && hardwareDataHelper == null)
                {
                    // A non-empty subset for this C means an earlier subblock of the same channel
                    // already created the node, and that node is left as it is.
                    ImageMetadataNodeCollection channelTagSet = imageMetadata.MetadataNodes.GetSubset(subSetBounds);
                    if (channelTagSet != null && channelTagSet.Count > 0)
                    {
                        wasChannelTagsOpened = true;
                    }
                    else
                    {
                        // A new node is opened for this C and the helper is bound to it with the
                        // channel index, so values written through the helper land in this
                        // channel's node.
                        channelTags = imageMetadata.MetadataNodes.Open(subSetBounds);
                        hardwareDataHelper = new HardwareDataHelper(channelTags, channelIndex);
                    }
                }

                if (isChannelTag && hardwareDataHelper != null)
                {
                    // MapTagToMetadata still receives the image-level store. Objective, detector,
                    // SIM and SEM writes therefore go to the shared instrument and appliance
                    // sections; only writes made through the helper target the channel node.
                    if (!MapTagToMetadata(zviTag, zviTags, hardwareDataHelper, imageMetadata))
                    {
                        // Unmapped channel tags are stored as custom attributes of the node
                        // opened for this subblock.
                        if (channelTags != null)
                        {
                            string key = zviTag.Key;
                            if (!char.IsLetter(key[0]))
                            {
                                key = string.Format("T_{0}", key);
                            }

                            channelTags.CustomAttributes[key] = value.ToString();
                        }
                    }
                }
            }

            // This runs even when no tag was a channel tag. usesJpegCompression is passed as the
            // flag that replaces the tag display mapping with the 0/1/1 identity mapping.
            UpdateDisplaySettingAndDimensionChannelsFromTags(zviTags, rootTags, channelIndex, imageMetadata.DisplaySetting, imageMetadata, pixelType, validBitsPerPixel, channelIndicesUsed, usesJpegCompression);
        }

        /// <summary>
        /// Reads the root tags to set some fields in sun block metadata structure
        /// </summary>
        /// <param name="zviRootTags">Zvi tags for images header</param>
        /// <param name="zviSubBlockTags">Zvi tags for each sub block</param>
        /// <param name="subBlockMetadata">Sub block metadata structure with a few settings to set</param>
        public static void TryToGetSubBlockMetadataFromRootTags(ZviTagCollection zviRootTags, ZviTagCollection zviSubBlockTags, ImageSubBlockMetadata subBlockMetadata)
        {
            // A null root collection leaves the subblock entry unchanged.
            if (zviRootTags == null)
            {
                return;
            }

            // Header values are copied into the subblock entry only where the subblock has not
            // already supplied its own value. This method is therefore meant to run after the
            // subblock's own tags have been applied.
            foreach (ZviTag zviTag in zviRootTags)
            {
                object value = GetTagValue(zviTag);
                if (value == null)
                {
                    continue;
                }

                switch ((ZviTagIds)zviTag.Id)
                {
                    // Matched so the id is recognised, but nothing is written for it.
                    case ZviTagIds.SEMPixelSize: // not used yet
                        break;
                    case ZviTagIds.SEMStageXPosition:
                        // Inside the foreach, continue moves to the next root tag. The root stage
                        // position is used only when the subblock collection has no SEM stage tag
                        // of its own, in which case the subblock pass already set the value.
                        if (zviSubBlockTags != null && zviSubBlockTags.Contains(ZviTagIds.SEMStageXPosition))
                        {
                            continue;
                        }

                        // Same 10^6 factor as in the subblock pass, so root and subblock positions
                        // use one scale.
                        subBlockMetadata.StageXPosition = zviTag.DoubleValue * Math.Pow(10, 6);
                        break;
                    case ZviTagIds.SEMStageYPosition:
                        if (zviSubBlockTags != null && zviSubBlockTags.Contains(ZviTagIds.SEMStageYPosition))
                        {
                            continue;
                        }

                        subBlockMetadata.StageYPosition = zviTag.DoubleValue * Math.Pow(10, 6);
                        break;
                    case ZviTagIds.SEMWorkingDistance:
                        // Unlike the stage positions, working distance is tested on the entry
                        // itself. Any non-NaN value already present wins, so the entry must start
                        // at NaN for the root value to apply.
                        if (!double.IsNaN(subBlockMetadata.WorkingDistance))
                        {
                            continue;
                        }

                        // Scaled by 10^6, like the other SEM lengths.
                        subBlockMetadata.WorkingDistance = zviTag.DoubleValue * Math.Pow(10, 6);
                        break;

                    // The root SEMDate is applied whenever it parses, replacing an acquisition
                    // time that the subblock pass may have set earlier.
                    case ZviTagIds.SEMDate:
                        string semTime = GetTagValue(zviRootTags, ZviTagIds.SEMTime, string.Empty);
                        SetAcquisitionTimeFromSEMDate(subBlockMetadata, zviTag.StringValue, semTime);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the immersion Oil     = 2, Water  = 3, Glyc   = 4, Imm    = 5 as string name.
        /// </summary>
        /// <param name="type">Immersion type number</param>
        /// <returns>Descriptive string of immersion type</returns>
        public static string GetObjectiveImmersion(int type)
        {
            // Codes 1 to 5 map to names, with 1 being "Air". Every other code, including 0,
            // returns an empty string, which callers treat as unknown. GetObjectiveImmersionType
            // is the inverse; for example 3 gives "Water", and "Water" gives 3.
            string result = null;
            switch (type)
            {
                default:
                    result = string.Empty;
                    break;
                case 1:
                    result = "Air";
                    break;
                case 2:
                    result = "Oil";
                    break;
                case 3:
                    result = "Water";
                    break;
                case 4:
                    result = "Glycerine";
                    break;
                case 5:
                    result = "Multi";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the immersion Oil     = 2, Water  = 3, Glyc   = 4, Imm    = 5 as string name, when old ZVI tag value is recognized,
        /// or when current dll zvi tag string value is recognized.
        /// </summary>
        /// <param name="zviTag">Zvi tag: ObjectiveImmersionType</param>
        /// <returns>Immersion description if tag value is recognized</returns>
        public static string GetObjectiveImmersionFromTag(ZviTag zviTag)
        {
            // The integer code is tried first, so a tag holding 2 gives "Oil". Only when that
            // yields nothing is the string value accepted, and only if it parses
            // case-insensitively as an ObjectiveImmersionTypes name. The original text and casing
            // are returned, and SetImmersionFromZVIImmersionString later compares them exactly.
            string result = GetObjectiveImmersion(zviTag.Int32Value);
            ObjectiveImmersionTypes immersionType;
            if (string.IsNullOrEmpty(result) && Enum.TryParse<ObjectiveImmersionTypes>(zviTag.StringValue, true, out immersionType))
            {
                result = zviTag.StringValue;
            }

            return result;
        }

        /// <summary>
        /// Returns the immersion type Oil     = 2, Water  = 3, Glyc   = 4, Imm    = 5 from string name or zero for unknown.
        /// </summary>
        /// <param name="immersion">Immersion string</param>
        /// <returns>Immersion integer type value</returns>
        public static int GetObjectiveImmersionType(string immersion)
        {
            // Null or empty input returns 0 without any comparisons.
            if (string.IsNullOrEmpty(immersion))
            {
                return 0;
            }

            int result = 0;

            // The comparisons are exact and case-sensitive, so "oil" or "Glycerol" returns 0.
            if (immersion == "Air")
            {
                result = 1;
            }
            else if (immersion == "Oil")
            {
                result = 2;
            }
            else if (immersion == "Water")
            {
                result = 3;
            }
            else if (immersion == "Glycerine")
            {
                result = 4;
            }
            else if (immersion == "Multi")
            {
                result = 5;
            }

            return result;
        }

         
        /// <summary>
        /// Returns true for every id that the main pass must not map or store as an attribute. The
        /// named-enum switch runs first, and only when it has not matched are the raw ids 22222 to
        /// 22224 compared as plain integers.
        /// </summary>
        private static bool SkipMainTag(ZviTagIds id)
        {
            bool result = false;

            switch (id)
            {
                default:
                    break;

                // The display mapping tags are read per channel in
                // UpdateDisplaySettingAndDimensionChannelsFromTags. Skipping them here keeps them
                // out of the custom attributes.
                case ZviTagIds.ImageDataMappingLow:
                case ZviTagIds.ImageDataMappingHigh:
                case ZviTagIds.ImageDataMappingAutoRange:
                case ZviTagIds.DocumentThumbnail:
                case ZviTagIds.ImageDataMappingGamma:
                    result = true;
                    break;

                case ZviTagIds.ImageRelativeTime:
                case ZviTagIds.ImageRelativeTime1:
                case ZviTagIds.ImageRelativeTime2:
                case ZviTagIds.ImageRelativeTime3:
                case ZviTagIds.ImageRelativeTime4:

                case ZviTagIds.ImageRelFocusPosition1:
                case ZviTagIds.ImageRelFocusPosition2:

                case ZviTagIds.ObjectType:

                case ZviTagIds.ImageWidth:
                case ZviTagIds.ImageHeight:

                case ZviTagIds.ImageCountRaw:
                case ZviTagIds.ImagePixelType:
                case ZviTagIds.Count:
                case ZviTagIds.Size:
                case ZviTagIds.CompressionFactorForSave:
                case ZviTagIds.DocumentSaveFlags:

                case ZviTagIds.DocumentSubType:
                    result = true;
                    break;

                case ZviTagIds.ImageMemoryUsage:
                    result = true;
                    break;

                // Multichannel
                case ZviTagIds.MultiChannelEnabled:
                case ZviTagIds.MultiChannelColor:
                case ZviTagIds.MultiChannelWeight:
                case ZviTagIds.MultiChannelName:
                case ZviTagIds.MultiChannelType:
                    result = true;
                    break;

                // Documents, Files, Users, ...
                case ZviTagIds.DocumentPath:
                case ZviTagIds.FileLink:
                case ZviTagIds.DocumentType:
                case ZviTagIds.FileMedium:
                case ZviTagIds.FileID:
                case ZviTagIds.DocumentFileName:
                case ZviTagIds.FileDate:
                case ZviTagIds.FileSize:
                case ZviTagIds.Date:
                case ZviTagIds.UserCompanyLogo:
                    result = true;
                    break;

                case ZviTagIds.ImageIndexA:
                case ZviTagIds.ImageIndexT:

                case ZviTagIds.ImageIndexColumn:
                case ZviTagIds.ImageIndexRow:
                case ZviTagIds.ImageIndexZ:
                case ZviTagIds.ImageIndexC:
                case ZviTagIds.ImageIndexS:
                case ZviTagIds.ImageIndexRaw:

                case ZviTagIds.ImageCountZ:
                case ZviTagIds.ImageCountC:
                case ZviTagIds.ImageCountT:
                case ZviTagIds.ImageCountU:
                case ZviTagIds.ImageCountV:

                case ZviTagIds.ImageOrgCoordinateU:
                case ZviTagIds.ImageOrgCoordinateV:

                // FocusPosition and the stage positions are copied onto each subblock entry by the
                // subblock pass, so the main pass leaves them out.
                case ZviTagIds.ImageRelFocusPosition:
                case ZviTagIds.FocusPosition:
                case ZviTagIds.StageXPosition:
                case ZviTagIds.StageYPosition:
                case ZviTagIds.StageCalibrated:
                case ZviTagIds.ImageIndexP:
                    result = true;
                    break;
            }

            if (!result)
            {
                // Integer fallback for ids that are compared as raw numbers rather than as enum
                // members.
                switch ((int)id)
                {
                    case 22222:
                    case 22223:
                    case 22224:
                        result = true;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Includes everything SkipMainTag skips, so a tag hidden from the main pass is also hidden
        /// from channels.
        /// </summary>
        private static bool SkipChannelTag(ZviTagIds id)
        {
            bool result = SkipMainTag(id);
            if (result)
            {
                return true;
            }

            switch (id)
            {
                default:
                    break;

                // Document and user identity is written once at image level by the main pass, so
                // channel nodes do not repeat it.
                case ZviTagIds.DocumentName:
                case ZviTagIds.DocumentAuthor:
                case ZviTagIds.DocumentKeywords:
                case ZviTagIds.DocumentComments:
                case ZviTagIds.DocumentSubject:
                case ZviTagIds.DocumentTitle:

                case ZviTagIds.UserCompany:
                case ZviTagIds.UserName:
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Whitelist of the ids that the subblock pass forwards to the per-channel node. Adding an
        /// id here routes it either through MapTagToMetadata or into the node's custom attributes.
        /// </summary>
        private static bool IsChannelTag(ZviTagIds id)
        {
            bool result = false;

            switch (id)
            {
                case ZviTagIds.ImageZStackSingleRepresentative:

                case ZviTagIds.CameraName:
                case ZviTagIds.CameraExposureTimeValue:
                case ZviTagIds.ElnerioCamCutLeft:
                case ZviTagIds.ElnerioCamCutTop:
                case ZviTagIds.ElnerioCamCutRight:
                case ZviTagIds.ElnerioCamCutBottom:
                case ZviTagIds.ElnerioCamMean:
                case ZviTagIds.ElnerioCamCFactor:
                case ZviTagIds.Reflector:
                case ZviTagIds.CondenserNA:
                case ZviTagIds.PSFImagePinholeSize:
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Puts the different values of the zviTag into the ImageMetadata
        /// </summary>
        /// <param name="zviTag">ZviTag to get the value from</param>
        /// <param name="imageMetadata">ImageMetadata instance to put the value into</param>
        /// <returns>
        /// Returns false, if the zviTag hasn't got a matching ImageMetadata value.
        /// True indicates, that the tagvalue is set in the right place.
        /// </returns>
        private static bool MapTagToMetadata(ZviTag zviTag, ZviTagCollection zviTags, HardwareDataHelper hardwareDataHelper, ImageMetadataStore imageMetadata)
        {
            // result starts as true and only the default branch clears it. The document, user,
            // institution, focus-depth, magnification and base-value cases dereference the helper,
            // so the caller must supply one whenever those ids can arrive. The remaining cases
            // write to imageMetadata directly.
            bool result = true;

            switch ((ZviTagIds)zviTag.Id)
            {
                default:
                    result = false;
                    break;

                case ZviTagIds.DocumentName:
                    hardwareDataHelper.ImageNode.Information.Document.Name = zviTag.StringValue;
                    break;
                case ZviTagIds.DocumentAuthor:
                    hardwareDataHelper.ImageNode.Information.Document.Author = zviTag.StringValue;
                    break;
                case ZviTagIds.DocumentLastSavedBy:
                    hardwareDataHelper.ImageNode.Information.Document.UserName = zviTag.StringValue;
                    break;
                case ZviTagIds.DocumentTitle:
                    hardwareDataHelper.ImageNode.Information.Document.Title = zviTag.StringValue;
                    break;
                case ZviTagIds.DocumentSubject:
                    hardwareDataHelper.ImageNode.Information.Document.Description = zviTag.StringValue;
                    break;
                case ZviTagIds.DocumentComments:
                    hardwareDataHelper.ImageNode.Information.Document.Comment = zviTag.StringValue;
                    break;
                case ZviTagIds.DocumentKeywords:
                    hardwareDataHelper.ImageNode.Information.Document.Keywords = zviTag.StringValue;
                    break;

                case ZviTagIds.UserId:
                    hardwareDataHelper.ImageNode.Information.User.UserName = zviTag.StringValue;
                    break;
                case ZviTagIds.UserName:
                case ZviTagIds.SEMUserId:
                    hardwareDataHelper.ImageNode.Information.User.DisplayName = zviTag.StringValue;
                    break;

                case ZviTagIds.UserCompany:
                    hardwareDataHelper.ImageNode.Information.Institution.Name = zviTag.StringValue;
                    break;
                case ZviTagIds.UserPhone:
                    hardwareDataHelper.ImageNode.Information.Institution.Phone = zviTag.StringValue;
                    break;
                case ZviTagIds.UserFax:
                    hardwareDataHelper.ImageNode.Information.Institution.Fax = zviTag.StringValue;
                    break;
                case ZviTagIds.UserAddress:
                    hardwareDataHelper.ImageNode.Information.Institution.Address = zviTag.StringValue;
                    break;
                case ZviTagIds.UserCity:
                    hardwareDataHelper.ImageNode.Information.Institution.City = zviTag.StringValue;
                    break;
                case ZviTagIds.UserState:
                    hardwareDataHelper.ImageNode.Information.Institution.Country = zviTag.StringValue;
                    break;

                case ZviTagIds.CameraImageAcquisitionTime:
                    hardwareDataHelper.ImageNode.Information.Image.AcquisitionDateAndTime = zviTag.DateTimeValue;
                    break;
                case ZviTagIds.MicroscopeName:
                    SetInstrumentMicroscopeName(INSTRUMENTMICROSCOPEID, imageMetadata, zviTag.StringValue);
                    break;
                case ZviTagIds.MicroscopeType:
                    // The code is looked up in two disjoint lists. For example, 2 gives "Inverted"
                    // and 1 gives "Upright"; a code in neither list leaves the microscope type
                    // unset, but the tag still counts as mapped.
                    int type = zviTag.Int32Value;
                    bool isInvertedMicroscope = IsInvertedMicroscope(type);
                    bool isUprightMicroscope = IsUprightMicroscope(type);

                    if (isInvertedMicroscope)
                    {
                        SetInstrumentMicroscopeType(INSTRUMENTMICROSCOPEID, imageMetadata, "Inverted");
                    }
                    else if (isUprightMicroscope)
                    {
                        SetInstrumentMicroscopeType(INSTRUMENTMICROSCOPEID, imageMetadata, "Upright");
                    }
                    break;
                case ZviTagIds.PSFImageDesignImmersionIndex:
                    SetInstrumentObjectiveDesignImmersionIndex(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.DoubleValue);
                    break;

                // These ids are listed only so that they return true, which keeps them out of the
                // custom attributes without writing anything.
                case ZviTagIds.CondenserContrast:
                case ZviTagIds.ObjectiveContrastMethod:
                    break;

                // Objective          
                case ZviTagIds.Objective:                                           // "Objective" 
                    // The free-text objective string is parsed for immersion, phase ring,
                    // magnification and NA, and the text is also stored as the objective name.
                    SetInstrumentObjectiveInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.StringValue);
                    break;

                case ZviTagIds.ObjectiveMagnification:                              // "ObjectiveMagnification"
                    // Magnification is written twice: into the helper's objective storage and into
                    // the shared instrument objective entry.
                    hardwareDataHelper.OpenObjectiveStorage().SetElementValue("Magnification", zviTag.DoubleValue);
                    SetInstrumentObjectiveMagnificationInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.DoubleValue);
                    break;
                case ZviTagIds.ObjectiveNA:                                         // "ObjectiveNA"
                    SetInstrumentObjectiveNAInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.DoubleValue);
                    break;
                case ZviTagIds.ObjectiveImmersionType:                              // "ObjectiveImmersionType" 
                    // An unrecognised immersion leaves the objective untouched, but the tag still
                    // counts as mapped.
                    string immersion = GetObjectiveImmersionFromTag(zviTag);
                    if (string.IsNullOrEmpty(immersion))
                    {
                        break;
                    }
                    SetInstrumentObjectiveImmersionInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, immersion);
                    break;
                case ZviTagIds.ObjectiveWorkingDistance:                            // "ObjectiveWorkingDistance"
                    SetInstrumentObjectiveWorkingDistanceInMetadata(INSTRUMENTOBJECTIVEID, imageMetadata, zviTag.DoubleValue);
                    break;

                case ZviTagIds.FocusDepth:                                          // "FocusDepth" 
                    // Focus depth goes only to the helper's eyepiece storage, under the element
                    // name "DepthOfField".
                    hardwareDataHelper.OpenEyePieceStorage().SetElementValue("DepthOfField", zviTag.DoubleValue);
                    break;

                case ZviTagIds.Optovar:                                             // "Optovar"
                    SetOptovarMagnificationInMetadata(INSTRUMENTOPTOVARID, imageMetadata, zviTag.DoubleValue);
                    break;

                case ZviTagIds.ApotomeCamHardwareVersion:
                    // OpenFirstDimensionChannel creates channel 0 if the image has no channels
                    // yet, so ApoTome tags seen in this pass always describe channel 0.
                    DimensionChannelMetadata dimensionChannelForApoTome = OpenFirstDimensionChannel(imageMetadata);
                    // A version of 0 is ignored by SetApoTomeHardwareVersion.
                    SetApoTomeHardwareVersion(zviTag.Int32Value, dimensionChannelForApoTome, imageMetadata);
                    break;

                case ZviTagIds.ApotomeCamPhaseAngles:       // doesn't contain the intensity list!
                    SetApoTomePhaseAngles(zviTag.StringValue, imageMetadata);
                    break;

                case ZviTagIds.ApotomeCamCombineMode:
                    DimensionChannelMetadata dimensionChannel = OpenFirstDimensionChannel(imageMetadata);
                    // Combine mode 3 gives "Sectioned", and any other value gives "Widefield". The
                    // same rule is repeated per channel in the display update.
                    dimensionChannel.DetectorSettings.CameraProcessingMode = zviTag.Int32Value == 3 ? "Sectioned" : "Widefield";
                    break;

                // ApoTome
                case ZviTagIds.ApotomeCamEpsilon:
                    // SIM processing settings live under the appliance "SIM:1", and its SIM data
                    // is created on first use, so each ApotomeCam setting case shares one settings
                    // object.
                    SIMProcessingSettingsMetadata simSettings = OpenAppliancesSIMProcessingSettings(imageMetadata);
                    simSettings.SABCEpsilon = zviTag.DoubleValue;
                    break;
                case ZviTagIds.ApotomeCamDecay:
                    SIMProcessingSettingsMetadata simSettingsForDecay = OpenAppliancesSIMProcessingSettings(imageMetadata);
                    simSettingsForDecay.SABCDecay = zviTag.DoubleValue;
                    break;
                case ZviTagIds.ApotomeCamGratingPeriod:
                    DimensionChannelMetadata dimensionChannelApoTome = OpenFirstDimensionChannel(imageMetadata);
                    SetApoTomeGratingPeriod(zviTag.DoubleValue, dimensionChannelApoTome);
                    break;
                case ZviTagIds.ApotomeCamNormalize:
                    SIMProcessingSettingsMetadata simSettingsForNormalize = OpenAppliancesSIMProcessingSettings(imageMetadata);
                    // 0 gives "Clip", and any other value gives "Auto".
                    simSettingsForNormalize.NormalizeMode = zviTag.Int32Value == 0 ? "Clip" : "Auto";
                    break;

                case ZviTagIds.ApotomeCamFilterName:
                    SIMProcessingSettingsMetadata simSettingsForFilterName = OpenAppliancesSIMProcessingSettings(imageMetadata);
                    simSettingsForFilterName.FilterName = zviTag.StringValue;
                    break;
                case ZviTagIds.ApotomeCamFilterSize:
                    SIMProcessingSettingsMetadata simSettingsForFilterSize = OpenAppliancesSIMProcessingSettings(imageMetadata);
                    simSettingsForFilterSize.FilterSize = zviTag.DoubleValue;
                    break;
                case ZviTagIds.ApotomeCamFilterHarmonics:
                    // The integer is cast to FourierFilterComponents and stored as the enum's
                    // ToString text, which is the member name when the value is defined and the
                    // digits when it is not.
                    FourierFilterComponents harmonics = (FourierFilterComponents)zviTag.Int32Value;
                    SIMProcessingSettingsMetadata simSettingsForFilterHarmonics = OpenAppliancesSIMProcessingSettings(imageMetadata);
                    simSettingsForFilterHarmonics.FilterHarmonics = harmonics.ToString();
                    break;

                case ZviTagIds.ApotomeCamGenericCameraName:
                    DimensionChannelMetadata dimensionChannelApoTomeForCamera = OpenFirstDimensionChannel(imageMetadata);
                    // A detector is reused when one with this name already exists; otherwise the
                    // next free "Detector:n" entry is created. Channel 0 is then pointed at it.
                    SetDetectorName(zviTag.StringValue, dimensionChannelApoTomeForCamera, imageMetadata);
                    break;
                // ImageBase

                case ZviTagIds.ImageBaseTime1:
                case ZviTagIds.ImageBaseTime2:
                case ZviTagIds.ImageBaseTime3:
                case ZviTagIds.ImageBaseTime4:
                case ZviTagIds.ImageBaseFocusPosition1:
                case ZviTagIds.ImageBaseFocusPosition2:
                    // Base time and focus values are stored under their own tag key in the helper
                    // storage path "Measurement/BaseValues", using the raw value object rather
                    // than its string.
                    IXStorage storage = hardwareDataHelper.ImageNode.Information.Storage.OpenPath("Measurement/BaseValues");
                    storage.SetElementValue(zviTag.Key, zviTag.Value);
                    break;

                case ZviTagIds.TagCorrMicHolderPosition1:
                case ZviTagIds.TagCorrMicHolderPosition2:
                case ZviTagIds.TagCorrMicHolderPosition3:
                    // Each position tag becomes one calibration marker, whose id is built from the
                    // last character of the tag key.
                    AddMarkerToShuttleAndFindCalibrationMetadata(zviTag, imageMetadata);
                    break;
                case ZviTagIds.TagCorrMicHolderInvertFactors:
                    SetShuttleAndFindStageOrientationMetadata(zviTag, imageMetadata);
                    break;
                case ZviTagIds.User1:
                case ZviTagIds.User2:
                case ZviTagIds.User3:
                    {
                        // User1 to User3 serve as marker sources only when none of the dedicated
                        // TagCorrMicHolder tags are present in the collection, so the two sources
                        // never both add markers.
                        if (zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition1) ||
                            zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition2) ||
                            zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition3) ||
                            zviTags.Contains(ZviTagIds.TagCorrMicHolderInvertFactors))
                        {
                            break;
                        }

                        AddMarkerToShuttleAndFindCalibrationMetadata(zviTag, imageMetadata);
                        break;
                    }
                case ZviTagIds.User4:
                    {
                        // User4 is used for stage orientation under the same rule: it is ignored
                        // whenever any dedicated TagCorrMicHolder tag exists.
                        if (zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition1) ||
                            zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition2) ||
                            zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition3) ||
                            zviTags.Contains(ZviTagIds.TagCorrMicHolderInvertFactors))
                        {
                            break;
                        }
                        SetShuttleAndFindStageOrientationMetadata(zviTag, imageMetadata);
                        break;
                    }

                case ZviTagIds.SEMDate:
                    // Besides the image acquisition time, a SEM date also marks the
                    // shuttle-and-find calibration as "SEM" when calibration tags are present.
                    SetMicroscopeType("SEM", zviTags, imageMetadata);
                    string date = zviTag.StringValue;
                    // An empty string is passed as the time when SEMTime is missing or blank.
                    string time = GetTagValue(zviTags, ZviTagIds.SEMTime, string.Empty);
                    MetadataUtility.SetImageAcquisitionDateAndTime(imageMetadata, date, time);
                    break;
                case ZviTagIds.SEMDetector:
                    // The detector for channel 0 is named after the SEM detector, reusing an entry
                    // that has the same name.
                    DimensionChannelMetadata dimensionChannelDetector = OpenFirstDimensionChannel(imageMetadata);
                    SetDetectorName(zviTag.StringValue, dimensionChannelDetector, imageMetadata);
                    break;

                // SetSEMParameter finds the target property by reflection from the enum member
                // name minus its first three characters; for example, SEMBrightness writes the
                // property "Brightness". An id whose stripped name has no such property is
                // silently dropped but still counts as mapped.
                case ZviTagIds.SEMAcceleratingVoltage:
                case ZviTagIds.SEMMagnification:
                case ZviTagIds.SEMStageZPosition:
                case ZviTagIds.SEMStageTilt:
                case ZviTagIds.SEMStageRotation:
                case ZviTagIds.SEMBrightness:
                case ZviTagIds.SEMContrast:
                case ZviTagIds.SEMCollectorBias:
                case ZviTagIds.SEMSampleId:
                case ZviTagIds.SEMPhotoNumber:
                case ZviTagIds.SEMChamberPressure:
                case ZviTagIds.SEMSystemVacuum:
                case ZviTagIds.SEMSpecimenCurrent:
                case ZviTagIds.SEMScanSpeed:
                case ZviTagIds.SEMNoiseReductionMode:
                case ZviTagIds.SEMNoiseReduction:
                case ZviTagIds.SEMStigmationX:
                case ZviTagIds.SEMStigmationY:
                    SetSEMParameter(zviTag, imageMetadata);
                    break;

                // Same reflection rule, applied to the System sub-object of the SEM parameters.
                case ZviTagIds.SEMType:
                case ZviTagIds.SEMProbeCurrent:
                case ZviTagIds.SEMFilamentType:
                case ZviTagIds.SEMFilamentCurrent:
                case ZviTagIds.SEMOptiBeamMode:
                case ZviTagIds.SEMApertureSelection:
                case ZviTagIds.SEMVPAperture:
                case ZviTagIds.SEMAirWaterMode:
                case ZviTagIds.SEMStageTemperature:
                case ZviTagIds.SEMBeamCurrent:
                case ZviTagIds.SEMExtractorVoltage:
                case ZviTagIds.SEMExtractionCurrent:
                case ZviTagIds.SEMApertureNumber:
                case ZviTagIds.SEMHighCurrentMode:
                case ZviTagIds.SEMFIBVoltage:
                case ZviTagIds.SEMFIBMode:
                case ZviTagIds.SEMFIBProbeCurrent:
                case ZviTagIds.SEMFIBAperture:
                case ZviTagIds.SEMFIBGISChannel:
                    SetSEMSystemParameter(zviTag, imageMetadata);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns null for a null value and also for a value whose StringValue is null or empty.
        /// Otherwise the original value object is returned, not its string.
        /// </summary>
        private static object GetTagValue(ZviTag zviTag)
        {
            object result = zviTag.Value;
            if (result == null)
            {
                return null;
            }

            string valueString = zviTag.StringValue;
            if (string.IsNullOrEmpty(valueString))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// The default is returned when the tag is absent or its double value is NaN, so a NaN
        /// default lets callers detect a missing tag with double.IsNaN.
        /// </summary>
        private static double GetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, double defaultValue)
        {
            double result = defaultValue;
            if (zviTags.Contains(zviTagId) && !double.IsNaN(zviTags[zviTagId].DoubleValue))
            {
                result = zviTags[zviTagId].DoubleValue;
            }

            return result;
        }

        /// <summary>
        /// There is no validity check: whenever the tag is present, its Int32Value wins over the
        /// default.
        /// </summary>
        private static int GetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, int defaultValue)
        {
            int result = defaultValue;
            if (zviTags.Contains(zviTagId))
            {
                result = zviTags[zviTagId].Int32Value;
            }

            return result;
        }

        /// <summary>
        /// The default is returned when the tag is absent or its string is null or empty. A
        /// whitespace-only string is returned as is.
        /// </summary>
        private static string GetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, string defaultValue)
        {
            string result = defaultValue;
            if (zviTags.Contains(zviTagId) && !string.IsNullOrEmpty(zviTags[zviTagId].StringValue))
            {
                result = zviTags[zviTagId].StringValue;
            }

            return result;
        }

        /// <summary>
        /// The codes listed are the upright models; every other code returns false. The list shares
        /// no code with IsInvertedMicroscope, so at most one of the two is true.
        /// </summary>
        private static bool IsUprightMicroscope(int type)
        {
            bool result;

            switch (type)
            {
                // XYAxis 
                case 1: // mTypeAxioplan
                case 3: // mTypeAxiolab
                case 4: // mTypeAxiophot 
                case 6: // mTypeAxioplanPol
                case 52: // mTypeAxioscope
                case 54: // mTypeAxioskop
                case 56: // mTypeAxioskop2
                case 57: // mTypeAxiomet
                case 58: // mTypeAxiolab HBO 100iM
                // UserGlasSlide
                case 65: // mTypeAxiolite
                case 73: // mTypeStemi
                case 75: // mTypeStemi2000
                case 78: // mTypeStemi2000C
                case 80: // mTypeStemi300
                    result = true;
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Codes for inverted stands; any other code returns false.
        /// </summary>
        private static bool IsInvertedMicroscope(int type)
        {
            bool result;

            switch (type)
            {
                case 2: // mTypeAxiovert       
                case 5: // mTypeAxiovert25
                case 51: // mTypeAxiotron
                case 55: // mTypeAxiovertS100
                case 64: // mTypeImager
                    result = true;
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns a phase ring code as text. For "Obj 40x/0.75 Ph2", the lens part "40x/0.75 Ph2"
        /// is reduced to "0.75 Ph2" and then to "PH2", which maps to "4". A string with no usable
        /// marking, or with no digit at all, yields "1" or null; GetPupilGeometryFromPhaseRing
        /// turns both into "Circular".
        /// </summary>
        private static string GetPhaseRingFromObjectiveString(string objectiveString)
        {
            string result = null;

            if (string.IsNullOrEmpty(objectiveString))
            {
                return result;
            }

            // The first digit starts the lens part, so any model text before the magnification is
            // ignored.
            int lensStartIndex = objectiveString.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
            if (lensStartIndex < 0)
            {
                return result;
            }

            string lensString = objectiveString.Substring(lensStartIndex);

            int divisionIndex = lensString.IndexOfAny(new char[] { 'x', 'X' });
            // The 'x' and the single character after it (for example '/') are skipped, which
            // leaves the aperture and any markings. There must be at least one character beyond
            // them.
            if (divisionIndex >= 0 && lensString.Length > divisionIndex + 2)
            {
                lensString = lensString.Substring(divisionIndex + 2);
                // Without a space after the aperture there are no markings, and the result stays
                // null, which becomes "1" below.
                divisionIndex = lensString.IndexOf(' ');
                if (divisionIndex >= 0)
                {
                    lensString = lensString.Substring(divisionIndex + 1);

                    lensString = lensString.ToUpper();
                    // A marking that starts with 'P' is taken whole. Otherwise "PH" is searched
                    // for later in the text; the search needs an index above 0, because a match at
                    // position 0 would already have started with 'P'.
                    if (lensString.Length > 0 && lensString[0] == 'P')
                    {
                        // 100xK
                        result = lensString;
                    }
                    else
                    {
                        divisionIndex = lensString.IndexOf("PH");
                        if (divisionIndex > 0)
                        {
                            // 100x PhP2
                            result = lensString.Substring(divisionIndex);
                        }
                    }
                }
            }

            // Prefix mapping: PH1 to "3", PH2 to "4", PH3 to "5" and PH0 to "0", each accepted
            // with or without a space after "PH". Any other marking becomes "1".
            if (string.IsNullOrEmpty(result))
            {
                result = "1";
            }
            else if (result.IndexOf("PH1") == 0 || result.IndexOf("PH 1") == 0)
            {
                // PhaseRing1
                result = "3";
            }
            else if (result.IndexOf("PH2") == 0 || result.IndexOf("PH 2") == 0)
            {
                // PhaseRing2
                result = "4";
            }
            else if (result.IndexOf("PH3") == 0 || result.IndexOf("PH 3") == 0)
            {
                // PhaseRing3
                result = "5";
            }
            else if (result.IndexOf("PH0") == 0 || result.IndexOf("PH 0") == 0)
            {
                // Bright
                result = "0";
            }
            else
            {
                result = "1";
            }
            return result;
        }

        /// <summary>
        /// Only "3", "4", "5" and "0" map to named phase ring geometries. "1", null, empty and any
        /// other text give "Circular".
        /// </summary>
        private static string GetPupilGeometryFromPhaseRing(string phaseRingIndex)
        {
            if (string.IsNullOrEmpty(phaseRingIndex))
            {
                return "Circular";
            }

            switch (phaseRingIndex)
            {
                case "3":
                    return "PhaseRing1";
                case "4":
                    return "PhaseRing2";
                case "5":
                    return "PhaseRing3";
                case "0":
                    return "PhaseRing0";
                default:
                    return "Circular";
            }
        }

        /// <summary>
        /// Uses the same lens parsing as the phase ring. For "Obj 63x/1.40 Oil" the text after the
        /// aperture is "Oil", which maps to "Oil". A marking that starts with 'P', such as "Ph2",
        /// leaves the immersion empty.
        /// </summary>
        private static string GetObjectiveImmersionFromObjectiveString(string objectiveString)
        {
            string immersion = string.Empty;

            if (string.IsNullOrEmpty(objectiveString))
            {
                return immersion;
            }

            int lensStartIndex = objectiveString.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
            if (lensStartIndex < 0)
            {
                return immersion;
            }

            string lensString = objectiveString.Substring(lensStartIndex);

            int divisionIndex = lensString.IndexOfAny(new char[] { 'x', 'X' });
            if (divisionIndex >= 0 && lensString.Length > divisionIndex + 2)
            {
                lensString = lensString.Substring(divisionIndex + 2);
                divisionIndex = lensString.IndexOf(' ');
                if (divisionIndex >= 0)
                {
                    lensString = lensString.Substring(divisionIndex + 1);

                    // Only a marking that does not start with 'P' is taken as the immersion text.
                    // The prefix checks below then decide which name it maps to.
                    if (!(lensString.Length > 0 && lensString[0] == 'P'))
                    {
                        // 100xK
                        immersion = lensString;
                        divisionIndex = lensString.IndexOf(' ');
                        if (divisionIndex > 0)
                        {
                            // 100x PhP2
                            lensString = lensString.Substring(divisionIndex + 1);
                        }
                    }
                }
            }

            // The prefix checks run in the order OIL, W, GLYC, IMM, KORR on the upper-cased text,
            // so anything starting with 'W' becomes "Water" and unmatched text becomes empty.
            immersion = immersion.ToUpper();
            if (immersion.StartsWith("OIL"))
            {
                immersion = "Oil";
            }
            else if (immersion.StartsWith("W"))
            {
                immersion = "Water";
            }
            else if (immersion.StartsWith("GLYC"))
            {
                immersion = "Glycerine";
            }
            else if (immersion.StartsWith("IMM"))
            {
                immersion = "Multi";
            }
            else if (immersion.StartsWith("KORR"))
            {
                // "Korr" is not produced by GetObjectiveImmersion;
                // SetImmersionFromZVIImmersionString stores it as "Other".
                immersion = "Korr";
            }
            else
            {
                immersion = string.Empty;
            }
            return immersion;
        }

        /// <summary>
        /// For "Obj 63x/1.40 Oil", magnification is "63" and aperture is "1.40". When no space
        /// follows, the whole rest is the aperture; for example "40x/0.75" gives "0.75". Both
        /// outputs stay null when the string has no digit, and the aperture stays null when 'x' is
        /// one of the last two characters.
        /// </summary>
        private static void GetMagnificationAndApertureFromObjectiveString(string objectiveString, out string magnification, out string aperture)
        {
            magnification = null;
            aperture = null;

            if (string.IsNullOrEmpty(objectiveString))
            {
                return;
            }

            int lensStartIndex = objectiveString.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });

            if (lensStartIndex == -1)
            {
                return;
            }

            string lensString = objectiveString.Substring(lensStartIndex);

            int divisionIndex = lensString.IndexOfAny(new char[] { 'x', 'X' });
            if (divisionIndex >= 0)
            {
                magnification = lensString.Substring(0, divisionIndex);
                if (lensString.Length > divisionIndex + 2)
                {
                    lensString = lensString.Substring(divisionIndex + 2);
                    divisionIndex = lensString.IndexOf(' ');
                    if (divisionIndex < 0)
                    {
                        // Es kann aber auch gar keine Markierung darauf sein
                        aperture = lensString;
                    }
                    else
                    {
                        aperture = lensString.Substring(0, divisionIndex);
                    }
                }
            }
        }


        /// <summary>
        /// All values derived from the text go to the one objective entry. Pupil geometry is always
        /// overwritten, becoming "Circular" when no phase ring is found, while immersion,
        /// magnification and NA change only when the parse succeeds.
        /// </summary>
        private static void SetInstrumentObjectiveInMetadata(string objectiveID, ImageMetadataStore imageMetadata, string zviObjective)
        {
            InstrumentObjectiveMetadata instrumentObjectiveMetadata = imageMetadata.Information.Instrument.Objectives.Open(objectiveID);

            string immersion = GetObjectiveImmersionFromObjectiveString(zviObjective);
            SetImmersionFromZVIImmersionString(instrumentObjectiveMetadata, immersion);

            var phaseRing = GetPhaseRingFromObjectiveString(zviObjective);
            instrumentObjectiveMetadata.PupilGeometry = GetPupilGeometryFromPhaseRing(phaseRing);

            string magnification;
            string aperture;
            GetMagnificationAndApertureFromObjectiveString(zviObjective, out magnification, out aperture);

            double mag;
            // Parsing uses NumberStyles.Float with the invariant culture, so "1,40" fails and the
            // earlier value remains. Non-positive values are also ignored.
            if (!string.IsNullOrEmpty(magnification) && double.TryParse(magnification, NumberStyles.Float, CultureInfo.InvariantCulture, out mag))
            {
                if (mag > 0)
                {
                    instrumentObjectiveMetadata.NominalMagnification = mag;
                }
            }
            double lensNA;
            if (!string.IsNullOrEmpty(aperture) && double.TryParse(aperture, NumberStyles.Float, CultureInfo.InvariantCulture, out lensNA))
            {
                if (lensNA > 0)
                {
                    instrumentObjectiveMetadata.LensNA = lensNA;
                }

            }

            // The unparsed string is kept as the objective name, whatever parts of it were
            // recognised.
            instrumentObjectiveMetadata.Name = zviObjective;
            // This links the image's objective settings to this entry.
            SetObjectiveReference(imageMetadata, instrumentObjectiveMetadata.Id);
        }

        /// <summary>
        /// Overwrites the single objective reference of the image with the given id.
        /// </summary>
        private static void SetObjectiveReference(ImageMetadataStore imageMetadata, string objectiveID)
        {
            InstrumentObjectiveSettingsMetadata objectiveSettings = imageMetadata.Information.Image.ObjectiveSettings;
            objectiveSettings.ObjectiveRef.Id = objectiveID;
        }

        /// <summary>
        /// NaN, which is GetTagValue's default for a missing tag, and any value of 0 or less leave
        /// the objective and its reference untouched.
        /// </summary>
        private static void SetInstrumentObjectiveNAInMetadata(string objectiveID, ImageMetadataStore imageMetadata, double objectiveNA)
        {
            if (double.IsNaN(objectiveNA))
            {
                return;
            }
            if (objectiveNA > 0)
            {
                InstrumentObjectiveMetadata instrumentObjectiveMetadata = imageMetadata.Information.Instrument.Objectives.Open(objectiveID);
                instrumentObjectiveMetadata.LensNA = objectiveNA;
                SetObjectiveReference(imageMetadata, instrumentObjectiveMetadata.Id);
            }
        }
        private static void SetInstrumentObjectiveMagnificationInMetadata(string objectiveID, ImageMetadataStore imageMetadata, double magnification)
        {
            if (double.IsNaN(magnification))
            {
                return;
            }

            if (magnification > 0)
            {
                InstrumentObjectiveMetadata instrumentObjectiveMetadata = imageMetadata.Information.Instrument.Objectives.Open(objectiveID);
                instrumentObjectiveMetadata.NominalMagnification = magnification;
                SetObjectiveReference(imageMetadata, instrumentObjectiveMetadata.Id);
            }
        }

        /// <summary>
        /// Empty or whitespace immersion is ignored. Any other text is applied only if it is one of
        /// the exact names handled by SetImmersionFromZVIImmersionString.
        /// </summary>
        private static void SetInstrumentObjectiveImmersionInMetadata(string objectiveID, ImageMetadataStore imageMetadata, string immersion)
        {
            if (string.IsNullOrWhiteSpace(immersion))
            {
                return;
            }

            InstrumentObjectiveMetadata instrumentObjectiveMetadata = imageMetadata.Information.Instrument.Objectives.Open(objectiveID);
            SetImmersionFromZVIImmersionString(instrumentObjectiveMetadata, immersion);
            SetObjectiveReference(imageMetadata, instrumentObjectiveMetadata.Id);
        }

        /// <summary>
        /// A positive refractive index is written directly, replacing any index that an immersion
        /// name set earlier.
        /// </summary>
        private static void SetInstrumentObjectiveDesignImmersionIndex(string objectiveID, ImageMetadataStore imageMetadata, double refractiveIndex)
        {
            if (double.IsNaN(refractiveIndex))
            {
                return;
            }

            if (refractiveIndex > 0)
            {
                InstrumentObjectiveMetadata instrumentObjectiveMetadata = imageMetadata.Information.Instrument.Objectives.Open(objectiveID);
                instrumentObjectiveMetadata.ImmersionRefractiveIndex = refractiveIndex;
                SetObjectiveReference(imageMetadata, instrumentObjectiveMetadata.Id);
            }
        }

        /// <summary>
        /// Only positive, non-NaN working distances are written to the objective.
        /// </summary>
        private static void SetInstrumentObjectiveWorkingDistanceInMetadata(string objectiveID, ImageMetadataStore imageMetadata, double workingDistance)
        {
            if (double.IsNaN(workingDistance))
            {
                return;
            }

            if (workingDistance > 0)
            {
                InstrumentObjectiveMetadata instrumentObjectiveMetadata = imageMetadata.Information.Instrument.Objectives.Open(objectiveID);
                instrumentObjectiveMetadata.WorkingDistance = workingDistance;
                SetObjectiveReference(imageMetadata, instrumentObjectiveMetadata.Id);
            }
        }


        /// <summary>
        /// The reference is set before the geometry. A phase ring of "1" still writes "Circular"
        /// here, so this call always sets a geometry when it gets any code.
        /// </summary>
        private static void SetInstrumentObjectivePupilGeometryInMetadata(string objectiveID, ImageMetadataStore imageMetadata, string phaseRing)
        {
            if (string.IsNullOrEmpty(phaseRing))
            {
                return;
            }

            InstrumentObjectiveMetadata instrumentObjectiveMetadata = imageMetadata.Information.Instrument.Objectives.Open(objectiveID);
            SetObjectiveReference(imageMetadata, instrumentObjectiveMetadata.Id);
            instrumentObjectiveMetadata.PupilGeometry = GetPupilGeometryFromPhaseRing(phaseRing);
        }

        /// <summary>
        /// A positive magnification sets the tube lens entry, marks its type "TubeLens" and adds
        /// its id to the image's tube lens references.
        /// </summary>
        private static void SetOptovarMagnificationInMetadata(string optovarTubelensID, ImageMetadataStore imageMetadata, double magnification)
        {
            if (double.IsNaN(magnification))
            {
                return;
            }

            if (magnification > 0)
            {
                InstrumentTubeLensMetadata instrumentTubeLensMetadata = imageMetadata.Information.Instrument.TubeLenses.Open(optovarTubelensID);
                instrumentTubeLensMetadata.Magnification = magnification;
                instrumentTubeLensMetadata.Type = "TubeLens";
                InformationImageTubeLensMetadataCollection tubeLensReferences = imageMetadata.Information.Image.TubeLensReferences;
                tubeLensReferences.AddReference(instrumentTubeLensMetadata.Id);
            }
        }

        /// <summary>
        /// A blank name leaves the microscope entry and the image's microscope reference untouched.
        /// </summary>
        private static void SetInstrumentMicroscopeName(string microscopeID, ImageMetadataStore imageMetadata, string microscopeName)
        {
            if (!string.IsNullOrWhiteSpace(microscopeName))
            {
                InstrumentMicroscopeMetadata microscopeMetadata = imageMetadata.Information.Instrument.Microscopes.Open(microscopeID);
                microscopeMetadata.Name = microscopeName;
                imageMetadata.Information.Image.MicroscopeRef.Id = microscopeMetadata.Id;
            }
        }

        /// <summary>
        /// Only the two exact strings are accepted; anything else changes nothing.
        /// </summary>
        private static void SetInstrumentMicroscopeType(string microscopeID, ImageMetadataStore imageMetadata, string type)
        {
            if (type == "Upright" || type == "Inverted")
            {
                InstrumentMicroscopeMetadata microscopeMetadata = imageMetadata.Information.Instrument.Microscopes.Open(microscopeID);
                microscopeMetadata.Type = type;
                imageMetadata.Information.Image.MicroscopeRef.Id = microscopeMetadata.Id;
            }
        }

        /// <summary>
        /// Known names set both the immersion and a refractive index; for example "Oil" gives
        /// 1.515. "Air" sets no index, so an index stored earlier remains, and "Glycerine" is
        /// stored as "Glycerol". Any other string changes nothing.
        /// </summary>
        private static void SetImmersionFromZVIImmersionString(InstrumentObjectiveMetadata objectiveMetadata, string zviImmersionMedium)
        {
            if (!string.IsNullOrEmpty(zviImmersionMedium))
            {
                switch (zviImmersionMedium)
                {
                    case "Oil":
                        objectiveMetadata.Immersion = "Oil";
                        objectiveMetadata.ImmersionRefractiveIndex = 1.515;
                        break;
                    case "Water":
                        objectiveMetadata.Immersion = "Water";
                        objectiveMetadata.ImmersionRefractiveIndex = 1.334;
                        break;
                    case "Glycerine":
                        objectiveMetadata.Immersion = "Glycerol";        // "Glycerine" to "Glycerol"
                        objectiveMetadata.ImmersionRefractiveIndex = 1.45;
                        break;
                    case "Multi":
                        objectiveMetadata.Immersion = "Multi";
                        objectiveMetadata.ImmersionRefractiveIndex = 1.392;
                        break;
                    case "Korr":
                        objectiveMetadata.Immersion = "Other";
                        objectiveMetadata.ImmersionRefractiveIndex = 1.392;
                        break;
                    case "Air": objectiveMetadata.Immersion = "Air"; break;
                }
            }
        }


        /// <summary>
        /// Fills dimension channel and display setting number channelIndex from a subblock's tags,
        /// falling back to the root tags for exposure, detector and reflector. It then completes
        /// the shared objective from channel tags where the main pass left fields empty, and
        /// applies any ApoTome values to this channel.
        /// </summary>
        private static void UpdateDisplaySettingAndDimensionChannelsFromTags(ZviTagCollection zviTags, ZviTagCollection rootTags, int channelIndex, DisplaySetting displaySetting, ImageMetadataStore imageMetadataStore, PixelType pixelType, int validBitsPerPixel, List<int> indicesUsed, bool doNotApplyDispaySettings)
        {
            CyriTix.View.ChannelSetting channelSetting = null;
            DimensionChannelMetadata dimensionChannel = null;
            InformationImageMetadata imageMetadataInformation = imageMetadataStore.Information.Image;
            DimensionChannelMetadataCollection dimensionChannels = imageMetadataInformation.Dimensions.Channels;

            // The caller owns indicesUsed and shares it across subblocks. A repeated channel index
            // returns at once, so only the first subblock of each channel defines its display and
            // dimension data.
            if (indicesUsed.Contains(channelIndex))
            {
                return;
            }

            indicesUsed.Add(channelIndex);

            // Missing entries are created at exactly this index through SetAt, so channels can be
            // filled out of order.
            if (channelIndex < dimensionChannels.Count)
            {
                dimensionChannel = dimensionChannels[channelIndex];
            }
            else
            {
                dimensionChannel = new DimensionChannelMetadata();
                dimensionChannels.SetAt(channelIndex, dimensionChannel);
            }

            if (channelIndex < displaySetting.Channels.Count)
            {
                channelSetting = displaySetting.Channels[channelIndex];
            }
            else
            {
                channelSetting = new CyriTix.View.ChannelSetting();
                displaySetting.Channels.SetAt(channelIndex, channelSetting);
            }


            // Both ids are derived from the index, which keeps a channel and its display setting
            // aligned.
            dimensionChannel.AssignIdForIndex(channelIndex);
            channelSetting.AssignIdForIndex(channelIndex);

            // With the flag set, the identity mapping low 0, high 1, gamma 1 is used. Without it,
            // the same values serve as defaults when the mapping tags are missing or NaN.
            if (!doNotApplyDispaySettings)
            {
                channelSetting.Low = GetTagValue(zviTags, ZviTagIds.ImageDataMappingLow, 0.0);
                channelSetting.High = GetTagValue(zviTags, ZviTagIds.ImageDataMappingHigh, 1.0);
                channelSetting.Gamma = GetTagValue(zviTags, ZviTagIds.ImageDataMappingGamma, 1.0);
            }
            else
            {
                channelSetting.Low = 0.0;
                channelSetting.High = 1.0;
                channelSetting.Gamma = 1.0;
            }

            // 0 means unknown, so the full bit count of the pixel type is used.
            if (validBitsPerPixel == 0)
            {
                validBitsPerPixel = PixelHelper.GetBitsPerPixel(pixelType);
            }

            // Integer division per component; for example, 24 valid bits on a three-component type
            // give 8 bits per component.
            int bitsPerComponent = validBitsPerPixel / PixelHelper.GetComponentCount(pixelType);

            channelSetting.InitializeRange(bitsPerComponent, pixelType);

            // The default name is the one-based index as text, so channel 0 is named "1" when the
            // tag is missing or empty. The dye name copies it, and the fluor copies it when it is
            // not whitespace.
            channelSetting.Name = GetTagValue(zviTags, ZviTagIds.MultiChannelName, (channelIndex + 1).ToString());
            channelSetting.DyeName = channelSetting.Name;

            if (!string.IsNullOrWhiteSpace(channelSetting.DyeName))
            {
                dimensionChannel.Fluor = channelSetting.DyeName;
            }

            double emissionWaveLength = GetTagValue(zviTags, ZviTagIds.PSFImageDetectionWavelength, double.NaN);
            double excitationWaveLength = GetTagValue(zviTags, ZviTagIds.PSFImageIlluminationWavelength, double.NaN);
            // Both wavelengths are required before the channel is marked as fluorescence. If
            // either is missing or NaN, neither one is stored.
            if (!double.IsNaN(emissionWaveLength) && !double.IsNaN(excitationWaveLength))
            {
                channelSetting.IlluminationType = IlluminationType.Fluorescence;
                channelSetting.DyeMaxEmission = emissionWaveLength;
                channelSetting.DyeMaxExcitation = excitationWaveLength;
                dimensionChannel.EmissionWavelength = emissionWaveLength;
                dimensionChannel.ExcitationWavelength = excitationWaveLength;
                dimensionChannel.ContrastMethod = "Fluorescence";
            }

            // A condenser NA marks the channel as transmitted light.
            double condenserNA = GetTagValue(zviTags, ZviTagIds.CondenserNA, double.NaN);
            if (!double.IsNaN(condenserNA))
            {
                dimensionChannel.NACondenser = condenserNA;
                dimensionChannel.IlluminationType = "Transmitted";
            }

            double pinholeSizeAiry = GetTagValue(zviTags, ZviTagIds.PSFImagePinholeSize, double.NaN);
            // A pinhole size marks the channel as confocal. Otherwise a channel with no mode
            // becomes "WideField", and a grating period set further down replaces either mode with
            // "StructuredIllumination".
            if (!double.IsNaN(pinholeSizeAiry))
            {
                dimensionChannel.PinholeSizeAiry = pinholeSizeAiry;
                dimensionChannel.AcquisitionMode = "LaserScanningConfocalMicroscopy";
            }

            if (!dimensionChannel.HasAcquisitionMode)
            {
                dimensionChannel.AcquisitionMode = "WideField";
            }


            dimensionChannel.PixelType = pixelType;
            // -1 marks a missing tag. The tag is used only for integer types and only when it fits
            // the component: 12 valid bits in a 16-bit component give 12, while 14 in an 8-bit
            // component fall back to 8.
            int validBits = GetTagValue(zviTags, ZviTagIds.CameraImageValidBitsPerPixel, -1);

            if (validBits > 0 && PixelHelper.GetIsInteger(pixelType) && validBits <= bitsPerComponent)
            {
                dimensionChannel.ComponentBitCount = validBits;
            }
            else
            {
                dimensionChannel.ComponentBitCount = bitsPerComponent;
            }

            // The image-level bit count is raised to the widest channel seen so far, and its pixel
            // type follows that channel.
            if (imageMetadataInformation.ComponentBitCount < bitsPerComponent)
            {
                imageMetadataInformation.ComponentBitCount = bitsPerComponent;
                imageMetadataInformation.PixelType = pixelType;
            }


            // The integer keeps red in its low byte, so 0x0000FF becomes red 255, green 0, blue 0.
            // The default 0xFFFFFF stands for no color: it is not copied to the dimension channel
            // or to OriginalColor, and ColorMode becomes None.
            int rgbColor = GetTagValue(zviTags, ZviTagIds.MultiChannelColor, 0xFFFFFF);    // see DisplaychannelConstant.NegativeRGB);
            channelSetting.Color = System.Windows.Media.Color.FromRgb((byte)(rgbColor & 0xFF), (byte)((rgbColor & 0xFF00) >> 8), (byte)((rgbColor & 0xFF0000) >> 16));
            if (rgbColor != 0xFFFFFF)
            {
                dimensionChannel.Color = channelSetting.Color;
                channelSetting.OriginalColor = channelSetting.Color;
            }
            channelSetting.ColorMode = rgbColor == 0xFFFFFF ? ChannelColorModes.None : ChannelColorModes.Custom;
            // Channel weight defaults to 1.0 when the tag is missing or NaN.
            channelSetting.Weight = GetTagValue(zviTags, ZviTagIds.MultiChannelWeight, 1.0);

            double exposureTime = GetTagValue(zviTags, ZviTagIds.CameraExposureTimeValue, double.NaN);
            // Root tags are consulted only when the subblock has no usable exposure value.
            if (rootTags != null && double.IsNaN(exposureTime))
            {
                exposureTime = GetTagValue(rootTags, ZviTagIds.CameraExposureTimeValue, double.NaN);
            }

            if (!double.IsNaN(exposureTime))
            {
                // The value is multiplied by 10^6, and 0.5 is added before the conversion; for
                // example, 0.0123456 gives 12346.1, which is stored as "12346".
                dimensionChannel.ExposureTimeString = (Convert.ToUInt64(exposureTime * 1000.0 * 1000.0 + 0.5)).ToString();
            }

            // The subblock's CameraName, then its SEMDetector, then the same pair in the root
            // tags. When nothing is found, SetDetectorName does nothing.
            string camera = GetDetectorName(zviTags);
            if (rootTags != null && string.IsNullOrEmpty(camera))
            {
                camera = GetDetectorName(rootTags);
            }

            SetDetectorName(camera, dimensionChannel, imageMetadataStore);

            // Falls back to the root reflector. An empty string is assigned when neither
            // collection has one.
            string reflector = GetTagValue(zviTags, ZviTagIds.Reflector, string.Empty);
            if (rootTags != null && string.IsNullOrEmpty(reflector))
            {
                reflector = GetTagValue(rootTags, ZviTagIds.Reflector, string.Empty);
            }

            dimensionChannel.Reflector = reflector;


            // The shared objective is found or created, together with its reference. Each field
            // below is filled from channel tags only while the objective still lacks it, so values
            // set by the main pass win.
            InstrumentObjectiveMetadata objective = imageMetadataStore.Information.Instrument.Objectives.Find(INSTRUMENTOBJECTIVEID);
            if (objective == null)
            {
                objective = imageMetadataStore.Information.Instrument.Objectives.Open(INSTRUMENTOBJECTIVEID);
                SetObjectiveReference(imageMetadataStore, objective.Id);
            }

            if (!objective.HasLensNA)
            {
                double lensNA = GetTagValue(zviTags, ZviTagIds.ObjectiveNA, double.NaN);
                SetInstrumentObjectiveNAInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, lensNA);
            }

            if (!objective.HasImmersionRefractiveIndex)
            {
                if (zviTags.Contains(ZviTagIds.ObjectiveImmersionType))
                {
                    // An unrecognised immersion tag yields an empty string, which
                    // SetInstrumentObjectiveImmersionInMetadata ignores.
                    string immersion = GetObjectiveImmersionFromTag(zviTags[ZviTagIds.ObjectiveImmersionType]);
                    SetInstrumentObjectiveImmersionInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, immersion);
                }
            }

            if (!objective.HasNominalMagnification)
            {
                double magnification = GetTagValue(zviTags, ZviTagIds.ObjectiveMagnification, double.NaN);
                SetInstrumentObjectiveMagnificationInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, magnification);
            }

            if (!objective.HasWorkingDistance)
            {
                double workingDistance = GetTagValue(zviTags, ZviTagIds.ObjectiveWorkingDistance, double.NaN);
                SetInstrumentObjectiveWorkingDistanceInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, workingDistance);
            }

            // Pupil geometry is re-derived when it is missing or only "Circular", so a phase ring
            // found in this channel's objective string can upgrade it.
            if (!objective.HasPupilGeometryEnum || objective.PupilGeometry == "Circular")
            {
                string objectiveString = GetTagValue(zviTags, ZviTagIds.Objective, string.Empty);
                string phaseRing = GetPhaseRingFromObjectiveString(objectiveString);
                SetInstrumentObjectivePupilGeometryInMetadata(INSTRUMENTOBJECTIVEID, imageMetadataStore, phaseRing);
            }

            // ApoTome values in a subblock apply to this channel, whereas the main pass applies
            // them to channel 0.
            if (zviTags.Contains(ZviTagIds.ApotomeCamHardwareVersion))
            {
                int apoTomeVersion = GetTagValue(zviTags, ZviTagIds.ApotomeCamHardwareVersion, 0);
                SetApoTomeHardwareVersion(apoTomeVersion, dimensionChannel, imageMetadataStore);
            }

            // Phase angles are written only while the H dimension has no valid data, so the first
            // channel that carries them defines the list.
            if (!imageMetadataStore.Information.Image.Dimensions.H.HasValidData)
            {
                if (zviTags.Contains(ZviTagIds.ApotomeCamPhaseAngles))
                {
                    string apoTomePhaseString = GetTagValue(zviTags, ZviTagIds.ApotomeCamPhaseAngles, string.Empty);
                    SetApoTomePhaseAngles(apoTomePhaseString, imageMetadataStore);
                }
            }

            if (zviTags.Contains(ZviTagIds.ApotomeCamCombineMode))
            {
                int combineMode = GetTagValue(zviTags, ZviTagIds.ApotomeCamCombineMode, 0);
                dimensionChannel.DetectorSettings.CameraProcessingMode = combineMode == 3 ? "Sectioned" : "Widefield";
            }

            if (zviTags.Contains(ZviTagIds.ApotomeCamGratingPeriod))
            {
                double gratingPeriod = GetTagValue(zviTags, ZviTagIds.ApotomeCamGratingPeriod, double.NaN);
                SetApoTomeGratingPeriod(gratingPeriod, dimensionChannel);
            }

            if (zviTags.Contains(ZviTagIds.ApotomeCamGenericCameraName))
            {
                string detectorCameraName = GetTagValue(zviTags, ZviTagIds.ApotomeCamGenericCameraName, string.Empty);
                SetDetectorName(detectorCameraName, dimensionChannel, imageMetadataStore);
            }
        }

        /// <summary>
        /// CameraName first, then SEMDetector, and an empty string when neither is present.
        /// </summary>
        private static string GetDetectorName(ZviTagCollection zviTags)
        {
            string camera = GetTagValue(zviTags, ZviTagIds.CameraName, string.Empty);
            if (string.IsNullOrEmpty(camera))
            {
                camera = GetTagValue(zviTags, ZviTagIds.SEMDetector, string.Empty);
            }
            return camera;
        }

        private static void SetReferenceInChannelToDetector(DimensionChannelMetadata channelMetadata, InstrumentDetectorMetadata detectorMetadata)
        {
            ChannelDetectorSettingsMetadata detectorSettings = channelMetadata.DetectorSettings;
            detectorSettings.DetectorRef.Id = detectorMetadata.Id;
        }

        /// <summary>
        /// Linear search with exact, case-sensitive name comparison; the first match is returned,
        /// or null when there is none.
        /// </summary>
        private static InstrumentDetectorMetadata CheckForDetectorWithName(ImageMetadataStore imageMetadataStore, string cameraName)
        {
            DetectorMetadataCollection detectorsCollection = imageMetadataStore.Information.Instrument.Detectors;
            foreach (InstrumentDetectorMetadata detectorMetaData in detectorsCollection)
            {
                if (detectorMetaData.Name == cameraName)
                {
                    return detectorMetaData;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries "Detector:1", "Detector:2" and so on, and opens the first id that Find does not
        /// return. With two detectors present, the new entry is "Detector:3". The builder is
        /// cleared on each pass so the ids do not pile up.
        /// </summary>
        private static InstrumentDetectorMetadata CreateNewInstrumentDetector(ImageMetadataStore imageMetadataStore)
        {
            const string detectorPrefix = "Detector:";
            StringBuilder detectorNameBuilder = new StringBuilder();
            int detectorNumber = 1;
            InstrumentDetectorMetadata detectorMetadata = null;
            while (true)
            {
                detectorNameBuilder.AppendFormat("{0}{1}", detectorPrefix, detectorNumber);
                detectorMetadata = imageMetadataStore.Information.Instrument.Detectors.Find(detectorNameBuilder.ToString());
                if (detectorMetadata == null)
                {
                    // if no detector with this ID is found,give back a new detector 
                    return imageMetadataStore.Information.Instrument.Detectors.Open(detectorNameBuilder.ToString());
                }

                detectorNameBuilder.Clear();
                detectorNumber++;
            }
        }

        /// <summary>
        /// A detector with the same name is reused, so channels that share a camera point at one
        /// entry. The name is set again even when the entry was found by it.
        /// </summary>
        private static void SetDetectorName(string cameraName, DimensionChannelMetadata dimensionChannel, ImageMetadataStore imageMetadata)
        {
            if (string.IsNullOrEmpty(cameraName))
            {
                return;
            }

            InstrumentDetectorMetadata detectorMetadata = CheckForDetectorWithName(imageMetadata, cameraName);
            if (detectorMetadata == null)
            {
                detectorMetadata = CreateNewInstrumentDetector(imageMetadata);
            }

            detectorMetadata.Name = cameraName;
            SetReferenceInChannelToDetector(dimensionChannel, detectorMetadata);
        }

        /// <summary>
        /// Opens the "SIM:1" appliance and creates its SIM data on first use, so repeated calls
        /// return the same processing settings.
        /// </summary>
        private static SIMProcessingSettingsMetadata OpenAppliancesSIMProcessingSettings(ImageMetadataStore imageMetadata)
        {
            Appliance appliances = imageMetadata.Appliances.Open("SIM:1");
            if (!appliances.Data.HasSIMData)
            {
                appliances.Data.SIMData = new AppliancesSIMMetadata();
            }

            return appliances.Data.SIMData.ProcessingSettings;
        }

        /// <summary>
        /// Same open-or-create pattern for the "ShuttleAndFind:1" calibration.
        /// </summary>
        private static ShuttleAndFindCalibrationMetadata OpenAppliancesShuttleAndFindCalibration(ImageMetadataStore imageMetadata)
        {
            Appliance appliances = imageMetadata.Appliances.Open("ShuttleAndFind:1");
            if (!appliances.Data.HasShuttleAndFindData)
            {
                appliances.Data.ShuttleAndFindData = new AppliancesShuttleAndFindMetadata();
            }

            return appliances.Data.ShuttleAndFindData.Calibration;
        }

        /// <summary>
        /// Same open-or-create pattern for the "SEM:1" parameters.
        /// </summary>
        private static SEMParametersMetadata OpenAppliancesSEMParameters(ImageMetadataStore imageMetadata)
        {
            Appliance appliances = imageMetadata.Appliances.Open("SEM:1");
            if (!appliances.Data.HasSEMData)
            {
                appliances.Data.SEMData = new AppliancesSEMMetadata();
            }

            return appliances.Data.SEMData.Parameters;
        }

        /// <summary>
        /// The value must be a string of the form "x;y;z" with at least three parts; extra parts
        /// are ignored. The parts are parsed with the invariant culture, so a non-numeric part
        /// throws FormatException. The id is "Marker:" plus the last character of the tag key, so a
        /// key ending in "2" gives "Marker:2".
        /// </summary>
        private static CalibrationMarkerMetadata CreateMarker(ZviTag zviTag)
        {
            CalibrationMarkerMetadata markerMetadata = null;

            string data = zviTag.Value as string;
            if (!string.IsNullOrEmpty(data))
            {
                string[] markerData = data.Split(new char[] { ';' });
                if (markerData.Length >= 3)
                {
                    markerMetadata = new CalibrationMarkerMetadata();
                    markerMetadata.Id = "Marker:" + zviTag.Key.Substring(zviTag.Key.Length - 1);
                    markerMetadata.StageXPosition = double.Parse(markerData[0], CultureInfo.InvariantCulture);
                    markerMetadata.StageYPosition = double.Parse(markerData[1], CultureInfo.InvariantCulture);
                    markerMetadata.FocusPosition = double.Parse(markerData[2], CultureInfo.InvariantCulture);
                }
            }
            return markerMetadata;
        }

        /// <summary>
        /// When no marker can be built, the shuttle-and-find appliance is not created.
        /// </summary>
        private static void AddMarkerToShuttleAndFindCalibrationMetadata(ZviTag zviTag, ImageMetadataStore imageMetadata)
        {
            CalibrationMarkerMetadata marker = CreateMarker(zviTag);
            if (marker != null)
            {
                ShuttleAndFindCalibrationMetadata shuttleAndFindCalibrtion = OpenAppliancesShuttleAndFindCalibration(imageMetadata);
                shuttleAndFindCalibrtion.Markers.Add(marker);
            }
        }

        /// <summary>
        /// Expects "x;y" integers, parsed with the invariant culture; for example, "1;-1" gives X 1
        /// and Y -1. Fewer than two parts return null, and non-integer text throws FormatException.
        /// </summary>
        private static CalibrationStageOrientationMetadata CreateStageOrientation(string stageOrientationString)
        {
            CalibrationStageOrientationMetadata result = null;

            if (!string.IsNullOrEmpty(stageOrientationString))
            {
                string[] stageOrientationValues = stageOrientationString.Split(new char[] { ';' });
                if (stageOrientationValues.Length >= 2)
                {
                    result = new CalibrationStageOrientationMetadata();
                    result.X = int.Parse(stageOrientationValues[0], CultureInfo.InvariantCulture);
                    result.Y = int.Parse(stageOrientationValues[1], CultureInfo.InvariantCulture);
                }
            }

            return result;
        }

        private static void SetShuttleAndFindStageOrientationMetadata(ZviTag zviTag, ImageMetadataStore imageMetadata)
        {
            CalibrationStageOrientationMetadata stageOrientation = CreateStageOrientation(zviTag.Value as string);
            if (stageOrientation != null)
            {
                ShuttleAndFindCalibrationMetadata shuttleAndFindCalibrtion = OpenAppliancesShuttleAndFindCalibration(imageMetadata);
                shuttleAndFindCalibrtion.StageOrientation = stageOrientation;
            }
        }

        /// <summary>
        /// The first three characters of the enum name are dropped to form the property name. The
        /// tag's string is then assigned by reflection, so the matching property must accept a
        /// string value.
        /// </summary>
        private static void SetSEMParameter(ZviTag zviTag, ImageMetadataStore imageMetadata)
        {
            string propertyName = ((ZviTagIds)zviTag.Id).ToString().Substring(3);
            SEMParametersMetadata semParameters = OpenAppliancesSEMParameters(imageMetadata);

            PropertyInfo propertyInfo = semParameters.GetType().GetProperty(propertyName);
            if(propertyInfo != null)
            {
                propertyInfo.SetValue(semParameters, zviTag.StringValue, null);
            }
        }

        /// <summary>
        /// The type is recorded only for images that carry calibration data, detected through
        /// TagCorrMicHolderPosition1 or User1. The first type written wins.
        /// </summary>
        private static void SetMicroscopeType(string microscopeType, ZviTagCollection zviTags, ImageMetadataStore imageMetadata)
        {
            if (zviTags.Contains(ZviTagIds.TagCorrMicHolderPosition1) ||
                zviTags.Contains(ZviTagIds.User1))
            {
                ShuttleAndFindCalibrationMetadata shuttleAndFindCalibrtion = OpenAppliancesShuttleAndFindCalibration(imageMetadata);
                if (!shuttleAndFindCalibrtion.HasMicroscopeType)
                {
                    shuttleAndFindCalibrtion.MicroscopeType = microscopeType;
                }
            }
        }

        /// <summary>
        /// Same reflection rule as SetSEMParameter, aimed at the System sub-object.
        /// </summary>
        private static void SetSEMSystemParameter(ZviTag zviTag, ImageMetadataStore imageMetadata)
        {
            string propertyName = ((ZviTagIds)zviTag.Id).ToString().Substring(3);
            SEMParametersMetadata semParameters = OpenAppliancesSEMParameters(imageMetadata);
            SEMSystemParametersMetadata semSystemParameters = semParameters.System;


            PropertyInfo propertyInfo = semSystemParameters.GetType().GetProperty(propertyName);
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(semSystemParameters, zviTag.StringValue, null);
            }
        }

        /// <summary>
        /// DateTime.MinValue is taken as a failed parse, and the existing acquisition time is then
        /// kept.
        /// </summary>
        private static void SetAcquisitionTimeFromSEMDate(ImageSubBlockMetadata subBlockMetadata, string semDate, string semTime)
        {
            DateTime dateTimeValue = MetadataUtility.GetDateTimeByParsingStrings(semDate, semTime);
            if (dateTimeValue != DateTime.MinValue)
            {
                subBlockMetadata.AcquisitionTime = dateTimeValue;
            }
        }

        /// <summary>
        /// Creates channel 0 when the image has no channels, then returns channel 0 whether it was
        /// new or not.
        /// </summary>
        private static DimensionChannelMetadata OpenFirstDimensionChannel(ImageMetadataStore imageMetadata)
        {
            if (!imageMetadata.Information.Image.Dimensions.HasChannels)
            {
                imageMetadata.Information.Image.Dimensions.Channels.SetAt(0, new DimensionChannelMetadata());
            }

            return imageMetadata.Information.Image.Dimensions.Channels[0];
        }

        /// <summary>
        /// A NaN period is ignored. Any other value sets the grating period and switches the
        /// channel's acquisition mode to "StructuredIllumination".
        /// </summary>
        private static void SetApoTomeGratingPeriod(double gratingPeriod, DimensionChannelMetadata dimensionChannel)
        {
            if (double.IsNaN(gratingPeriod))
            {
                return;
            }
            dimensionChannel.SIMSettings.GratingPeriod = gratingPeriod;
            dimensionChannel.AcquisitionMode = "StructuredIllumination";
        }

        /// <summary>
        /// 0, which is also GetTagValue's default for a missing tag, is ignored. Otherwise the
        /// version is stored as "AT" followed by the number, so 2 becomes "AT2", and the channel is
        /// linked to the fixed SIM device id.
        /// </summary>
        private static void SetApoTomeHardwareVersion(int versionNumber, DimensionChannelMetadata dimensionChannel, ImageMetadataStore imageMetadata)
        {
            if (versionNumber == 0)
            {
                return;
            }

            InstrumentSIMDeviceMetadata simDevice = imageMetadata.Information.Instrument.SIMDevices.Open(INSTRUMENTSIMDEVICEID);
            simDevice.HardwareVersion = "AT" + versionNumber.ToString();
            dimensionChannel.SIMSettings.SIMDeviceRef.Id = INSTRUMENTSIMDEVICEID;
        }

        private static void SetApoTomePhaseAngles(string phaseString, ImageMetadataStore imageMetadata)
        {
            if (string.IsNullOrEmpty(phaseString))
            {
                return;
            }

            // Leading and trailing spaces are removed so that they do not produce empty segments
            // at either end.
            phaseString = phaseString.Trim();
            // The values must be separated by single spaces. Each one is parsed with the invariant
            // culture, and an empty or non-numeric segment throws FormatException.
            string[] phaseStringSegments = phaseString.Split(new char[] { ' ' });
            int phasesCount = phaseStringSegments.Length;
            double[] phases = new double[phasesCount];
            for (int phaseCounter = 0; phaseCounter < phasesCount; phaseCounter++)
            {
                phases[phaseCounter] = double.Parse(phaseStringSegments[phaseCounter], CultureInfo.InvariantCulture);
            }

            // The parsed values replace the H dimension position list; for example, "0 120 240"
            // becomes three positions, 0, 120 and 240.
            imageMetadata.Information.Image.Dimensions.H.Positions.List.SetValues(phases);
        }
    }
}
