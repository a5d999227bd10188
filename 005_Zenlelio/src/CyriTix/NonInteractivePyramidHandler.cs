/*
 * Settles every pyramid question without asking: images above the upper limits or with stale
 * pyramids always go to Pyramidize, and large images are pyramidized or skipped depending on the
 * flag given to the constructor.
 */
namespace CyriTix
{
    /// <summary>
    /// An alternative representation of the PyramidHandler that does not address the user for input.
    /// </summary>
    public sealed class NonInteractivePyramidHandler : PyramidHandler
    {
        private bool pyramidizeLargeImages;

        public NonInteractivePyramidHandler(bool pyramidizeLargeImages)
            : base(GetDefaultPyramidizer())
        {
            this.pyramidizeLargeImages = pyramidizeLargeImages;
        }

        protected override void AddHugeImageToQueue(ImageDocument doc)
        {
            this.Pyramidize(doc);
        }

        protected override void AddLargeImageToQueue(ImageDocument doc)
        {
            if (this.pyramidizeLargeImages)
            {
                this.Pyramidize(doc);
            }
            else
            {
                this.DoNotPyramidize(doc);
            }
        }
    }
}
