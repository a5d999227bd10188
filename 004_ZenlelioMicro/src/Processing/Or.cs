/*
 * Sets the shared DyadicBoolean operation to bitwise Or; all processing happens in the base class.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Or function for <see cref="Image2d"/>
    /// </summary>
    [Function("Or", "performs a bit-by-bit OR calculation for the Input1 and Input2 images. This function can be used to combine binary masks or regions.")]
    public class Or : DyadicBoolean
    {
        /// <summary>
        /// Initializes the <see cref="Or"/> class.
        /// </summary>
        public Or()
        {
            // Lower-case name matched by the base switch; any other string would fall back to And.
            Operation = "or";
        }
    }
}
