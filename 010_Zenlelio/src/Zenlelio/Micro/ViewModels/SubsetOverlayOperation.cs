/*
 * Keeps drawn overlay elements consistent across the single-slice subsets of an ImageDocument,
 * where a subset is one combination of T, C, Z and U positions described by a SubsetBounds. Each
 * element records its own slice as a SubsetBounds stored in its metadata under the "SubsetBounds"
 * key. The copy, remove and property operations work in three steps: widen that stored range from
 * the element's start to the end of the chosen dimension, split the result into one-slice bounds,
 * and ask the LayersViewModel for each slice's layers through an ImageAccessor. Subset layers live
 * in ImageMetadataNode entries of the document's metadata, and the removal helpers clear those
 * entries.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Stateless helpers: every method works only on the LayersViewModel, view, document and
    /// elements passed in, so calls share state only through those objects.
    /// </summary>
    public static class SubsetOverlayOperation
    {
        #region Public Methods
        /// <summary>
        /// Picks the layer usage that later lookups use to find matching layers in other slices. A
        /// non-empty hostLayerUsage wins. Otherwise it is the Usage of the first overlay layer that
        /// holds referenceElement. If no layer holds it, the result stays null or empty, and
        /// callers treat that as "nothing to do".
        /// </summary>
        public static string GetDestinationLayerUsage(LayersViewModel overlay, GraphicElement referenceElement, string hostLayerUsage = null)
        {
            if (overlay != null && overlay.Layers != null)
            {
                string layerUsage = hostLayerUsage;
                // An empty host usage counts as absent, so "" and null both fall back to searching
                // the overlay's own layers.
                if (string.IsNullOrEmpty(layerUsage))
                {
                    foreach (GraphicLayer layer in overlay.Layers)
                    {
                        if (layer.Elements.Contains(referenceElement))
                        {
                            layerUsage = layer.Usage;
                            break;
                        }
                    }
                }

                return layerUsage;
            }

            // Returns string.Empty, not null, when there is no overlay or layer list. Callers test
            // with IsNullOrEmpty, so both outcomes stop the operation.
            return string.Empty;
        }

        /// <summary>
        /// Drops every layer-bearing metadata node of the viewed document. It does nothing when the
        /// view's data is not an ImageDocument.
        /// </summary>
        public static void RemoveSubsetOverlay(LayersViewModel overlay)
        {
            if (overlay == null || overlay.View == null || !(overlay.View.Data is ImageDocument))
                return;
            ImageDocument document = overlay.View.Data as ImageDocument;
            RemoveImageMetadataNodesWithLayers(document);
        }

        /// <summary>
        /// Hands the current image accessor to the overlay so that it rebuilds its layers for the
        /// slice on screen.
        /// </summary>
        public static void ResetSubsetOverlay(LayersViewModel overlay)
        {
            if (overlay != null && overlay.View != null)
            {
                overlay.ResetLayers(overlay.View.CurrentImageAccessor);
            }
        }

        /// <summary>
        /// Removes every element whose ClassId equals classId, so all members of one class go at
        /// once, not just a single instance. With no match the collection is left unchanged, and a
        /// null collection is ignored.
        /// </summary>
        public static void RemoveSameClassElements(GraphicElementCollection elements, int classId)
        {
            if (elements != null)
            {
                GraphicElementCollection normalElements = new GraphicElementCollection();
                foreach (GraphicElement element in elements)
                {
                    if (element.ClassId == classId)
                    {
                        normalElements.Add(element);
                    }
                }

                // Matches are gathered first and removed in a second pass, so the collection is
                // not changed while it is being enumerated.
                foreach (GraphicElement element in normalElements)
                {
                    elements.Remove(element);
                }
            }
        }

        /// <summary>
        /// Removes from the document's metadata every node that carries layers, not only nodes with
        /// a SubsetOverlay layer. The nodes are gathered first so that the MetadataNodes collection
        /// is not changed while it is being enumerated.
        /// </summary>
        public static void RemoveImageMetadataNodesWithLayers(ImageDocument imageDocument)
        {
            if (imageDocument != null && imageDocument.Metadata.MetadataNodes != null)
            {
                System.Collections.ObjectModel.Collection<ImageMetadataNode> withLayers = new System.Collections.ObjectModel.Collection<ImageMetadataNode>();
                foreach (ImageMetadataNode node in imageDocument.Metadata.MetadataNodes)
                {
                    if (node.Layers != null)
                    {
                        withLayers.Add(node);
                    }
                }

                foreach (var node in withLayers)
                {
                    // Only the SubsetOverlay layer is emptied before its node is removed. Other
                    // layers in the same node go away together with the node.
                    GraphicLayer layer = node.Layers.FindFirstLayer(GraphicLayerUsage.SubsetOverlay.ToString());
                    if (layer != null)
                    {
                        layer.Elements.Clear();
                    }

                    imageDocument.Metadata.MetadataNodes.Remove(node);
                }
            }
        }


        /// <summary>
        /// Runs the same removal as RemoveSubsetOverlay. A change of operation dimension therefore
        /// discards every stored per-slice layer, and slices get new layers on the next lookup.
        /// </summary>
        public static void OnOverlayOperationDimensionChanged(LayersViewModel overlay)
        {
            if (overlay == null || overlay.View == null || !(overlay.View.Data is ImageDocument))
                return;
            ImageDocument document = overlay.View.Data as ImageDocument;
            RemoveImageMetadataNodesWithLayers(document);
        }

        /// <summary>
        /// Reads the slice range stored on an element. It returns null when the element is null or
        /// has never been tagged, and callers use that null to skip the element or to fall back to
        /// the current accessor bounds.
        /// </summary>
        public static SubsetBounds GetSubsetBounds(GraphicElement element)
        {
            if (element == null)
                return null;
            if (!element.Metadata.AdditionalValues.Contains("SubsetBounds"))
                return null;
            // The bounds are kept as the first item of the CombinedMetadata list that
            // SetSubsetBounds writes, so only List[0] is read.
            SubsetBounds subsetBounds = element.Metadata.AdditionalValues["SubsetBounds"].List[0].Value as SubsetBounds;
            return subsetBounds;
        }

        /// <summary>
        /// Stores bounds on an element under the "SubsetBounds" key. Any earlier entry is removed
        /// first, so the element keeps exactly one range. A null element or null bounds leaves the
        /// metadata untouched.
        /// </summary>
        public static void SetSubsetBounds(GraphicElement element, SubsetBounds subsetBounds)
        {
            if (element != null && subsetBounds != null)
            {
                if (element.Metadata.AdditionalValues.Contains("SubsetBounds"))
                    element.Metadata.AdditionalValues.Remove("SubsetBounds");
                element.Metadata.AdditionalValues.Add(new CombinedMetadata("SubsetBounds", new MetadataListItemCollection() { new MetadataListItem(subsetBounds) }));
            }
        }

        /// <summary>
        /// Tags an element with the slice it was drawn on. It starts from the whole document
        /// bounds. When subset overlay is enabled, it uses the current accessor bounds instead, or
        /// the bounds of the metadata node whose layers hold the element. When channels are not
        /// merged, the channel range is then narrowed to the first selected channel.
        /// </summary>
        public static void SetSubsetBounds(LayersViewModel overlay, GraphicElement element)
        {
            if (overlay != null && overlay.View != null && element != null)
            {
                ImageDocument document = overlay.View.Data as ImageDocument;
                if (document == null)
                    return;
                // Every candidate range is cloned, so later changes to StartC and SizeC never
                // touch the document's, the accessor's or a node's own bounds.
                SubsetBounds bounds = document.Bounds.Clone();
                if (overlay.SubsetOverlayViewModel.IsSubsetOverlayEnabled)
                {
                    bounds = overlay.View.ImageAccessorBounds.Clone();
                    ImageMetadataNodeCollection metadataNodes = document.Metadata.MetadataNodes;
                    bool hasLayers;
                    // The search stops at the first node with a layer that contains the element.
                    // If no node matches, the accessor bounds chosen above stay in place.
                    foreach (ImageMetadataNode node in metadataNodes)
                    {
                        hasLayers = false;
                        if (node.HasLayers)
                        {
                            foreach (var layer in node.Layers)
                            {
                                if (layer.Elements.Contains(element))
                                {
                                    bounds = node.Bounds.Clone();
                                    hasLayers = true;
                                    break;
                                }
                            }
                        }

                        if (hasLayers)
                            break;
                    }
                }

                // With separate channels, the element belongs to one channel. For example, if
                // channels 0 and 2 are selected, only the first match counts, so StartC = 2...
                // rather StartC = 0 and SizeC = 1. With no selected channel, the channel range is
                // left as it was.
                if (!overlay.View.DisplaySetting.MergeChannels)
                {
                    foreach (var channel in overlay.View.DisplaySetting.Channels)
                    {
                        if (channel.IsSelected)
                        {
                            bounds.StartC = overlay.View.DisplaySetting.Channels.IndexOf(channel);
                            bounds.SizeC = 1;
                            break;
                        }
                    }
                }

                SetSubsetBounds(element, bounds);
            }
        }

        /// <summary>
        /// Same tagging as the overload above, but the node is found by holding the given layer
        /// instead of the element. Like it, nothing happens when the view's data is not an
        /// ImageDocument.
        /// </summary>
        public static void SetSubsetBounds(LayersViewModel overlay, GraphicLayer layer, GraphicElement element)
        {
            if (overlay != null && overlay.View != null && layer != null && element != null)
            {
                ImageDocument document = overlay.View.Data as ImageDocument;
                if (document != null)
                {
                    SubsetBounds bounds = document.Bounds.Clone();
                    if (overlay.SubsetOverlayViewModel.IsSubsetOverlayEnabled)
                    {
                        bounds = overlay.View.ImageAccessorBounds.Clone();
                        ImageMetadataNodeCollection metadataNodes = document.Metadata.MetadataNodes;
                        foreach (ImageMetadataNode node in metadataNodes)
                        {
                            // HasLayers is checked first, so Contains is only called on nodes that
                            // report layers.
                            if (node.HasLayers && node.Layers.Contains(layer))
                            {
                                bounds = node.Bounds.Clone();
                                break;
                            }
                        }
                    }

                    if (!overlay.View.DisplaySetting.MergeChannels)
                    {
                        foreach (var channel in overlay.View.DisplaySetting.Channels)
                        {
                            if (channel.IsSelected)
                            {
                                bounds.StartC = overlay.View.DisplaySetting.Channels.IndexOf(channel);
                                bounds.SizeC = 1;
                                break;
                            }
                        }
                    }

                    SetSubsetBounds(element, bounds);
                }
            }
        }

        /// <summary>
        /// Sets Use on each tagged element of every SubsetOverlay layer. An element is in use only
        /// if its tool category is enabled, its range intersects the displayed bounds, and a
        /// selected channel index falls inside its channel range. Elements without stored bounds
        /// are not touched.
        /// </summary>
        public static void ShowElementsInSelectedChannels(LayersViewModel overlay)
        {
            if (overlay != null && overlay.View != null)
            {
                SubsetBounds bounds = overlay.View.ImageAccessorBounds.Clone();

                // When channels are not merged, the displayed range is narrowed to the first
                // selected channel, so an element drawn on another single channel fails the
                // intersection test below.
                if (!overlay.View.DisplaySetting.MergeChannels)
                {
                    foreach (var channel in overlay.View.DisplaySetting.Channels)
                    {
                        if (channel.IsSelected)
                        {
                            bounds.StartC = overlay.View.DisplaySetting.Channels.IndexOf(channel);
                            bounds.SizeC = 1;
                            break;
                        }
                    }
                }

                GraphicLayerCollection layers = overlay.Layers.FindLayers(GraphicLayerUsage.SubsetOverlay.ToString());
                if (layers == null || layers.Count < 1)
                    return;

                foreach (GraphicLayer layer in layers)
                {
                    foreach (GraphicElement element in layer.Elements)
                    {
                        SubsetBounds elementBounds = GetSubsetBounds(element);
                        if (elementBounds != null)
                        {
                            bool isInChannel = false;
                            bool needToCare = false;

                            // EnabledTools is matched against the category wrapped in pipe
                            // characters, so a category only matches a whole delimited entry and
                            // not part of a longer name. A null EnabledTools enables every
                            // category.
                            if (overlay.View.EnabledTools == null || overlay.View.EnabledTools.Contains("|" + element.Category + "|"))
                            {
                                needToCare = true;
                            }

                            if (bounds.IntersectsWith(elementBounds))
                            {
                                // Any selected channel can qualify. For an element with StartC = 1
                                // and SizeC = 2, the indexes 1 and 2 match and index 3 does not,
                                // because the upper limit is exclusive.
                                foreach (var channel in overlay.View.DisplaySetting.Channels)
                                {
                                    if (channel.IsSelected)
                                    {
                                        int index = overlay.View.DisplaySetting.Channels.IndexOf(channel);
                                        if (index >= elementBounds.StartC && index < elementBounds.StartC + elementBounds.SizeC)
                                        {
                                            isInChannel = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Both conditions are needed. An element inside the channel whose tool
                            // is disabled gets Use false, and so does an enabled element outside
                            // every selected channel.
                            element.Use = isInChannel && needToCare;

                            // Only visible elements that implement IHasChannels receive the
                            // current channel settings. Hidden elements keep whatever channel
                            // state they had.
                            if (element.Visibility == System.Windows.Visibility.Visible)
                            {
                                IHasChannels elementWithChannels = element as IHasChannels;
                                if (elementWithChannels != null)
                                {
                                    elementWithChannels.OnChannelsPropertyChanged(overlay.View.DisplaySetting.Channels);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the element into every slice from its own position to the end of
        /// currentDimension, crossed with every position of nextDimension. The other dimensions
        /// stay at the element's own slice. If the dimension has fewer than two positions or the
        /// element is null, the bounds come back null and nothing is copied.
        /// </summary>
        public static void CopyElementToAllNextSubsets(LayersViewModel overlay, GraphicElement referenceElement, bool createNew, ImageDimension currentDimension, ImageDimension nextDimension, string hostLayerUsage = null)
        {
            SubsetBounds subsetBounds = GetSubsetBounds(overlay, referenceElement, currentDimension, nextDimension);
            string graphicLayerUsage = GetDestinationLayerUsage(overlay, referenceElement, hostLayerUsage);
            ApplyOperationOnNextSubsets(overlay, subsetBounds, referenceElement, graphicLayerUsage, createNew, currentDimension, nextDimension, CopyElement);
        }

        /// <summary>
        /// Copies the element from its position in currentDimension to that dimension's end, and
        /// across the full extent of all three other dimensions. The four-level loop visits every
        /// combination. For example, T starting at 3 of 10 with 2 channels, 5 Z and 1 U gives 7 × 2
        /// × 5 × 1 = 70 slices.
        /// </summary>
        public static void CopyElementToAllNextSubsets(LayersViewModel overlay, GraphicElement referenceElement, bool createNew, ImageDimension currentDimension, string hostLayerUsage = null)
        {
            IList<ImageDimension> nextDimensions = GetNextImageDimensions(currentDimension);
            SubsetBounds subsetBounds = GetSubsetBounds(overlay, referenceElement, currentDimension, nextDimensions);
            string graphicLayerUsage = GetDestinationLayerUsage(overlay, referenceElement, hostLayerUsage);
            ApplyOperationOnNextSubsets(overlay, subsetBounds, referenceElement, graphicLayerUsage, createNew, CopyElement);
        }

        /// <summary>
        /// Removes each given element's class from the slices between the element's position and
        /// the end of currentDimension, across all of nextDimension. The whole call is skipped
        /// unless currentDimension has at least two positions.
        /// </summary>
        public static void RemoveElementsFromAllNextSubsets(LayersViewModel overlay, GraphicElementCollection elements, ImageDimension currentDimension, ImageDimension nextDimension, string hostLayerUsage = null)
        {
            if (elements == null)
                return;
            if (!IsSubsetValid(overlay, currentDimension))
                return;
            // The elements are copied to an array first. Removal empties layers, and the passed
            // collection may be one of them, so iterating it directly could change it during the
            // loop.
            GraphicElement[] elementArray = new GraphicElement[elements.Count];
            elements.CopyTo(elementArray, 0);
            foreach (GraphicElement element in elementArray)
            {
                RemoveElementsFromSubset(overlay, element, currentDimension, nextDimension, hostLayerUsage);
            }
        }

        /// <summary>
        /// Collects the same per-slice layers as the property helpers, then strips every element of
        /// the reference element's class from each of them. The reference element itself may be
        /// removed if it lies in that range.
        /// </summary>
        public static void RemoveElementsFromSubset(LayersViewModel overlay, GraphicElement referenceElement, ImageDimension currentDimension, ImageDimension nextDimension, string hostLayerUsage = null)
        {
            IList<GraphicLayerCollection> candidateLayers = GetCandidateLayers(overlay, referenceElement, currentDimension, nextDimension, hostLayerUsage);
            if (candidateLayers != null)
            {
                foreach (GraphicLayerCollection collection in candidateLayers)
                {
                    foreach (GraphicLayer layer in collection)
                    {
                        RemoveSameClassElements(layer.Elements, referenceElement.ClassId);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a property on every element of the reference class in the slices that start at the
        /// element's position in currentDimension and cover all of nextDimension. A null candidate
        /// list makes it a no-op.
        /// </summary>
        public static void SetElementPropertyInAllNextSubsets(LayersViewModel overlay, GraphicElement referenceElement, string propertyName, object propertyValue, ImageDimension currentDimension, ImageDimension nextDimension, string hostLayerUsage = null)
        {
            IList<GraphicLayerCollection> candidateLayers = GetCandidateLayers(overlay, referenceElement, currentDimension, nextDimension, hostLayerUsage);
            SetElementPropertyInLayers(candidateLayers, referenceElement, propertyName, propertyValue);
        }

        /// <summary>
        /// Unlike the "next" variant, this starts from the whole document range. It ignores the
        /// element's own position, so every slice along currentDimension and nextDimension is
        /// updated.
        /// </summary>
        public static void SetElementPropertyInAllSubsets(LayersViewModel overlay, GraphicElement referenceElement, string propertyName, object propertyValue, ImageDimension currentDimension, ImageDimension nextDimension, string hostLayerUsage = null)
        {
            // GetAllSubsetBounds returns null unless currentDimension has at least two positions,
            // which ends the call here.
            SubsetBounds bounds = GetAllSubsetBounds(overlay, currentDimension, nextDimension);
            if (bounds != null && bounds.GetValid(currentDimension))
            {
                string graphicLayerUsage = GetDestinationLayerUsage(overlay, referenceElement, hostLayerUsage);
                if (string.IsNullOrEmpty(graphicLayerUsage))
                    return;
                IList<GraphicLayerCollection> candidateLayers = GetLayers(overlay, bounds, currentDimension, nextDimension, graphicLayerUsage);
                SetElementPropertyInLayers(candidateLayers, referenceElement, propertyName, propertyValue);
            }
        }

        /// <summary>
        /// Raises change notification for the named property on every element of the reference
        /// class in the same range that SetElementPropertyInAllNextSubsets covers. It does not
        /// change any values.
        /// </summary>
        public static void NotifyPropertyChangedInAllNextSubsets(LayersViewModel overlay, GraphicElement referenceElement, string propertyName, ImageDimension currentDimension, ImageDimension nextDimension, string hostLayerUsage = null)
        {
            IList<GraphicLayerCollection> candidateLayers = GetCandidateLayers(overlay, referenceElement, currentDimension, nextDimension, hostLayerUsage);
            if (candidateLayers != null)
            {
                foreach (GraphicLayerCollection collection in candidateLayers)
                {
                    foreach (GraphicLayer layer in collection)
                    {
                        foreach (GraphicElement element in layer.Elements)
                        {
                            if (element.ClassId == referenceElement.ClassId)//whole class element for now
                            {
                                element.NotifyPropertyChanged(propertyName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-dimension variant. Each element's class is removed from its own slice up to the
        /// last position of dimension, and all other dimensions stay at the element's stored
        /// values.
        /// </summary>
        public static void RemoveElementsFromAllNextSubsets(LayersViewModel overlay, GraphicElementCollection elements, ImageDimension dimension)
        {
            if (overlay == null || elements == null || overlay.View == null || !(overlay.View.Data is ImageDocument))
                return;
            ImageDocument document = overlay.View.Data as ImageDocument;
            SubsetBounds bounds = document.Bounds.Clone();
            // A dimension with fewer than two positions has no other slices, so nothing is
            // removed.
            if (!bounds.GetValid(dimension) || bounds.GetSize(dimension) < 2)
                return;
            GraphicElement[] elementArray = new GraphicElement[elements.Count];
            elements.CopyTo(elementArray, 0);
            foreach (GraphicElement element in elementArray)
            {
                SubsetBounds elementBounds = GetSubsetBounds(element);
                if (elementBounds != null)
                {
                    elementBounds = elementBounds.Clone();
                    // Size is measured from the element's start up to the image size, which
                    // assumes the image range begins at 0. For example, a size of 10 and a start
                    // of 3 give size 7, covering positions 3 to 9 and including the element's own
                    // slice.
                    elementBounds.SetSize(dimension, bounds.GetSize(dimension) - elementBounds.GetStart(dimension));
                    RemoveElementsFromSubset(elementBounds, overlay, element, dimension);
                }
            }
        }

        /// <summary>
        /// Walks the given range along one dimension, one slice at a time, and strips the reference
        /// element's class from the matching layers of each slice. The usage is taken only from
        /// overlay layers that hold the element, so an element outside them ends the call.
        /// </summary>
        public static void RemoveElementsFromSubset(SubsetBounds subsetBounds, LayersViewModel overlay, GraphicElement referenceElement, ImageDimension dimension)
        {
            if (subsetBounds == null || overlay == null || overlay.View == null || !(overlay.View.Data is ImageDocument) || referenceElement == null)
                return;

            if (subsetBounds.GetValid(dimension))
            {
                string graphicLayerUsage = string.Empty;
                foreach (GraphicLayer layer in overlay.Layers)
                {
                    if (layer.Elements.Contains(referenceElement))
                    {
                        graphicLayerUsage = layer.Usage;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(graphicLayerUsage))
                    return;

                ImageDocument document = overlay.View.Data as ImageDocument;
                int startBase = subsetBounds.GetStart(dimension);
                int size = subsetBounds.GetSize(dimension);
                SubsetBounds bounds = subsetBounds.Clone();
                // The working bounds are made one position wide in the dimension being walked.
                // Each pass only moves the start, so each accessor covers a single slice there
                // while the other dimensions keep subsetBounds' values.
                bounds.SetSize(dimension, 1);
                for (int i = 0; i < size; i++)
                {
                    bounds.SetStart(dimension, i + startBase);
                    ImageAccessor accessor = document.CreateAccessor(bounds);
                    GraphicLayerCollection layers = overlay.GetSubsetLayers(accessor, graphicLayerUsage, false, true);
                    GraphicLayerCollection subsetLayers = layers.FindLayers(graphicLayerUsage);
                    if (subsetLayers != null)
                    {
                        foreach (GraphicLayer layer in subsetLayers)
                        {
                            RemoveSameClassElements(layer.Elements, referenceElement.ClassId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a property change from the slice after the element's position up to the end of
        /// dimension. The element's own slice is excluded because it already holds the value.
        /// </summary>
        public static void SetElementPropertyInAllNextSubsets(LayersViewModel overlay, GraphicElement referenceElement, string propertyName, object propertyValue, ImageDimension dimension, string hostLayerUsage = null)
        {
            if (overlay == null || referenceElement == null || overlay.View == null || !(overlay.View.Data is ImageDocument))
                return;
            ImageDocument document = overlay.View.Data as ImageDocument;
            SubsetBounds bounds = document.Bounds.Clone();
            if (!bounds.GetValid(dimension) || bounds.GetSize(dimension) < 2)
                return;
            // endBase is the exclusive end of the image in this dimension. Start 0 and size 10
            // give 10.
            int endBase = bounds.GetStart(dimension) + bounds.GetSize(dimension);
            SubsetBounds elementBounds = GetSubsetBounds(referenceElement);
            if (elementBounds != null)
            {
                elementBounds = elementBounds.Clone();
                // The start moves one position past the element. An element at 3 gets start 4 and
                // size 10 − 4 = 6, covering positions 4 to 9. An element on the last position gets
                // size 0, and the loop in SetElementPropertyInSubset then does nothing.
                elementBounds.SetStart(dimension, elementBounds.GetStart(dimension) + 1);
                elementBounds.SetSize(dimension, endBase - elementBounds.GetStart(dimension));
                SetElementPropertyInSubset(elementBounds, overlay, referenceElement, propertyName, propertyValue, dimension, hostLayerUsage);
            }
        }

        /// <summary>
        /// Steps through subsetBounds one position at a time along dimension and sets the named
        /// property on every element of the reference class in each slice's layers with the
        /// destination usage.
        /// </summary>
        public static void SetElementPropertyInSubset(SubsetBounds subsetBounds, LayersViewModel overlay, GraphicElement referenceElement, string propertyName, object propertyValue, ImageDimension dimension, string hostLayerUsage = null)
        {
            if (subsetBounds == null || overlay == null || overlay.View == null || !(overlay.View.Data is ImageDocument) || referenceElement == null)
                return;

            if (subsetBounds.GetValid(dimension))
            {
                string graphicLayerUsage = GetDestinationLayerUsage(overlay, referenceElement, hostLayerUsage);
                if (string.IsNullOrEmpty(graphicLayerUsage))
                    return;
                ImageDocument document = overlay.View.Data as ImageDocument;
                int startBase = subsetBounds.GetStart(dimension);
                int size = subsetBounds.GetSize(dimension);
                SubsetBounds bounds = subsetBounds.Clone();
                bounds.SetSize(dimension, 1);
                for (int i = 0; i < size; i++)
                {
                    bounds.SetStart(dimension, i + startBase);
                    ImageAccessor accessor = document.CreateAccessor(bounds);
                    GraphicLayerCollection layers = overlay.GetSubsetLayers(accessor, graphicLayerUsage, false, true);
                    GraphicLayerCollection subsetLayers = layers.FindLayers(graphicLayerUsage);
                    if (subsetLayers != null && subsetLayers.Count >= 1)
                    {
                        foreach (GraphicLayer layer in subsetLayers)
                        {
                            for (int k = 0; k < layer.Elements.Count; k++)
                            {
                                GraphicElement element = layer.Elements[k];
                                if (element.ClassId == referenceElement.ClassId)
                                {
                                    // The property is looked up by name on each element's runtime
                                    // type through reflection. propertyName must therefore name a
                                    // writable public property on every element of that class, and
                                    // propertyValue must be assignable to that property.
                                    System.Reflection.PropertyInfo property = element.GetType().GetProperty(propertyName);
                                    property.SetValue(element, propertyValue, null);
                                }
                            }
                        }
                    }
                }
            }
        }

        //Create Subset Layer
        public static GraphicLayer CreateSubsetLayer(LayersViewModel overlay, SubsetBounds subsetBounds, string graphicLayerUsage)
        {
            // Returns the first layer with the requested usage found in the nodes that GetSubset
            // selects for subsetBounds, or creates one. It returns null for missing arguments or
            // when the view's data is not an ImageDocument.
            if (overlay == null || overlay.View == null || subsetBounds == null || string.IsNullOrEmpty(graphicLayerUsage))
                return null;

            ImageDocument document = overlay.View.Data as ImageDocument;
            if (document == null)
                return null;

            // Only nodes that report layers are searched, and the first layer with this usage ends
            // the search, so later nodes holding the same usage are ignored.
            ImageMetadataNodeCollection metadataNodes = document.Metadata.MetadataNodes.GetSubset(subsetBounds);
            GraphicLayer layer = null;
            foreach (ImageMetadataNode node in metadataNodes)
            {
                if (node.HasLayers)
                {
                    layer = node.Layers.FindFirstLayer(graphicLayerUsage);
                    if (layer != null)
                        break;
                }
            }

            if (layer == null)
            {
                // A new node takes subsetBounds, the range searched above. EnsureLayer gives it
                // the layer, and the node is added to the document so that later searches find it.
                ImageMetadataNode node = new ImageMetadataNode(subsetBounds);
                layer = node.Layers.EnsureLayer(graphicLayerUsage);
                document.Metadata.MetadataNodes.Add(node);
            }

            return layer;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Signature of the per-slice action that ApplyOperationOnNextSubsets runs on each slice's
        /// layers together with that slice's one-position bounds. CopyElement has this shape.
        /// </summary>
        private delegate void SubsetFunc(GraphicLayerCollection layers, GraphicElement referenceElement, string graphicLayerUsage, SubsetBounds subsetBounds, bool createNew);

        /// <summary>
        /// Builds the range for a two-dimension operation: the element's stored bounds widened
        /// along currentDimension and nextDimension. It returns null when the element is null or
        /// currentDimension has fewer than two positions.
        /// </summary>
        private static SubsetBounds GetSubsetBounds(LayersViewModel overlay, GraphicElement element, ImageDimension currentDimension, ImageDimension nextDimension)
        {
            if (element == null || !IsSubsetValid(overlay, currentDimension))
                return null;
            ImageDocument document = overlay.View.Data as ImageDocument;
            SubsetBounds bounds = document.Bounds.Clone();

            SubsetBounds elementBounds = GetSubsetBounds(element);
            // An untagged element is treated as lying on the slice currently shown.
            if (elementBounds == null)
                elementBounds = overlay.View.CurrentImageAccessor.Bounds;
            // The clone keeps the widening in SetSubsetBounds from altering the element's metadata
            // or the live accessor bounds.
            elementBounds = elementBounds.Clone();
            SetSubsetBounds(elementBounds, bounds, currentDimension, nextDimension);

            return elementBounds;
        }

        /// <summary>
        /// Returns the whole document range for the two dimensions. A dimension that is not valid
        /// is forced to start 0 and size 1, so loops over it still run exactly once.
        /// </summary>
        private static SubsetBounds GetAllSubsetBounds(LayersViewModel overlay, ImageDimension currentDimension, ImageDimension nextDimension)
        {
            if (!IsSubsetValid(overlay, currentDimension))
                return null;

            ImageDocument document = overlay.View.Data as ImageDocument;
            SubsetBounds bounds = document.Bounds.Clone();
            if (!bounds.GetValid(currentDimension))
            {
                bounds.SetStart(currentDimension, 0);
                bounds.SetSize(currentDimension, 1);
            }
            if (!bounds.GetValid(nextDimension))
            {
                bounds.SetStart(nextDimension, 0);
                bounds.SetSize(nextDimension, 1);
            }

            return bounds;
        }

        /// <summary>
        /// Widens subsetBounds in place. currentDimension runs from the element's start to the
        /// image size, and nextDimension takes the image's full start and size. Each dimension is
        /// changed only when subsetBounds reports it valid.
        /// </summary>
        private static void SetSubsetBounds(SubsetBounds subsetBounds, SubsetBounds imageBounds, ImageDimension currentDimension, ImageDimension nextDimension)
        {
            if (subsetBounds != null && imageBounds != null)
            {
                if (subsetBounds.GetValid(currentDimension))
                {
                    subsetBounds.SetStart(currentDimension, subsetBounds.GetStart(currentDimension));
                    // Size is the image size minus the start, so the range reaches the last
                    // position. A size of 10 and a start of 3 give 7 positions, 3 through 9.
                    subsetBounds.SetSize(currentDimension, imageBounds.GetSize(currentDimension) - subsetBounds.GetStart(currentDimension));
                }

                if (subsetBounds.GetValid(nextDimension))
                {
                    subsetBounds.SetStart(nextDimension, imageBounds.GetStart(nextDimension));
                    subsetBounds.SetSize(nextDimension, imageBounds.GetSize(nextDimension));
                }
            }
        }

        /// <summary>
        /// Same as the two-dimension GetSubsetBounds, except that every dimension in nextDimensions
        /// is widened to the full image extent.
        /// </summary>
        private static SubsetBounds GetSubsetBounds(LayersViewModel overlay, GraphicElement element, ImageDimension currentDimension, IList<ImageDimension> nextDimensions)
        {
            if (element == null || !IsSubsetValid(overlay, currentDimension))
                return null;
            ImageDocument document = overlay.View.Data as ImageDocument;
            SubsetBounds bounds = document.Bounds.Clone();

            SubsetBounds elementBounds = GetSubsetBounds(element);
            if (elementBounds == null)
                elementBounds = overlay.View.CurrentImageAccessor.Bounds;
            elementBounds = elementBounds.Clone();
            SetSubsetBounds(elementBounds, bounds, currentDimension, nextDimensions);

            return elementBounds;
        }

        /// <summary>
        /// List form of the widening above. currentDimension is stretched from its start to the
        /// end, and each listed dimension that is valid in subsetBounds gets the image's full
        /// range. The order of the list does not matter, because each dimension is set
        /// independently.
        /// </summary>
        private static void SetSubsetBounds(SubsetBounds subsetBounds, SubsetBounds imageBounds, ImageDimension currentDimension, IList<ImageDimension> nextDimensions)
        {
            if (subsetBounds != null && imageBounds != null)
            {
                if (subsetBounds.GetValid(currentDimension))
                {
                    subsetBounds.SetStart(currentDimension, subsetBounds.GetStart(currentDimension));
                    subsetBounds.SetSize(currentDimension, imageBounds.GetSize(currentDimension) - subsetBounds.GetStart(currentDimension));
                }

                if (nextDimensions != null)
                {
                    foreach (ImageDimension dimension in nextDimensions)
                    {
                        if (subsetBounds.GetValid(dimension))
                        {
                            subsetBounds.SetStart(dimension, imageBounds.GetStart(dimension));
                            subsetBounds.SetSize(dimension, imageBounds.GetSize(dimension));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A dimension supports these operations only when the view shows an ImageDocument in which
        /// the dimension is valid with at least two positions. With one position, there are no
        /// other slices to copy to or remove from.
        /// </summary>
        private static bool IsSubsetValid(LayersViewModel overlay, ImageDimension dimension)
        {
            if (overlay == null || overlay.View == null || !(overlay.View.Data is ImageDocument))
                return false;
            ImageDocument document = overlay.View.Data as ImageDocument;
            SubsetBounds bounds = document.Bounds.Clone();
            if (!bounds.GetValid(dimension) || bounds.GetSize(dimension) < 2)
                return false;
            return true;
        }

        /// <summary>
        /// Splits subsetBounds into one-position slices of currentDimension crossed with
        /// nextDimension, builds an accessor for each slice, fetches its layers and runs
        /// subsetFunc. For example, T from 3 with size 7 and C from 0 with size 3 makes 21 calls.
        /// </summary>
        private static void ApplyOperationOnNextSubsets(LayersViewModel overlay, SubsetBounds subsetBounds, GraphicElement element, string graphicLayerUsage, bool createNew, ImageDimension currentDimension, ImageDimension nextDimension, SubsetFunc subsetFunc)
        {
            if (overlay == null || subsetBounds == null || !subsetBounds.GetValid(currentDimension))
                return;
            ImageDocument document = overlay.View.Data as ImageDocument;
            int startBase = subsetBounds.GetStart(currentDimension);
            int currentSize = subsetBounds.GetSize(currentDimension);
            int startTemp = subsetBounds.GetStart(nextDimension);
            int sizeTemp = subsetBounds.GetSize(nextDimension);
            // Sizes and starts are read once, before the loops. If a size is zero, its loop body
            // never runs.
            for (int i = 0; i < currentSize; i++)
            {
                SubsetBounds boundsTemp = subsetBounds.Clone();
                if (subsetBounds.GetValid(currentDimension))
                {
                    boundsTemp.SetStart(currentDimension, i + startBase);
                    boundsTemp.SetSize(currentDimension, 1);
                }
                // If nextDimension is not valid, each pass reuses the bounds from the outer loop
                // unchanged, so the same slice is visited sizeTemp times.
                for (int j = 0; j < sizeTemp; j++)
                {
                    SubsetBounds bounds = boundsTemp.Clone();
                    if (subsetBounds.GetValid(nextDimension))
                    {
                        bounds.SetStart(nextDimension, j + startTemp);
                        bounds.SetSize(nextDimension, 1);
                    }
                    // The one-slice bounds become an accessor, and the overlay returns the layers
                    // for that slice. The same bounds are passed to subsetFunc, so new copies are
                    // tagged with this exact slice.
                    ImageAccessor accessor = document.CreateAccessor(bounds);
                    GraphicLayerCollection layers = overlay.GetSubsetLayers(accessor, graphicLayerUsage, false, true);
                    subsetFunc(layers, element, graphicLayerUsage, bounds, createNew);
                }
            }
        }

        /// <summary>
        /// Four-level version that walks every combination of T, C, Z and U inside subsetBounds. A
        /// missing view or document, null bounds or an empty usage stops it before any slice is
        /// visited.
        /// </summary>
        private static void ApplyOperationOnNextSubsets(LayersViewModel overlay, SubsetBounds subsetBounds, GraphicElement element, string graphicLayerUsage, bool createNew, SubsetFunc subsetFunc)
        {
            if (overlay == null || overlay.View == null || !(overlay.View.Data is ImageDocument))
                return;
            if (subsetBounds == null || string.IsNullOrEmpty(graphicLayerUsage))
                return;
            ImageDocument document = overlay.View.Data as ImageDocument;
            // Each level clones the bounds of the level above and fixes one position of its own
            // dimension, so the innermost bounds are one slice wide in every valid dimension. A
            // dimension whose size is zero makes the whole nest skip all work.
            for (int t = 0; t < subsetBounds.GetSize(ImageDimension.T); t++)
            {
                SubsetBounds boundsTemp0 = subsetBounds.Clone();
                if (subsetBounds.GetValid(ImageDimension.T))
                {
                    boundsTemp0.SetStart(ImageDimension.T, t + subsetBounds.GetStart(ImageDimension.T));
                    boundsTemp0.SetSize(ImageDimension.T, 1);
                }
                for (int c = 0; c < subsetBounds.GetSize(ImageDimension.C); c++)
                {
                    SubsetBounds boundsTemp1 = boundsTemp0.Clone();
                    if (subsetBounds.GetValid(ImageDimension.C))
                    {
                        boundsTemp1.SetStart(ImageDimension.C, c + subsetBounds.GetStart(ImageDimension.C));
                        boundsTemp1.SetSize(ImageDimension.C, 1);
                    }
                    for (int z = 0; z < subsetBounds.GetSize(ImageDimension.Z); z++)
                    {
                        SubsetBounds boundsTemp = boundsTemp1.Clone();
                        if (subsetBounds.GetValid(ImageDimension.Z))
                        {
                            boundsTemp.SetStart(ImageDimension.Z, z + subsetBounds.GetStart(ImageDimension.Z));
                            boundsTemp.SetSize(ImageDimension.Z, 1);
                        }
                        for (int u = 0; u < subsetBounds.GetSize(ImageDimension.U); u++)
                        {
                            SubsetBounds bounds = boundsTemp.Clone();
                            if (subsetBounds.GetValid(ImageDimension.U))
                            {
                                bounds.SetStart(ImageDimension.U, u + subsetBounds.GetStart(ImageDimension.U));
                                bounds.SetSize(ImageDimension.U, 1);
                            }
                            // Each innermost combination produces exactly one accessor, one layer
                            // lookup and one subsetFunc call.
                            ImageAccessor accessor = document.CreateAccessor(bounds);
                            GraphicLayerCollection layers = overlay.GetSubsetLayers(accessor, graphicLayerUsage, false, true);
                            subsetFunc(layers, element, graphicLayerUsage, bounds, createNew);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-slice copy action. Elements of the reference class already in the slice take on all
        /// of its properties and its DisplayId. When there are none and createNew is true, a clone
        /// is added. When there are none and createNew is false, the slice is left unchanged.
        /// </summary>
        private static void CopyElement(GraphicLayerCollection layers, GraphicElement referenceElement, string graphicLayerUsage, SubsetBounds subsetBounds, bool createNew)
        {
            GraphicLayerCollection candidates = layers.FindLayers(graphicLayerUsage);
            if (candidates == null || candidates.Count < 1)
                return;
            // Only the first layer with the destination usage receives updates or new copies, even
            // if several layers match.
            GraphicLayer destLayer = candidates[0];
            // Matching is by ClassId, so every element of that class in the layer is overwritten,
            // not just one.
            GraphicElementCollection candidateElements = destLayer.Elements.FindElements(referenceElement.ClassId);
            if (candidateElements != null && candidateElements.Count > 0)
            {
                foreach (GraphicElement candidateElement in candidateElements)
                {
                    candidateElement.CopyAllPropertiesFrom(referenceElement);
                    candidateElement.DisplayId = referenceElement.DisplayId;
                }
            }
            else if (createNew)
            {
                // The clone is tagged with this slice's one-position bounds before it is added, so
                // later operations see it as belonging to this slice.
                GraphicElement candidateElement = referenceElement.Clone();
                SetSubsetBounds(candidateElement, subsetBounds);
                candidateElement.DisplayId = referenceElement.DisplayId;
                destLayer.Elements.Add(candidateElement);
            }
        }

        /// <summary>
        /// Resolves the range and the destination usage for an element, then gathers the per-slice
        /// layers. It returns null when the dimension is too small, the element is null, or no
        /// usage can be found.
        /// </summary>
        private static IList<GraphicLayerCollection> GetCandidateLayers(LayersViewModel overlay, GraphicElement referenceElement, ImageDimension currentDimension, ImageDimension nextDimension, string hostLayerUsage = null)
        {
            SubsetBounds subsetBounds = GetSubsetBounds(overlay, referenceElement, currentDimension, nextDimension);
            if (subsetBounds != null && subsetBounds.GetValid(currentDimension))
            {
                string graphicLayerUsage = GetDestinationLayerUsage(overlay, referenceElement, hostLayerUsage);
                if (string.IsNullOrEmpty(graphicLayerUsage))
                    return null;
                return GetLayers(overlay, subsetBounds, currentDimension, nextDimension, graphicLayerUsage);
            }

            return null;
        }

        /// <summary>
        /// Same slice walk as the two-dimension ApplyOperationOnNextSubsets, but it collects the
        /// matching layer collection of each slice instead of running an action. The result is an
        /// empty list when no slice has a layer with the usage.
        /// </summary>
        private static IList<GraphicLayerCollection> GetLayers(LayersViewModel overlay, SubsetBounds subsetBounds, ImageDimension currentDimension, ImageDimension nextDimension, string graphicLayerUsage)
        {
            if (overlay == null || subsetBounds == null)
                return null;
            List<GraphicLayerCollection> candidateLayers = new List<GraphicLayerCollection>();
            ImageDocument document = overlay.View.Data as ImageDocument;
            int startBase = subsetBounds.GetStart(currentDimension);
            int currentSize = subsetBounds.GetSize(currentDimension);
            int startTemp = subsetBounds.GetStart(nextDimension);
            int sizeTemp = subsetBounds.GetSize(nextDimension);
            for (int i = 0; i < currentSize; i++)
            {
                SubsetBounds boundsTemp = subsetBounds.Clone();
                if (subsetBounds.GetValid(currentDimension))
                {
                    boundsTemp.SetStart(currentDimension, i + startBase);
                    boundsTemp.SetSize(currentDimension, 1);
                }
                for (int j = 0; j < sizeTemp; j++)
                {
                    SubsetBounds bounds = boundsTemp.Clone();
                    if (subsetBounds.GetValid(nextDimension))
                    {
                        bounds.SetStart(nextDimension, j + startTemp);
                        bounds.SetSize(nextDimension, 1);
                    }
                    ImageAccessor accessor = document.CreateAccessor(bounds);
                    GraphicLayerCollection layers = overlay.GetSubsetLayers(accessor, graphicLayerUsage, false, true);
                    // Slices with no layer of this usage are left out, so the list can be shorter
                    // than the number of slices visited.
                    GraphicLayerCollection candidateLayer = layers.FindLayers(graphicLayerUsage);
                    if (candidateLayer != null && candidateLayer.Count > 0)
                    {
                        candidateLayers.Add(candidateLayer);
                    }
                }
            }

            return candidateLayers;
        }

        /// <summary>
        /// Returns the other three of T, C, Z and U for use as full-range dimensions. Any other
        /// value gives an empty list, so only currentDimension is widened.
        /// </summary>
        private static IList<ImageDimension> GetNextImageDimensions(ImageDimension currentDimension)
        {
            List<ImageDimension> dimensions = new List<ImageDimension>();
            switch (currentDimension)
            {
                case ImageDimension.T:
                    dimensions.Add(ImageDimension.C);
                    dimensions.Add(ImageDimension.Z);
                    dimensions.Add(ImageDimension.U);
                    break;
                case ImageDimension.C:
                    dimensions.Add(ImageDimension.T);
                    dimensions.Add(ImageDimension.Z);
                    dimensions.Add(ImageDimension.U);
                    break;
                case ImageDimension.Z:
                    dimensions.Add(ImageDimension.C);
                    dimensions.Add(ImageDimension.T);
                    dimensions.Add(ImageDimension.U);
                    break;
                case ImageDimension.U:
                    dimensions.Add(ImageDimension.C);
                    dimensions.Add(ImageDimension.T);
                    dimensions.Add(ImageDimension.Z);
                    break;
            }

            return dimensions;
        }

        /// <summary>
        /// Shared setter for candidate lists. For every layer in every collection, each element
        /// whose ClassId equals the reference element's gets the named property set. A null list or
        /// null reference element does nothing.
        /// </summary>
        private static void SetElementPropertyInLayers(IList<GraphicLayerCollection> candidateLayers, GraphicElement referenceElement, string propertyName, object propertyValue)
        {
            if (candidateLayers == null || referenceElement == null)
                return;

            foreach (GraphicLayerCollection collection in candidateLayers)
            {
                foreach (GraphicLayer layer in collection)
                {
                    foreach (GraphicElement element in layer.Elements)
                    {
                        if (element.ClassId == referenceElement.ClassId)//whole class element for now
                        {
                            // The same reflection rule applies here as in
                            // SetElementPropertyInSubset: the name must resolve to a writable
                            // property on each matching element's runtime type, and the value must
                            // be assignable to it.
                            System.Reflection.PropertyInfo property = element.GetType().GetProperty(propertyName);
                            property.SetValue(element, propertyValue, null);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
