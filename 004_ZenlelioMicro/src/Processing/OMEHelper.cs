/*
 * Assembles one OME metadata tree for an export from an image document and keeps it in a field
 * until the next Init replaces it. Init first resets the shared link generator. It then builds the
 * image node and the instrument node with all its parts, then the pixels node with its dimensions,
 * physical sizes and channels. Last, it wires the references from the image and the channels back
 * to those parts. While each instrument part is built, the link generator records a mapping from
 * the part's source ID to a newly issued OME ID; the later reference steps resolve through that
 * mapping, so the build order matters. Every public method except Init throws
 * InvalidOperationException until Init has completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.OMESerialization;

namespace Zenlelio.Micro.Processing
{
    internal class OMEHelper
    {
        /// <summary>
        /// Null until InitCore finishes. It is assigned only at the very end of InitCore, so an
        /// exception during building leaves the previous tree, or null, in place.
        /// </summary>
        private OMESchemaOME omeMetadata;
        /// <summary>
        /// Shared by every builder method: it issues the OME IDs and maps source IDs to them.
        /// InitCore resets it so that IDs and mappings from an earlier export cannot leak into the
        /// next one.
        /// </summary>
        private OMELinkGenerator omeLinkGenerator = new OMELinkGenerator();

        public OMEHelper()
        {
        }

        private OMELinkGenerator OmeLinkGenerator
        {
            get { return omeLinkGenerator; }
        }

        public void Init(IExportWriterOMEInitInfo omeInitOptions)
        {
            this.InitCore(omeInitOptions);
        }

        /// <summary>
        /// Returns the pixel type that DeterminePixelType combined over all exported channels. This
        /// can be invalid when no channel had a recognised pixel format.
        /// </summary>
        public OMESchemaPixelType GetOMEPixelType()
        {
            this.CheckState();
            if (omeMetadata.Image == null || omeMetadata.Image.Length < 1)
            {
                throw new InvalidOperationException("No valid pixeltype available.");
            }
            return omeMetadata.Image[0].Pixels.Type;
        }

        /// <summary>
        /// Serializes the current tree into a new in-memory stream through an XmlTextWriter with a
        /// UTF8Encoding built by its default constructor, which emits no byte-order mark. The
        /// caller receives the stream and owns it.
        /// </summary>
        public MemoryStream GetSerializedOMEData()
        {
            this.CheckState();

            var omeSerializer = new OMESchemaOMESerializer();

            var memoryStream = new MemoryStream();
            var utf8enc = new UTF8Encoding();
            var omeWriter = new System.Xml.XmlTextWriter(memoryStream, utf8enc);
            omeSerializer.Serialize(omeWriter, omeMetadata);
            return memoryStream;
        }

        /// <summary>
        /// For the companion-file Export if the width or the height changes
        /// the PixelsNode width and height has to be modified
        /// </summary>
        public void UpdateWidthAndHeight(int width, int height)
        {
            // Uses its own null checks instead of CheckState, because it also needs the pixels
            // node of the first image.
            if (omeMetadata == null || omeMetadata.Image == null || omeMetadata.Image.Length < 1 || omeMetadata.Image[0].Pixels == null)
            {
                throw new InvalidOperationException("Pixels-structure not present");
            }

            omeMetadata.Image[0].Pixels.SizeX = width;
            omeMetadata.Image[0].Pixels.SizeY = height;
        }

        /// <summary>
        /// Rescales the stored physical pixel size so that it matches an image resampled by the
        /// given zoom. For example, 0.5 µm per pixel at zoom 2 becomes 0.25 µm, and at zoom 0.5 it
        /// becomes 1.0 µm.
        /// </summary>
        public void UpdateZoom(double zoom)
        {
            if (omeMetadata == null || omeMetadata.Image == null || omeMetadata.Image.Length < 1 || omeMetadata.Image[0].Pixels == null)
            {
                throw new InvalidOperationException("Pixels-structure not present");
            }
            
            // Only a zoom of exactly 1.0, within double.Epsilon, skips the rescale. Every other
            // value divides the sizes.
            if (Math.Abs(zoom - 1.0) > double.Epsilon)
            {
                // Only X and Y are rescaled; PhysicalSizeZ is left as set. A size that was never
                // set or is NaN is left untouched, so an unknown size does not become a number.
                if (omeMetadata.Image[0].Pixels.PhysicalSizeXSpecified && !float.IsNaN(omeMetadata.Image[0].Pixels.PhysicalSizeX))
                {
                    omeMetadata.Image[0].Pixels.PhysicalSizeX = (float)(omeMetadata.Image[0].Pixels.PhysicalSizeX / zoom);
                }
                if (omeMetadata.Image[0].Pixels.PhysicalSizeYSpecified && !float.IsNaN(omeMetadata.Image[0].Pixels.PhysicalSizeY))
                {
                    omeMetadata.Image[0].Pixels.PhysicalSizeY = (float)(omeMetadata.Image[0].Pixels.PhysicalSizeY / zoom);
                }
            }
        }

        /// <summary>
        /// The order of steps matters. The instrument parts must be built before CreateChannelInfo
        /// and AddInstrumentRefs look up their OME IDs. IDs are drawn from the freshly reset
        /// generator in a fixed order: image, then instrument parts, then instrument, then pixels.
        /// </summary>
        private void InitCore(IExportWriterOMEInitInfo omeInitOptions)
        {
            // Without the reset, a second Init on the same helper would keep counting IDs from the
            // first run and could resolve references through mappings left over from it.
            omeLinkGenerator.Reset();

            var omeMD = new OMESchemaOME();

            omeMD.Image = new OMESchemaImage[] { CreateImageNode(omeInitOptions.ImgDocument) };

            var instrumentNode = CreateInstrumentNode(omeInitOptions.ImgDocument);
            // A null instrument node, returned when the document has no instrument metadata,
            // leaves omeMD.Instrument unset. AddInstrumentRefs then adds no references.
            if (instrumentNode != null)
            {
                omeMD.Instrument = new OMESchemaInstrument[] { instrumentNode };
            }

            var pixelsNode = CreatePixelsNode();
            // Fixes the plane order as X, Y, Z, T, C, whatever order the source document uses.
            pixelsNode.DimensionOrder = PixelsDimensionOrder.XYZTC;

            pixelsNode.Type = DeterminePixelType(omeInitOptions);

            SetImageDimensions(pixelsNode, omeInitOptions);

            SetPhysicalSize(omeInitOptions, pixelsNode);

            // Adds one TiffData element and sets none of its properties here.
            pixelsNode.Items = new TiffData[] { new TiffData() };

            var channels = this.CreateChannelInfo(omeInitOptions);
            pixelsNode.Channel = channels;
            // SizeC counts samples, not channel nodes. For example, one Gray16 channel (1 sample)
            // plus one Bgr24 channel (3 samples) gives SizeC = 4, while the Channel array has only
            // 2 entries.
            pixelsNode.SizeC = OMEHelper.SumUpSamplePerPixels(channels);

            omeMD.Image[0].Pixels = pixelsNode;
            // Must run after the pixels node is attached and the instrument has been built,
            // because it reads the instrument's ID and the objective mappings recorded during
            // CreateInstrumentNode.
            AddInstrumentRefs(omeMD, omeInitOptions.ImgDocument);

            omeMetadata = omeMD;
        }

        private void CheckState()
        {
            if (omeMetadata == null)
            {
                throw new InvalidOperationException("OME-Helper not initialized.");
            }
        }

        /// <summary>
        /// Takes the next Image ID from the link generator; InitCore calls this first, so the image
        /// draws its ID before any instrument part does.
        /// </summary>
        private OMESchemaImage CreateImageNode(ImageDocument imgDoc)
        {
            var node = new OMESchemaImage();
            node.ID = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.Image);

            DateTime acquisitionDate;
            // Uses the image acquisition time when the image metadata has one. Otherwise it falls
            // back to the document creation date.
            if (imgDoc.Metadata.Information.HasImage && imgDoc.Metadata.Information.Image.HasAcquisitionDateAndTime)
            {
                acquisitionDate = imgDoc.Metadata.Information.Image.AcquisitionDateAndTime;
            }
            else
            {
                //fallback sheme for acquisitiondate
                acquisitionDate = imgDoc.Metadata.Information.Document.CreationDate;
            }

            // DateTime.MinValue counts as "no date", so the node then gets no acquired date at
            // all.
            if (acquisitionDate != DateTime.MinValue)
            {
                node.SetAcquiredDate(acquisitionDate);
            }
            node.Name = imgDoc.Metadata.Information.Document.Name;
            node.Description = imgDoc.Metadata.Information.Document.Description;

            return node;
        }

        /// <summary>
        /// Builds the instrument from the document's instrument metadata, or returns null when
        /// there is none. Each converter below returns null for an empty collection, so an empty
        /// category leaves its property unset instead of setting an empty array.
        /// </summary>
        private OMESchemaInstrument CreateInstrumentNode(ImageDocument imgDoc)
        {
            if (!imgDoc.Metadata.Information.HasInstrument)
            {
                return null;
            }

            var node = new OMESchemaInstrument();


            InstrumentMetadata instrument = imgDoc.Metadata.Information.Instrument;

            if (instrument.HasMicroscopes)
            {
                //usually there is just on index
                var msMD = new OMESchemaMicroscope();
                // Only the first microscope entry is converted; any further entries are ignored.
                InstrumentMicroscopeMetadata msInfo = instrument.Microscopes[0];
                msMD.SetFromMetadata(msInfo);
                node.Microscope = msMD;
            }

            if (instrument.HasObjectives)
            {
                var omeObjectives = this.ObjectivesToOMEObjectives(instrument.Objectives);

                if (omeObjectives != null)
                {
                    node.Objective = omeObjectives.ToArray();
                }
            }

            if (instrument.HasLightSources)
            {
                var omeLightSources = this.LightSourcesToOMELightSources(instrument.LightSources);

                if (omeLightSources != null)
                {
                    node.LightSource = omeLightSources.ToArray();
                }
            }

            if (instrument.HasDetectors)
            {
                var omeDetectors = this.DetectorsToOMEDetectors(instrument.Detectors);

                if (omeDetectors != null)
                {
                    node.Detector = omeDetectors.ToArray();
                }
            }

            if (instrument.HasDichroics)
            {
                var omeDichroics = this.DichroicToOMEDichroic(instrument.Dichroics);
                if (omeDichroics != null)
                {
                    node.Dichroic = omeDichroics.ToArray();
                }
            }

            if (instrument.HasFilters)
            {
                var omeFilters = this.FilterToOMEFilter(instrument.Filters);
                if (omeFilters != null)
                {
                    node.Filter = omeFilters.ToArray();
                }
            }

            // Filter sets come after dichroics and filters because their reference lambdas look up
            // dichroic and filter mappings, and those mappings are registered only by the two
            // steps above.
            if (instrument.HasFilterSets)
            {
                var omeFilterSets = this.FilterSetToOMEFilterSet(instrument.FilterSets);
                if (omeFilterSets != null)
                {
                    node.FilterSet = omeFilterSets.ToArray();
                }
            }

            // The instrument ID is drawn after all of its parts, so it comes later in the
            // generator's sequence than every part ID.
            node.ID = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.Instrument);
            return node;
        }

        /// <summary>
        /// Links the first image to the instrument, and to objective settings when those name an
        /// objective. It acts only when exactly one instrument exists, which is always the case
        /// when CreateInstrumentNode returned a node.
        /// </summary>
        private void AddInstrumentRefs(OMESchemaOME omeMD, ImageDocument imgDoc)
        {
            if (omeMD.Instrument == null || omeMD.Instrument.Length != 1)
            {
                return;
            }
            omeMD.Image[0].InstrumentRef = new OMESchemaInstrumentRef { ID = omeMD.Instrument[0].ID };

            if (imgDoc.Metadata.Information.Image.HasObjectiveSettings)
            {
                var objectiveSettings = imgDoc.Metadata.Information.Image.ObjectiveSettings;
                if (objectiveSettings.HasObjectiveRef)
                {
                    string objectiveId = objectiveSettings.ObjectiveRef.Id;
                    // A null result means the objective ID was never registered in
                    // ObjectivesToOMEObjectives, for example when it names an objective missing
                    // from the instrument. The objective settings are then omitted rather than
                    // pointing at an undefined ID.
                    string omeObjectiveLinkName = this.OmeLinkGenerator.GetOMELinkName(OMELinkGenerator.LinkType.InstrumentObjective, objectiveId);
                    if (omeObjectiveLinkName != null)
                    {
                        var omeObjectiveSettings = new OMESchemaObjectiveSettings();
                        omeObjectiveSettings.SetFromMetadata(objectiveSettings, omeObjectiveLinkName);
                        omeMD.Image[0].ObjectiveSettings = omeObjectiveSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the converters below: for each source item, issue a new OME
        /// ID, record the source-ID-to-OME-ID mapping, fill the schema object, and return null
        /// instead of an empty list.
        /// </summary>
        private IList<OMESchemaFilterSet> FilterSetToOMEFilterSet(FilterSetMetadataCollection filterSets)
        {
            var omeFilterSetList = new List<OMESchemaFilterSet>(filterSets.Count);
            foreach (InstrumentFilterSetMetadata metaFS in filterSets)
            {
                var omeFilterSet = new OMESchemaFilterSet();
                var omeId = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.InstrumentFilterSet);
                OmeLinkGenerator.AddLinkConversion(OMELinkGenerator.LinkType.InstrumentFilterSet, metaFS.Id, omeId);

                // The two lambdas translate the filter set's source references to dichroics and
                // filters into OME IDs through the shared link generator.
                omeFilterSet.SetFromMetadata(
                    metaFS,
                    omeId,
                    (zenRefId) => OmeLinkGenerator.GetOMELinkName(OMELinkGenerator.LinkType.InstrumentDichroic, zenRefId),
                    (zenRefId => OmeLinkGenerator.GetOMELinkName(OMELinkGenerator.LinkType.InstrumentFilter, zenRefId)));

                omeFilterSetList.Add(omeFilterSet);
            }

            // Returning null for an empty list lets CreateInstrumentNode leave the property unset.
            return omeFilterSetList.Count > 0 ? omeFilterSetList : null;
        }

        private IList<OMESchemaFilter> FilterToOMEFilter(FilterMetadataCollection filters)
        {
            var omeFilterList = new List<OMESchemaFilter>(filters.Count);
            foreach (InstrumentFilterMetadata metaFilter in filters)
            {
                var omeFilter = new OMESchemaFilter();
                var omeId = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.InstrumentFilter);
                // The mapping is recorded before SetFromMetadata runs, so it exists even if that
                // call fills the node only partly. FilterSetToOMEFilterSet relies on it later.
                OmeLinkGenerator.AddLinkConversion(OMELinkGenerator.LinkType.InstrumentFilter, metaFilter.Id, omeId);

                omeFilter.SetFromMetadata(metaFilter, omeId);

                omeFilterList.Add(omeFilter);
            }

            return omeFilterList.Count > 0 ? omeFilterList : null;
        }

        private IList<OMESchemaObjective> ObjectivesToOMEObjectives(ObjectiveMetadataCollection objectives)
        {
            var omeObjectiveList = new List<OMESchemaObjective>(objectives.Count);

            foreach (InstrumentObjectiveMetadata metaObj in objectives)
            {
                var omeObj = new OMESchemaObjective();
                var omeId = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.InstrumentObjective);
                // Registers the objective mapping that AddInstrumentRefs later looks up for the
                // image's objective settings.
                OmeLinkGenerator.AddLinkConversion(OMELinkGenerator.LinkType.InstrumentObjective, metaObj.Id, omeId);

                omeObj.SetFromMetadata(metaObj, omeId);

                omeObjectiveList.Add(omeObj);
            }
            return (omeObjectiveList.Count > 0) ? omeObjectiveList : null;
        }

        private IList<OMESchemaLightSource> LightSourcesToOMELightSources(LightSourceMetadataCollection lightSources)
        {
            var omeLightSourceList = new List<OMESchemaLightSource>(lightSources.Count);
            foreach (InstrumentLightSourceMetadata metaLightSource in lightSources)
            {
                var omeLightSource = new OMESchemaLightSource();
                var omeId = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.InstrumentLightSource);
                // SetChannelInfo later resolves a channel's light source reference through this
                // mapping.
                OmeLinkGenerator.AddLinkConversion(OMELinkGenerator.LinkType.InstrumentLightSource, metaLightSource.Id, omeId);

                omeLightSource.SetFromMetadata(metaLightSource, omeId);

                omeLightSourceList.Add(omeLightSource);
            }
            return (omeLightSourceList.Count > 0) ? omeLightSourceList : null;
        }

        private IList<OMESchemaDetector> DetectorsToOMEDetectors(DetectorMetadataCollection detectors)
        {
            var omeDetectorList = new List<OMESchemaDetector>(detectors.Count);
            foreach (InstrumentDetectorMetadata metaDetector in detectors)
            {
                var omeDetector = new OMESchemaDetector();
                var omeId = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.InstrumentDetector);
                // SetChannelInfo later resolves a channel's detector reference through this
                // mapping.
                OmeLinkGenerator.AddLinkConversion(OMELinkGenerator.LinkType.InstrumentDetector, metaDetector.Id, omeId);

                omeDetector.SetFromMetadata(metaDetector, omeId);

                omeDetectorList.Add(omeDetector);
            }

            return (omeDetectorList.Count > 0) ? omeDetectorList : null;
        }

        private IList<OMESchemaDichroic> DichroicToOMEDichroic(DichroicMetadataCollection dichroics)
        {
            var omeDichroicList = new List<OMESchemaDichroic>(dichroics.Count);
            foreach (InstrumentDichroicMetadata metaDichroic in dichroics)
            {
                var omeDichroic = new OMESchemaDichroic();
                var omeId = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.InstrumentDichroic);
                // FilterSetToOMEFilterSet later resolves its dichroic references through this
                // mapping.
                OmeLinkGenerator.AddLinkConversion(OMELinkGenerator.LinkType.InstrumentDichroic, metaDichroic.Id, omeId);

                omeDichroic.SetFromMetadata(metaDichroic, omeId);

                omeDichroicList.Add(omeDichroic);
            }

            return (omeDichroicList.Count > 0) ? omeDichroicList : null;
        }

        /// <summary>
        /// Create ArrayList with ChannelNodes ChannelInformation for all 
        /// channels in sequence of Zeisssequences
        /// </summary>
        private OMESchemaChannel[] CreateChannelInfo(IExportWriterOMEInitInfo initOptions)
        {
            // Builds one channel node for each exported channel index. Source index c selects the
            // pixel format, the metadata and the display setting, while cOver is the dense
            // position in the output array.
            int channelCount;
            SubsetInfo.DimensionIndexSubset dimIndexSubset = null;
            // Without a valid C bound the count is 1. The loop below still walks the C start and
            // size from the bounds.
            if (initOptions.ImgDocument.Bounds.ValidC)
            {
                dimIndexSubset = initOptions.SubSetInfo?.FindIndexInfo(ImageDimension.C);
                channelCount = CalcChannelCount(initOptions.ImgDocument, dimIndexSubset);
            }
            else
            {
                channelCount = 1;
            }

            DisplaySetting displObj = initOptions.ImgDocument.Metadata.DisplaySetting;

            // Sized to the number of exported channels, so cOver never passes the array's end when
            // the subset filter here matches the one used in CalcChannelCount.
            var channelInfo = new OMESchemaChannel[channelCount];
            StringBuilder channelIdSb = new StringBuilder();

            int cOver = 0;
            int minChIdx = initOptions.ImgDocument.Bounds.GetStart(ImageDimension.C);
            // The upper limit is exclusive. For example, start 2 and size 3 visit indices 2, 3 and
            // 4.
            int maxChIdx = initOptions.ImgDocument.Bounds.GetStart(ImageDimension.C) + initOptions.ImgDocument.Bounds.GetSize(ImageDimension.C);

            for (int c = minChIdx; c < maxChIdx; c++)
            {
                // With no subset every index is exported. Otherwise skipped indices produce no
                // node and do not advance cOver.
                if (dimIndexSubset == null || dimIndexSubset.IsValidIndex(c))
                {
                    channelInfo[cOver] = new OMESchemaChannel();
                    SetPixelTypeToChannel(c, initOptions, channelInfo[cOver]);

                    channelIdSb.Clear();
                    // IDs are numbered by output position, not source index. For example,
                    // exporting source channels 0 and 2 gives Channel:1:0 and Channel:1:1.
                    channelIdSb.AppendFormat("Channel:1:{0}", cOver);
                    channelInfo[cOver].ID = channelIdSb.ToString();

                    SetChannelInfo(channelInfo[cOver], c, initOptions.ImgDocument, displObj.Channels[c]);
                    cOver++;
                }
            }
            return channelInfo;
        }

        /// <summary>
        /// Copies the optional per-channel metadata that has a known value onto the channel node.
        /// It returns early, leaving only ID and samples set, when the image has no channel
        /// metadata or the index is beyond the collection.
        /// </summary>
        private void SetChannelInfo(OMESchemaChannel channel, int zenChannelIndex, ImageDocument imageDocument, ChannelSetting channelSetting)
        {
            InformationMetadata informationMD = imageDocument.Metadata.Information;

            if (!informationMD.Image.Dimensions.HasChannels)
            {
                return;
            }

            DimensionChannelMetadataCollection channelColl = informationMD.Image.Dimensions.Channels;

            if (zenChannelIndex >= channelColl.Count)
            {
                return;
            }

            DimensionChannelMetadata metaChannel = channelColl[zenChannelIndex];

            //unknown values y we do not not call channel.SetXY but ignore them at all

            if (!string.IsNullOrEmpty(metaChannel.Name))
            {
                channel.Name = metaChannel.Name;
            }
            // The display setting's colour takes precedence. The metadata colour is used only when
            // there is no display setting for this channel.
            if (channelSetting != null)
            {
                channel.SetColor(channelSetting.Color);
            }
            else if (metaChannel.HasColor)
            {
                channel.SetColor(metaChannel.Color);
            }
            if (!double.IsNaN(metaChannel.PinholeSize))
            {
                channel.SetPinholeSize((float)metaChannel.PinholeSize);
            }
            if (!string.IsNullOrEmpty(metaChannel.Fluor))
            {
                channel.Fluor = metaChannel.Fluor;
            }
            if (!double.IsNaN(metaChannel.NDFilter))
            {
                channel.SetNDFilter((float)metaChannel.NDFilter);
            }
            if (metaChannel.HasIlluminationType)
            {
                channel.SetIlluminationType(metaChannel.IlluminationType);
            }
            if (metaChannel.HasAcquisitionMode)
            {
                channel.SetAcquisitionMode(metaChannel.AcquisitionMode);
            }
            if (metaChannel.HasContrastMethod)
            {
                channel.SetContrastMethod(metaChannel.ContrastMethod);
            }

            // The wavelength is rounded to the nearest integer by adding 0.5 and truncating. For
            // example, 517.5 gives 518 and 517.4 gives 517.
            if (IsReasonableWavelength(metaChannel.EmissionWavelength))
            {
                // we round up, if not the value 517.5 nm is directly converted to 517 due to precision issues.
                channel.SetEmissionWavelength((int)(metaChannel.EmissionWavelength + 0.5));
            }
            if (IsReasonableWavelength(metaChannel.ExcitationWavelength))
            {
                // we round up, if not the value 517.5 nm is directly converted to 517 due to precision issues.
                channel.SetExcitationWavelength((int)(metaChannel.ExcitationWavelength + 0.5));
            }

            // Only the first light source setting of a channel is exported.
            if (metaChannel.HasLightSourcesSettings)
            {
                var metaLSSettings = metaChannel.LightSourcesSettings;
                if (metaLSSettings.Count > 0)
                {
                    var metaLS = metaLSSettings[0];
                    var lsSettings = new OMESchemaLightSourceSettings();
                    // Zero, negative and NaN wavelengths are dropped. WavelengthSpecified has to
                    // be set, or the serializer would omit the value.
                    if (!double.IsNaN(metaLS.Wavelength) && metaLS.Wavelength > 0.0)
                    {
                        lsSettings.Wavelength = (int)(metaLS.Wavelength + 0.5);
                        lsSettings.WavelengthSpecified = true;
                    }
                    if (!double.IsNaN(metaLS.Attenuation))
                    {
                        float attenuation = (float)metaLS.Attenuation;
                        // Attenuation is clamped to the range 0 to 1. For example, 1.3 becomes 1.0
                        // and -0.2 becomes 0.0.
                        if (attenuation < 0)
                            attenuation = 0.0f;
                        else if (attenuation > 1.0)
                            attenuation = 1.0f;

                        lsSettings.Attenuation = attenuation;
                    }
                    string metaLSId = metaLS.LightSourceRef.Id;
                    if (!string.IsNullOrEmpty(metaLSId))
                    {
                        string omeLSName = OmeLinkGenerator.GetOMELinkName(OMELinkGenerator.LinkType.InstrumentLightSource, metaLSId);
                        // If the light source was not registered, the settings are still attached
                        // but carry no ID.
                        if (!string.IsNullOrEmpty(omeLSName))
                        {
                            lsSettings.ID = omeLSName;
                        }
                    }
                    channel.LightSourceSettings = lsSettings;
                }
            }

            if (metaChannel.HasDetectorSettings)
            {
                var metaDSettings = metaChannel.DetectorSettings;

                if (metaDSettings.HasDetectorRef)
                {
                    string metaDId = metaDSettings.DetectorRef.Id;
                    string omeDName = OmeLinkGenerator.GetOMELinkName(OMELinkGenerator.LinkType.InstrumentDetector, metaDId);
                    // Detector settings are attached only when the referenced detector has a
                    // registered OME ID. Without one, the whole settings node is dropped.
                    if (!string.IsNullOrEmpty(omeDName))
                    {
                        var omeDSetting = new OMESchemaDetectorSettings();
                        omeDSetting.SetFromMetadata(metaDSettings, omeDName);
                        channel.DetectorSettings = omeDSetting;
                    }
                }
            }

            if (metaChannel.HasFilterSetRef)
            {
                ObjectReference fsRef = metaChannel.FilterSetRef;
                string fsMetaId = fsRef.Id;
                string fsOmeId = omeLinkGenerator.GetOMELinkName(OMELinkGenerator.LinkType.InstrumentFilterSet, fsMetaId);
                // A filter set reference whose ID was never registered is omitted, so the channel
                // never points at an undefined ID.
                if (!string.IsNullOrEmpty(fsOmeId))
                {
                    var fsOmeRef = new OMESchemaFilterSetRef {ID = fsOmeId};
                    channel.FilterSetRef = fsOmeRef;
                }
            }
        }

        private OMESchemaPixels CreatePixelsNode()
        {
            return new OMESchemaPixels { ID = OmeLinkGenerator.GetNewLinkString(OMELinkGenerator.LinkType.Pixels) };
        }

        /// <summary>
        /// Accepts only finite values greater than 0 and below Int32.MaxValue; this bound keeps the
        /// wavelength within int range before the callers round and cast it to int.
        /// </summary>
        private static bool IsReasonableWavelength(double dbl)
        {
            if (double.IsNaN(dbl) || double.IsInfinity(dbl))
            {
                return false;
            }
            else if (dbl > 0 && dbl < Int32.MaxValue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set OMEChannel Info
        /// </summary>
        /// <param name="channelNo"></param>
        /// <param name="initOptions"></param>
        /// <param name="omeChannel"></param>
        /// <returns>true if really something has be set</returns>
        private static bool SetPixelTypeToChannel(int channelNo, IExportWriterOMEInitInfo initOptions, OMESchemaChannel omeChannel)
        {
            OMEChannelInfo omeChInfo = new OMEChannelInfo();

            bool ok = initOptions.GetOMEChannelInfo(channelNo, ref omeChInfo);
            if (!ok)
            {
                return false;
            }

            if (omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Gray8 ||
                omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Gray16)
            {
                omeChannel.SetSamplesPerPixel(1);
                return true;
            }
            if (omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Bgr24 ||
                omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Rgb48)
            {
                omeChannel.SetSamplesPerPixel(3);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds up SamplesPerPixel over all channel nodes to give SizeC. For example, samples of 1,
        /// 1 and 3 give 5.
        /// </summary>
        private static int SumUpSamplePerPixels(IEnumerable<OMESchemaChannel> channelInfo)
        {
            int retValue = 0;
            foreach (var channel in channelInfo)
            {
                retValue += channel.SamplesPerPixel;
            }
            return retValue;
        }
        /// <summary>
        /// Get ome pixel type of a ome channel
        /// </summary>
        /// <param name="omeChInfo"></param>
        /// <returns>type, invalid if the pixel format is not supported</returns>
        private static OMESchemaPixelType GetOMEPixelTypeFromOMEChannelInfo(OMEChannelInfo omeChInfo)
        {
            if (omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Gray8 ||
                omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Bgr24)
            {
                return OMESchemaPixelType.uint8;
            }
            if (omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Gray16 ||
                omeChInfo.PixelFormat == System.Windows.Media.PixelFormats.Rgb48)
            {
                return OMESchemaPixelType.uint16;
            }

            return OMESchemaPixelType.invalid;
        }

        /// <summary>
        /// Calc the pixel type of 2 ome pixel color types
        /// </summary>
        private static OMESchemaPixelType CalcResultingOMEPixelType(OMESchemaPixelType omePixelType, OMESchemaPixelType resultingOMEPixelType)
        {
            if (omePixelType == OMESchemaPixelType.uint16 || resultingOMEPixelType == OMESchemaPixelType.uint16)
                return OMESchemaPixelType.uint16;
            if (omePixelType == OMESchemaPixelType.uint8 || resultingOMEPixelType == OMESchemaPixelType.uint8)
                return OMESchemaPixelType.uint8;
            return OMESchemaPixelType.invalid;
        }

        /// <summary>
        /// Set the physical size value definitions
        /// </summary>
        private static void SetPhysicalSize(IExportWriterOMEInitInfo omeInitOptions, OMESchemaPixels pixels)
        {
            // ZEN stores your X and Y resolution in micrometer.
            DistanceUnitItem xResolution = omeInitOptions.ImgDocument.Metadata.Scaling[ImageDimension.X] as DistanceUnitItem;
            DistanceUnitItem yResolution = omeInitOptions.ImgDocument.Metadata.Scaling[ImageDimension.Y] as DistanceUnitItem;
            DistanceUnitItem zResolution = omeInitOptions.ImgDocument.Metadata.Scaling[ImageDimension.Z] as DistanceUnitItem;

            if (xResolution != null && xResolution.TotalMicrometers > 0 && !Double.IsNaN(xResolution.TotalMicrometers))
            {
                pixels.PhysicalSizeX = (float)xResolution.TotalMicrometers;
                pixels.PhysicalSizeXSpecified = true;
            }
            if (yResolution != null && yResolution.TotalMicrometers > 0 && !Double.IsNaN(yResolution.TotalMicrometers))
            {
                pixels.PhysicalSizeY = (float)yResolution.TotalMicrometers;
                pixels.PhysicalSizeYSpecified = true;
            }
            if (zResolution != null && zResolution.TotalMicrometers > 0 && !Double.IsNaN(zResolution.TotalMicrometers))
            {
                pixels.PhysicalSizeZ = (float)zResolution.TotalMicrometers;
                pixels.PhysicalSizeZSpecified = true;
            }
        }

        /// <summary>
        /// Returns size of a dimension. Takes into account if the dimensions is indexed by a subset.
        /// </summary>
        /// <param name="imageDimension"> the image dimension in question</param>
        /// <param name="imageDocument">associated ImageDocument</param>
        /// <param name="subsetInfo">Can be null. Optional: Is be passed if we need to know the subset of indices which are exported. Is needed to describe which indices are actually exported in the OME-Data.</param>
        /// <remarks>
        /// Note that the return value can differ from Bounds.GetSize(imageDimension) if a subset of indices
        /// in the given dimension is used!
        /// </remarks>
        private static int CalcCoordinateSize(ImageDimension imageDimension, ImageDocument imageDocument, SubsetInfo subsetInfo)
        {
            // Counts the indices of one dimension that are actually exported. With no subset, or
            // no subset entry for this dimension, it is simply the size from the bounds.
            SubsetInfo.DimensionIndexSubset dimIndexSubset = null;
            if (subsetInfo != null)
            {
                dimIndexSubset = subsetInfo.FindIndexInfo(imageDimension);
            }

            if (dimIndexSubset != null)
            {
                // If a subset of indices is required, the count must be computed manually.
                int minIndex = imageDocument.Bounds.GetStart(imageDimension);
                // Unlike the channel loops, the upper limit here is inclusive. For example, start
                // 0 and size 10 give the range 0 to 9 for CountItemsInRange.
                int maxIndex = minIndex + imageDocument.Bounds.GetSize(imageDimension) - 1;

                // in the OME-Struct only the selected indices are exported 
                // count the valid (aka existing and selected) indices
                int result = dimIndexSubset.CountItemsInRange(minIndex, maxIndex);
                return result;
            }
            else
            {
                return imageDocument.Bounds.GetSize(imageDimension);
            }
        }

        /// <summary>
        /// Walks the same exported channel indices as CreateChannelInfo and folds each channel's
        /// type into one pixel type for the whole image. It starts from invalid, so the result
        /// stays invalid only if no exported channel has a recognised format.
        /// </summary>
        private static OMESchemaPixelType DeterminePixelType(IExportWriterOMEInitInfo omeInitOptions)
        {
            var channelMinIdx = omeInitOptions.ImgDocument.Bounds.GetStart(ImageDimension.C);
            var channelMaxIdx = omeInitOptions.ImgDocument.Bounds.GetStart(ImageDimension.C) + omeInitOptions.ImgDocument.Bounds.GetSize(ImageDimension.C);
            SubsetInfo.DimensionIndexSubset dimIndexSubset = null;
            dimIndexSubset = omeInitOptions.SubSetInfo?.FindIndexInfo(ImageDimension.C);

            OMESchemaPixelType omeChPixelType;
            OMEChannelInfo omeChInfo = new OMEChannelInfo();
            OMESchemaPixelType retValue = OMESchemaPixelType.invalid;
            for (int c = channelMinIdx; c < channelMaxIdx; c++)
            {
                if (dimIndexSubset == null || dimIndexSubset.IsValidIndex(c))
                {
                    // The bool result is not checked here, and the same omeChInfo instance is
                    // passed again on every iteration.
                    omeInitOptions.GetOMEChannelInfo(c, ref omeChInfo);
                    omeChPixelType = GetOMEPixelTypeFromOMEChannelInfo(omeChInfo);
                    retValue = CalcResultingOMEPixelType(omeChPixelType, retValue);
                }
            }
            return retValue;
        }

        /// <summary> Set dimensions for XYZT
        /// It's up to the implementer as to whether to store the total size of the pixel data,
        /// lateral resolution and time information using either the total size of the image
        /// plane (i.e. the pixel height and width), by dividing the pixel data
        /// between multiple planes, or a combination thereof. For instance, given a
        /// micrograph which is 1280x1024 at 10 stacks/time points the whole image could
        /// be encoded as a single view which is 1280x1024x10 with a series of planes,
        /// stacks consisting of a single plane, or trees consisting of a single plane and a
        /// single stack. Likewise a CCD image taken in 512x512 windows could be encoded in
        /// a number of views with a size of 512x512 or in one with size >= 1024x1536.
        /// However, the same planar arrangements should be used in any other non-XY
        /// dimensions to reduce ambiguity. For example an xySxyzSxyz series of planes is
        /// acceptable but an xyzSxyzSxy series of planes is not.
        /// </summary>
        private static void SetImageDimensions(OMESchemaPixels pixels, IExportWriterOMEInitInfo omeInitOptions)
        {
            // the bounds size is not valid if an index-subset is specified. A manual counting must be done.
            if (!omeInitOptions.ImgDocument.Bounds.ValidT)
            {
                // A dimension without valid bounds is written as size 1, since OME needs every
                // size to be at least 1.
                pixels.SizeT = 1;
            }
            else
            {
                pixels.SizeT = CalcCoordinateSize(ImageDimension.T, omeInitOptions.ImgDocument, omeInitOptions.SubSetInfo);
            }

            if (!omeInitOptions.ImgDocument.Bounds.ValidZ)
            {
                pixels.SizeZ = 1;
            }
            else
            {
                pixels.SizeZ = CalcCoordinateSize(ImageDimension.Z, omeInitOptions.ImgDocument, omeInitOptions.SubSetInfo);
            }

            // X and Y come straight from the bounds, without any subset filtering.
            // UpdateWidthAndHeight can overwrite them later.
            pixels.SizeX = omeInitOptions.ImgDocument.Bounds.SizeX;
            pixels.SizeY = omeInitOptions.ImgDocument.Bounds.SizeY;
        }

        /// <summary>
        /// Counts the exported channels between the C start (inclusive) and start plus size
        /// (exclusive). For example, start 0, size 4 and a subset accepting indices 1 and 3 give 2;
        /// without a subset the same bounds give 4.
        /// </summary>
        private static int CalcChannelCount(ImageDocument imageDocument, SubsetInfo.DimensionIndexSubset dimIndexSubset)
        {
            int maxChIdx =  imageDocument.Bounds.GetStart(ImageDimension.C) + imageDocument.Bounds.GetSize(ImageDimension.C);
            int minChIdx = imageDocument.Bounds.GetStart(ImageDimension.C);

            if (dimIndexSubset != null)
            {
                int count = 0;
                for (int c = minChIdx; c < maxChIdx; c++)
                {
                    if (dimIndexSubset.IsValidIndex(c))
                    {
                        count++;
                    }
                }
                return count;
            }
            return maxChIdx -minChIdx;
        }
    }
}
