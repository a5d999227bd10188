/*
 * The output preparation of HeightTextureMapping (absent): the output takes the input's pixel
 * type and the input's bounds with one Z plane (the primitive's GetBounds), and the input's
 * metadata. An output that already has these bounds and pixel type is kept as it is.
 */
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public partial class HeightTextureMapping
    {
        sealed partial class Executer
        {
            public void InitializeOutput()
            {
                var bounds = primitive2d.GetBounds(Input.Bounds);
                var document = Output as ImageDocument;
                if (document == null)
                {
                    return;
                }

                if (document.PixelType == Input.PixelType && document.Bounds != null && document.Bounds.SequenceEqual(bounds))
                {
                    return;
                }

                document.Initialize(Input.PixelType, bounds);
                var inputDocument = Input as ImageDocument;
                if (inputDocument != null)
                {
                    document.SetMetadata(inputDocument.Metadata.Clone());
                }
            }
        }
    }
}
