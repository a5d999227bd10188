/*
 * Keeps one FeatureMeasurements per region key, with a second lookup from the same key to a
 * display name. Each entry is written as its own "RoiFeaturesMeasurements" child element. That
 * element carries the key and display name as attributes, and FeatureMeasurements writes its own
 * content inside it. Loading reads those elements back into this dictionary, reusing any entry
 * already present under the same key.
 */
namespace Zenlelio.Micro.Processing {
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using CyriTix;

   /// <summary>Represents a dictionary of FeatureMeasurements objects.</summary>
   /// <example>
   ///   <code lang="C#">
   ///   // Reconstruct feature measurements lookup
   ///   RoiFeaturesMeasurements.LoadFromXml(
   ///     measureNode.FirstElementXml(RoiFeatureMeasurementsXmlTag));
   ///   </code>
   /// </example>
   public class RoiFeaturesMeasurements : Dictionary<String, FeatureMeasurements>, IXPersistable {
      /// <summary>Stores mappings between Roi's unique names and display names.</summary>
      private Dictionary<String, String> roiDisplayNames;

      /// <summary>Initializes a new instance of the RoiFeaturesMeasurements class.</summary>
      public RoiFeaturesMeasurements() { }

      /// <summary>Gets a lookup of Roi keys to their know display names.</summary>
      public Dictionary<String, String> RoiDisplayNames {
         // The lookup is created on first access, so callers and the save loop never receive null.
         get {
            if (roiDisplayNames == null) {
               roiDisplayNames = new Dictionary<String, String>();
            }

            return roiDisplayNames;
         }
      }

      /// <summary>
      /// Adds an item to the Dictionary with the specified key and display name.
      /// </summary>
      /// <param name="key">The key of the element to add.</param>
      /// <param name="displayName">The Display Name of the element to add.</param>
      /// <param name="featureMeasurements">The FeatureMeasurements of the element to add.</param>
      public void Add(String key, String displayName, FeatureMeasurements featureMeasurements) {
         // The assert runs only in debug builds; in release a null key makes the dictionary
         // indexers below throw ArgumentNullException.
         Debug.Assert(key != null, "Invalid instrument system name.");
         // Indexer assignment rather than Add, so adding an existing key overwrites both its
         // display name and its measurements instead of throwing.
         this.RoiDisplayNames[key] = displayName;
         this[key] = featureMeasurements;
      }

      #region IXPersistable Members

      /// <summary>Performs initializations of this object from XML.</summary>
      /// <param name="st">The streaming-object storage.</param>
      public void LoadFromXml(IXStorage st) {
         IXStorage[] elements = st.GetElements("RoiFeaturesMeasurements");

         if (elements != null) {
            foreach (IXStorage elt in elements) {
               // The null default means an element without a RoiKey attribute is skipped, as is
               // one with an empty key.
               string roiKey = elt.GetAttributeValue("RoiKey", null);

               if (!string.IsNullOrEmpty(roiKey)) {
                  // A missing display name is stored as an empty string, never as null.
                  string roiDisplayName = elt.GetAttributeValue("RoiDisplayName", string.Empty);

                  RoiDisplayNames[roiKey] = roiDisplayName;

                  // An existing entry is kept and loaded into rather than replaced.
                  if (!this.ContainsKey(roiKey)) {
                     this[roiKey] = new FeatureMeasurements();
                  }

                  this[roiKey].LoadFromXml(elt);
               }
            }
         }
      }

      /// <summary>Performs saving this object to XML.</summary>
      /// <param name="st">The streaming-object storage.</param>
      public void SaveToXml(IXStorage st) {
         // Keys that have no display name get no RoiDisplayName attribute, and they load back with
         // an empty name.
         foreach (String key in this.Keys) {
            IXStorage cst = st.AddElement("RoiFeaturesMeasurements");
            cst.SetAttributeValue("RoiKey", key);

            if ((RoiDisplayNames != null) && RoiDisplayNames.ContainsKey(key)) {
               cst.SetAttributeValue("RoiDisplayName", RoiDisplayNames[key]);
            }

            this[key].SaveToXml(cst);
         }
      }

      #endregion
   }
}
