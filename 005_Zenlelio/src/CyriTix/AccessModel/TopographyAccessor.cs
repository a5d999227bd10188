/*
 * Keeps topography metadata (data items, each holding textures and heightmaps defined by subset
 * bounds) in an image document's appliance list and exposes it as wrapper objects.
 * TopographyAccessor owns the metadata tree: Attach stores a weak reference to the image, and
 * Resynchronize pulls the tree from the "Topography:1" appliance, or registers one, and then
 * rebuilds the wrapper collections. The define and add methods grow the tree, optionally add image
 * sub-blocks, resynchronize, and then tag the matching channel metadata as texture or heightmap,
 * which IsTexture and IsHeightMap read back as a fallback. The wrapper classes share the same weak
 * reference and reach the image for accessors and color mapping only while it is still alive.
 */
namespace CyriTix.AccessModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using CyriTix;
    using Zenlelio.Micro.Metadata;

    /// <summary>
    /// TopographyAccessor is used to query and modify
    /// a set of metadata that describes textures and heightmaps
    /// for a 3d image data stack.
    /// </summary>
    public class TopographyAccessor
    {
        /// <summary>
        /// Wrapper items rebuilt from the metadata tree on every Resynchronize; after a resync with
        /// a live image it holds at least one entry, a placeholder if the tree has none.
        /// </summary>
        private readonly TopographyDataItemCollection items = new TopographyDataItemCollection();

        /// <summary>
        /// Weak so the accessor does not keep the image alive; set by Attach and dereferenced
        /// without a null check in Resynchronize, so Attach must run before any define, add or
        /// resynchronize call.
        /// </summary>
        private WeakReference imageReference;

        /// <summary>
        /// Either created lazily by Metadata or replaced by the appliance content that
        /// Resynchronize finds on the image.
        /// </summary>
        private AppliancesTopographyMetadata metadata;

        public AppliancesTopographyMetadata Metadata
        {
            get
            {
                // Lazy creation also covers the case where Resynchronize assigned null because the
                // appliance content was not AppliancesTopographyMetadata.
                return this.metadata ??
                       (this.metadata = new AppliancesTopographyMetadata());
            }
        }

        public TopographyDataItemCollection Items
        {
            get { return this.items; }
        }

        public void Attach(ImageDocument image)
        {
            this.imageReference = new WeakReference(image);

            // Passing false reads an existing topography appliance but does not add one to an
            // image that lacks it.
            this.Resynchronize(false);
        }

        /// <summary>
        /// Appends a texture entry to the item with the given id, creating the item if needed; only
        /// metadata changes, and the image's sub-blocks are left as they are.
        /// </summary>
        public void DefineSubsetAsTexture(string itemId, string textureId, SubsetBounds bounds)
        {
            TopographyDataItemMetadata item = this.EnsureDataItemMetadata(itemId);
            item.Textures.Add(
                new TopographyTextureMetadata
                    {
                        Id = textureId, 
                        Bounds = bounds
                    });

            // Registers the appliance if the image has none and rebuilds Items so the new texture
            // gets a wrapper.
            this.Resynchronize(true);

            // Tags the channel at bounds.StartC with the item and texture ids; skipped when the
            // bounds have no valid C.
            this.SetDefaultTextureChannelProperties(bounds, itemId, textureId);
        }

        /// <summary>
        /// Same flow as DefineSubsetAsTexture, but the entry goes into HeightMaps and the channel
        /// is tagged as a heightmap.
        /// </summary>
        public void DefineSubsetAsHeightMap(string itemId, string heightMapId, SubsetBounds bounds)
        {
            TopographyDataItemMetadata item = this.EnsureDataItemMetadata(itemId);
            item.HeightMaps.Add(
                new TopographyHeightMapMetadata
                    {
                        Id = heightMapId, 
                        Bounds = bounds
                    });

            this.Resynchronize(true);

            this.SetDefaultHeightmapChannelProperties(bounds, itemId, heightMapId);
            
        }

        /// <summary>
        /// Like DefineSubsetAsTexture, but it also adds an image sub-block of the given pixel type
        /// over the bounds when the image is still alive.
        /// </summary>
        public void AddTexture(PixelType pixelType, SubsetBounds bounds, string itemId, string textureId)
        {
            TopographyDataItemMetadata item = this.EnsureDataItemMetadata(itemId);
            item.Textures.Add(
                new TopographyTextureMetadata
                    {
                        Id = textureId, 
                        Bounds = bounds
                    });

            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image != null)
            {
                image.SubBlocks.Add(new ImageSubBlock(pixelType, bounds));
                image.RecalculateBounds();
            }

            this.Resynchronize(true);

            this.SetDefaultTextureChannelProperties(bounds, itemId, textureId);
        }

        /// <summary>
        /// Heightmap counterpart of the four-argument AddTexture.
        /// </summary>
        public void AddHeightMap(PixelType pixelType, SubsetBounds bounds, string itemId, string heightMapId)
        {
            TopographyDataItemMetadata item = this.EnsureDataItemMetadata(itemId);
            item.HeightMaps.Add(
                new TopographyHeightMapMetadata
                    {
                        Id = heightMapId, 
                        Bounds = bounds
                    });

            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image != null)
            {
                image.SubBlocks.Add(new ImageSubBlock(pixelType, bounds));
                image.RecalculateBounds();
            }

            this.Resynchronize(true);

            this.SetDefaultHeightmapChannelProperties(bounds, itemId, heightMapId);
        }

        /// <summary>
        /// Uses the first data item, creating one without an id when the tree is empty; the texture
        /// gets no id and the channel group ids are set to null.
        /// </summary>
        public void DefineSubsetAsDefaultTexture(SubsetBounds bounds)
        {
            if (this.Metadata.Items.Count == 0)
            {
                this.Metadata.Items.Add(new TopographyDataItemMetadata());
            }

            this.Metadata.Items[0].Textures.Add(
                new TopographyTextureMetadata
                    {
                        Bounds = bounds
                    });

            this.Resynchronize(true);
            this.SetDefaultTextureChannelProperties(bounds, null, null);
        }

        /// <summary>
        /// Heightmap counterpart of DefineSubsetAsDefaultTexture, with the same first-item rule.
        /// </summary>
        public void DefineSubsetAsDefaultHeightmap(SubsetBounds bounds)
        {
            if (this.Metadata.Items.Count == 0)
            {
                this.Metadata.Items.Add(new TopographyDataItemMetadata());
            }

            this.Metadata.Items[0].HeightMaps.Add(
                new TopographyHeightMapMetadata
                {
                    Bounds = bounds
                });

            this.Resynchronize(true);

            this.SetDefaultHeightmapChannelProperties(bounds, null, null);
        }

        public void Resynchronize()
        {
            // The public overload always registers the appliance when the image lacks one.
            this.Resynchronize(true);
        }

        /// <summary>
        /// Id-less variant: the texture goes to the first data item, and the sub-block is built
        /// before the metadata is touched.
        /// </summary>
        public void AddTexture(PixelType pixelType, SubsetBounds bounds)
        {
            var subBlock = new ImageSubBlock(pixelType, bounds);
            if (this.Metadata.Items.Count == 0)
            {
                this.Metadata.Items.Add(new TopographyDataItemMetadata());
            }

            this.Metadata.Items[0].Textures.Add(
                new TopographyTextureMetadata
                    {
                        Bounds = bounds
                    });

            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image != null)
            {
                image.SubBlocks.Add(subBlock);
                image.RecalculateBounds();
            }

            this.Resynchronize(true);
            this.SetDefaultTextureChannelProperties(bounds, null, null);
        }

        public void AddHeightMap(PixelType pixelType, SubsetBounds bounds)
        {
            var subBlock = new ImageSubBlock(pixelType, bounds);

            if (this.Metadata.Items.Count == 0)
            {
                this.Metadata.Items.Add(new TopographyDataItemMetadata());
            }

            this.Metadata.Items[0].HeightMaps.Add(
                new TopographyHeightMapMetadata
                    {
                        Bounds = bounds
                    });

            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image != null)
            {
                image.SubBlocks.Add(subBlock);
                image.RecalculateBounds();
            }

            this.Resynchronize(true);

            this.SetDefaultHeightmapChannelProperties(bounds, null, null);
        }

        /// <summary>
        /// The first texture, across all items in order, whose bounds contain the dimension decides
        /// the result: it is whether index equals that texture's start, and later textures are not
        /// checked. Example: bounds starting at C = 2 give true for index 2 and false for 3.
        /// </summary>
        public bool IsTexture(ImageDimension dimension, int index)
        {
            foreach (var item in this.Items)
            {
                foreach (var t in item.Textures)
                {
                    var b = t.Metadata.Bounds;
                    if (b.Contains(dimension))
                    {
                        return index == b.GetStart(dimension);
                    }
                }
            }

            // Only the C dimension falls back to channel metadata; a channel with a null or empty
            // ChannelType counts as texture, which matches what SetDefaultTextureChannelProperties
            // writes.
            if (dimension == ImageDimension.C && dimension == ImageDimension.C)
            {
                // This lookup grows the channel collection when index is past its end, so a query
                // can add channel entries.
                var metadata = this.TryGetChannelMetadata(new SubsetBounds { StartC = index });
                if (metadata != null)
                {
                    return string.IsNullOrEmpty(metadata.ChannelType);
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of IsTexture over heightmaps; the channel fallback requires ChannelType to equal
        /// Heightmap, the value SetDefaultHeightmapChannelProperties writes.
        /// </summary>
        public bool IsHeightMap(ImageDimension dimension, int index)
        {
            foreach (var item in this.Items)
            {
                foreach (var h in item.HeightMaps)
                {
                    var b = h.Metadata.Bounds;
                    if (b.Contains(dimension))
                    {
                        return index == b.GetStart(dimension);
                    }
                }
            }

            if (dimension == ImageDimension.C)
            {
                var metadata = this.TryGetChannelMetadata(new SubsetBounds { StartC = index });
                if (metadata != null)
                {
                    return metadata.ChannelType == DimensionChannelMetadata.ChannelTypes.Heightmap;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds Items from the metadata tree; when the image has been collected, Items is left
        /// empty and the tree is untouched.
        /// </summary>
        private void Resynchronize(bool ensureMetadata)
        {
            this.Items.Clear();

            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image == null)
            {
                return;
            }

            // When present, the appliance's content replaces the local tree reference, so later
            // reads and edits go through the appliance's object.
            var appliance = image.Metadata.Appliances.Find("Topography:1");
            if (appliance != null)
            {
                this.metadata = appliance.Data.Content as AppliancesTopographyMetadata;
            }
            else if (ensureMetadata)
            {
                // Otherwise, when asked, the current tree (created by Metadata if needed) is
                // stored under the key "TopographyData" in a new appliance with the topography id.
                var data = new ApplianceData();
                data.SetApplianceData("TopographyData", this.Metadata);
                image.Metadata.Appliances.Add(
                    new Appliance
                        {
                            Id = "Topography:1",
                            Data = data 
                        });
            }

            foreach (var dataItem in this.Metadata.Items)
            {
                this.Items.Add(new TopographyDataItem(this.imageReference, dataItem));
            }

            // The placeholder's fresh metadata is not added to the tree, so Items is not empty
            // here even when Metadata.Items is.
            if (this.items.Count == 0)
            {
                this.items.Add(new TopographyDataItem(this.imageReference, new TopographyDataItemMetadata()));
            }
        }

        /// <summary>
        /// Takes the first tree item whose Id equals itemId by string ==, so a null itemId matches
        /// an item without an id; otherwise appends a new item with that id.
        /// </summary>
        private TopographyDataItemMetadata EnsureDataItemMetadata(string itemId)
        {
            TopographyDataItemMetadata topographyDataItem = this.Metadata.Items.FirstOrDefault(t => t.Id == itemId);
            if (topographyDataItem == null)
            {
                topographyDataItem = new TopographyDataItemMetadata { Id = itemId };
                this.Metadata.Items.Add(topographyDataItem);
            }

            return topographyDataItem;
        }

        /// <summary>
        /// Writes texture defaults into the channel metadata at bounds.StartC: a null ChannelType,
        /// micrometer unit, and the item and texture ids as group ids. Does nothing when C is not
        /// valid or the image is gone.
        /// </summary>
        private void SetDefaultTextureChannelProperties(SubsetBounds bounds, string itemId, string textureId)
        {
            if (!bounds.ValidC)
            {
                return;
            }

            DimensionChannelMetadata metadata = this.TryGetChannelMetadata(bounds);
            if (metadata != null)
            {
                metadata.ChannelType = null;
                metadata.ChannelUnit = DimensionChannelMetadata.ChannelUnits.Micrometers;
                metadata.GroupId1 = itemId;
                metadata.GroupId2 = textureId;
            }
        }

        /// <summary>
        /// Same as the texture version, except that ChannelType is set to Heightmap, which is what
        /// IsHeightMap checks.
        /// </summary>
        private void SetDefaultHeightmapChannelProperties(SubsetBounds bounds, string itemId, string heightmapId)
        {
            if (!bounds.ValidC)
            {
                return;
            }

            DimensionChannelMetadata metadata = this.TryGetChannelMetadata(bounds);
            if (metadata != null)
            {
                metadata.ChannelType = DimensionChannelMetadata.ChannelTypes.Heightmap;
                metadata.ChannelUnit = DimensionChannelMetadata.ChannelUnits.Micrometers;
                metadata.GroupId1 = itemId;
                metadata.GroupId2 = heightmapId;
            }
        }

        /// <summary>
        /// Returns the channel metadata entry for bounds.StartC, or null once the image is
        /// collected. When StartB is above 0, the channel list comes from the metadata node opened
        /// for that B index alone; otherwise it comes from the document's top-level image
        /// information.
        /// </summary>
        private DimensionChannelMetadata TryGetChannelMetadata(SubsetBounds bounds)
        {
            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image != null)
            {
                DimensionChannelMetadataCollection channel;

                if (bounds.StartB > 0)
                {
                    var subset = new SubsetBounds { StartB = bounds.StartB };
                    var node = image.Metadata.MetadataNodes.Open(subset);
                    channel = node.Information.Image.Dimensions.Channels;
                }
                else
                {
                    channel = image.Metadata.Information.Image.Dimensions.Channels;
                }

                // The collection is grown to fit the index: with Count 2 and StartC 3, SetSize(4)
                // runs and channel[3] is returned.
                int index = bounds.StartC;
                if (index >= channel.Count)
                {
                    channel.SetSize(index + 1);
                }

                return channel[index];
            }

            return null;
        }
    }

    /// <summary>
    /// Wrapper over one data item's metadata, built by TopographyAccessor.Resynchronize; its
    /// collections are filled once in the constructor, so it reflects later tree changes only after
    /// a new resync.
    /// </summary>
    public class TopographyDataItem
    {
        private readonly TopographyTextureCollection textures = new TopographyTextureCollection();

        private readonly TopographyHeightMapCollection heightMaps = new TopographyHeightMapCollection();

        private readonly WeakReference imageReference;

        private readonly TopographyDataItemMetadata metadata;

        /// <summary>
        /// Both collections end up with at least one entry; when the item has none, placeholders
        /// with fresh metadata stand in, and they are not added to the item's metadata lists.
        /// </summary>
        internal TopographyDataItem(WeakReference imageReference, TopographyDataItemMetadata metadata)
        {
            this.imageReference = imageReference;
            this.metadata = metadata;

            foreach (var t in metadata.Textures)
            {
                this.Textures.Add(new TopographyTexture(imageReference, t));
            }

            foreach (var h in metadata.HeightMaps)
            {
                this.HeightMaps.Add(new TopographyHeightMap(imageReference, h));
            }

            if (this.textures.Count == 0)
            {
                this.textures.Add(new TopographyTexture(this.imageReference, new TopographyTextureMetadata()));
            }

            if (this.heightMaps.Count == 0)
            {
                this.heightMaps.Add(new TopographyHeightMap(this.imageReference, new TopographyHeightMapMetadata()));
            }
        }

        public TopographyDataItemMetadata Metadata
        {
            get { return this.metadata; }
        }

        public TopographyTextureCollection Textures
        {
            get { return this.textures; }
        }

        public TopographyHeightMapCollection HeightMaps
        {
            get { return this.heightMaps; }
        }
    }

    /// <summary>
    /// Wrapper list held by TopographyAccessor.Items.
    /// </summary>
    public class TopographyDataItemCollection : Collection<TopographyDataItem>
    {
        /// <summary>
        /// Returns the first item whose metadata Id equals id by string ==, or null when none does.
        /// </summary>
        public TopographyDataItem FindId(string id)
        {
            foreach (var item in this)
            {
                if (item.Metadata.Id == id)
                {
                    return item;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Wraps one heightmap's metadata together with the shared weak image reference.
    /// </summary>
    public class TopographyHeightMap
    {
        private readonly WeakReference imageReference;

        private readonly TopographyHeightMapMetadata metadata;

        internal TopographyHeightMap(WeakReference imageReference, TopographyHeightMapMetadata metadata)
        {
            this.imageReference = imageReference;
            this.metadata = metadata;
        }

        public TopographyHeightMapMetadata Metadata
        {
            get { return this.metadata; }
        }

        /// <summary>
        /// Returns null when the image has been collected; otherwise an accessor created from this
        /// heightmap's bounds.
        /// </summary>
        public ImageAccessor CreateImageAccessor()
        {
            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image != null)
            {
                return image.CreateAccessor(this.metadata.Bounds);
            }

            return null;
        }

        /// <summary>
        /// Maps a height value to a palette color through the display settings of the heightmap's
        /// channel. With no image, the value is cast to byte and returned as a gray entry: 100
        /// gives (100, 100, 100).
        /// </summary>
        public ImagePalette.PaletteEntry GetColorMapping(double value)
        {
            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image == null)
            {
                byte c = (byte)value;
                return new ImagePalette.PaletteEntry(c, c, c);
            }

            int channel = this.Metadata.Bounds.StartC;
            // Clamping keeps the lookup inside the display channel list: StartC 5 with 3 channels
            // uses channel 2, and with zero channels the result is -1, which takes the gray path
            // below.
            channel = Math.Min(image.Metadata.DisplaySetting.Channels.Count - 1, channel);
            if (channel < 0)
            {
                byte g = (byte)value;
                return new ImagePalette.PaletteEntry(g, g, g);
            }

            double normalizedValue = image.Metadata.DisplaySetting.Channels[channel].GetNormalizedMappedValue(value);
            // The normalized value is scaled to 0..255, clamped and truncated: 0.5 gives 127.5, so
            // index 127; -0.2 gives 0; 1.3 gives 255.
            int index = (int)Math.Max(0.0, Math.Min(255.0, normalizedValue * 255));

            ImagePalette.PaletteEntry entry = image.Metadata.DisplaySetting.Channels[channel].ActualPalette.Items[index];
            
            return entry;
        }
    }

    /// <summary>
    /// Heightmap list held by each TopographyDataItem; FindId matches on Id the same way as the
    /// item collection.
    /// </summary>
    public class TopographyHeightMapCollection : Collection<TopographyHeightMap>
    {
        public TopographyHeightMap FindId(string id)
        {
            foreach (var item in this)
            {
                if (item.Metadata.Id == id)
                {
                    return item;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Same weak-reference wrapper as TopographyHeightMap, for a texture, without color mapping.
    /// </summary>
    public class TopographyTexture
    {
        private readonly WeakReference imageReference;

        private readonly TopographyTextureMetadata metadata;

        internal TopographyTexture(WeakReference imageReference, TopographyTextureMetadata metadata)
        {
            this.imageReference = imageReference;
            this.metadata = metadata;
        }

        public TopographyTextureMetadata Metadata
        {
            get { return this.metadata; }
        }

        /// <summary>
        /// Returns null once the image is collected; otherwise an accessor created from the
        /// texture's bounds.
        /// </summary>
        public ImageAccessor CreateImageAccessor()
        {
            ImageDocument image = this.imageReference.Target as ImageDocument;
            if (image != null)
            {
                return image.CreateAccessor(this.metadata.Bounds);
            }

            return null;
        }
    }

    /// <summary>
    /// Texture list held by each TopographyDataItem; FindId returns the first texture whose Id
    /// equals id, or null.
    /// </summary>
    public class TopographyTextureCollection : Collection<TopographyTexture>
    {
        public TopographyTexture FindId(string id)
        {
            foreach (var item in this)
            {
                if (item.Metadata.Id == id)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
