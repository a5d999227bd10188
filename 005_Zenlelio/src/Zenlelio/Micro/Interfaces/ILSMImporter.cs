/*
 * Contracts for reading LSM image files: a factory that tries to create an importer, tile and
 * scene position records, and the importer itself, which reports bounds, per-channel pixel type,
 * tiling, tiles and scenes, then fills document metadata, image data, display settings, scaling
 * and sub-block metadata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Interfaces
{
    public interface ILSMImportFactory
    {
        /// <summary>
        /// Success comes back as the bool; the importer comes back through the out parameter.
        /// </summary>
        bool CreateLSMImporter(string fileName, bool delayLoad, out ILSMImporter importer);
    }

    /// <summary>
    /// Start plus size describe one tile's rectangle.
    /// </summary>
    public struct LSMTileInfo
    {
        public int StartX;
        public int StartY;
        public int Width;
        public int Height;
        public int LsmMIndex;
    }

    public struct LSMSceneInfo
    {
        public int StartX;
        public int StartY;
        public double StagePosX;
        public double StagePosY;
    }

    public interface ILSMImporter : IDisposable
    {
        SubsetBounds GetBounds();

        PixelType GetPixelType(int channelNo);

        bool IsTiledImage();

        IEnumerable<LSMTileInfo> GetTileInfo();

        IList<LSMSceneInfo> GetSceneInfo();

        void SetDocumentMetadata(ImageDocument imageDocument);

        void ReadImage(LSMReadImageInfo info);

        BitmapSource GetThumbnail(string fileName);

        void SetDisplaySetting(CyriTix.ImageDocument imageDocument);

        void SetScaling(Zenlelio.Micro.Document.Scaling scaling);

        void SetSubBlockMetaInfo(ImageSubBlock subBlock, SubsetBounds b);
    }
} 
