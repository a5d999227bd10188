/*
 * Runs Rank with the rank fixed to the middle position of the kernel volume, recomputed from the
 * current kernel sizes before every execution, and hides the rank setting from the user.
 */
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Defines a median image processing function.
    /// </summary>
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("Median", "Performs a median operations which smoothes the image by maintaining edges.")]
    public class Median : Rank
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Median" /> class.
        /// </summary>
        public Median()
        {
            //Rank value not visible
            Metadata["RankValue"].ShowAll = ShowAllMode.HiddenInitial;
        }

        /// <summary>
        /// Inside Median this private property hides the inherited RankValue, so the computed rank
        /// has to be written through base.RankValue, which is what Rank's primitive builders read.
        /// </summary>
        [UsedImplicitly]
        private int RankValue { get; set; }

        #region IImageProcessingFunction

        protected override void PreExecuteOverride()
        {
            // The rank must be set before the base pre-execution work so the run uses the current
            // kernel sizes.
            UpdateRankValue();
            base.PreExecuteOverride();
        }

        #region Helpers
        private void UpdateRankValue()
        {
            // The middle of a 1-based ranking: 3x3 gives (9+1)/2 = 5 and 3x3x3 gives (27+1)/2 =
            // 14.
            base.RankValue = IsMultiDimensional ? (KernelSizeX * KernelSizeY * KernelSize3rd + 1) / 2
                                  : (KernelSizeX * KernelSizeY + 1) / 2;
        }
        #endregion

        #endregion
    }
}
