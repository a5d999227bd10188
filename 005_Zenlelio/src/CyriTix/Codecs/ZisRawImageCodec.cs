using System;
using System.IO;
using Zenlelio.Micro;

namespace CyriTix.Codecs
{
    /// <summary>
    /// The codec of CZI (ZISRAW) files: opens the sub blocks, the metadata and the attachments of
    /// a file into an <see cref="ImageDocument"/> through <see cref="ZisRawFile"/>, loads the
    /// pixels of a sub block when they are first accessed, and saves a document as a CZI file.
    /// </summary>
    public class ZisRawImageCodec : ImageCodec
    {
        /// <summary>
        /// The extension of CZI files.
        /// </summary>
        public static readonly string Extension = ".czi";

        /// <summary>
        /// The file the sub blocks of the attached document are read from.
        /// </summary>
        private ZisRawFile file;

        private string fileName;

        public ZisRawImageCodec()
        {
            this.Capabilities = CodecCapabilities.CanAppendSubBlocksInplace | CodecCapabilities.CanUpdateMetadataInplace;
        }

        /// <summary>
        /// Gets the progress of a running save.
        /// </summary>
        public ProgressInfo GetProgressInfo()
        {
            return ((IGetProgressInfo)this).GetProgressInfo();
        }

        /// <summary>
        /// Reads the sub block directory, the metadata and the attachments. The pixels of each sub
        /// block stay in the file until the sub block is accessed.
        /// </summary>
        protected override void OpenCore(string fileName, ImageOpeningOptions options)
        {
            var document = this.GetImageDocument();
            this.CloseFile();

            var newFile = new ZisRawFile();
            newFile.Open(fileName);
            this.file = newFile;
            this.fileName = Path.GetFullPath(fileName);

            foreach (object handle in this.file.GetSubBlockHandles())
            {
                var subBlock = new ImageSubBlock();
                this.file.InitializeSubBlock(handle, subBlock);
                subBlock.SetDecoder(this, handle);
                document.SubBlocks.Add(subBlock);
            }

            string xml = this.file.ReadMetadata();
            if (!string.IsNullOrEmpty(xml))
            {
                // The metadata is stored as the element Metadata of an ImageDocument element (see
                // ZisRawFile.WriteMetadata).
                XStorage.Parse(xml).LoadElementData("Metadata", document.Metadata);
            }

            foreach (object handle in this.file.GetAttachmentHandles())
            {
                document.Attachments.Add(this.file.ReadAttachment(handle));
            }

            this.OnOpened(options);
        }

        /// <summary>
        /// Writes the sub blocks (uncompressed), the metadata and the attachments of the attached
        /// document to a new file.
        /// </summary>
        protected override void SaveCore(string fileName, ImageSavingOptions options)
        {
            var document = this.GetImageDocument();
            string fullName = Path.GetFullPath(fileName);
            bool isOpenFile = this.file != null && string.Equals(fullName, this.fileName, StringComparison.OrdinalIgnoreCase);
            if (isOpenFile)
            {
                // The file is rewritten, so the pixels still in it are loaded first.
                foreach (ImageSubBlock subBlock in document.SubBlocks)
                {
                    subBlock.BeginImageDataAccess();
                }

                this.CloseFile();
            }

            using (var output = new ZisRawFile())
            {
                output.Create(fullName, 0, 0, 0, ZisRawFileCreationFlags.Truncate);
                int count = document.SubBlocks.Count;
                for (int index = 0; index < count; index++)
                {
                    output.AppendSubBlock(document.SubBlocks[index], 0, ZisRawCompression.Uncompressed);
                    this.SetProgressInfo(100.0 * (index + 1) / (count + 1), null);
                }

                output.WriteMetadata(document.Metadata);
                foreach (BinaryData attachment in document.Attachments)
                {
                    output.WriteAttachment(attachment);
                }

                output.Flush();
            }

            if (isOpenFile)
            {
                foreach (ImageSubBlock subBlock in document.SubBlocks)
                {
                    subBlock.ResetDecoder(this);
                }
            }

            this.SetProgressInfo(100, null);
        }

        protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
        {
            bool keepEncoded = Equals(decoderData, DecoderAdditionalData.KeepEncoded);
            this.file.ReadSubBlockPixels(codecParameters, subBlock, decoderData, keepEncoded);
        }

        protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
        {
            this.file.ReadSubBlockMetadata(codecParameters, subBlock);
        }

        protected override void DisposeCore(bool disposing)
        {
            this.CloseFile();
        }

        private void CloseFile()
        {
            if (this.file != null)
            {
                this.file.Close();
                this.file = null;
                this.fileName = null;
            }
        }
    }
}
