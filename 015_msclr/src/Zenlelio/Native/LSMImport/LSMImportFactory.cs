/*
 * Creates importers for confocal image files. CZenLSMImporter holds native pointers to an image
 * import, the image, a thumbnail and a CLSMImageInfo block. Its metadata methods copy scaling,
 * display and hardware settings from the image into an ImageDocument through that info block.
 * Disposal and finalization both lead to InternalDispose, which receives a flag telling which path
 * called it.
 */
using System;

using CyriTix;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Native.LSMImport
{
    internal class CLSMImportFactory : ILSMImportFactory
    {
        public CLSMImportFactory()
        {
        }

        /// <summary>
        /// Returns false, with no importer, when Initialize can't read the file.
        /// </summary>
        public virtual bool CreateLSMImporter(String fileName, bool delayFullLoad, out ILSMImporter importer)
        {
            CZenLSMImporter newImp = new CZenLSMImporter();
            bool initialized = newImp.Initialize(fileName, delayFullLoad);

            importer = initialized ? newImp : null;
            return initialized;
        }
    }

    internal partial class CZenLSMImporter : ILSMImporter
    {
        private unsafe ZENImp.IAimImageImport* pIAIMImport;
        private unsafe ZEN.IAimImage* pAIMImage;
        private unsafe ZEN.IAimImageBitmap* pThumbnail;
        private unsafe CLSMImageInfo* pLSMImgInfo;
        private bool fullSizeLoadDone;

        public unsafe CZenLSMImporter()
        {
            pIAIMImport = null;
            pAIMImage = null;
            pThumbnail = null;
            fullSizeLoadDone = false;

            // Raw native memory is allocated first and then constructed in place. If construction
            // throws, the finally block frees the raw memory so nothing leaks. If the allocation
            // returns null, pLSMImgInfo stays null.
            CLSMImageInfo* newLSMInfo = (CLSMImageInfo*)NativeMethods.New(96u);
            bool constructed = false;
            CLSMImageInfo* lsmInfo;
            try
            {
                lsmInfo = newLSMInfo != null ? NativeMethods.ConstructLSMImageInfo(newLSMInfo) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    NativeMethods.Delete((void*)newLSMInfo);
            }

            pLSMImgInfo = lsmInfo;
        }

        ~CZenLSMImporter()
        {
            Dispose(false);
        }

        private void ReleaseOnDispose()
        {
            InternalDispose(true);
        }

        private void ReleaseOnFinalize()
        {
            InternalDispose(false);
        }

        public virtual unsafe bool IsTiledImage()
        {
            return NativeMethods.IsTiledImage(pLSMImgInfo);
        }

        public virtual unsafe bool IsMultiPositionImage()
        {
            return NativeMethods.IsMultiPositionImage(pLSMImgInfo);
        }

        /// <summary>
        /// The three reads run in a fixed order: scaling, then display, then hardware list. Each
        /// pairs pAIMImage with the matching part of the info block and writes the result into the
        /// same ImageDocument.
        /// </summary>
        public virtual unsafe void SetDocumentMetadata(ImageDocument imageDocument)
        {
            NativeMethods.ReadImageDocumentScalingInformation(pAIMImage, NativeMethods.GetScalingInformation(pLSMImgInfo), imageDocument);
            NativeMethods.ReadImageDocumentDisplaySetting(pAIMImage, NativeMethods.GetDisplaySetting(pLSMImgInfo), imageDocument);
            NativeMethods.ReadImageDocumentHardwareSettingList(pAIMImage, NativeMethods.GetHardwareSettingList(pLSMImgInfo), imageDocument);
        }

        public virtual unsafe void SetSubBlockMetaInfo(ImageSubBlock subBlock, SubsetBounds b)
        {
            NativeMethods.ReadImageTilePosition(pAIMImage, b, subBlock);
        }

        protected void CheckState()
        {
        }

        /// <summary>
        /// Dispose passes true and the finalizer passes false, and that flag is what
        /// InternalDispose finally receives.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseOnDispose();
            }
            else
            {
                ReleaseOnFinalize();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
