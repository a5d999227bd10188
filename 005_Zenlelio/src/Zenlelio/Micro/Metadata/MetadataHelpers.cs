/*
 * Narrows a subset image's metadata to the indices the subset was cut from, so that each entry
 * describes a plane that is still present. FilterSubsetMetadata gets both images' metadata stores
 * and, for each requested dimension whose size differs between the two images, builds a sorted
 * list of distinct indices from the SubsetInfo and passes it to Filter. Filter sends the channel
 * dimension to FilterC, which needs the whole stores, and looks up V, Z, T, R, H and S in the
 * filters dictionary. When the source has data for a dimension, its filter replaces the target's
 * entries with entries rebuilt from the source at the given indices.
 */
using System.Windows.Interop;

namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyriTix;

    #endregion Using Directives.

    /// <summary>
    /// Contains static methods to help working with metadata-objects.
    /// </summary>
    public static class MetadataHelpers
    {
        #region Public Static Methods

        /// <summary>
        /// Filters this <see cref="ImageMetadataStore"/> by the data of the given other <see cref="ImageMetadataStore"/>.
        /// </summary>
        /// <param name="thisMetadata">The <see cref="ImageMetadataStore"/> to be manipulated.</param>
        /// <param name="otherMetadata">The <see cref="ImageMetadataStore"/> to be taken as base.</param>
        /// <param name="dimension">The dimension to be handled.</param>
        /// <param name="indices">The indices of the given dimension.</param>
        public static void Filter(
            this ImageMetadataStore thisMetadata, ImageMetadataStore otherMetadata, Imaging.ImageDimension dimension, int[] indices)
        {
            // Both stores must have Information.Image.Dimensions, because they are read before the
            // dimension is even checked.
            var thisDimensions = thisMetadata.Information.Image.Dimensions;
            var otherDimensions = otherMetadata.Information.Image.Dimensions;

            // Channels are filtered apart from the dictionary because PSF channels and display
            // channel settings live outside Dimensions, so FilterC needs both whole stores.
            if (dimension == ImageDimension.C)
            {
                // this is for the case if "only" one channel was selected which is not active.
                // the ui still sends the index for the channel, although the channel is deactivated.
                // so we add check here.
                // AISW-4839
                FilterC(thisMetadata, otherMetadata, thisDimensions, otherDimensions, indices);
            }
            else
            {
                FilterDimensionMetadata value;
                // A dimension with no entry in filters leaves thisMetadata as it was.
                if (filters.TryGetValue(dimension, out value))
                {
                    value(thisDimensions, otherDimensions, indices);
                }
            }
        }

        #endregion Public Static Methods.

        #region Private Static Methods

        /// <summary>
        /// Rebuilds the view list from the source views at the given indices and renumbers each
        /// clone's Index by its new position; for example, indices {2, 5} give clones of views 2
        /// and 5 with Index 0 and 1.
        /// </summary>
        private static void FilterV(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasV && otherDimensions.V.HasViews)
            {
                var thisViews = thisDimensions.V.Views;
                var otherViews = otherDimensions.V.Views;
                // The target is cleared only after the source is known to have views, so a source
                // without views leaves the target's list unchanged.
                thisViews.Clear();
                foreach (var viewIndex in indices)
                {
                    // Indices outside the source list are skipped, so the result can hold fewer
                    // views than there are indices.
                    if (viewIndex >= 0 && viewIndex < otherViews.Count)
                    {
                        var viewClone = otherViews[viewIndex].Clone();
                        viewClone.Index = thisViews.Count;
                        thisViews.Add(viewClone);
                    }
                }
            }
        }

        /// <summary>
        /// Filters three parallel lists with the same indices: PSF channels, dimension channels and
        /// display channel settings. Each clone gets an id through AssignIdForIndex for its new
        /// position, so indices {1, 3} give clones of channels 1 and 3 with the ids for positions 0
        /// and 1.
        /// </summary>
        private static void FilterC(
            ImageMetadataStore thisMetadata,
            ImageMetadataStore otherMetadata,
            DimensionsMetadata thisDimensions,
            DimensionsMetadata otherDimensions,
            int[] indices)
        {
            // PSF channels are touched only when the source has processing data with a PSF;
            // otherwise the target's PSF channels are left unchanged.
            if (otherMetadata.Information.HasProcessing)
            {
                var thisProcessing = thisMetadata.Information.Processing;
                var otherProcessing = otherMetadata.Information.Processing;
                if (otherProcessing.HasPSF)
                {
                    var thisPsfChannels = thisProcessing.PSF.Channels;
                    var otherPsfChannels = otherProcessing.PSF.Channels;
                    thisPsfChannels.Clear();
                    foreach (var channelIndex in indices)
                    {
                        if (channelIndex >= 0 && channelIndex < otherPsfChannels.Count)
                        {
                            var psfClone = otherPsfChannels[channelIndex].Clone();
                            psfClone.AssignIdForIndex(thisPsfChannels.Count);
                            thisPsfChannels.Add(psfClone);
                        }
                    }
                }
            }

            if (otherDimensions.HasChannels)
            {
                var thisChannels = thisDimensions.Channels;
                var otherChannels = otherDimensions.Channels;
                thisChannels.Clear();
                foreach (var channelIndex in indices)
                {
                    if (channelIndex >= 0 && channelIndex < otherChannels.Count)
                    {
                        var channelClone = otherChannels[channelIndex].Clone();
                        channelClone.AssignIdForIndex(thisChannels.Count);
                        thisChannels.Add(channelClone);
                    }
                }
            }

            // Display settings are filtered with the same indices, so the k-th setting stays at
            // the same position as the k-th dimension channel whenever both source lists cover the
            // indices.
            if (otherMetadata.HasDisplaySetting)
            {
                var thisChannelSettings = thisMetadata.DisplaySetting.Channels;
                var otherChannelSettings = otherMetadata.DisplaySetting.Channels;
                thisChannelSettings.Clear();
                foreach (var channelIndex in indices)
                {
                    if (channelIndex >= 0 && channelIndex < otherChannelSettings.Count)
                    {
                        var channelSettingClone = otherChannelSettings[channelIndex].Clone();
                        channelSettingClone.AssignIdForIndex(thisChannelSettings.Count);
                        thisChannelSettings.Add(channelSettingClone);
                    }
                }
            }
        }

        /// <summary>
        /// Scene clones get Index renumbered by their position in the new list, and the whole S
        /// dimension of the target is cleared, not only its scene list.
        /// </summary>
        private static void FilterS(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasS && otherDimensions.S.HasScenes)
            {
                var thisDimS = thisDimensions.S;
                var otherDimS = otherDimensions.S;
                // Unlike the other filters, scenes are looked up through Find(i); indices with no
                // scene are skipped and the found objects are cloned.
                thisDimS.Clear();

                DimensionSceneMetadata thisSceneGetScene(int i)
                {
                    return otherDimS.Scenes.Find(i);
                }

                // Scenes are added in the order of indices, which FilterSubsetMetadata sorts
                // ascending; indices for which Find returns null add nothing.
                foreach (var scene in indices.Select(thisSceneGetScene).Where(s => s != null))
                {
                    var sceneClone = scene.Clone();
                    sceneClone.Index = thisDimS.Scenes.Count;
                    thisDimS.Scenes.Add(sceneClone);
                }
            }
        }

        /// <summary>
        /// Keeps the source phase values as they are, without rebasing them as R, Z and T do. If
        /// any selected index yields NaN, the target H dimension is left unchanged.
        /// </summary>
        private static void FilterH(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasH && otherDimensions.H.HasValidData)
            {
                var thisH = thisDimensions.H;
                var otherH = otherDimensions.H;
                var positions = indices.Select(otherH.GetPhase).ToList();
                if (!positions.Any(Double.IsNaN))
                {
                    thisH.Clear();
                    thisH.Positions.List.SetValues(positions);
                }
            }
        }

        /// <summary>
        /// Stores positions relative to the first selected index and keeps its absolute position as
        /// StartPosition; for example, absolute positions 10, 14 and 18 at indices {2, 4, 6} give a
        /// start of 10 and positions 0, 4 and 8.
        /// </summary>
        private static void FilterR(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasR && otherDimensions.R.HasValidData)
            {
                var thisR = thisDimensions.R;
                var otherR = otherDimensions.R;

                if (indices.Length > 0) // otherwise, would cause an exception when acccessing the first element of array
                {
                    var startPosition = otherR.GetAbsolutePosition(indices[0]);
                    var positions = indices.Select(z => otherR.GetAbsolutePosition(z) - startPosition).ToList();

                    // The update is all or nothing: a NaN start or any NaN position leaves the
                    // target R dimension untouched.
                    if (!Double.IsNaN(startPosition) && !positions.Any(Double.IsNaN))
                    {
                        thisR.Clear();
                        thisR.StartPosition = startPosition;
                        thisR.Positions.List.SetValues(positions);
                    }
                }
            }
        }

        /// <summary>
        /// Stores times as seconds since the first selected index; for example, indices {0, 3} at
        /// 12:00:00 and 12:00:30 give StartTime 12:00:00 and positions 0 and 30.
        /// </summary>
        private static void FilterT(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasT && otherDimensions.T.HasValidData)
            {
                var thisT = thisDimensions.T;
                var otherT = otherDimensions.T;

                if (indices.Length > 0) // otherwise, would cause an exception when acccessing the first element of array
                {
                    var startTime = otherT.GetDateTime(indices[0]);
                    // DateTime.MinValue is the value for "no time"; only the start time is checked
                    // against it before the target is cleared.
                    if (startTime != DateTime.MinValue)
                    {
                        thisT.Clear();

                        var positions = indices.Select(z => (otherT.GetDateTime(z) - startTime).TotalSeconds).ToList();
                        thisT.StartTime = startTime;
                        thisT.Positions.List.SetValues(positions);
                    }
                }
            }
        }

        /// <summary>
        /// Works like FilterR: positions are rebased to the first selected index and kept only if
        /// none of them is NaN.
        /// </summary>
        private static void FilterZ(DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices)
        {
            if (otherDimensions.HasZ && otherDimensions.Z.HasValidData)
            {
                var thisZ = thisDimensions.Z;
                var otherZ = otherDimensions.Z;

                if (indices.Length > 0 && !otherZ.Positions.HasMultiView) // otherwise, would cause an exception when acccessing the first element of array. Filter multi view Z not fully implemented. So we skip this.
                {
                    var startPosition = otherZ.GetAbsolutePosition(indices[0]);
                    var positions = indices.Select(z => otherZ.GetAbsolutePosition(z) - startPosition).ToList();

                    if (!Double.IsNaN(startPosition) && !positions.Any(Double.IsNaN))
                    {
                        thisZ.Clear();
                        thisZ.StartPosition = startPosition;
                        thisZ.Positions.List.SetValues(positions);
                    }
                }
            }
        }

        #endregion Private Static Methods.

        /// <summary>
        /// The shared signature of the per-dimension filters, which lets the dictionary dispatch
        /// them by dimension.
        /// </summary>
        private delegate void FilterDimensionMetadata(
            DimensionsMetadata thisDimensions, DimensionsMetadata otherDimensions, int[] indices);

        /// <summary>
        /// This static table holds one filter for each of the six dimensions handled apart from
        /// channels; C is absent because FilterC has a different signature.
        /// </summary>
        private static readonly IDictionary<ImageDimension, FilterDimensionMetadata> filters = new Dictionary<ImageDimension, FilterDimensionMetadata>(6)
            {
                {
                    ImageDimension.V, FilterV
                },
                {
                    ImageDimension.Z, FilterZ
                },
                {
                    ImageDimension.T, FilterT
                },
                {
                    ImageDimension.R, FilterR
                },
                {
                    ImageDimension.H, FilterH
                },
                {
                    ImageDimension.S, FilterS
                }
            };

        /// <summary>
        /// Filters the metadata of the <paramref name="otherIImage"/>'s <see cref="IImage"/> to fit the dimensions of this <see cref="IImage"/>.
        /// </summary>
        /// <param name="thisIImage">This <see cref="IImage"/>, the dimensions of which will be applied.</param>
        /// <param name="otherIImage">The <see cref="IImage"/> used to get the metadata, which will be changed.</param>
        /// <param name="subsetInfo">The <see cref="SubsetInfo"/> that was used to created the subset from the image, used as a source for indexes.</param>
        /// <param name="dimensions">An array of all dimensions on which the filtering will be applied.</param>
        public static void FilterSubsetMetadata(this IImage thisIImage, IImage otherIImage, SubsetInfo subsetInfo, params ImageDimension[] dimensions)
        {
            var thisBounds = thisIImage.Bounds.Clone();
            var thisMetadata = thisIImage.InternalGetMetadata();

            var otherBounds = otherIImage.Bounds.Clone();
            var otherMetadata = otherIImage.InternalGetMetadata();

            // An empty dimensions array filters nothing.
            foreach (var subsetDimension in dimensions)
            {
                // A dimension whose size matches in both bounds is taken as not subsetted and is
                // skipped.
                if (thisBounds.GetSize(subsetDimension) != otherBounds.GetSize(subsetDimension))
                {
                    // If the SubsetInfo has no entry for the dimension, its metadata is left as it
                    // is.
                    var subsetInfoForDimension = subsetInfo.FindIndexInfo(subsetDimension);
                    if (subsetInfoForDimension != null)
                    {
                        // Distinct indexes take precedence; intervals are used only when there are
                        // no distinct indexes.
                        if (subsetInfoForDimension.DistinctIndexes.Count > 0)
                        {
                            thisMetadata.Filter(otherMetadata, subsetDimension,
                                                RemoveRedundantIndices(subsetInfoForDimension.DistinctIndexes));
                        }
                        else if (subsetInfoForDimension.Intervals.Count > 0)
                        {
                            var indexesList = new List<int>();
                            foreach (var interval in subsetInfoForDimension.Intervals)
                            {
                                // Intervals include their end; for example, Start 0, End 6 and
                                // Increment 3 give 0, 3 and 6. The loop ends only with a positive
                                // Increment. Indices from several intervals are joined and then
                                // deduplicated and sorted.
                                for (int i = interval.Start; i <= interval.End; i += interval.Increment)
                                {
                                    indexesList.Add(i);
                                }
                            }
                            thisMetadata.Filter(otherMetadata, subsetDimension,
                                              RemoveRedundantIndices(indexesList));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only ImageDocument and ImageAccessor are supported; any other IImage throws
        /// InvalidOperationException, so FilterSubsetMetadata fails before it filters anything.
        /// </summary>
        private static ImageMetadataStore InternalGetMetadata(this IImage thisIImage)
        {
            if (thisIImage is ImageDocument)
            {
                return (thisIImage as ImageDocument).Metadata;
            }
            else if (thisIImage is ImageAccessor)
            {
                return (thisIImage as ImageAccessor).Metadata;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Keeps the first copy of each index and sorts them ascending; for example, {5, 2, 5, 0}
        /// becomes {0, 2, 5}. The sort makes the first index the smallest, which the R, Z and T
        /// filters use as their start.
        /// </summary>
        private static int[] RemoveRedundantIndices(ICollection<int> indices)
        {
            var indicesList = new List<int>();
            foreach (int index in indices)
            {
                if (!indicesList.Contains(index))
                {
                    indicesList.Add(index);
                }
            }
            indicesList.Sort();
            return indicesList.ToArray();
        }
    }
}
