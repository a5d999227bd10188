/*
 * Region-based sibling of the plain processor base, and the base class of the generated
 * ExpressionProcessorIpReg (through ExpressionProcessorIpRegBase1). It keeps the same scalars,
 * lazily created histograms and flags, plus the regions whose chords Calculate walks and an
 * optional condition processor that can exclude regions. The generated Initialize calls BaseInit
 * to store the regions, and InitializeVariables should be called before a run to zero the
 * accumulators.
 */
namespace Zenlelio.Micro.Analyzing.Expression
{
    using Zenlelio.Micro.Analyzing.Regions;
    using Measurement;
    using Zenlelio.Micro.Analyzing.Measurement;

    /// <summary>
    /// Array addressing base calss for region 2d processing.
    /// </summary>
    public abstract class ExpressionProcessorIpRegBase
    {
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

        /// <summary>
        /// Gets or sets the variable long1.
        /// </summary>
        /// <value>The variable long1.</value>
        public long VariableLong1 { get; set; }

        /// <summary>
        /// Gets or sets the variable long2.
        /// </summary>
        /// <value>The variable long2.</value>
        public long VariableLong2 { get; set; }

        /// <summary>
        /// Gets or sets the variable long3.
        /// </summary>
        /// <value>The variable long3.</value>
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
        /// The variable double2.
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
                // The array is allocated with 256 zeroed entries on first read and the same
                // instance is returned afterwards, so the formula's element writes persist in the
                // property.
                if (histogramLong1 == null)
                {
                    histogramLong1 = new long[256];
                }
                return histogramLong1;
            }
        }

        /// <summary>
        /// Gets histogram array 2.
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
        /// Gets or sets the regions.
        /// </summary>
        /// <value>The regions.</value>
        protected Regions2d Regions { get; set; }

        /// <summary>
        /// Gets or sets the processor condition.
        /// </summary>
        /// <value>The processor condition.</value>
        protected IExpressionProcessor Processor { get; set; }

        /// <summary>
        /// "Constructors" for the code generated class;
        /// </summary>
        /// <param name="regs"> The regions.</param>
        /// <param name="meas">The measure2d.</param>
        /// <param name="procConditionI">The processor condition.</param>
        protected bool BaseInit(Regions2d regs, Measure2d meas, IExpressionProcessor procConditionI)
        {
            // Null regions fail before anything is stored, so on re-initialisation Regions keeps
            // its previous value.
            if (regs == null)
            {
                return false;
            }
            Regions = regs;

            // Without a condition processor the call succeeds and Processor is left unchanged; on
            // a fresh instance it stays null, so every region is processed.
            if (procConditionI == null)
            {
                return true;
            }

            // Processor is stored before its Initialize runs, so when that fails the instance
            // already holds it while BaseInit returns false; callers should treat false as
            // unusable.
            Processor = procConditionI;
            if (!procConditionI.Initialize(meas))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initializes the variables.
        /// </summary>
        public void InitializeVariables()
        {
            // All six scalars are zeroed regardless of the flags.
            VariableLong1 = 0L;
            VariableLong2 = 0L;
            VariableLong3 = 0L;
            VariableDouble1 = 0;
            VariableDouble2 = 0;
            VariableDouble3 = 0;

            // Only histograms named in VariableFlags are replaced with fresh zeroed arrays; others
            // keep their counts. With no histogram flags set, no array is touched.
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
