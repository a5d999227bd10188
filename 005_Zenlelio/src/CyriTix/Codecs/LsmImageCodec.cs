/*
 * Opens LSM files through an importer obtained from the class factory service and turns every
 * image the importer reports into one or more ImageSubBlock entries of the document. Each subblock
 * gets this codec as its decoder together with an InitializeSubBlockInfo, which
 * InitializeSubBlockDataCore later uses to read pixels into an unmanaged buffer. Scene offsets
 * from the importer are added to X and Y start positions before the document bounds are
 * recalculated and aligned to zero. The importer is kept in a field and released by DisposeCore,
 * which also resets this codec as decoder on all subblocks. Saving is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace CyriTix.Codecs
{
  [PlugIn(typeof(FileTypeInfo))]
  public class LsmImageCodec : ImageCodec
  {
    #region Internal Classes
    /// <summary>
    /// Pairs the shared importer with an optional M (tile) index; a negative index means the
    /// subblock has no M and the read request leaves M unset.
    /// </summary>
    protected class InitializeSubBlockInfo : IDisposable
    {
      /// <summary>
      /// Stores -1, so IsMValid is false for subblocks created through this constructor.
      /// </summary>
      public InitializeSubBlockInfo(ILSMImporter lsmImporter)
    {
        this.importer = lsmImporter;
      this.lsmMIndex = -1;
    }

      public InitializeSubBlockInfo(ILSMImporter lsmImporter, int lsmN)
    {
      this.importer = lsmImporter;
      this.lsmMIndex = lsmN;
    }

      #region Public Properties

      public ILSMImporter Importer
      {
        get { return this.importer; }
      }

      /// <summary>
      /// Any index of zero or more counts as valid, so the first tile with index 0 still sets M on
      /// the read request.
      /// </summary>
      public bool IsMValid
      {
        get
        {
          if (this.lsmMIndex < 0)
          {
            return false;
          }

          return true;
        }
      }

      public int M
      {
        get { return this.lsmMIndex; }
      }

      #endregion Public Properties

      #region IDisposable Members

      /// <summary>
      /// Release resources.
      /// </summary>
      public void Dispose()
      {
        this.Dispose(true);
        GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Release resources.
      /// </summary>
      /// <param name="disposing">true if called through dispose, false if cal
      /// ld through finalizer</param>
      protected virtual void Dispose(bool disposing)
      {
        // Only the explicit Dispose path releases the importer; when disposing is false nothing
        // happens.
        if (disposing)
        {
          if (this.importer != null)
          {
            this.importer.Dispose();
            this.importer = null;
          }
        }
      }

      #endregion IDisposable Members

      #region Fields

      private ILSMImporter importer;
      private int lsmMIndex;

      #endregion Fields

    }
    #endregion Internal Classes

    #region Constructors...

    public LsmImageCodec()
    {
    }

    ~LsmImageCodec()
    {
      this.Dispose(false);
    }

    #endregion Constructors

    #region File Type Information...

    /// <summary>
    /// Registers the "lsm" extension for loading only, which matches SaveCore throwing.
    /// </summary>
    internal static void AddFileTypeInfos()
    {
      FileTypeInfoPool.AddInfo(new FileTypeInfo("lsm", "LSM Files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.Load, typeof(LsmImageCodec)));
    }

    #endregion File Type Information

    #region Protected Methods

    protected override void OpenCore(string fileName, ImageOpeningOptions options)
    {
      // Timing is only measured when the trace setting is on; otherwise the section is null and
      // OpenCorePostProcess skips stopping it.
      var timingSection = TraceSettings.LoadPixelData ? new TimingSection(this, 0, "OpenCore", "Imaging") : null;

      var cfs = ApplicationServiceProvider.Instance.GetService(typeof(IClassFactoryService)) as IClassFactoryService;
      if (cfs == null)
      {
        throw new ApplicationException("Did not get ClassFactoryService.");
      }

      // The load-on-demand option is passed to the importer when it is created.
      var importer = cfs.CreateLsmImporter(fileName, options.IsLoadOnDemand);
      if (importer == null)
      {
        throw new ApplicationException("LSMImporter cannot be created.");
      }

      // Keeping the importer here lets InternalCloseFile dispose it when the codec is disposed;
      // every per-subblock info object refers to this same importer.
      this.lsmReaderInitSubBlockInfo = new InitializeSubBlockInfo(importer);

      var bounds = importer.GetBounds();

      var doc = this.GetImageDocument();

      var sceneInfoList = importer.GetSceneInfo();

      // Stays -1 for non-tiled images; OpenCorePostProcess only uses it when the image is tiled
      // and the value is above 1.
      var maxTileCount = -1;
      if (!importer.IsTiledImage())
      {
        //
        // Non tiled image, just one subblock per each x,y,z,c,t image in the lsm.
        //
        var initSubBlockInfo = new InitializeSubBlockInfo(importer);

        // One subblock per image in the bounds, all sharing one info object without M, so each
        // read selects the image by T, Z, C and the other valid dimensions alone.
        BoundsHelper.IterateAllImages(bounds, b =>
        {
          var subBlock = new ImageSubBlock();
          var c = b.StartC;
          var adjustedBounds = OffsetStartXStartYForScene(sceneInfoList, b);
          subBlock.Initialize(importer.GetPixelType(c), adjustedBounds, null);
          subBlock.SetDecoder(this, initSubBlockInfo);

          importer.SetSubBlockMetaInfo(subBlock, adjustedBounds);
          doc.SubBlocks.Add(subBlock);
        });
      }
      else
      {
        //
        // Tiled image. Several subblocks per each x,y,z,c,t image are created. 
        //
        var adjustedBounds = bounds;

        // Each image in the bounds is split into one subblock per tile. Physical bounds take the
        // tile's position and size, while logical bounds start at 0,0 with the same width and
        // height.
        var action = new Action<SubsetBounds>(b =>
        {
          var c = b.StartC;
          var logicalBounds = new SubsetBounds();
          logicalBounds.SetStart(ImageDimension.X, 0);
          logicalBounds.SetStart(ImageDimension.Y, 0);
          var physicalBounds = b.Clone();

          // The tile list is requested again for every image, and the number of tiles seen feeds
          // the running maximum in maxTileCount.
          var tileInfoEnumerable = importer.GetTileInfo();
          var count = 0;
          foreach (var tileInfo in tileInfoEnumerable)
          {
            physicalBounds.StartX = tileInfo.StartX;
            physicalBounds.StartY = tileInfo.StartY;
            physicalBounds.SizeX = tileInfo.Width;
            physicalBounds.SizeY = tileInfo.Height;

            // Logical size matches Physical size
            logicalBounds.SetSize(ImageDimension.X, tileInfo.Width);
            logicalBounds.SetSize(ImageDimension.Y, tileInfo.Height);

            //
            // Tiled image. This subBlock has an additional 'M'.
            //
            var subBlock = new ImageSubBlock();
            // Both physical and logical bounds are shifted by the scene of the untiled image b,
            // not by a scene read from the tile.
            subBlock.Initialize(importer.GetPixelType(c), OffsetStartXStartYForScene(sceneInfoList, physicalBounds, b), OffsetStartXStartYForScene(sceneInfoList, logicalBounds, b));
            // Each tile gets its own info object so its LsmMIndex reaches the read request as M.
            var codecParameters = new InitializeSubBlockInfo(importer, tileInfo.LsmMIndex);
            subBlock.SetDecoder(this, codecParameters);

            // Metadata is taken from the whole shifted image bounds rather than the tile bounds.
            importer.SetSubBlockMetaInfo(subBlock, OffsetStartXStartYForScene(sceneInfoList, b));
            doc.SubBlocks.Add(subBlock);
            count++;
          }
          maxTileCount = Math.Max(maxTileCount, count);
        });

        BoundsHelper.IterateAllImages(adjustedBounds, action);
      }

      //
      // Finally, recalculate the bounds of the new doc
      //
      doc.RecalculateBounds();

      this.OpenCorePostProcess(options, timingSection, importer, doc, maxTileCount);
    }

    /// <summary>
    /// Called from ImageCodec to initialize a subblock. This call initializes pixel
    /// data.
    /// </summary>
    /// <remarks>You can retrieve the decoder with subBlock.DecoderData</remarks>
    protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
    {

      // Precondition: codecParameters must be an InitializeSubBlockInfo, because info is used
      // without a null check.
      var info = codecParameters as InitializeSubBlockInfo;
      var sizeBytes = subBlock.GetStoredSizeInBytes();

      //
      // Contantinate these three operations
      //
      unsafe
      {
        // The buffer is sized from the subblock's stored byte size, locked while the importer
        // writes into it, and freed when the method leaves.
        using (var ugh = new GlobalUnmanagedMemory((int)sizeBytes))
        {
          using (new DataLock(ugh))
          {
            var lsmReadImageInfo = new LSMReadImageInfo((IntPtr)ugh.GetPtr(), sizeBytes);
            lsmReadImageInfo.Width = subBlock.Bounds.GetSize(ImageDimension.X);
            lsmReadImageInfo.Height = subBlock.Bounds.GetSize(ImageDimension.Y);

            // Each index is only set when that dimension is valid on the subblock bounds;
            // otherwise the request keeps whatever value LSMReadImageInfo starts with.
            if (info.IsMValid)
            {
              lsmReadImageInfo.M = info.M;
            }
            if (subBlock.Bounds.ValidT)
            {
              lsmReadImageInfo.T = subBlock.Bounds.GetStart(ImageDimension.T);
            }
            if (subBlock.Bounds.ValidZ)
            {
              lsmReadImageInfo.Z = subBlock.Bounds.GetStart(ImageDimension.Z);
            }
            if (subBlock.Bounds.ValidC)
            {
              lsmReadImageInfo.C = subBlock.Bounds.GetStart(ImageDimension.C);
            }
            if (subBlock.Bounds.ValidR)
            {
              lsmReadImageInfo.R = subBlock.Bounds.GetStart(ImageDimension.R);
            }
            if (subBlock.Bounds.ValidI)
            {
              lsmReadImageInfo.I = subBlock.Bounds.GetStart(ImageDimension.I);
            }
            if (subBlock.Bounds.ValidH)
            {
              lsmReadImageInfo.H = subBlock.Bounds.GetStart(ImageDimension.H);
            }
            if (subBlock.Bounds.ValidS)
            {
              lsmReadImageInfo.S = subBlock.Bounds.GetStart(ImageDimension.S);
            }

            // Passing the subblock stride lets the importer lay rows out exactly as
            // ReadPixelsFromStream expects them.
            lsmReadImageInfo.LinePitch = subBlock.Stride;
            lsmReadImageInfo.PixelType = subBlock.PixelType;
            info.Importer.ReadImage(lsmReadImageInfo);
            // The stream wraps the buffer pointer and size reported back on the request after
            // ReadImage, not the values used to create it.
            using (var stream = new UnmanagedMemoryStream((byte*)lsmReadImageInfo.PtrBuffer.ToPointer(), lsmReadImageInfo.SizeBuffer))
            {
              subBlock.ReadPixelsFromStream(stream);
            }
          }
        }
      }
    }

    /// <summary>
    /// Nothing to do here, because subblock metadata is already set during OpenCore through
    /// SetSubBlockMetaInfo.
    /// </summary>
    protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
    {
    }

    protected override void SaveCore(string fileName, ImageSavingOptions options)
    {
      throw new NotImplementedException("SaveCore");
    }

    #endregion Protected Methods

    #region IDisposable implementation

    /// <summary>
    /// Release resources.
    /// </summary>
    /// <param name="disposing">true if called through dispose, false if cal
    /// ld through finalizer</param>
    protected override void DisposeCore(bool disposing)
    {

      // Reset this codec as decoder for any subblock for further accesses
      if (disposing)
      {
        // Only on the explicit dispose path are subblocks told to stop using this codec, so later
        // accesses do not call back into a released importer.
        var doc = this.TryGetImageDocument();
        if (doc != null)
        {
          foreach (var subBlock in doc.SubBlocks)
          {
            subBlock.ResetDecoder(this);
          }
        }
      }

      // Runs on both paths, so the importer owner is released even when disposing is false.
      this.InternalCloseFile();
      if (disposing)
      {
        GC.SuppressFinalize(this);
      }
    }

    #endregion IDisposable implementation

    /// <summary>
    /// Adds the scene's start position to a clone of boundsToShift, so the caller's bounds are
    /// never modified. Example: scene 1 with StartX 100 and StartY 50 turns a tile at 10,20 into
    /// 110,70. If S is not valid, the scene is unknown, or both offsets are 0, the same instance is
    /// returned.
    /// </summary>
    private static SubsetBounds OffsetStartXStartYForScene(IList<LSMSceneInfo> sceneInfoList, SubsetBounds boundsToShift, SubsetBounds bounds)
    {
      int startX, startY;
      if (bounds.ValidS && GetStartXStartYForScene(sceneInfoList, bounds.StartS, out startX, out startY))
      {
        if (startX != 0 || startY != 0)
        {
          var shiftedBounds = boundsToShift.Clone();
          shiftedBounds.StartX += startX;
          shiftedBounds.StartY += startY;
          return shiftedBounds;
        }
      }

      return boundsToShift;
    }

    private static SubsetBounds OffsetStartXStartYForScene(IList<LSMSceneInfo> sceneInfoList, SubsetBounds bounds)
    {
      return OffsetStartXStartYForScene(sceneInfoList, bounds, bounds);
    }

    /// <summary>
    /// Outputs are zeroed first, and the method returns false when the list is null or the index is
    /// not below Count.
    /// </summary>
    private static bool GetStartXStartYForScene(IList<LSMSceneInfo> sceneInfoList, int sceneIndex, out int startX, out int startY)
    {
      startX = startY = 0;
      if (sceneInfoList != null && sceneIndex < sceneInfoList.Count)
      {
        startX = sceneInfoList[sceneIndex].StartX;
        startY = sceneInfoList[sceneIndex].StartY;
        return true;
      }

      return false;
    }

    #region Private Methods

    private void OpenCorePostProcess(ImageOpeningOptions options, TimingSection timingSection, ILSMImporter importer, ImageDocument imageDocument, int maxTileCount)
    {
      // Alignment happens before the bounds are read, so the channel count below comes from the
      // aligned subblock set.
      imageDocument.SubBlocks.AlignBoundsToZero(true);

      var newBounds = imageDocument.SubBlocks.Bounds;

      //
      // Make sure the document's channel setup matches the opened subblocks
      //
      var imageMetadata = imageDocument.Metadata.Information.Image;
      // The channel lists in the display settings and metadata are sized to the channel count of
      // the opened subblocks before the importer fills in metadata and display settings.
      imageDocument.Metadata.DisplaySetting.Channels.SetSize(newBounds.SizeC);
      imageMetadata.Dimensions.Channels.SetSize(newBounds.SizeC);

      importer.SetDocumentMetadata(imageDocument);

      importer.SetDisplaySetting(imageDocument);
      importer.SetScaling(imageDocument.Metadata.Scaling);

      this.OnOpened(options);

      // SizeM is set only after OnOpened, and only when some image was split into more than one
      // tile.
      if (importer.IsTiledImage() && maxTileCount > 1)
      {
        imageDocument.Bounds.SizeM = maxTileCount;
      }

      if (timingSection != null)
      {
        timingSection.Stop(string.Format("Open: {0:N0} SubBlocks", this.GetImageDocument().SubBlocks.Count));
      }
    }

    /// <summary>
    /// The field is set to null after disposal, so calling this again does nothing.
    /// </summary>
    private void InternalCloseFile()
    {
      if (this.lsmReaderInitSubBlockInfo != null)
      {
        this.lsmReaderInitSubBlockInfo.Dispose();
        this.lsmReaderInitSubBlockInfo = null;
      }
    }

    #endregion Private Methods

    #region Fields...

    /// <summary>
    /// Owns the importer for the lifetime of an opened file; set in OpenCore and cleared by
    /// InternalCloseFile.
    /// </summary>
    private InitializeSubBlockInfo lsmReaderInitSubBlockInfo;

    #endregion Fields
  }
}
