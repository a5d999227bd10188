/*
 * Pairs a compiled IExpressionProcessorGe with a dictionary mapping names to integer ids. The
 * constructor stores both references as given, with no copy and no null check, and both can be
 * replaced later through their setters.
 */
namespace Zenlelio.Micro.Analyzing.Expression
{
    using System.Collections.Generic;

    /// <summary>
    /// MeasureProcessorGe.
    /// </summary>
    internal class MeasureProcessorGe
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureProcessorGe"/> class.
        /// </summary>
        /// <param name="ids">The ids</param>
        /// <param name="compiledProcessor">The compiled processor.</param>
        public MeasureProcessorGe(Dictionary<string, int> ids, IExpressionProcessorGe compiledProcessor)
        {
            this.IExpressionProcessorGe = compiledProcessor;
            // The caller's dictionary instance is kept, so later changes the caller makes to it
            // are seen here.
            IDs = ids;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the compiled processor.
        /// </summary>
        /// <value>The compiled processor.</value>
        public IExpressionProcessorGe IExpressionProcessorGe { get; set; }

        /// <summary>
        /// Gets or sets the ids.
        /// </summary>
        /// <value>
        /// The ids.
        /// </value>
        public Dictionary<string, int> IDs { get; set; }

        #endregion
    }
}
