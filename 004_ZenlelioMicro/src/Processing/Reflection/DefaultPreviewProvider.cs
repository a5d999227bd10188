/*
 * Prepares a processing step for a preview limited to a region of interest. After the arguments
 * are checked, an ImageProcessingFunction receives the region as RoiBounds. Any other function
 * instead has its first input image property replaced by a wrapper cropped to the region. The
 * function object is changed in place and then returned.
 */
using System;
using System.Linq;
using System.Threading;

using CyriTix;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
	public class DefaultPreviewProvider : IPreviewProvider
	{
        public GeneralizedFunction GetPreviewFunction(GeneralizedFunction function, double scale,
            SubsetBounds roiBounds, CancellationToken token)
        {
            CheckArgs(function, scale, roiBounds);

            var imageProcessingFunction = function.CoreFunction as ImageProcessingFunction;
            if (imageProcessingFunction != null)
                imageProcessingFunction.RoiBounds = roiBounds;
            else
                CropPrimaryInput(function, roiBounds);

            return function;
        }

        internal static void CheckArgs(GeneralizedFunction function, double scale, SubsetBounds roiBounds)
        {
            if (function == null)
                throw new ArgumentNullException("function");

            // Written as negated comparisons so that NaN is rejected too: only values in (0, 1]
            // pass, e.g. 0.5 passes and 0 or 1.5 throws.
            if ( !(scale > 0) || !(scale <= 1) )
                throw new ArgumentOutOfRangeException("scale");

            if (roiBounds == null)
                throw new ArgumentNullException("roiBounds");
        }

        private static void CropPrimaryInput(GeneralizedFunction function, SubsetBounds roiBounds)
        {
            var primaryInput = function.FunctionProperties.Where(p => p.IsInputImage()).FirstOrDefault();
            if ( primaryInput != null && primaryInput.Value != null)
            {
                var originalDoc = (ImageDocument)primaryInput.Value;
                // The wrapper keeps only sub-blocks that intersect the region, and ChangeBounds
                // then sets its bounds to the region itself.
                var croppedDoc = new ImageDocumentWrapper( originalDoc, b => roiBounds.IntersectsWith(b.Bounds, true) );
                croppedDoc.ChangeBounds(roiBounds);

                primaryInput.Value = croppedDoc;
            }
        }
    }
}
