namespace Zenlelio.Micro.Metadata
{
using System;
using System.Collections.ObjectModel;
using CyriTix;
using Zenlelio.Micro.Utilities;

/// <summary>
/// Class describing a collection of dimension channels.
/// </summary>
public class DimensionChannelMetadataCollection : Collection<DimensionChannelMetadata>, IXPersistable
{
   #region Public method

   /// <summary>
   /// Opens a channel with the given id. Creates a new channel if no channel with the given id exists.
   /// </summary>
   /// <param name="id">The id to find.</param>
   /// <returns>The existing or newly added <see cref="DimensionChannelMetadata"/> instance.</returns>
   public DimensionChannelMetadata Open(string id)
   {
      foreach (var channel in this)
      {
         // Ids are compared with ordinal string equality, so the first match wins if ids repeat.
         if (channel.Id == id)
         {
            return channel;
         }
      }

      var dim = new DimensionChannelMetadata();
      dim.Id = id;
      this.Add(dim);
      return dim;
   }

   /// <summary>
   /// Finds the channel with the given id.
   /// </summary>
   /// <param name="id">The id.</param>
   /// <returns>The found <see cref="DimensionChannelMetadata"/> instance, or <c>null</c> if not found.</returns>
   public DimensionChannelMetadata Find(string id)
   {
      foreach (DimensionChannelMetadata dim in this)
      {
         if (dim.Id == id)
         {
            return dim;
         }
      }

      return null;
   }

   public DimensionChannelMetadata OpenAndInitialize(string id, int componentBitCount, PixelType pixelType)
   {
      DimensionChannelMetadata dimensionChannel = this.Open(id);
      dimensionChannel.ComponentBitCount = componentBitCount;
      dimensionChannel.PixelType = pixelType;
      return dimensionChannel;
   }

   /// <summary>
   /// Synchronizes this dimension metadata to the subset bounds.
   /// </summary>
   /// <param name="imageContainer">An <see cref="IImageContainer"/>.</param>
   /// <param name="bounds">The <see cref="SubsetBounds"/>.</param>
   public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
   {
      if (bounds == null)
      {
         bounds = imageContainer.Bounds;
      }

      // Without a valid C range only the bit count and pixel type are filled in; the number of
      // channels is not changed.
      if (bounds.ValidC)
      {
         for (int c = 0; c < bounds.SizeC; c++)
         {
            if (c >= this.Count)
            {
               this.Add(new DimensionChannelMetadata());
            }

            // Channels without an id get one from their index, so each channel serializes with an
            // id.
            if (string.IsNullOrEmpty(this[c].Id))
            {
               this[c].AssignIdForIndex(c);
            }
         }

         // Removes from the end, so channels beyond SizeC are dropped and the first SizeC keep
         // their order.
         for (int c = this.Count - 1; c >= bounds.SizeC; c--)
         {
            this.RemoveAt(c);
         }
      }

      for (int c = 0; c < this.Count; c++)
      {
         var dim = this[c];
         var info = imageContainer.Metadata.Information;

         // A zero bit count means not set and is filled from the image information; channels with
         // their own value keep it.
         if (dim.ComponentBitCount == 0)
         {
            dim.ComponentBitCount = info.Image.ComponentBitCount;
            dim.PixelType = info.Image.PixelType;
         }
      }
   }

   /// <summary>
   /// Sets the size of this collection.
   /// </summary>
   /// <param name="size">A new collection size.</param>
   public void SetSize(int size)
   {
      for (int i = this.Count; i < size; i++)
      {
         var channel = new DimensionChannelMetadata();
         // Give a default id, and not empty to prevent 
         // serialization to xml issues
         channel.AssignIdForIndex(i);
         this.Add(channel);
      }

      for (int i = this.Count - 1; i >= size; i--)
      {
         this.RemoveAt(i);
      }
   }

   /// <summary>
   /// Sets a <see cref="DimensionChannelMetadata"/> object at the specified index.
   /// </summary>
   /// <param name="index">The index, starting by 0, ending with collection size - 1.</param>
   /// <param name="dimensionChannel">The dimension channel to add.</param>
   /// <remarks>
   /// If the index exceeds the size of the collection it is enlarged.
   /// </remarks>
   public void SetAt(int index, DimensionChannelMetadata dimensionChannel)
   {
      if (index >= this.Count)
      {
         // Pads the collection up to index, then appends, so the new channel lands exactly at
         // index; setting index 5 on 2 channels adds 3 default ones first.
         this.SetSize(index);
         this.Add(dimensionChannel);
      }
      else
      {
         this[index] = dimensionChannel;
      }
   }
   #endregion Public method

   /// <summary>
   /// Clones this collection.
   /// </summary>
   /// <returns>Cloned dimension channels.</returns>
   public DimensionChannelMetadataCollection Clone()
   {
      DimensionChannelMetadataCollection cloneCollection = new DimensionChannelMetadataCollection();
      foreach (DimensionChannelMetadata metadata in this)
      {
         cloneCollection.Add(metadata.Clone());
      }

      return cloneCollection;
   }

   #region IXPersistable

   /// <summary>
   /// Loads from XML.
   /// </summary>
   /// <param name="st">The XML storage object.</param>
   public void LoadFromXml(IXStorage st)
   {
      // Loading replaces the whole collection; only "Channel" elements are read.
      this.Clear();
      foreach (IXStorage childSt in st.GetElements("Channel"))
      {
         DimensionChannelMetadata dimensionChannel = new DimensionChannelMetadata();
         dimensionChannel.LoadFromXml(childSt);
         this.Add(dimensionChannel);
      }
   }

   /// <summary>
   /// Saves to XML.
   /// </summary>
   /// <param name="st">The XML storage object.</param>
   public void SaveToXml(IXStorage st)
   {
      // Clears old child nodes so channels removed since the last save do not remain.
      st.RemoveNodes();
      foreach (var dimensionChannel in this)
      {
         st.SaveAddElementData("Channel", dimensionChannel);
      }
   }
   #endregion
}
}
