/*
 * Computes Zernike coefficients for an image and keeps them in a hashtable that other code reads
 * after running this function. ZernikeCorrection runs it as a sub-function on a resampled copy and
 * then looks up coefficients for each tile. The table is emptied at the start of every run, so it
 * holds only the latest execution's results. Lookup keys come from KeyFromSubsetBounds, which
 * drops the X and Y position so that bounds differing only in position share one key.
 */
#region Using directives

using System;
using System.Collections;
using System.Linq;
using System.Text;
using static Zenlelio.Micro.Algorithm.ZernikeFit;
using Zenlelio.Micro.Algorithm;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Function for the calculation of Zernike co-efficients from an input image.
    /// </summary>
    [Function("ZernikeCoefficients", "Calculates the Zernike coefficients.")]
    public class ZernikeCoefficients : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZernikeCoefficients"/> class.
        /// </summary>
        public ZernikeCoefficients()
        {
            ExpansionDegree = 0;
            AutomaticRadiusMode = AutomaticRadiusModes.Diagonal;

            // One input slot and one output slot are registered so the base class can address the
            // first input and the first output.
            InputImages.Add(null);
            OutputImages.Add(null);

            // Metadata limits the editable ExpansionDegree to 0 through 4 in steps of 1, matching
            // the range ZernikeCorrection offers.
            Metadata.Add(new FunctionPropertyMetadata("ExpansionDegree", new RangeMetadata(0, 4, 1)));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                             "AutomaticRadiusMode",
                             new MetadataListItemCollection(new object[]
                                                    {
                                                        AutomaticRadiusModes.Diagonal, 
                                                        "@ZernikeCorrection_AutomaticRadiusDiagonal|Diagonal",
                                                        AutomaticRadiusModes.Maximum, 
                                                        "@ZernikeCorrection_AutomaticRadiusMaximum|Maximum",
                                                        AutomaticRadiusModes.Minimum,
                                                        "@ZernikeCorrection_AutomaticRadiusMinimum|Minimum"
                                                    }),
                             AutomaticRadiusModes.Diagonal,
                             default(ShowAllMode)));
            // Tiling and ROI processing are switched off, so the image is handled in one piece.
            TileMode = Image2dTileMode.TileAny;
            UseTiling = false;

            CanRoiProcessing = false;
        }

        #region Function properties...

        /// <summary>
        /// Gets or sets the expansion degree of the zernike function.
        /// </summary>
        [FunctionProperty]
        public int ExpansionDegree { get; set; }

        /// <summary>
        /// Gets or sets the AutomaticRadiusMode.
        /// </summary>
        [FunctionProperty]
        public AutomaticRadiusModes AutomaticRadiusMode { get; set; }

        #endregion

        #region Public methods...

        /// <summary>
        /// The reference is readonly, so ResultCoefficients always hands out this same instance. A
        /// caller that keeps it will see it cleared by the next run.
        /// </summary>
        private readonly Hashtable resultCoefficients = new Hashtable();

        /// <summary>
        /// Gets ResultCoefficients.
        /// </summary>
        public Hashtable ResultCoefficients
        {
            get { return resultCoefficients; }
        }

        #region ImageProcessingFunction Overrides...        
        /// <summary>
        /// Determines whether this instance can process the specified pixel type.
        /// </summary>
        /// <param name="pixelType"></param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Checks against ZernikeCorrection2d, so this function accepts the same pixel types as
            // ZernikeCorrection.
            return new ZernikeCorrection2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Gets key identifier of an SubsetBounds. Omits the X and Y position.
        /// </summary>
        /// <param name="subsetBounds">Subsetbounds to hash.</param>
        /// <returns>Key independent of the X and Y position.</returns>
        public static string KeyFromSubsetBounds(SubsetBounds subsetBounds)
        {
            // Splits the bounds' string form on spaces and discards empty pieces caused by
            // repeated spaces. It drops every token starting with X or Y and joins the rest with
            // no separator. Example: the tokens "X0", "Y0" and "Z2" give "Z2".
            string[] inputBounds = subsetBounds.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sb = new StringBuilder();

            foreach (var item in inputBounds.Where(s => !s.StartsWith("X") && !s.StartsWith("Y")))
            {
                sb.Append(item);
            }

            string resulting = sb.ToString();

            // If every token was removed, the key is "*". ZernikeCorrection treats that key as
            // matching any tile.
            return string.IsNullOrEmpty(resulting) ? "*" : resulting;
        }

        /// <summary>
        /// Pre execute.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            // Cleared after the base step so coefficients from an earlier run never remain in this
            // run's table.
            resultCoefficients.Clear();
        }

        /// <summary>
        /// Returns the border size.
        /// </summary>
        /// <returns></returns>
        protected override Image2dBorder GetBorder2d()
        {
            // The border comes from a primitive carrying the current ExpansionDegree, so it
            // follows that setting.
            return Get2dPrimitive().GetBorder2d();
        }

        #endregion

        #endregion

        #region Internal and private methods...

        private ZernikeCoefficients2d Get2dPrimitive()
        {
            return new ZernikeCoefficients2d
            {
                ExpansionDegree = ExpansionDegree
            };
        }

        #endregion
    }
}
