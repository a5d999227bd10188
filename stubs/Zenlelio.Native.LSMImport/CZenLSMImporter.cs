// Stand-in for the native half of the LSM importer (015 LSMImportFactory.cs holds the managed half): without the native AIM import library no LSM file can be read, so opening one fails (Initialize reports that it read nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Native.LSMImport
{
    internal partial class CZenLSMImporter
    {
        private const string NoReader = "Reading LSM files needs the native AIM import library, which is not installed.";

        /// <summary>
        /// Opens the file: false (nothing read) for every file, present or missing, as there is no native reader.
        /// </summary>
        internal bool Initialize(string fileName, bool delayFullLoad)
        {
            return false;
        }

        /// <summary>
        /// Frees the info block (both paths: nothing else is held without the native reader).
        /// </summary>
        private unsafe void InternalDispose(bool disposing)
        {
            if (pLSMImgInfo != null)
            {
                NativeMethods.Delete(pLSMImgInfo);
                pLSMImgInfo = null;
            }
            pIAIMImport = null;
            pAIMImage = null;
            pThumbnail = null;
        }

        public virtual SubsetBounds GetBounds()
        {
            throw new NotSupportedException(NoReader);
        }

        public virtual PixelType GetPixelType(int channelNo)
        {
            throw new NotSupportedException(NoReader);
        }

        public virtual IEnumerable<LSMTileInfo> GetTileInfo()
        {
            throw new NotSupportedException(NoReader);
        }

        public virtual IList<LSMSceneInfo> GetSceneInfo()
        {
            throw new NotSupportedException(NoReader);
        }

        public virtual void ReadImage(LSMReadImageInfo info)
        {
            throw new NotSupportedException(NoReader);
        }

        public virtual BitmapSource GetThumbnail(string fileName)
        {
            throw new NotSupportedException(NoReader);
        }

        public virtual void SetDisplaySetting(ImageDocument imageDocument)
        {
            throw new NotSupportedException(NoReader);
        }

        public virtual void SetScaling(Zenlelio.Micro.Document.Scaling scaling)
        {
            throw new NotSupportedException(NoReader);
        }
    }
}
