namespace CyriTix
{
using System;
using System.Linq;
using System.Windows;
using CyriTix.Codecs;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

/// <summary>
/// Image Document Overload given a main representation as .NET array, bounds and dimension description.
/// </summary>
public static class ImageDocumentProxy
{
   /// <summary>
   /// Builds an image document from a typed array.
   /// </summary>
   /// <param name="data">The array data object.</param>
   /// <param name="pixelType">Type of the pixel.</param>
   /// <param name="bounds">The bounds.</param>
   /// <returns>The new <see cref="ImageDocument"/> object.</returns>
   public static ImageDocument Create(Array data, PixelType pixelType, SubsetBounds bounds)
   {
      // Wraps one array as a single subblock; the array is attached, not copied, so later changes
      // to it show through the document.
      var doc = new ImageDocument();
      var subBlock = new ImageSubBlock();
      subBlock.Initialize(pixelType, bounds);

      BinaryData bd = new BinaryData();
      bd.AttachTo(data);

      subBlock.SetData(bd);
      doc.SubBlocks.Add(subBlock);
      // Document bounds are derived from the subblocks, so this must follow every SubBlocks.Add.
      doc.RecalculateBounds();
      return doc;
   }

   /// <summary>
   /// Creates an image document from a <see cref="ImageSubBlock"/>, which holds the data an a <see cref="ImageMetadataStore"/>.
   /// </summary>
   /// <param name="subBlock">The main image subblock.</param>
   /// <param name="metadata">The metadata.</param>
   /// <returns>The new <see cref="ImageDocument"/>  object.</returns>
   public static ImageDocument Create(ImageSubBlock subBlock, Zenlelio.Micro.Metadata.ImageMetadataStore metadata)
   {
      var doc = new ImageDocument();
      doc.SubBlocks.Add(subBlock);

      // A null metadata store is allowed and leaves the document's own metadata as it is.
      if (metadata != null)
      {
         doc.SetMetadata(metadata);
      }

      doc.RecalculateBounds();
      return doc;
   }

   /// <summary>
   /// Creates an image document from a <see cref="ImageSubBlock"/>, which holds the data an a <see cref="ImageMetadataStore"/>.
   /// </summary>
   /// <param name="subBlocks">The main image subblocks.</param>
   /// <param name="metadata">The metadata.</param>
   /// <returns>The new <see cref="ImageDocument"/>  object.</returns>
   public static ImageDocument Create(ImageSubBlockCollection subBlocks, Zenlelio.Micro.Metadata.ImageMetadataStore metadata)
   {
      // All subblocks of the collection are added in one call before the bounds are recalculated.
      var doc = new ImageDocument();
      doc.SubBlocks.Add(subBlocks);

      if (metadata != null)
      {
         doc.SetMetadata(metadata);
      }

      doc.RecalculateBounds();
      return doc;
   }
}
}
