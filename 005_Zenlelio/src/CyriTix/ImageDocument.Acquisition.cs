namespace CyriTix
{
    /// <summary>
    /// What the acquisition reads and sets on its documents.
    /// </summary>
    public partial class ImageDocument
    {
        private bool isConfirmKeepOnCloseRequired = true;

        /// <summary>
        /// Whether the user is to be asked to keep the document when it is closed: the acquisition clears
        /// it on documents it replaces or closes itself (a snap replaced by its tiles/physiology copy, a
        /// reference image exchanged), so that those close without a question.
        /// </summary>
        public bool IsConfirmKeepOnCloseRequired
        {
            get
            {
                return this.isConfirmKeepOnCloseRequired;
            }

            set
            {
                this.isConfirmKeepOnCloseRequired = value;
            }
        }

        /// <summary>
        /// Bytes of image data the document's sub blocks hold (0 while none has data).
        /// </summary>
        public long DataSize
        {
            get
            {
                long size = 0;
                foreach (ImageSubBlock subBlock in this.SubBlocks)
                {
                    size += subBlock.DataSize;
                }

                return size;
            }
        }
    }
}
