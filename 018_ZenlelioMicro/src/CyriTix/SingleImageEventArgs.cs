// Added (absent from the first commit): the arguments of a camera's AcquireSnapImageCompleted event: the image document that the snap gave (null when none).
using System;

namespace CyriTix
{
    public class SingleImageEventArgs : EventArgs
    {
        public SingleImageEventArgs(ImageDocument imageDocument)
        {
            this.ImageDocument = imageDocument;
        }

        public ImageDocument ImageDocument { get; private set; }
    }
}
