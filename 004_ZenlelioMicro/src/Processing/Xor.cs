/*
 * Sets the shared DyadicBoolean operation to bitwise Xor; all processing happens in the base
 * class.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Xor function for <see cref="Image2d"/>
    /// </summary>
    [Function("Xor", "Performs a bit-by-bit Xor calculation for the Input1 and Input2 images. This function can be used to combine binary masks or regions.")]
    public class Xor : DyadicBoolean
    {
        /// <summary>
        /// Initializes the <see cref="Xor"/> class.
        /// </summary>
        public Xor()
        {
            // Must be the lower-case name the base switch expects, or And is used instead.
            Operation = "xor";
        }
    }
}
