/*
 * Gives scripts one entry point to the light-microscopy containers for adjustment, utilities,
 * filtering and transformation, each created on first access and shared through static fields. The
 * internal ProcessingCore is the single processing core that the alignment and image-generation
 * helpers call.
 */
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// A common container class for image processing methods.
    /// </summary>
    public class ZenProcessingLM : ZenProcessing
    {
        #region Members
        /// <summary>
        /// Static, so every ZenProcessingLM instance sees the same containers and core; each stays
        /// null until its property is first read.
        /// </summary>
        static ProcessingLMCore processingCore;
        static TransformationLM transformation;
        static FilteringLM filtering;
        static UtilitiesLM utilities;
        static AdjustLM adjust;
        #endregion Members

        #region Properties
        /// <summary>
        /// Container class for adjustment methods.
        /// </summary>
        public new AdjustLM Adjust
        {
            // The new modifier hides the base property, so a caller holding a ZenProcessing
            // reference gets the base container instead of this one.
            get { if (adjust == null) adjust = new AdjustLM(); return adjust; }
        }

        /// <summary>
        /// Container class for utilities.
        /// </summary>
        public new UtilitiesLM Utilities
        {
            get { if (utilities == null) utilities = new UtilitiesLM(); return utilities; }
        }

        /// <summary>
        /// Container class for filtering.
        /// </summary>
        public new FilteringLM Filter
        {
            get { if (filtering == null) filtering = new FilteringLM(); return filtering; }
        }

        /// <summary>
        /// Container class for transformations.
        /// </summary>
        public new TransformationLM Transformation
        {
            get { if (transformation == null) transformation = new TransformationLM(); return transformation; }
        }

        /// <summary>
        /// The shared processing core that runs the light microscopy processing functions.
        /// </summary>
        internal static ProcessingLMCore ProcessingCore
        {
            get { if (processingCore == null) processingCore = new ProcessingLMCore(); return processingCore; }
        }
        #endregion Properties
    }
}
