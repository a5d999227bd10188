using Zenlelio.Micro;

namespace CyriTix
{
using System;
using CyriTix.Codecs;

/// <summary>
/// Class describing the image data saving options.
/// </summary>
public class ImageSavingOptions : IXPersistable
{
   /// <summary>
   /// Initializes an instance of the <see cref="ImageSavingOptions"/> class.
   /// </summary>
   public ImageSavingOptions()
   {
      // ReportProgress is the only option that starts as true; every other flag starts false and
      // Quality starts at 100.
      ReportProgress = true;
   }

   /// <summary>
   /// Gets or sets a value indicating whether the annotations should be burned into the image data.
   /// </summary>
   /// <value>
   /// The flag is <c>True</c> if the annotations should be burned into the image data;
   /// otherwise the flag is <c>False</c>. Default value is <c>False</c>.
   /// </value>
   public bool BurnInAnnotations
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets a value indicating whether the display mappings should be applied.
   /// </summary>
   public bool ApplyDisplayMappings
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets a value indicating whether the data should be converted to 8-bit.
   /// </summary>
   public bool ConvertTo8Bit
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets a value indicating whether the resulting new file name should be taken into account for subsequent save.
   /// </summary>
   public bool RememberFileName
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets the compression mode.
   /// </summary>
   public SaveCompressionMode CompressionMode
   {
      get;
      set;
   }

   /// <summary>
   /// The setter does not clamp, so values outside 0..100 are stored and saved as given.
   /// </summary>
   private int quality = 100;
   /// <summary>
   /// Gets or sets the compression quality value in the range from 0..100.
   /// </summary>
   public int Quality
   {
      get
      {
         return quality;
      }

      set
      {
         quality = value;
      }
   }

   /// <summary>
   /// Gets or sets a value indicating whether the the save process shall replace missing image data with data from the original source document.
   /// </summary>
   /// <remarks>
   /// During the save to ACV3 old revisions are processed and rewritten to the new revision.
   /// If this property is <c>true</c> then the missing old source and attachments are extracted
   /// and inserted into the freshly written new document version.
   /// </remarks>
   public bool TrySaveInplace
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets a value indicating whether only the meta data is written to the target document.
   /// </summary>
   /// <remarks>
   /// If <c>true</c> that only meta data is written to the target document.
   /// This options only takes effect if the target document is identical to the source document.
   /// This pre-condition is checked during save.
   /// </remarks>
   public bool UpdateMetadataOnly
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets the file extension to be used for saving to the file.
   /// </summary>
   public string FileExtension { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether XML metadata is added to image document.
   /// </summary>
   /// <value>
   ///   <c>true</c> if XML metadata is added; otherwise, <c>false</c>.
   /// </value>
   public bool AddXmlMetadata
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets the image codec to be used for saving the file.
   /// </summary>
   public ImageCodec Codec
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets a value indicating whether only new subblcoks, which didn't exist in the source file, are appended.
   /// </summary>
   public bool AppendNewSubBlocksOnly
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets the compression method. Values valid for individual codecs.
   /// </summary>
   public string CompressionMethod
   {
      get;
      set;
   }

   /// <summary>
   /// Gets or sets a value indicating whether a progress record is reported.
   /// </summary>
   public bool ReportProgress
   {
      get;
      set;
   }

   /// <summary>
   /// Loads this object from XML.
   /// </summary>
   /// <param name="st">The XML storage object.</param>
   public void LoadFromXml(IXStorage st)
   {
      // A missing or unknown CompressionMode string leaves the current mode unchanged instead of
      // failing; case is ignored.
      string compressionModeString = st.GetElementValue("CompressionMode", string.Empty);
      SaveCompressionMode parsedCompressionMode;
      if (Enum.TryParse<SaveCompressionMode>(compressionModeString, true, out parsedCompressionMode))
      {
         this.CompressionMode = parsedCompressionMode;
      }

      // Each read passes the current value as the default, so elements missing from the XML keep
      // what the object already held.
      this.Quality = st.GetElementValue("Quality", this.Quality);
      this.ApplyDisplayMappings = st.GetElementValue("ApplyDisplayMappings", this.ApplyDisplayMappings);
      this.BurnInAnnotations = st.GetElementValue("BurnInAnnotations", this.BurnInAnnotations);
      this.CompressionMethod = st.GetElementValue("CompressionMethod", this.CompressionMethod);
      this.ConvertTo8Bit = st.GetElementValue("ConvertTo8Bit", this.ConvertTo8Bit);
   }

   /// <summary>
   /// Saves this object to XML.
   /// </summary>
   /// <param name="st">The XML storage object.</param>
   public void SaveToXml(IXStorage st)
   {
      // Only these six options are written, and they match the six read by LoadFromXml; the codec,
      // extension and flags such as TrySaveInplace are not stored.
      st.SetElementValue("CompressionMode", this.CompressionMode.ToString());
      st.SetElementValue("Quality", this.Quality);
      st.SetElementValue("ApplyDisplayMappings", this.ApplyDisplayMappings);
      st.SetElementValue("BurnInAnnotations", this.BurnInAnnotations);
      st.SetElementValue("CompressionMethod", this.CompressionMethod);
      st.SetElementValue("ConvertTo8Bit", this.ConvertTo8Bit);
   }
}
}
