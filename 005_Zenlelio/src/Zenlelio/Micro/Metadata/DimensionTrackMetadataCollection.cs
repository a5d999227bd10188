namespace Zenlelio.Micro.Metadata
{
using System.Collections.ObjectModel;
using Zenlelio.Micro.Utilities;

/// <summary>
/// Class describing a collection of dimension tracks.
/// </summary>
public class DimensionTrackMetadataCollection : Collection<DimensionTrackMetadata>, IXPersistable
{
   /// <summary>
   /// Holds elements other than "Track" so that they survive a load and save.
   /// </summary>
   private IXStorage storage = new XStorage("tmp");

   public IXStorage Storage
   {
      get { return this.storage; }
      set { this.storage = value; }
   }

   /// <summary>
   /// Opens a track with the given id. Creates a new track if no track with the given id exists.
   /// </summary>
   /// <param name="id">The id to find.</param>
   /// <returns>The existing or newly added <see cref="DimensionTrackMetadata"/> instance.</returns>
   public DimensionTrackMetadata Open(string id)
   {
      foreach (var track in this)
      {
         if (track.Id == id)
         {
            return track;
         }
      }

      var dim = new DimensionTrackMetadata();
      dim.Id = id;
      this.Add(dim);
      return dim;
   }

   /// <summary>
   /// Finds the track with the given id.
   /// </summary>
   /// <param name="id">The id.</param>
   /// <returns>The found <see cref="DimensionTrackMetadata"/> instance, or <c>null</c> if not found.</returns>
   public DimensionTrackMetadata Find(string id)
   {
      foreach (var track in this)
      {
         if (track.Id == id)
         {
            return track;
         }
      }

      return null;
   }

   /// <summary>
   /// Clones the dimension tracks.
   /// </summary>
   public DimensionTrackMetadataCollection Clone()
   {
      var clone = new DimensionTrackMetadataCollection();
      clone.Storage.MergeAddXmlContent(this.Storage);
      foreach (var track in this)
      {
         clone.Add(track.Clone());
      }

      return clone;
   }

   #region IXPersistable

   /// <summary>
   /// Loads data from the specified XML storage instance.
   /// </summary>
   /// <param name="st">the storage instance</param>
   public void LoadFromXml(IXStorage st)
   {
      this.Clear();
      this.Storage.RemoveNodes();
      // Non-track elements are stored first, then tracks are read, so the order of unknown
      // elements is kept apart from the tracks.
      foreach (IXStorage childSt in st.GetElements())
      {
         if (childSt.Name != "Track")
         {
            this.Storage.SetElement(childSt);
         }
      }

      foreach (IXStorage childSt in st.GetElements("Track"))
      {
         var attributes = new DimensionTrackMetadata();
         attributes.LoadFromXml(childSt);
         this.Add(attributes);
      }
   }

   /// <summary>
   /// Stores data into the specified XML storage instance.
   /// </summary>
   /// <param name="st">the storage instance</param>
   public void SaveToXml(IXStorage st)
   {
      // Saved non-track elements are written back first, then one "Track" element per track.
      st.RemoveNodes();
      foreach (IXStorage storage in this.Storage.GetElements())
      {
         st.SetElement(storage);
      }

      foreach (DimensionTrackMetadata metadata in this)
      {
         st.SaveAddElementData("Track", metadata);
      }
   }
   #endregion

   public void RenameChannelReferenceInTracks(string oldId, string newId)
   {
      foreach (DimensionTrackMetadata trackMetadata in this)
      {
         if (trackMetadata.HasChannelRefs && trackMetadata.ChannelRefs.Contains(oldId))
         {
            // Replaces the first match at the same position, so the order of channel refs stays
            // the same.
            int index = trackMetadata.ChannelRefs.IndexOf(oldId);
            trackMetadata.ChannelRefs.Remove(oldId);
            trackMetadata.ChannelRefs.Insert(index, newId);
         }
      }
   }

   public DimensionTrackMetadata FindTrackByChannelReference(string channelReferenceId)
   {
      foreach (DimensionTrackMetadata trackMetadata in this)
      {
         if (trackMetadata.HasChannelRefs && trackMetadata.ChannelRefs.Contains(channelReferenceId))
         {
            return trackMetadata;
         }
      }

      return null;
   }
}
}
