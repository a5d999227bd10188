/*
 * A reduced copy of an image: a new document with the pixels of the source shrunk by the given
 * scale (0 < scale <= 1) through the Shrink function, its scaling and bounds following. The
 * scripting API's ZenImage.CreateScaledImage wraps it.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Application
{
    public partial class DocumentContainerArea
    {
        /// <summary>
        /// Creates a new image document holding <paramref name="source"/> shrunk by
        /// <paramref name="scale"/>; a scale outside (0, 1] throws ArgumentOutOfRangeException.
        /// </summary>
        public static ImageDocument CreateReducedCZI(ImageDocument source, double scale)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            ImageDocument output = new ImageDocument();
            try
            {
                using (Shrink shrink = new Shrink())
                {
                    shrink.Input = source;
                    shrink.Output = output;
                    shrink.Scale = scale;
                    shrink.Execute();
                    if (shrink.LastError != null)
                    {
                        if (shrink.LastError is OperationCanceledException)
                        {
                            throw new OperationCanceledException(shrink.LastError.Message, shrink.LastError);
                        }

                        throw new ImageProcessingException("Shrink", shrink.LastError.Message, shrink.LastError);
                    }
                }

                return output;
            }
            catch (Exception)
            {
                output.Dispose();
                throw;
            }
        }
    }
}
