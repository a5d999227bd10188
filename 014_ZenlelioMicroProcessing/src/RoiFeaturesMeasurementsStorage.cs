/*
 * Places a RoiFeaturesMeasurements collection in an image document as a named custom storage item
 * and passes load and save straight through to it. The collection is created on first use, so
 * loading into a new storage always has a target. RemoveInvalidMeasurements drops entries before
 * saving, and it must be called before SaveToXml for those regions to be left out of the output.
 */
namespace Zenlelio.Micro.Processing {
   using System;
   using System.Collections.Generic;
   using CyriTix;
   using System.Diagnostics.CodeAnalysis;

   /// <summary>
   /// A custom storage for features metadata to be persisted inside an image document.
   /// </summary>
   public class RoiFeaturesMeasurementsStorage : CustomStorageItem, IXPersistable {
      /// <summary>
      /// This stays null until the property getter first creates it.
      /// </summary>
      private RoiFeaturesMeasurements roiFeaturesMeasurements;


      /// <summary>Initializes a new instance of the RoiFeaturesMeasurementsStorage class.</summary>
      public RoiFeaturesMeasurementsStorage()
         : base("RoiFeaturesMeasurementsStorage") {
      }

      /// <summary>
      /// Initializes a new instance of the RoiFeaturesMeasurementsStorage class.
      /// </summary>
      /// <param name="name">The name of the custom storage.</param>
      public RoiFeaturesMeasurementsStorage(string name)
         : base(name) {
      }

      /// <summary>Gets a lookup of Roi keys to their know features metadata.</summary>
      public RoiFeaturesMeasurements RoiFeaturesMeasurements {
         get {
            if (roiFeaturesMeasurements == null) {
               roiFeaturesMeasurements = new RoiFeaturesMeasurements();
            }

            return roiFeaturesMeasurements;
         }
      }

      #region IXPersistable Members

      /// <summary> Performs initializations of this object from XML.</summary>
      /// <param name="st">The streaming-object storage.</param>
      public void LoadFromXml(IXStorage st) {
         this.RoiFeaturesMeasurements.LoadFromXml(st);
      }

      /// <summary>Performs saving this object to XML.</summary>
      /// <param name="st">The streaming-object storage.</param>
      public void SaveToXml(IXStorage st) {
         this.RoiFeaturesMeasurements.SaveToXml(st);
      }

      #endregion

      /// <summary>
      /// Removes the measurements associated with the ROIs which are present in the specified
      /// unique Names.
      /// </summary>
      /// <param name="invalidRoisUniqueNames">
      /// The ROIs unique names for which the associating metadata has to be removed.
      /// </param>
      public void RemoveInvalidMeasurements(IList<string> invalidRoisUniqueNames)
      {
         // A null list removes nothing, and an empty list removes nothing through the loops.
         if (invalidRoisUniqueNames == null)
         {
            return;
         }
         // While removing the metadata, record the removed entries also.
         List<string> removedKeys = new List<string>();
         // Keys are collected first and removed in a second pass, because removing from a
         // Dictionary while enumerating its Keys throws InvalidOperationException.
         foreach (string key in this.RoiFeaturesMeasurements.Keys)
         {
            // Example: with keys A, B and C and invalid names {B, X}, only B is removed, and X is
            // ignored because it has no entry.
            if (invalidRoisUniqueNames.Contains(key))
            {
               removedKeys.Add(key);
            }
         }

         foreach (string removedKey in removedKeys)
         {
            // Only the measurement entry is removed. The display name stays in RoiDisplayNames,
            // but SaveToXml walks only measurement keys, so it is not written.
            this.RoiFeaturesMeasurements.Remove(removedKey);
         }

      }

   }
}
