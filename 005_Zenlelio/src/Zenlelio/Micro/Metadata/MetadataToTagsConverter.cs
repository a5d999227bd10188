/*
 * Copies image metadata into a ZVI tag collection. This covers acquisition and focus values from a
 * sub-block, image counts from document bounds, per-channel display and dye values, and document,
 * user, measurement and hardware values from a metadata node. Every write goes through
 * SetTagValue, which updates an existing tag or adds a new one, so when two steps write the same
 * tag id the later call wins. MapMetadataToTags reads hardware through a HardwareDataHelper built
 * on the node, which picks the current changer element and derives depth of field.
 */
namespace Zenlelio.Micro.Metadata {
    using System;

    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Utilities;

    using System.Windows.Media;

    //-------------------------------------------------------------------------
    internal static class MetadataToTagsConverter {
        public static void SetTagsFromImageMetadata(ZviTagCollection zviTags, ImageSubBlock subBlock, ImageMetadataStore metadata, bool full) {
            // Acquisition time is always written. Focus position is skipped when it is NaN, so an
            // unknown focus leaves any existing focus tag untouched.
            SetTagValue(zviTags, ZviTagIds.CameraImageAcquisitionTime, subBlock.Metadata.AcquisitionTime);
            double focusPosition = subBlock.Metadata.FocusPosition;
            if (!double.IsNaN(focusPosition)) {
                SetTagValue(zviTags, ZviTagIds.FocusPosition, subBlock.Metadata.FocusPosition);
            }

            // With full set, the whole metadata store is mapped, including the Information
            // section. Otherwise only the first node of the subset starting at the sub-block's
            // channel is used, and the Information section is skipped. An empty subset writes no
            // further tags.
            if (full) {
                // We want both "Information" and "Hardware" section for the LSM files
                MapMetadataToTags(metadata, zviTags, true);
            }
            else {
                var subsetBounds = new SubsetBounds();
                subsetBounds.StartC = subBlock.Bounds.StartC;
                var nodeColl = metadata.MetadataNodes.GetSubset(subsetBounds);
                if (nodeColl.Count > 0) {
                    MapMetadataToTags(nodeColl[0], zviTags, false);
                }
            }
        }

        public static void SetImageCountTags(ZviTagCollection zviTags, ImageDocument imgDoc) {
            // Each count is written only when its dimension is valid in the bounds. The M
            // dimension is stored under the ImageCountP tag.
            if (imgDoc.Bounds.ValidZ) {
                SetTagValue(zviTags, ZviTagIds.ImageCountZ, imgDoc.Bounds.SizeZ);
            }

            if (imgDoc.Bounds.ValidC) {
                SetTagValue(zviTags, ZviTagIds.ImageCountC, imgDoc.Bounds.SizeC);
            }

            if (imgDoc.Bounds.ValidT) {
                SetTagValue(zviTags, ZviTagIds.ImageCountT, imgDoc.Bounds.SizeT);
            }

            if (imgDoc.Bounds.ValidM) {
                SetTagValue(zviTags, ZviTagIds.ImageCountP, imgDoc.Bounds.SizeM);
            }
        }

        public static void SetTagsFromDisplaySetting(ZviTagCollection zviTags, int channelIndex, DisplaySetting displaySetting) {
            // An index outside the display setting's channel list writes nothing at all.
            if (channelIndex >= 0 && channelIndex < displaySetting.Channels.Count) {
                var channelSetting = displaySetting.Channels[channelIndex];
                SetTagValue(zviTags, ZviTagIds.ImageDataMappingLow         , channelSetting.Low);
                SetTagValue(zviTags, ZviTagIds.ImageDataMappingHigh        , channelSetting.High);
                SetTagValue(zviTags, ZviTagIds.ImageDataMappingGamma       , channelSetting.Gamma);
                SetTagValue(zviTags, ZviTagIds.MultiChannelName            , channelSetting.Name);
                // Packs the color with R in the low byte, G in the next byte and B in the third.
                // For example, R=255, G=128, B=0 gives 255 | 32768 = 33023 (0x0080FF).
                int color = channelSetting.Color.R | (channelSetting.Color.G << 8) | (channelSetting.Color.B << 16);
                SetTagValue(zviTags, ZviTagIds.MultiChannelColor           , color);
                SetTagValue(zviTags, ZviTagIds.MultiChannelWeight          , channelSetting.Weight);

                // Dye emission and excitation wavelengths are written only for fluorescence
                // channels. Other illumination types leave those PSF tags as they were.
                if (channelSetting.IlluminationType == IlluminationType.Fluorescence) {
                    SetTagValue(zviTags, ZviTagIds.PSFImageDetectionWavelength     , channelSetting.DyeMaxEmission);
                    SetTagValue(zviTags, ZviTagIds.PSFImageIlluminationWavelength  , channelSetting.DyeMaxExcitation);
                }
            }
        }

        /// <summary>
        /// Works as an upsert: an existing tag keeps its place in the collection and receives the
        /// new value, otherwise a new tag is appended.
        /// </summary>
        public static void SetTagValue(ZviTagCollection zviTags, ZviTagIds zviTagId, object value) {
            if (zviTags.Contains(zviTagId)) {
                zviTags[zviTagId].Value = value;
            }
            else {
                zviTags.Add(new ZviTag(zviTagId, value));
            }
        }

        static void MapMetadataToTags(ImageMetadataNodeStore node, ZviTagCollection zviTags, bool bfull) {
            if (node == null) {
                return;
            }

            // These document, user and institution tags are written only with bfull. The mapping
            // is not one-to-one by name: last name goes to UserName, description to
            // DocumentSubject, institution name to UserCompany and country to UserState.
            if (bfull) {
                SetTagValue(zviTags, ZviTagIds.DocumentAuthor           , node.Information.Document.Author);
                SetTagValue(zviTags, ZviTagIds.DocumentName             , node.Information.Document.Name);
                SetTagValue(zviTags, ZviTagIds.DocumentLastSavedBy      , node.Information.Document.UserName);
                SetTagValue(zviTags, ZviTagIds.DocumentTitle            , node.Information.Document.Title);
                SetTagValue(zviTags, ZviTagIds.DocumentSubject          , node.Information.Document.Description);
                SetTagValue(zviTags, ZviTagIds.DocumentComments         , node.Information.Document.Comment);
                SetTagValue(zviTags, ZviTagIds.DocumentKeywords         , node.Information.Document.Keywords);
                SetTagValue(zviTags, ZviTagIds.UserId                   , node.Information.User.Id);
                SetTagValue(zviTags, ZviTagIds.UserName                 , node.Information.User.LastName);
                SetTagValue(zviTags, ZviTagIds.UserCompany              , node.Information.Institution.Name);
                SetTagValue(zviTags, ZviTagIds.UserPhone                , node.Information.Institution.Phone);
                SetTagValue(zviTags, ZviTagIds.UserAddress              , node.Information.Institution.Address);
                SetTagValue(zviTags, ZviTagIds.UserCity                 , node.Information.Institution.City);
                SetTagValue(zviTags, ZviTagIds.UserState                , node.Information.Institution.Country);
            }

            // The helper is built from the node alone, so it has no document reference and a
            // channel index of -1. Only its storage-based members are used below.
            var helper = new HardwareDataHelper(node);

            // Measurement/BaseValues:
            var calcVals = helper.ImageNode.Information.Storage.FindPath("Measurement/BaseValues");
            // Each child of Measurement/BaseValues becomes a tag whose id is looked up from the
            // child's name and cast to ZviTagIds. These tags are written first, so any hardware
            // tag set below with the same id overwrites them.
            if (calcVals != null) {
                var calcValsElements = calcVals.GetElements(null);
                if (calcValsElements != null) {
                    foreach (var storage in calcValsElements) {
                        SetTagValue(zviTags, (ZviTagIds) ZviTagKeys.Instance.IdFromKey(storage.Name), storage.Value);
                    }
                }
            }

            var hardwareSetting = helper.GetHardwareSettingStorage();
            // Without a hardware setting node the method stops here, keeping the Information and
            // base-value tags already written.
            if (hardwareSetting == null) {
                return;
            }

            // Microscope
            var microscopeName = helper.MicroscopeName;
            if (!string.IsNullOrEmpty(microscopeName)) {
                SetTagValue(zviTags, ZviTagIds.MicroscopeName, microscopeName);
            }

            // Objective
            var st = helper.GetObjectiveStorage();
            // The objective is the current ObjectiveChanger element, taken at index Position minus
            // MinPosition, each defaulting to 1. For example, MinPosition 1 and Position 3 select
            // the third element. An out-of-range position gives null and skips this block.
            if (st != null) {
                var objectiveName = helper.ObjectiveName;
                if (!string.IsNullOrEmpty(objectiveName)) {
                    SetTagValue(zviTags, ZviTagIds.Objective, objectiveName);
                }

                SetTagDoubleValue(zviTags, ZviTagIds.ObjectiveMagnification  , st, "Magnification");
                SetTagDoubleValue(zviTags, ZviTagIds.ObjectiveNA             , st, "NumericalAperture");

                if (st.HasElement("Immersions")) {
                    var objectiveImmersion = st.GetElementValue("Immersions", string.Empty);
                    if (!string.IsNullOrEmpty(objectiveImmersion)) {
                        // A leading digit marks the value as a refractive index, which is written
                        // as a number. Other text is mapped to an immersion type code, which is
                        // written only when positive.
                        if (char.IsDigit(objectiveImmersion[0])) {
                            var dblVal = ObjectToConverters.ObjectToDouble(objectiveImmersion, true);
                            SetTagValue(zviTags, ZviTagIds.PSFImageDesignImmersionIndex, dblVal);
                        }
                        else {
                            var immersionType = TagsToMetadataConverter.GetObjectiveImmersionType(objectiveImmersion);
                            if (immersionType > 0) {
                                SetTagValue(zviTags, ZviTagIds.ObjectiveImmersionType, immersionType);
                            }
                        }
                    }
                }

                SetTagDoubleValue(zviTags, ZviTagIds.ObjectiveWorkingDistance, st, "WorkingDistance");
            }

            // Uses the eyepiece DepthOfField when it is positive, otherwise 0.55 divided by the
            // squared objective NA. For example, NA 0.5 gives 0.55 / 0.25 = 2.2. The result is NaN
            // when neither is available, and then no tag is written.
            var depthOfField = helper.DepthOfField;

            if (!double.IsNaN(depthOfField)) {
                SetTagValue(zviTags, ZviTagIds.FocusDepth, depthOfField);
            }

            // Optovar
            st = helper.GetOptovarStorage();
            // SetTagDoubleValue accepts a null storage, so a missing optovar writes nothing.
            SetTagDoubleValue(zviTags, ZviTagIds.Optovar, st, "Magnification");

            // Condenser
            st = helper.GetCondenserStorage();
            if (st != null) {
                var positionUnit = st.GetElementValue("PositionUnit", string.Empty);
                // The condenser position is exported as CondenserNA only when its unit is exactly
                // "NA"; other units skip it.
                if (!string.IsNullOrEmpty(positionUnit) && positionUnit == "NA") {
                    SetTagDoubleValue(zviTags, ZviTagIds.CondenserNA, st, "Position");
                }
            }
               
            // Camera
            st = helper.GetCameraStorage();
            if (st != null) {
                // The camera name comes only from the Name attribute, whereas the microscope and
                // objective names fall back to a Model element.
                var cameraName = st.GetAttributeValue("Name", string.Empty);
                if (!string.IsNullOrEmpty(cameraName)) {
                    SetTagValue(zviTags, ZviTagIds.CameraName, cameraName);
                }

                SetTagDoubleValue(zviTags, ZviTagIds.CameraExposureTimeValue, st, "ExposureTime");
            }
        }

        /// <summary>
        /// Writes a tag only when the element is present, so absent hardware values do not turn
        /// into 0.0 tags.
        /// </summary>
        static void SetTagDoubleValue(ZviTagCollection zviTags, ZviTagIds zviTagId, IXStorage st, string elementName) {
            if (st != null && st.HasElement(elementName)) {
                var elementValue = st.GetElementValue(elementName, 0.0);
                SetTagValue(zviTags, zviTagId, elementValue);
            }
        }
    }
}
