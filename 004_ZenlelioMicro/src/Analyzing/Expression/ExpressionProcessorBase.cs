namespace Zenlelio.Micro.Analyzing.Expression
{
    using Measurement;
    using Zenlelio.Micro.Analyzing.Measurement;

    /// <summary>
    /// The base expression processor.
    /// </summary>
    public abstract class ExpressionProcessorBase
    {
        /// <summary>
        /// Gets or sets the feature writer.
        /// </summary>
        /// <value>The feature writer.</value>
        public IFeatureWriter FeatureWriter { get; set; }

        /// <summary>
        /// Gets or sets the shape writer.
        /// </summary>
        /// <value>The shape writer.</value>
        public IFeatureWriter ShapeWriter { get; set; }

        /// <summary>
        /// Gets the feature writers.
        /// </summary>
        public IFeatureWriter[] FeatureWriters { get; set; }

        /// <summary>
        /// Gets the shape writers.
        /// </summary>
        public IFeatureWriter[] ShapeWriters { get; set; }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key { get; set; }
    }
}
