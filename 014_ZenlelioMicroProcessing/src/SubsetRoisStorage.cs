/*
 * Keeps a collection of image metadata nodes whose graphic layers hold region elements, and stores
 * it in the image document as an attachment named after this storage. InitializeFrom finds that
 * attachment and parses its XML text into a new node collection. PrepareSave replaces any existing
 * attachment with a freshly serialized one, or deletes it when there are no nodes. Every
 * serialization path first removes graphic elements whose UniqueName is listed in InvalidRois, so
 * InvalidRois must be set before saving. That removal changes the in-memory layers, not just the
 * written output.
 */
namespace Zenlelio.Micro.Processing {
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.IO;
   using System.Linq;
   using Zenlelio.Micro.Document;
   using CyriTix;
   using Zenlelio.Micro.Interfaces;
   using Zenlelio.Micro.Metadata;
   using Zenlelio.Micro.Graphics;
   using System.Diagnostics.CodeAnalysis;
   /// <summary>
   /// A custom storage for features metadata to be persisted inside an image document.
   /// </summary>
   public class SubsetRoisStorage : CustomStorageItem, IPrepareSave, IXPersistable {
      /// <summary>
      /// This stays null until the getter creates it or an attachment is parsed.
      /// </summary>
      private ImageMetadataNodeCollection imageMetadataNodes;

      /// <summary>Initializes a new instance of the SubsetRoisStorage class.</summary>
      public SubsetRoisStorage()
         : base("SubsetRoisStorage") {
      }

      /// <summary>
      /// Initializes a new instance of the SubsetRoisStorage class.
      /// </summary>
      /// <param name="name">The name of the custom storage.</param>
      public SubsetRoisStorage(string name)
         : base(name) {
      }

     /// <summary>
      /// Gets or sets the ROIs lookup for measurements keyed by their unique names.
      /// This lookup may also contain invalid ROIs names which need to be persisted as an 'other' custom
      /// storage item inside the IMD file.
      /// </summary>
      public ImageMetadataNodeCollection ImageMetadataNodes {
         get {
            if (imageMetadataNodes == null) {
               imageMetadataNodes = new ImageMetadataNodeCollection();
            }
            return imageMetadataNodes;
         }

         set {
            // The assert runs only in debug builds; a null stored in release is replaced by an
            // empty collection on the next get.
            Debug.Assert(value != null, "The ImageMetadataNodes can not be null");
            imageMetadataNodes = value;
         }
      }

      /// <summary>
      /// Gets or sets the unique names of features which are present as ROIs in the images,
      /// but does not have any associating features measurements.
      /// This list has to be set, to remove the corresponding features metadata from the
      /// ImageMetadataNodes collection, before persisting it into a document.
      /// </summary>
      public List<String> InvalidRois {
         // This is null by default; null or empty means no elements are removed.
         get;
         set;
      }

      /// <summary>Initializes streaming object from image document.</summary>
      /// <param name="imageDocument">Image Document to initialize from.</param>
      public void InitializeFrom(ImageDocument imageDocument) {
         // If the document has no attachment with this name, or the attachment holds no text, the
         // current nodes stay unchanged.
         GetXmlFormatAttachment(imageDocument);
      }

      #region IPrepareSave Members

      /// <summary>Adds this storage to the attachments of the document before saving.</summary>
      /// <param name="document">The document to be saved.</param>
      public void PrepareSave(DocumentBase document) {
         // The as cast turns a document that is not an ImageDocument into null, and then nothing
         // is attached.
         AddToAttachments(document as ImageDocument);
      }

      #endregion

      #region IXPersistable Members

      /// <summary> Performs initializations of this object from XML.</summary>
      /// <param name="st">The streaming-object storage.</param>
      public void LoadFromXml(IXStorage st) {
         // This reads from the given storage directly, while InitializeFrom goes through the
         // document attachment.
         this.ImageMetadataNodes.LoadFromXml(st);
      }

      /// <summary>Performs saving this object to XML.</summary>
      /// <param name="st">The streaming-object storage.</param>
      public void SaveToXml(IXStorage st) {
         // Invalid elements are removed from the live layers before writing, so they are gone from
         // this object afterwards too.
         RemoveInvalidRois();
         this.ImageMetadataNodes.SaveToXml(st);
      }

      #endregion



      /// <summary>
      /// Adds the binary data.
      /// </summary>
      /// <param name="imageDocument">The image document.</param>
      private void AddToAttachments(ImageDocument imageDocument) {
         AddXmlFormatAttachment(imageDocument);
      }

      /// <summary>
      /// Adds the Xml format attachment.
      /// </summary>
      /// <param name="imageDocument">The image document.</param>
      private void AddXmlFormatAttachment(ImageDocument imageDocument) {
         if (imageDocument == null) {
            return;
         }

         try {
            // Lookup and replacement both use this.Name, so each storage name maps to at most one
            // attachment.
            BinaryData presentBinaryData = imageDocument.Attachments.Find(this.Name);
            if (presentBinaryData != null) {
               // The old attachment is removed before a new one is added, so repeated saves do not
               // pile up copies.
               imageDocument.Attachments.Remove(presentBinaryData);

               presentBinaryData.SafeDispose();
            }

            // With no nodes the old attachment is deleted and nothing replaces it.
            if (ImageMetadataNodes.Count != 0) {
               presentBinaryData = new BinaryData();
               // Each save gets a new Guid.
               presentBinaryData.Guid = Guid.NewGuid();
               XStorage storage = new XStorage(Name);
               RemoveInvalidRois();
               ImageMetadataNodes.SaveToXml(storage);

               presentBinaryData.Name = Name;
               // GetMetadataNodes reads this text back with GetString and XStorage.Parse.
               presentBinaryData.SetData(storage.ToString());

               imageDocument.Attachments.Add(presentBinaryData);
            }
         }
         catch (Exception exception) {
            // Failures reach the caller, and by then the old attachment may already have been
            // removed from the document.
            throw exception;
         }
      }

      /// <summary>
      /// Gets the Xml format attachment if any from the image document.
      /// </summary>
      /// <param name="imageDocument">The image document.</param>
      private void GetXmlFormatAttachment(ImageDocument imageDocument) {
         if (imageDocument == null) {
            return;
         }

         BinaryData binaryData = imageDocument.Attachments.Find(this.Name);
         GetMetadataNodes(binaryData);
      }

      /// <summary>
      /// Gets the metadata nodes.
      /// </summary>
      /// <param name="binaryData">The binary data.</param>
      private void GetMetadataNodes(BinaryData binaryData) {
         if (binaryData == null) {
            return;
         }

         try {
            string dataString = binaryData.GetString();
            if (!string.IsNullOrEmpty(dataString)) {
               // If parsing throws, the field is not yet replaced, so the previous nodes survive.
               IXStorage resultStorage = XStorage.Parse(dataString);

               // A new collection replaces the old one rather than merging into it.
               imageMetadataNodes = new ImageMetadataNodeCollection();
               imageMetadataNodes.LoadFromXml(resultStorage);
            }
         }
         catch (Exception exception) {
            throw exception;
         }
      }

      private void RemoveInvalidRois()
      {
         if (InvalidRois == null || InvalidRois.Count < 1)
         {
            return;
         }

         foreach (ImageMetadataNode node in ImageMetadataNodes)
         {
            // Nodes without layers hold no graphic elements to remove.
            if (!node.HasLayers)
            {
               continue;
            }

            foreach (GraphicLayer layer in node.Layers)
            {
               // Elements are copied to an array so removal happens on the live collection while
               // the loop walks the snapshot.
               GraphicElement[] allElements = new GraphicElement[layer.Elements.Count];
               layer.Elements.CopyTo(allElements, 0);

               foreach (GraphicElement graphicElement in allElements)
               {
                  // List<string>.Contains compares names with case-sensitive equality and scans
                  // the whole list for each element.
                  if (InvalidRois.Contains(graphicElement.UniqueName))
                  {
                     layer.Elements.Remove(graphicElement);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Saves the storage into a file with the storage name as the file name.
      /// </summary>
      /// <param name="fileName">The file name or the file path.</param>
      private void SaveAsBinaryData(string fileName) {
         // With no nodes, the method returns before any file is created.
         if (ImageMetadataNodes.Count == 0) {
            return;
         }

         // FileMode.Create truncates an existing file of that name.
         using (FileStream attachmentsFile = new FileStream(
            fileName, FileMode.Create, FileAccess.Write)) {
            BinaryData binaryData = new BinaryData();
            XStorage storage = new XStorage(Name);
            RemoveInvalidRois();
            ImageMetadataNodes.SaveToXml(storage);

            binaryData.Name = Name;
            binaryData.SetData(storage.ToString());

            // Unlike the attachment path, this BinaryData gets no Guid before it is written.
            binaryData.WriteToStream(attachmentsFile);
         }
      }
   }
}
