using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace CyriTix.Codecs
{
  class StandardFileReader
  {
    /// <summary>
    /// Returns the AV4 metadata path for a base file, or null when the base file or the metadata
    /// file is missing. With a "&lt;base&gt;_Files" folder the file is "_meta.xml" inside it;
    /// otherwise it sits beside the base file, e.g. "scan.tif" gives "scan.tif_Files\_meta.xml" or
    /// "scan.tif_meta.xml". The extension stays in the name.
    /// </summary>
    public static string GetMetadataFileName(string baseFileName)
    {
      if (!File.Exists(baseFileName))
      { return null; }

      string fileName;

      if (Directory.Exists(baseFileName + "_Files"))
      {
        fileName = Path.Combine(baseFileName + "_Files", "_meta.xml");
      }
      else
      {
        fileName = baseFileName + "_meta.xml";
      }

      if (!File.Exists(fileName))
      { return null; }

      return fileName;
    }

    /// <summary>
    /// Lists files in "&lt;base&gt;_Files" whose names begin, case-insensitively, with the base
    /// name minus its extension plus "_". For "Scan.tif" the prefix is "scan_", so "Scan_t2c1.tif"
    /// matches. Returns an empty list when the folder is missing. The base file itself is not
    /// added, and extensions are not checked here.
    /// </summary>
    public static List<FileInfo> GetSatelliteFileInfos(string baseFileName)
    {
      // determine all associated files
      List<FileInfo> files = new List<FileInfo>();

      FileInfo baseFileInfo = new FileInfo(baseFileName);

      string subblockPath = baseFileName + "_Files";

      if (Directory.Exists(subblockPath))
      {
        string[] satelliteFiles = Directory.GetFiles(subblockPath);

        string extension = baseFileInfo.Extension;
        // The trailing underscore keeps "scan" from matching a sibling such as "scanner.tif".
        string baseFileNameNoExtension =
          baseFileInfo.Name.Substring(0, baseFileInfo.Name.Length - extension.Length).ToLower() + "_";

        foreach (string file in satelliteFiles)
        {
          FileInfo fileInfo = new FileInfo(file);

          string lowerCaseName = fileInfo.Name.ToLower();
          if (lowerCaseName.StartsWith(baseFileNameNoExtension))
          {
            files.Add(fileInfo);
          }
        }
      }

      return files;
    }

    /// <summary>
    /// Fills imageDocument from baseFileName and its companion files, one subblock per frame, each
    /// bound to codec with a "path|frame" string. Order matters: root scaling must be set before
    /// subblock bounds are computed, since stage positions are converted with
    /// imageDocument.Metadata.Scaling. The thumbnail, raw tags and frame-0 fallback tags are taken
    /// only from the first file decoded. Exceptions from XML loading or decoding propagate to the
    /// caller.
    /// </summary>
    public void InitializeImageDocument(ImageCodec codec, string baseFileName, ImageDocument imageDocument)
    {
      // Timing starts here and is stopped at the end of the metadata block below.
      TimingSection ts = new TimingSection(this, 1, "InitializeImageDocument", "Imaging");

      FileInfo baseFileInfo = new FileInfo(baseFileName);

      // check for metadata, or zvi tags
      string metadataFileName = GetMetadataFileName(baseFileName);

      // determine all associated files
      List<FileInfo> files = GetSatelliteFileInfos(baseFileName);

      XmlDocument metadataDocument = null;
      // A found metadata file switches the frame loop to AV4 mode, where positions come from the
      // file-name suffix and per-dimension XML tags instead of SubsetBounds.Parse.
      bool isAV4 = false;
      ZviTagCollection tags = null;

      if (metadataFileName != null)
      {
        isAV4 = true;

        metadataDocument = OpenAV4MetadataFile(metadataFileName);

        if (metadataDocument != null)
        {
          // get root tags:
          XmlNode tagsNode = metadataDocument.SelectSingleNode("ROOT/Tags");
          XmlNode scalingNode = metadataDocument.SelectSingleNode("ROOT/Scaling");
          XmlNode layersNode = metadataDocument.SelectSingleNode("ROOT/Layers");

          tags = GetAvTags(tagsNode as XmlElement);
          TagsToMetadataConverter.SetImageMetadataFromZviTags(tags, imageDocument.Metadata);

          // Only X and Y scaling are read; a missing Scaling node keeps the document's existing
          // scaling.
          Zenlelio.Micro.Document.Scaling avsScaling = GetScalingFromAv4XmlFormat(scalingNode as XmlElement);
          if (avsScaling != null)
          {
            imageDocument.Metadata.Scaling = avsScaling;
          }

          // Layers arrive in the AV4 shape format and are converted into the document's own layer
          // model; a missing node or Count leaves Layers untouched.
          ZiplLayers avLayers = GetAV4Layers(layersNode as XmlElement);
          if (avLayers != null)
          {
            ZiplLayersToLayersConverter converter = new ZiplLayersToLayersConverter();
            converter.DoConvert(avLayers);
            imageDocument.Metadata.Layers = converter.Layers;
          }
        }
      }

      // if we have no files, it's simply the base tif
      if (files.Count == 0)
      {
        // Without satellites the base file alone is decoded; its name lacks the "<name>_" prefix,
        // so its dimension string stays "_single".
        files.Add(new FileInfo(baseFileName));
      }

      // Only files with the base file's extension, compared in lower case, are decoded; other
      // files in the folder are skipped.
      string baseFileExtension = baseFileInfo.Extension.ToLowerInvariant();
      string baseNamePathAndUnderscore;
      string baseNameAndUnderscoreWithoutExtension =
        baseFileInfo.Name.Substring(0, baseFileInfo.Name.Length - baseFileExtension.Length).ToLower() + "_";

      PixelType imageDocumentPixelType = PixelType.Gray8;
      // True only until the first decoded file finishes, so the thumbnail, raw codec tags and
      // frame-0 fallback tags all come from that one file.
      bool captureThumbnailAndMetadataTags = true;

      // Stays null when the first decoded file has no WIC metadata;
      // UpdateMetadataUsingRawCodecTags then does nothing.
      CustomAttributeElementCollection metadataTags = null;

      foreach (FileInfo currentFileInfo in files)
      {
        string dimensionString = "_single";

        string currentFileName = currentFileInfo.Name.ToLower();
        if (currentFileName.EndsWith(baseFileExtension))
        {
          if (currentFileName.StartsWith(baseNameAndUnderscoreWithoutExtension))
          {
            int indexStart = baseNameAndUnderscoreWithoutExtension.Length;
            string extension = currentFileInfo.Extension;
            int stringLength = currentFileName.Length - extension.Length - indexStart;
            // Takes the text between the prefix and the extension from the original-case name,
            // e.g. "Scan_t2c1.tif" gives "t2c1". Case matters later because only lowercase
            // dimension letters are recognised.
            dimensionString = currentFileInfo.Name.Substring(indexStart, stringLength);
          }
          using (FileStream fileStream = new FileStream(currentFileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
          {
            // Pixels are not read here: each subblock gets a "path|frame" string via SetDecoder,
            // and only frame format, size and metadata are used while the stream is open.
            BitmapDecoder decoder = BitmapDecoder.Create(fileStream, BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

            if (captureThumbnailAndMetadataTags)
            {
              BitmapSource thumbnail = decoder.Thumbnail;
              if (thumbnail != null)
              {
                // The thumbnail is copied into a frozen WriteableBitmap so the document's
                // thumbnail does not depend on the decoder or the stream closed at the end of this
                // block.
                WriteableBitmap thumbnailCopy = new WriteableBitmap(thumbnail);
                thumbnailCopy.Freeze();
                thumbnail = thumbnailCopy;
              }
              imageDocument.Thumbnail = thumbnail;
              metadataTags = GetRawCodecTags(decoder);
            }

            // determine region and/or from folder names (ZIS or AVS3 support)
            baseNamePathAndUnderscore = null;
            // Per-file state: T steps restart at 0 and crc32s is fresh for each file.
            int frameCount = decoder.Frames.Count;
            List<int> crc32s = new List<int>();
            int indexTStep = 0;
            // The pixel type of frame 0 is applied to every frame of this file; after the loop the
            // last file's value is what the document metadata receives.
            imageDocumentPixelType = PixelHelper.GetPixelTypeFromPixelFormat(PixelHelper.GetRequiredConversionFormat(decoder.Frames[0].Format));
            for (int frameIndex = 0; frameIndex < frameCount; frameIndex++)
            {
              BitmapFrame frame = decoder.Frames[frameIndex];

              ImageSubBlock imageSubBlock = new ImageSubBlock();
              SubsetBounds subsetBounds;

              if (isAV4)
              {
                XmlElement subBlockMetadataNode = null;
                if (metadataDocument != null)
                {
                  // Per-dimension tags live under an element named after the suffix, e.g.
                  // "ROOT/t2c1/Tags", or "ROOT/_single/Tags" for the base file; every frame of a
                  // file uses the same node, and a missing node gives null tags.
                  subBlockMetadataNode = (XmlElement) metadataDocument.SelectSingleNode("ROOT/" + dimensionString + "/Tags");
                }

                ZviTagCollection subBlockTags = GetAvTags(subBlockMetadataNode);

                subsetBounds = new SubsetBounds(frame.PixelWidth, frame.PixelHeight);
                // Must run before the call below, which reads subsetBounds.StartC.
                UpdateSubBlockBoundsFromAv4Info(subsetBounds, dimensionString, subBlockTags, imageDocument.Metadata.Scaling);

                // SB *must* be filled after SetImageMetadataFromZviTags so we can compute XEndInUnit and YEndInUnit
                TagsToMetadataConverter.SetSubBlockAndImageMetadataFromZviTags(subBlockTags, subsetBounds.StartC, imageSubBlock.Metadata, imageDocument.Metadata, imageSubBlock.PixelType, 0 , crc32s);

                // The fallback applies only to frame 0 of the first file: without its own tags it
                // takes the root tags, otherwise missing values are filled from them.
                if (frameIndex == 0)
                {
                  if (captureThumbnailAndMetadataTags)
                  {
                    if (subBlockTags == null)
                    {
                      // if we dont get subblock data for C, && T, try to get data from parent tags
                      TagsToMetadataConverter.SetSubBlockAndImageMetadataFromZviTags(tags, subsetBounds.StartC, imageSubBlock.Metadata, imageDocument.Metadata, imageSubBlock.PixelType, 0, crc32s);
                    }
                    else
                    {
                      // fill missing sb tags
                      TagsToMetadataConverter.TryToGetSubBlockMetadataFromRootTags(tags, subBlockTags, imageSubBlock.Metadata);
                    }
                  }
                }
              }
              else
              {
                // Without AV4 metadata the position is parsed from the full path, while the size
                // always comes from the decoded frame.
                subsetBounds = SubsetBounds.Parse(currentFileInfo.FullName);
                subsetBounds.SizeX = frame.PixelWidth;
                subsetBounds.SizeY = frame.PixelHeight;

                // Each file may have its own "<full path>_metadata.xml"; in AV4 mode the path
                // stays null and File.Exists(null) returns false, so nothing loads.
                baseNamePathAndUnderscore = currentFileInfo.FullName + "_metadata.xml";
              }

              // if TSet is not found, increment by 1 for each generated image subblock
              if (!subsetBounds.Contains(ImageDimension.T))
              {
                // Example: a three-frame file without T in its bounds gets T = 0, 1, 2; the
                // counter restarts for the next file.
                subsetBounds.StartT = indexTStep;
                indexTStep++;
              }

              // Bounds must be final before Initialize, so the T step above comes first.
              imageSubBlock.Initialize(imageDocumentPixelType, subsetBounds);

              if (File.Exists(baseNamePathAndUnderscore))
              {
                // use newer method embeded into ImageSubBlock Data
                imageSubBlock.Metadata.LoadFromXmlFile(baseNamePathAndUnderscore);
              }

              // finally set the codec
              imageSubBlock.SetDecoder(codec, string.Format("{0}|{1}", currentFileInfo.FullName, frameIndex));

              // ready
              imageDocument.SubBlocks.Add(imageSubBlock);
            }
          }
          // Cleared after the first decoded file whether or not it had a thumbnail or tags.
          captureThumbnailAndMetadataTags = false;
        }
      }

      // metadata for 5D Imaging experiment
      {
        // The document-level file is "<base with extension>_metadata.xml", e.g.
        // "scan.tif_metadata.xml".
        string baseNameWithExtensionAndFolderPath = baseFileName + "_metadata.xml";
        bool isChannelLengthOK = false;

        // try to get meta data 
        if (File.Exists(baseNameWithExtensionAndFolderPath))
        {
          // use this older way to extract metadata:
          imageDocument.Metadata.LoadFromXmlFile(baseNameWithExtensionAndFolderPath);

          // check if channel length is ok
          isChannelLengthOK = imageDocument.Metadata.DisplaySetting.Channels.Count > 0;
        }
        else
        {
          // Without that file the pixel type and bit count come from the last decoded file's frame
          // 0, or Gray8 if none was decoded.
          imageDocument.Metadata.Information.Image.ComponentBitCount = PixelHelper.GetComponentBitCount(imageDocumentPixelType);
          imageDocument.Metadata.Information.Image.PixelType = imageDocumentPixelType;
        }

        // Reached when no metadata file was loaded but channels exist anyway, e.g. from AV4 tags;
        // a loaded file with no channels leaves nothing to change.
        if (!isChannelLengthOK && imageDocument.Metadata.DisplaySetting.Channels.Count > 0)
        {
          // if we are here, we should prevent the channel coloring to avoid problems
          imageDocument.Metadata.DisplaySetting.Channels[0].ColorMode = CyriTix.View.ChannelColorModes.None;
        }

        // write metadata fetched from TIFF file directly into Metadata structure of ImageDocument to make it available in the client
        UpdateMetadataUsingRawCodecTags(imageDocument, imageDocument.Metadata, metadataTags);

        // capture raw codec tags
        imageDocument.Metadata.RawCodecTags = metadataTags;

        ts.Stop ();
      }
    }

    /// <summary>
    /// Sets T, C, Z and M from letters in the suffix, each followed by digits: "t2c1z5" gives T=2,
    /// C=1, Z=5. Only the first occurrence of each lowercase letter counts; "_single" or null
    /// leaves the bounds unchanged. With 'p', X and Y starts are computed from stage position tags,
    /// when present, using the given scaling and the bound sizes, so SizeX and SizeY must already
    /// be set.
    /// </summary>
    private static void UpdateSubBlockBoundsFromAv4Info(SubsetBounds bounds, string dimensionString, ZviTagCollection tags, Zenlelio.Micro.Document.Scaling scaling)
    {
      if (dimensionString == "_single") { return; }

      if (dimensionString != null)
      {
        int indexP = dimensionString.IndexOf('p');
        int indexT = dimensionString.IndexOf('t');
        int indexC = dimensionString.IndexOf('c');
        int indexZ = dimensionString.IndexOf('z');

        if (indexT >= 0)
        {
          bounds.StartT = StringToInt(dimensionString, indexT);
        }
        if (indexC >= 0)
        {
          bounds.StartC = StringToInt(dimensionString, indexC);
        }
        if (indexZ >= 0)
        {
          bounds.StartZ = StringToInt(dimensionString, indexZ);
        }
        if (indexP >= 0)
        {
          // fetch stage position from metadata
          if (tags != null && tags.Contains(ZviTagIds.StageXPosition))
          {
            bounds.StartX = ZVIImageItemInfo.GetPixelStartFromStagePosition("X", tags[ZviTagIds.StageXPosition].DoubleValue, scaling, bounds.SizeX);
          }
          if (tags != null && tags.Contains(ZviTagIds.StageYPosition))
          {
            bounds.StartY = ZVIImageItemInfo.GetPixelStartFromStagePosition("Y", tags[ZviTagIds.StageYPosition].DoubleValue, scaling, bounds.SizeY);
          }

          // M is the number after 'p', e.g. "p3t1" gives M=3.
          bounds.StartM = StringToInt(dimensionString, indexP);
        }
      }
    }
    /// <summary>
    /// Reads the run of digits right after the letter at index: ("t12c3", 0) gives 12. No digits,
    /// or a run too large for int, gives 0 because TryParse fails and leaves ret at 0. A leading
    /// '-' is not read.
    /// </summary>
    private static int StringToInt(string s, int index)
    {
      StringBuilder buffer = new StringBuilder();

      ++index;
      for (; index < s.Length; ++index)
      {
        char ch = s[index];
        if (!char.IsDigit(ch)) { break; }

        buffer.Append(s[index]);
      }

      int ret;
      int.TryParse(buffer.ToString(), out ret);

      return ret;
    }

    private static ZviTagCollection GetAvTags(XmlElement tagsNode)
    {
      if (tagsNode == null) { return null; }

      int zeroNodeIndex = 0;
      string valueString = null;
      string itemString = null;

      ZviTagCollection tags = new ZviTagCollection();

      foreach (XmlNode node in tagsNode)
      {
        if (node.Name == "V" + zeroNodeIndex)
        {
          if (node.HasChildNodes)
          {
            valueString = node.FirstChild.Value;
          }
          else
          {
            // An empty V element becomes "*" so the pair still completes and the index moves on;
            // "*" is then stored as a string value.
            valueString = "*"; // not forget, see below
          }
        }
        else if (node.Name == "I" + zeroNodeIndex)
        {
          itemString = node.FirstChild.Value;
        }

        if (!string.IsNullOrEmpty(valueString) && !string.IsNullOrEmpty(itemString))
        {
          int intValue;
          int.TryParse(itemString, out intValue);

          if (intValue > 0)
          {
            valueString = valueString.Trim();
            tags[intValue].Value = valueString;

            // only values starting with a digit or '-' and ending with a digit are parsed as dates or numbers
            if (char.IsDigit(valueString[0]) || valueString[0] == '-')
            {
              if (char.IsDigit(valueString[valueString.Length - 1]))
              {
                // Text with both ':' and '.' is tried as a DateTime; other text is tried as a
                // double, e.g. "-3.5" becomes -3.5. If parsing fails the trimmed string stays as
                // the value.
                if (valueString.Contains(":") && valueString.Contains("."))
                {
                  DateTime valueDateTime;
                  if (DateTime.TryParse(valueString, out valueDateTime))
                  {
                    tags[intValue].Value = valueDateTime;
                  }
                }
                else
                {
                  double valueDouble = valueString.ObjectToDouble(true);
                  if (!double.IsNaN(valueDouble))
                  {
                    tags[intValue].Value = valueDouble;
                  }
                }
              }
            }
          }
          itemString = null;
          valueString = null;

          zeroNodeIndex++;
        }
      }

      return tags;
    }

    /// <summary>
    /// Reads X scaling from Factor_0/Type_0 and Y from Factor_1/Type_1, defaulting to type 0 and
    /// factor 1.0. The locals carry over, so a missing Factor_1 or Type_1 reuses the X value. Type
    /// text that is not an integer makes int.Parse throw.
    /// </summary>
    private static Zenlelio.Micro.Document.Scaling GetScalingFromAv4XmlFormat(XmlElement scalingNode)
    {
      if (scalingNode == null) { return null; }

      Zenlelio.Micro.Document.Scaling scaling = new Zenlelio.Micro.Document.Scaling();

      int scalingType = 0;
      double scalingFactor = 1.0;

      XmlElement element;

      element =  (XmlElement)scalingNode.SelectSingleNode("Factor_0");
      if (element != null)
      {
        scalingFactor = element.InnerText.ObjectToDouble(true);
      }
      element = (XmlElement)scalingNode.SelectSingleNode("Type_0");
      if (element != null)
      {
        scalingType = int.Parse(element.InnerText);
      }

      scaling[ImageDimension.X] = Zenlelio.Micro.Document.Scaling.UnitItemFromZiScaling(scalingType, scalingFactor);
      
      element = (XmlElement) scalingNode.SelectSingleNode("Factor_1");
      if (element != null)
      {
        scalingFactor = element.InnerText.ObjectToDouble(true);
      }
      element = (XmlElement) scalingNode.SelectSingleNode("Type_1");
      if (element != null)
      {
        scalingType = int.Parse(element.InnerText);
      }
      scaling[ImageDimension.Y] = Zenlelio.Micro.Document.Scaling.UnitItemFromZiScaling(scalingType, scalingFactor);

      return scaling;
    }

    /// <summary>
    /// Converts an AV4 Layers element into ZiplLayers: Count gives the number of ItemN layer
    /// elements, each with optional Flags and a Shapes/Count plus Shapes/ItemN shape elements.
    /// Returns null without a node or a non-empty Count. Shape fields are matched by lowercase
    /// element name, unknown names are ignored, and numeric fields use int.Parse, which throws on
    /// bad text.
    /// </summary>
    private static ZiplLayers GetAV4Layers(XmlElement layersNode)
    {
      int layerCount = 0;
      int shapeCount = 0;
      int index;
      string key = null;
      byte[] bytes;
      char[] separators = new char[] { ',', '\r', '\n' };

      if (layersNode == null) { return null; }

      XmlElement countNode = (XmlElement)layersNode.SelectSingleNode("Count");
      if (countNode == null || string.IsNullOrEmpty(countNode.InnerText))
      {
        return null;
      }

      layerCount = int.Parse(countNode.InnerText);

      ZiplLayers layers = new ZiplLayers();
      string[] stringArray;

      for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
      {
        ZiplLayer layer = new ZiplLayer();
        layers.Add(layer);

        XmlNode layerNode = layersNode.SelectSingleNode("Item" + layerIndex);

        countNode = (XmlElement)layerNode.SelectSingleNode("Flags");
        if (countNode != null && !string.IsNullOrEmpty(countNode.InnerText))
        {
          layer.Flags = int.Parse(countNode.InnerText);
        }

        countNode = (XmlElement)layerNode.SelectSingleNode("Shapes/Count");
        if (countNode != null && !string.IsNullOrEmpty(countNode.InnerText))
        {
          shapeCount = int.Parse(countNode.InnerText);

          for (int shapeIndex = 0; shapeIndex < shapeCount; shapeIndex++)
          {
            XmlNode shapesNode = layerNode.SelectSingleNode("Shapes/Item" + shapeIndex);
            if (shapesNode != null)
            {
              ZiplShape shape = new ZiplShape();
              layer.Shapes.Add(shape);
              foreach (XmlNode node in shapesNode)
              {
                switch (node.Name.ToLower())
                {
                  case "key":
                    key = node.InnerText;
                    break;

                  case "shapeattributes":
                    key = node.InnerText;
                    // The attributes arrive as comma- or line-separated decimal byte values;
                    // entries that fail byte.TryParse are skipped, leaving the array's tail at 0.
                    stringArray = key.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    bytes = new byte[stringArray.Length];
                    index = 0;
                    for (int byteIndex = 0; byteIndex < stringArray.Length; byteIndex++)
                    {
                      byte value;
                      if (byte.TryParse(stringArray[byteIndex], out value))
                      {
                        bytes[index++] = value;
                      }
                    }
                    shape.SetAttributesFromAttributeBlob(bytes);
                    // The blob sets the sub type in AV4 numbering, so it is converted next, and
                    // only then is the shape type derived from it; reversing these steps would
                    // read the unconverted sub type.
                    shape.ShapeSubType = ZiplShape.Zv2ZiShapeType((ZiplShape.ZvplShapeType)shape.ShapeSubType);
                    shape.ShapeType = ZiplShape.GetShapeSubType(shape.ShapeSubType);
                    break;
                  case "drawfeatures":
                    shape.DrawFeatures = node.InnerText;
                    break;
                  case "text":
                    shape.Text = node.InnerText;
                    break;
                  case "inputmethod":
                    shape.InputMethod = node.InnerText;
                    break;
                  case "sourcetagid":
                    shape.SourceTagId = int.Parse(node.InnerText);
                    break;
                  case "sourcename":
                    shape.SourceName = node.InnerText;
                    break;
                  case "predefinedsstrings":
                    shape.PredefinedStrings = node.InnerText;
                    break;
                  case "fontname":
                    shape.FontName = node.InnerText;
                    break;
                  case "name":
                    shape.Name = node.InnerText;
                    break;
                  case "handlesize2":
                    shape.HandleSize2 = int.Parse(node.InnerText);
                    break;
                  case "pointcount":
                    shape.PointCount = int.Parse(node.InnerText);
                    break;
                  case "points":
                    key = node.InnerText;
                    stringArray = key.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    bytes = new byte[stringArray.Length];
                    index = 0;
                    for (int byteIndex2 = 0; byteIndex2 < stringArray.Length; byteIndex2++)
                    {
                      byte value;
                      if (byte.TryParse(stringArray[byteIndex2], out value))
                      {
                        bytes[index++] = value;
                      }
                    }
                    // Points use the same byte-list text as the attributes; the full array length
                    // is passed as the count.
                    shape.SetPointsFromPointsArray(bytes.Length, bytes);
                    break;
                  case "features":
                    shape.Features = node.InnerText;
                    break;
                }
              }
            }
          }
        }
      }

      return layers;
    }

    private static XmlDocument OpenAV4MetadataFile(string metadataFileName)
    {
      XmlDocument xmlDocument = new XmlDocument();
      // With no resolver, external resources referenced by the XML are not fetched during Load.
      // Malformed XML makes Load throw, which propagates to InitializeImageDocument.
      xmlDocument.XmlResolver = null;
      xmlDocument.Load(metadataFileName);

      return xmlDocument;
    }

    #region WIC util methods

    /// <summary>
    /// Prefers container-level metadata and falls back to frame 0's; returns null when neither
    /// exists, otherwise every readable query path with its value as text.
    /// </summary>
    private static CustomAttributeElementCollection GetRawCodecTags(BitmapDecoder decoder)
    {
      BitmapMetadata metadata = decoder.Metadata;
      if (metadata == null)
      {
        BitmapFrame frame = decoder.Frames[0];
        metadata = frame.Metadata as BitmapMetadata;

        if (metadata == null)
        {
          // no meta data available
          return null;
        }
      }

      CustomAttributeElementCollection rawCodecTags = new CustomAttributeElementCollection();
      GetWicBitmapMetadataTags(metadata, string.Empty, rawCodecTags);

      return rawCodecTags;
    }

    /// <summary>
    /// Walks a WIC metadata block recursively, keying each value by its full query path: a child
    /// "/{ushort=34118}" inside "/ifd" is stored as "/ifd/{ushort=34118}". Nested blocks recurse
    /// with the longer prefix, arrays contribute only their first element, and null values are
    /// skipped. Input that is not BitmapMetadata is ignored.
    /// </summary>
    private static void GetWicBitmapMetadataTags(ImageMetadata metadata, string fullQuery, CustomAttributeElementCollection rawCodecTags)
    {
      BitmapMetadata bitmapMetadata = metadata as BitmapMetadata;
      if (bitmapMetadata != null)
      {
        foreach (string query in bitmapMetadata)
        {
          string rawCodecKey = fullQuery + query;

          try
          {
            object value = bitmapMetadata.GetQuery(query);

            BitmapMetadata bitmapMetaDataInfo = value as BitmapMetadata;
            if (bitmapMetaDataInfo != null)
            {
              GetWicBitmapMetadataTags(bitmapMetaDataInfo, rawCodecKey, rawCodecTags);
            }
            else if (value is Array)
            {
              Array valueArray = (Array)value;

              if (valueArray.Length > 0)
              {
                rawCodecTags[rawCodecKey] = valueArray.GetValue(0).ToString();
              }
            }
            else
            {
              if (value != null)
              {
                rawCodecTags[rawCodecKey] = value.ToString();
              }
            }
          }
          catch (Exception ex)
          {
            // possibly not a valid query string
            rawCodecTags["Result"] = ex.Message;
            // A failed query records its message under "Result" and stops this block only; an
            // enclosing block's loop continues, and a later failure overwrites "Result".
            break;
          }
        }
      }
    }

    #endregion

    #region UpdateMetadata methods

    /// <summary>
    /// Looks for the raw tag keyed "/ifd/{ushort=34118}" with a non-empty value and passes it to
    /// the SEM parser; other tags are ignored. A parse failure is swallowed, so the document keeps
    /// whatever metadata was already set.
    /// </summary>
    private static void UpdateMetadataUsingRawCodecTags(ImageDocument imageDocument, MetadataStore metadata, IEnumerable<CustomAttributeElement> rawCodecTags)
    {
      if (rawCodecTags == null) { return; }

      foreach (CustomAttributeElement element in rawCodecTags)
      {
        if (element.Name == "/ifd/{ushort=34118}" && element.Value.Length > 0)
        {
          try
          {
            SEMMetadataParser.WriteMetadataFromTif(element.Value, imageDocument, metadata as ImageMetadataStore);
          }
          catch (Exception)
          {
            // Eat that exception: AV4 dumps SEM Metadata info in TIF metadata in a format that is not parsable.
          }
        }
      }
    }

    #endregion
  }
}
