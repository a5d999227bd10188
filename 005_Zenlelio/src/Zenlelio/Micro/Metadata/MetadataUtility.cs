namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;
    using CyriTix;

    #endregion

    /// <summary>
    /// Contains helper methods to access metadata.
    /// </summary>
    public class MetadataUtility
    {
        #region Methods

        /// <summary>
        /// Gets the referenced instrument microscope out of the given information.
        /// </summary>
        /// <param name="information">The instance of the <see cref="InformationMetadata"/>.</param>
        /// <returns>Instance of the referenced and found microscope in the instrument of the <see cref="InformationMetadata"/>, or null
        /// if no microscope was found.</returns>
        public static InstrumentMicroscopeMetadata GetMicroscope(InformationMetadata information)
        {
            if (information != null && information.Image.HasMicroscopeRef && information.HasInstrument)
            {
                return information.Image.GetMicroscope(information.Instrument);
            }
            return null;
        }

        /// <summary>
        /// Gets the referenced instrument objective out of the given information.
        /// </summary>
        /// <param name="information">The instance of the <see cref="InformationMetadata"/>.</param>
        /// <returns>Instance of the referenced and found objective in the instrument of the <see cref="InformationMetadata"/>, or null
        /// if no objective was found.</returns>
        public static InstrumentObjectiveMetadata GetObjective(InformationMetadata information)
        {
            if (information != null && information.Image.HasObjectiveSettings && information.HasInstrument)
            {
                return information.Image.ObjectiveSettings.GetObjective(information.Instrument);
            }
            return null;
        }

        /// <summary>
        /// Gets the referenced instrument optovar out of the given information.
        /// </summary>
        /// <param name="information">The instance of the <see cref="InformationMetadata"/>.</param>
        /// <returns>Instance of the referenced and found optovar in the instrument of the <see cref="InformationMetadata"/>, or null
        /// if no optovar was found.</returns>
        public static InstrumentTubeLensMetadata GetOptovar(InformationMetadata information)
        {
            if (information != null && information.Image.HasTubeLensReferences && information.HasInstrument)
            {
                // Only the first tube lens reference is used.
                return information.Image.TubeLensReferences[0].GetTubeLens(information.Instrument);
            }
            return null;
        }

        /// <summary>
        /// Gets the referenced instrument detector out of the given dimension channel and information.
        /// </summary>
        /// <param name="dimensionChannel">The instance of the <see cref="DimensionChannelMetadata"/>.</param>
        /// <param name="information">The instance of the <see cref="InformationMetadata"/>.</param>
        /// <returns>Instance of the referenced and found detector in the instrument of the <see cref="InformationMetadata"/>, or null
        /// if no detector was found.</returns>
        public static InstrumentDetectorMetadata GetDetector(
            DimensionChannelMetadata dimensionChannel, InformationMetadata information)
        {
            if (information != null && dimensionChannel != null && dimensionChannel.HasDetectorSettings)
            {
                var detectorSettings = dimensionChannel.DetectorSettings;
                if (information.HasInstrument)
                {
                    return detectorSettings.GetDetector(information.Instrument);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a name of a detector out of given informations.
        /// </summary>
        /// <param name="dimensionChannel">The instance of the <see cref="DimensionChannelMetadata"/>.</param>
        /// <param name="information">The instance of the <see cref="InformationMetadata"/>.</param>
        /// <returns>Name of the referenced and found detector in the instrument of the <see cref="InformationMetadata"/>, or empty string
        /// if no detector was found.</returns>
        public static string GetDetectorName(DimensionChannelMetadata dimensionChannel, InformationMetadata information)
        {
            var detector = GetDetector(dimensionChannel, information);
            if (detector != null)
            {
                // Uses the manufacturer model when the detector has no name.
                if (String.IsNullOrEmpty(detector.Name))
                {
                    return detector.Manufacturer.Model;
                }
                else
                {
                    return detector.Name;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Gets the track out of the given dimension channel and dimensions.
        /// </summary>
        /// <param name="dimensions">The instance of the <see cref="DimensionsMetadata"/>.</param>
        /// <param name="dimensionChannel">The instance of the <see cref="DimensionChannelMetadata"/>.</param>
        /// <returns>Instance of the referenced and found track in the <see cref="DimensionsMetadata"/>, or null
        /// if no track was found.</returns>
        public static DimensionTrackMetadata GetContainerTrack(DimensionsMetadata dimensions, DimensionChannelMetadata dimensionChannel)
        {
            if (dimensionChannel != null && dimensions.HasTracks)
            {
                foreach (var track in dimensions.Tracks)
                {
                    if (track.HasChannelRefs)
                    {
                        foreach (var channelId in track.ChannelRefs)
                        {
                            if (channelId == dimensionChannel.Id)
                            {
                                return track;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the acquisition date and time in the metadata by using parsed date and time string.
        /// </summary>
        /// <param name="imageMetadata">The instance of the image metadata.</param>
        /// <param name="dateString">The date string.</param>
        /// <param name="timeString">The time string.</param>
        public static void SetImageAcquisitionDateAndTime(ImageMetadataStore imageMetadata, string dateString, string timeString)
        {
            if (imageMetadata == null)
            {
                return;
            }

            var dateTime = GetDateTimeByParsingStrings(dateString, timeString);
            // A failed parse leaves the existing acquisition time unchanged.
            if (dateTime != DateTime.MinValue)
            {
                imageMetadata.Information.Image.AcquisitionDateAndTime = dateTime;
            }
        }

        /// <summary>
        /// Get a valid DateTime by parsing date and time string.
        /// </summary>
        /// <param name="dateString">The date string.</param>
        /// <param name="timeString">The time string.</param>
        /// <returns>The tranformed DateTime.</returns>
        public static DateTime GetDateTimeByParsingStrings(string dateString, string timeString)
        {
            var dateTime = DateTime.MinValue;
            if (DateTime.TryParse(dateString, out dateTime))
            {
                var time = DateTime.MinValue;
                if (DateTime.TryParse(timeString, out time))
                {
                    // Takes the date part from dateString and adds the time of day from
                    // timeString; a time of day inside dateString is replaced.
                    return dateTime.Date + time.TimeOfDay;
                }

                return dateTime;
            }

            var timeDt = DateTime.MinValue;
            // When only the time parses, TryParse fills in today's date.
            if (DateTime.TryParse(timeString, out timeDt))
            {
                return timeDt;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Set the pixel type and component bit count metadata.
        /// </summary>
        /// <param name="metadata">The instance of the image metadata.</param>
        /// <param name="pixelType">The pixel type to set.</param>
        /// <param name="componentBitCount">The component bit count value to set.</param>
        public static void SetPixelTypeAndComponentBitCount(ImageMetadataStore metadata, PixelType pixelType, int componentBitCount)
        {
            if (metadata == null)
            {
                return;
            }

            metadata.Information.Image.PixelType = pixelType;
            metadata.Information.Image.ComponentBitCount = componentBitCount;
            if (!metadata.Information.Image.Dimensions.HasChannels)
            {
                // Ensures at least one channel exists so the pixel type and bit count are stored
                // per channel as well.
                metadata.Information.Image.Dimensions.Channels.SetSize(1);
            }

            foreach (var channeldimension in metadata.Information.Image.Dimensions.Channels)
            {
                channeldimension.PixelType = pixelType;
                channeldimension.ComponentBitCount = componentBitCount;
            }
        }

        /// <summary>
        /// Gets the component bit count out of the given metadata.
        /// </summary>
        /// <param name="metadata">The instance of the image metadata.</param>
        /// <returns>The value of the component bit count value, otherwise zero if not found.</returns>
        public static int GetComponentBitCount(ImageMetadataStore metadata)
        {
            if (metadata == null)
            {
                return 0;
            }
            if (metadata.Information.Image.Dimensions.HasChannels)
            {
                foreach (var channeldimension in metadata.Information.Image.Dimensions.Channels)
                {
                    // The first channel with a bit count wins; the image-level value is used only
                    // when no channel has one.
                    if (channeldimension.HasComponentBitCount)
                    {
                        return channeldimension.ComponentBitCount;
                    }
                }
            }
            if (metadata.Information.Image.HasComponentBitCount)
            {
                return metadata.Information.Image.ComponentBitCount;
            }
            return 0;
        }

        /// <summary>
        /// Updates the dimensions Z of the document metadata with following method:
        /// Iterate over the sub blocks of the image document and read the information about focus position.
        /// </summary>
        /// <param name="imageDocument">The instance of the image document to handle.</param>
        public static void UpdateDimensionsZMetadataBySubBlockMetadata(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return;
            }

            DimensionsZMetadata dimensionsZMetadata = imageDocument.Metadata.Information.Image.Dimensions.Z;
            dimensionsZMetadata.Clear();

            double[] positions = new double[imageDocument.Bounds.SizeZ];
            SubsetBounds bounds = imageDocument.Bounds.Clone();
            // One Z plane per accessor, so each sub block's focus position maps to index i.
            bounds.SizeZ = 1;
            for (int i = 0; i < positions.Length; i++)
            {
                bounds.StartZ = i;
                var accessor = imageDocument.CreateAccessor(bounds);
                ImageSubBlock subBlock = accessor.FirstPixelSubBlock;
                // Planes without a pixel sub block keep position 0.
                if (subBlock != null)
                {
                    subBlock.BeginImageMetadataAccess();
                    positions[i] = subBlock.Metadata.FocusPosition;
                }
            }
            dimensionsZMetadata.Positions.List.SetValues(new System.Collections.Generic.List<double>(positions));
        }

        /// <summary>
        /// Merges dimensions channel metadata of the given metadata stores.
        /// </summary>
        /// <param name="dimensionChannelId">Id of the channel which is to be moved.</param>
        /// <param name="dimensionChannelIdNew">Id of the new channel to be added.</param>
        /// <param name="metadata">Metadata holding the channel.</param>
        /// <param name="otherMetadata">Metadata where the channel is to be moved to.</param>
        public static void MergeDimensionChannelInOtherMetadata(
            string dimensionChannelId, string dimensionChannelIdNew, ImageMetadataStore metadata, ImageMetadataStore otherMetadata)
        {
            if (String.IsNullOrEmpty(dimensionChannelId) || metadata == null || otherMetadata == null)
            {
                return;
            }

            DimensionChannelMetadata dimensionChannel = metadata.Information.Image.Dimensions.Channels.Find(dimensionChannelId);
            if (dimensionChannel != null)
            {
                if (!String.IsNullOrEmpty(dimensionChannelIdNew))
                {
                    // The channel is renamed before it is added elsewhere, and its track
                    // references are renamed to match below.
                    dimensionChannel.Id = dimensionChannelIdNew;
                }

                // The same channel object is added to the other store without being removed from
                // this one.
                otherMetadata.Information.Image.Dimensions.Channels.Add(dimensionChannel); // move dimension channel

                if (metadata.Information.Image.Dimensions.HasTracks)
                {
                    if (dimensionChannel.Id != dimensionChannelId)
                    {
                        metadata.Information.Image.Dimensions.Tracks.RenameChannelReferenceInTracks(dimensionChannelId, dimensionChannel.Id);
                    }
                    var track = GetContainerTrack(metadata.Information.Image.Dimensions, dimensionChannel);
                    // A channel in no track gets its own new track in the other store so it still
                    // has a container.
                    if (track == null)
                    {
                        track = new DimensionTrackMetadata();
                        track.Id = Guid.NewGuid().ToString();
                        track.ChannelRefs.Add(dimensionChannel.Id);
                        otherMetadata.Information.Image.Dimensions.Tracks.Add(track);
                    }
                    else
                    {
                        if (!otherMetadata.Information.Image.Dimensions.Tracks.Contains(track))
                        {
                            // A track with the same id but another object gets a new GUID so ids
                            // in the other store stay unique.
                            var findTrack = otherMetadata.Information.Image.Dimensions.Tracks.Find(track.Id);
                            if (findTrack != null)
                            {
                                track.Id = Guid.NewGuid().ToString();
                            }
                            otherMetadata.Information.Image.Dimensions.Tracks.Add(track);
                        }
                    }
                }

                var instrument = metadata.Information.Instrument;
                var otherInstrument = otherMetadata.Information.Instrument;

                if (dimensionChannel.HasDetectorSettings)
                {
                    MergeDetectorInfo(dimensionChannel.DetectorSettings, instrument, otherInstrument);
                }

                if (dimensionChannel.HasFilterSetRef)
                {
                    MergeFilterSetInfo(dimensionChannel, instrument, otherInstrument);
                }

                if (dimensionChannel.HasLightSourcesSettings)
                {
                    MergeLightSourcesSettingsInfo(dimensionChannel.LightSourcesSettings, instrument, otherInstrument);
                }

                if (dimensionChannel.HasSpimIlluminationSettings && dimensionChannel.SpimIlluminationSettings.HasCylinderLensRef)
                {
                    MergeSpimCylinderLensInfo(dimensionChannel.SpimIlluminationSettings, instrument, otherInstrument);
                }
            }
        }

        private static void MergeDetectorInfo(ChannelDetectorSettingsMetadata detectorSettings, InstrumentMetadata instrument, InstrumentMetadata otherInstrument)
        {
            var detector = detectorSettings.GetDetector(instrument);
            if (detector != null)
            {
                var otherDetector = otherInstrument.Detectors.Find(detector.Id);
                if (otherDetector == null)
                {
                    otherInstrument.Detectors.Add(detector);
                }
                else if (!ReferenceEquals(otherDetector, detector))
                {
                    // CloneAs isn't enough, because it does not change GUIDs.
                    detector = detector.Clone();           // new
                    detector.Id = Guid.NewGuid().ToString();        // new guid for otherDetector
                    detectorSettings.DetectorRef.Id = detector.Id;  // refer to new guid
                    otherInstrument.Detectors.Add(detector);
                }
            }
        }

        private static void MergeFilterSetInfo(DimensionChannelMetadata dimensionChannel, InstrumentMetadata instrument, InstrumentMetadata otherInstrument)
        {
            var filterSet = dimensionChannel.GetFilterSet(instrument);
            if (filterSet != null)
            {
                var otherFilterSet = otherInstrument.FilterSets.Find(filterSet.Id);
                if (otherFilterSet == null)
                {
                    otherInstrument.FilterSets.Add(filterSet);
                }
                else if (!ReferenceEquals(otherFilterSet, filterSet))
                {
                    filterSet = filterSet.Clone();           // new
                    filterSet.Id = Guid.NewGuid().ToString();        // new guid for otherFilterSet
                    dimensionChannel.FilterSetRef.Id = filterSet.Id; // refer to new guid
                    otherInstrument.FilterSets.Add(filterSet);
                }

                // Dichroic and filters are merged from the filter set left after the id check, so
                // any re-pointed references land on the copy.
                MergeDichroicInfo(filterSet, instrument, otherInstrument);

                var filters = filterSet.GetExcitationFilters(instrument);
                MergeFilterInfo(filters, filterSet.ExcitationFilterReferences, otherInstrument);

                filters = filterSet.GetEmissionFilters(instrument);
                MergeFilterInfo(filters, filterSet.EmissionFilterReferences, otherInstrument);
            }
        }

        private static void MergeDichroicInfo(InstrumentFilterSetMetadata filterSet, InstrumentMetadata instrument, InstrumentMetadata otherInstrument)
        {
            var dichroic = filterSet.GetDichroic(instrument);
            if (dichroic != null)
            {
                var otherDichroic = otherInstrument.Dichroics.Find(dichroic.Id);
                if (otherDichroic == null)
                {
                    otherInstrument.Dichroics.Add(dichroic);
                }
                else if (!ReferenceEquals(otherDichroic, dichroic))
                {
                    dichroic = dichroic.Clone();                 // new
                    dichroic.Id = Guid.NewGuid().ToString();     // new guid for otherDichroic
                    filterSet.DichroicRef.Id = dichroic.Id;      // refer to new guid
                    otherInstrument.Dichroics.Add(dichroic);
                }
            }
        }

        private static void MergeFilterInfo(System.Collections.ObjectModel.Collection<InstrumentFilterMetadata> filters, ObjectReferenceCollection filterReferences, InstrumentMetadata otherInstrument)
        {
            if (filters != null && filters.Count > 0)
            {
                foreach (var filter in filters)
                {
                    var otherFilter = otherInstrument.Filters.Find(filter.Id);
                    if (otherFilter == null)
                    {
                        otherInstrument.Filters.Add(filter);
                    }
                    else if (!ReferenceEquals(otherFilter, filter))
                    {
                        // A clashing filter is copied with a new GUID, and its reference is
                        // replaced at the same position to keep filter order.
                        var oldFilter = filter.Clone();
                        oldFilter.Id = Guid.NewGuid().ToString();

                        var objectRef = filterReferences.FindById(filter.Id);
                        if (objectRef != null)
                        {
                            var idx = filterReferences.IndexOf(objectRef);
                            filterReferences.Remove(objectRef);
                            filterReferences.Insert(idx, new ObjectReference { Id = oldFilter.Id });
                        }
                        else
                        {
                            // If no reference held the old id, the new id is appended.
                            filterReferences.Add(new ObjectReference { Id = oldFilter.Id });
                        }

                        otherInstrument.Filters.Add(oldFilter);
                    }
                }
            }
        }

        private static void MergeLightSourcesSettingsInfo(LightSourcesSettingsMetadata lightSourcesSettings, InstrumentMetadata instrument, InstrumentMetadata otherInstrument)
        {
            foreach (var ls in lightSourcesSettings)
            {
                var lightSource = ls.GetLightSource(instrument);
                if (lightSource != null)
                {
                    var otherLightSource = otherInstrument.LightSources.Find(lightSource.Id);
                    if (otherLightSource == null)
                    {
                        otherInstrument.LightSources.Add(lightSource);
                    }
                    else
                    {
                        // The same object already present needs nothing; a different one with that
                        // id is copied under a new GUID.
                        if (!ReferenceEquals(otherLightSource, lightSource))
                        {
                            lightSource = lightSource.Clone();           // new
                            lightSource.Id = Guid.NewGuid().ToString();  // new guid for otherLightSource
                            ls.LightSourceRef.Id = lightSource.Id;        // refer to new guid
                            otherInstrument.LightSources.Add(lightSource);
                        }
                    }
                }
            }
        }

        private static void MergeSpimCylinderLensInfo(ChannelSpimIlluminationSettingsMetadata spimIlluminationSettings, InstrumentMetadata instrument, InstrumentMetadata otherInstrument)
        {
            // The cylinder lens is looked up by reference id directly; a missing lens is skipped.
            var cl = instrument.CylindricalLenses.Find(spimIlluminationSettings.CylinderLensRef.Id);
            if (cl != null)
            {
                var otherCl = otherInstrument.CylindricalLenses.Find(cl.Id);
                if (otherCl == null)
                {
                    otherInstrument.CylindricalLenses.Add(cl);
                }
                else if (!ReferenceEquals(otherCl, cl))
                {
                    cl = cl.Clone();
                    cl.Id = Guid.NewGuid().ToString();
                    spimIlluminationSettings.CylinderLensRef.Id = cl.Id;
                    otherInstrument.CylindricalLenses.Add(cl);
                }
            }
        }

        #endregion Methods.
    }
}
