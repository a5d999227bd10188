/*
 * Holds the accumulator state of one image expression processor: three long and three double
 * scalars, three 256-entry histograms created on first read, the flags naming the histograms a
 * formula uses, and an optional condition processor. InitializeVariables resets all scalars but
 * replaces only the flagged histograms, so VariableFlags must be set before it is called for the
 * reset to cover them. The generated code reads and writes these members between runs.
 */
namespace Zenlelio.Micro.Analyzing.Expression
{
    /// <summary>
    /// Baseclass for Ip expression processing.
    /// </summary>
    public abstract class ExpressionProcessorIpBase
    {
        #region Private

        /// <summary>
        /// The histogram array 1
        /// </summary>
        private long[] histogramLong1;

        /// <summary>
        /// The histogram array 2
        /// </summary>
        private long[] histogramLong2;

        /// <summary>
        /// The histogram array 3
        /// </summary>
        private long[] histogramLong3;
        #endregion

        /// <summary>
        /// Gets or sets the variable long1.
        /// </summary>
        /// <value>
        /// The variable training long1.
        /// </value>
        public long VariableLong1 { get; set; }

        /// <summary>
        /// Gets or sets the variable long2.
        /// </summary>
        /// <value>
        /// The variable training long2.
        /// </value>
        public long VariableLong2 { get; set; }

        /// <summary>
        /// Gets or sets the variable long3.
        /// </summary>
        /// <value>
        /// The variable training long3.
        /// </value>
        public long VariableLong3 { get; set; }

        /// <summary>
        /// Gets or sets the variable double1.
        /// </summary>
        /// <value>
        /// The variable double1.
        /// </value>
        public double VariableDouble1 { get; set; }

        /// <summary>
        /// Gets or sets the variable double2.
        /// </summary>
        /// <value>
        /// The variable training double2.
        /// </value>
        public double VariableDouble2 { get; set; }

        /// <summary>
        /// Gets or sets the variable double3.
        /// </summary>
        /// <value>
        /// The variable double3.
        /// </value>
        public double VariableDouble3 { get; set; }


        /// <summary>
        /// Gets the histogram array 1.
        /// </summary>
        /// <value>
        /// The histogram long1.
        /// </value>
        public long[] HistogramLong1
        {
            get
            {
                // Reading never returns null. The first read allocates 256 zeroed entries, and
                // later reads return that same array, so writes through the returned reference
                // accumulate across calls.
                if (histogramLong1 == null)
                {
                    histogramLong1 = new long[256];
                }
                return histogramLong1;
            }
        }

        /// <summary>
        /// Gets the histogram array 2.
        /// </summary>
        /// <value>
        /// The histogram long2.
        /// </value>
        public long[] HistogramLong2
        {
            get
            {
                if (histogramLong2 == null)
                {
                    histogramLong2 = new long[256];
                }
                return histogramLong2;
            }
        }

        /// <summary>
        /// Gets the histogram array 3.
        /// </summary>
        /// <value>
        /// The histogram long3.
        /// </value>
        public long[] HistogramLong3
        {
            get
            {
                if (histogramLong3 == null)
                {
                    histogramLong3 = new long[256];
                }
                return histogramLong3;
            }
        }

        /// <summary>
        /// Gets or sets the variableFlags.
        /// </summary>
        /// <value>The variableFlags.</value>
        public ProcessorIpVariableFlags VariableFlags { get; set; }

        /// <summary>
        /// Gets or sets the processor.
        /// </summary>
        /// <value>
        /// The processor.
        /// </value>
        protected IExpressionProcessor Processor { get; set; }

        /// <summary>
        /// Initializes the variables.
        /// </summary>
        public void InitializeVariables()
        {
            // Scalars are zeroed on every call, whatever the flags say.
            VariableLong1 = 0L;
            VariableLong2 = 0L;
            VariableLong3 = 0L;
            VariableDouble1 = 0;
            VariableDouble2 = 0;
            VariableDouble3 = 0;

            // Only flagged histograms are replaced with new zeroed arrays. Unflagged ones keep
            // their earlier counts, or stay null until first read. Because the array is replaced
            // rather than cleared, a reference fetched before this call still points to the old
            // counts.
            if ((VariableFlags & ProcessorIpVariableFlags.HistogramLong1) != 0)
            {
                histogramLong1 = new long[256];
            }

            if ((VariableFlags & ProcessorIpVariableFlags.HistogramLong2) != 0)
            {
                histogramLong2 = new long[256];
            }

            if ((VariableFlags & ProcessorIpVariableFlags.HistogramLong3) != 0)
            {
                histogramLong3 = new long[256];
            }
        }
    }

}
