namespace Zenlelio.Micro.Analyzing.Expression
{
    using Measurement;
    using Zenlelio.Micro.Analyzing.Measurement;

    /// <summary>
    /// ExpressionProcessorGeBase
    /// </summary>
    internal abstract class ExpressionProcessorGeBase
    {
        #region Public

        /// <summary>
        /// The table.
        /// </summary>
        public FeatureWriterX Table;

        #endregion
    }
}
