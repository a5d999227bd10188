/*
 * The ordered steps of a Sequence3d (and of SequenceBase3d, the function that runs it on each
 * tile): every step reads what the step before wrote, so the sequence needs the sum of the steps'
 * borders, and it takes a pixel type only when every step takes it.
 */

namespace CyriTix.Primitives
{
    /// <summary>
    /// Ordered collection of one-input, one-output 3D primitives.
    /// </summary>
    public class ImageProcessingPrimitive3d1In1OutCollection : ImageProcessingPrimitiveCollection<ImageProcessingPrimitive3d1In1Out, ImageProcessingPrimitive3d1In1OutCollection>
    {
        /// <summary>
        /// The border that the whole sequence needs around its input: each step shrinks the
        /// images by its own border, so the borders add up; the first step's mode fills it.
        /// </summary>
        public Image3dBorder GetBorder()
        {
            Image3dBorder border = Image3dBorder.Empty;
            bool first = true;
            foreach (ImageProcessingPrimitive3d1In1Out primitive in this)
            {
                Image3dBorder step = primitive.GetBorder3d();
                if (first)
                {
                    border = new Image3dBorder(0, 0, 0, 0, 0, 0, step.Mode);
                    first = false;
                }
                border.left += step.left;
                border.top += step.top;
                border.front += step.front;
                border.right += step.right;
                border.bottom += step.bottom;
                border.back += step.back;
            }
            return border;
        }
    }
}
