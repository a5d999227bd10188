/*
 * The ordered steps of a Sequence2d (and of SequenceBase2d, the function that runs it on each
 * tile): every step reads what the step before wrote, so the sequence needs the sum of the steps'
 * borders, and it takes a pixel type only when every step takes it.
 */

namespace CyriTix.Primitives
{
    /// <summary>
    /// Ordered collection of one-input, one-output 2D primitives.
    /// </summary>
    public class ImageProcessingPrimitive2d1In1OutCollection : ImageProcessingPrimitiveCollection<ImageProcessingPrimitive2d1In1Out, ImageProcessingPrimitive2d1In1OutCollection>
    {
        /// <summary>
        /// The border that the whole sequence needs around its input: each step shrinks the
        /// images by its own border, so the borders add up; the first step's mode fills it.
        /// </summary>
        public Image2dBorder GetBorder()
        {
            Image2dBorder border = Image2dBorder.Empty;
            bool first = true;
            foreach (ImageProcessingPrimitive2d1In1Out primitive in this)
            {
                Image2dBorder step = primitive.GetBorder2d();
                if (first)
                {
                    border = new Image2dBorder(0, 0, 0, 0, step.Mode);
                    first = false;
                }
                border.left += step.left;
                border.top += step.top;
                border.right += step.right;
                border.bottom += step.bottom;
            }
            return border;
        }
    }
}
