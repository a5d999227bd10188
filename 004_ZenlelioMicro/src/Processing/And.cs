/*
 * Sets the shared DyadicBoolean operation to bitwise And, the mode used for masking; the base
 * class does all processing.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Computes the logical AND of two images.
    /// </summary>
    [Function("And", 
        "Performs a bit-by-bit AND calculation for the input images (Input1 " 
        + "and Input2). This function is particularly useful for the masking of"
        + " images."
        )]
    public class And : DyadicBoolean
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public And()
        {
            // Lower-case name matched by the base switch.
            Operation = "and";
        }
    }
}
