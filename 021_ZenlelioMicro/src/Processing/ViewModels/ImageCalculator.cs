/*
 * Evaluates a user formula over two input images and writes an image result to Output. During
 * execution, CalculateExpression copies the first input, or one channel of it, into S and S1. It
 * copies the second input, optionally reduced to one channel and its first time points, into S2,
 * then parses and evaluates the expression on the static ExpressionTree.Environment. The same
 * method runs in a check mode for IsParsingOk, which skips all copying and evaluates over empty
 * images. A FunctionComposer exists only while ExecuteCore runs; it runs the copy and subset steps
 * and splits progress between them and the evaluation. Parser failures are stored in
 * ParserErrorMessage instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// General image calculator.
    /// </summary>
    [Function("ImageCalculator", "Image calculator description", FunctionCategory.General)]
	public class ImageCalculator : ImageProcessingFunction2In1Out
	{
		/// <summary>
		/// Progress share of each copy or subset step; the evaluation gets whatever remains of 1.
		/// </summary>
		private const double SubfunctionCallProgressWeight = 0.05;

        private string formulaExpression;
        private int selectedChannel1;
        private int selectedChannel2;
        private bool isFirstImages;
        private List<CalcOperatorDescription> operatorDescriptionList;
        private string parserErrorMessage;

        private object locker = new object();
		/// <summary>
		/// Set only inside ExecuteCore and cleared afterwards, so it is null outside an execution.
		/// </summary>
		private ImageProcessingFunction.FunctionComposer composer;
		private bool absoluteValues = true;
		/// <summary>
		/// Number of leading time points taken from the second image when IsFirstImages is set; 1
		/// until it is changed or loaded.
		/// </summary>
		private int firstTImages = 1;

        public ImageCalculator()
        {
			this.Metadata.Add(new FunctionPropertyMetadata("FormulaExpression"));
            this.Metadata["FormulaExpression"].Text = "Formula expression";
			this.Metadata.Add(new FunctionPropertyMetadata("IsAbsoluteValues"));
            this.Metadata["IsAbsoluteValues"].Text = "Absolute values";
            this.Metadata.Add(new FunctionPropertyMetadata("SelectedChannel1"));
			this.Metadata["SelectedChannel1"].Text = "Selected channel 1";
			this.Metadata.Add(new FunctionPropertyMetadata("SelectedChannel2"));
			this.Metadata["SelectedChannel2"].Text = "Selected channel 2";
			this.Metadata.Add(new FunctionPropertyMetadata("IsFirstImages"));
			this.Metadata["IsFirstImages"].Text = "Is first images";
			this.Metadata.Add(new FunctionPropertyMetadata("FirstTImages"));
			this.Metadata["FirstTImages"].Text = "First T images";
			this.Metadata.Add(new FunctionPropertyMetadata("OperatorDescriptionList"));
			this.Metadata["OperatorDescriptionList"].Text = "Operator description list";
			this.Metadata.Add(new FunctionPropertyMetadata("ParserErrorMessage"));
			this.Metadata["ParserErrorMessage"].Text = "Formula expression error message";
			this.operatorDescriptionList = new List<CalcOperatorDescription>();
			ExpressionTree expTree = new ExpressionTree();
			if (expTree != null)
			{
                // The operator list comes from the functions registered in the shared environment,
                // with their parameter counts, and is built once per instance.
                string[] funcNames = ExpressionTree.Environment.GetAllFunctionNames();
                foreach (string name in funcNames)
                {
                    this.operatorDescriptionList.Add(new CalcOperatorDescription(name, ExpressionTree.Environment.GetFunctionParameterCount(name)));
                }
            }
        }
		#region properties

        [FunctionProperty]
		public string FormulaExpression
        {
            get { return this.formulaExpression; }
            set { this.formulaExpression = value; }
        }

		[FunctionProperty]
		public bool IsAbsoluteValues
        {
			get { return this.absoluteValues; }
			set { this.absoluteValues = value; }
        }

		[FunctionProperty]
		public int SelectedChannel1
        {
            get { return this.selectedChannel1; }
            set { this.selectedChannel1 = value; }
        }

		[FunctionProperty]
		public int SelectedChannel2
        {
            get { return this.selectedChannel2; }
            set { this.selectedChannel2 = value; }
        }

		[FunctionProperty]
		public bool IsFirstImages
        {
            get { return this.isFirstImages; }
            set { this.isFirstImages = value; }
        }

		[FunctionProperty]
		public int FirstTImages
        {
			get { return this.firstTImages; }
			set { this.firstTImages = value; }
        }

		[FunctionProperty]
		public List<CalcOperatorDescription> OperatorDescriptionList
        {
            get { return this.operatorDescriptionList; }
            set { this.operatorDescriptionList = value; }
        }

		[FunctionProperty]
		public string ParserErrorMessage
        {
            get { return this.parserErrorMessage; }
            set { this.parserErrorMessage = value; }
        }

		[FunctionProperty]
        public bool IsParsingOk
        {
            get
            {
                // While a preview is running, the formula is reported as valid without being
                // parsed.
                if(ApplicationContext.Current != null && ProcessingViewModelsAccessor.GetCurrent().ProcessingViewModel.Preview.IsPreviewRunning)
                {
                    return true;
                }
                // Check mode also updates ParserErrorMessage, so reading this property refreshes
                // the error text.
                return this.CalculateExpression(true);
            }
        }
		#endregion

		public override ProgressInfo GetProgressInfo()
		{
			var progress = base.GetProgressInfo();
			// Reads the field once, so the null check and the call use the same instance even if
			// ExecuteCore clears the field meanwhile.
			var composer = this.composer;
			if (composer != null)
			{
				progress = composer.GetProgressInfo(progress);
			}

			return progress;
		}

		protected override void LoadFromXmlCore(IXStorage storage)
		{
			// Restore the ImageCalculator specific parameters
			IXStorage funcStorage = storage.GetElement("Params");
			// Without a Params element, every parameter keeps its current value. Missing
			// attributes give channel 0 and empty texts, while firstT, isfirst and abs keep their
			// current values.
			if (funcStorage != null)
			{
				this.selectedChannel1 = funcStorage.GetAttributeValue("selch1", 0);
				this.selectedChannel2 = funcStorage.GetAttributeValue("selch2", 0);
				this.parserErrorMessage = funcStorage.GetAttributeValue("lasterr", string.Empty);

				this.firstTImages = funcStorage.GetAttributeValue("firstT", this.firstTImages);
				this.isFirstImages = funcStorage.GetAttributeValue("isfirst", this.isFirstImages);
				this.formulaExpression = funcStorage.GetAttributeValue("expr", string.Empty);
				this.IsAbsoluteValues = funcStorage.GetAttributeValue("abs", this.IsAbsoluteValues);
			}
		}

		protected override void SaveToXmlCore(IXStorage storage)
		{
			// Setup the ImageCalculator specific parameters
			Zenlelio.Micro.IXStorage funcStorage = storage.AddElement("Params");
			// These attribute names must match the ones read in LoadFromXmlCore.
			funcStorage.SetAttributeValue("selch1", this.SelectedChannel1);
			funcStorage.SetAttributeValue("selch2", this.SelectedChannel2);
			funcStorage.SetAttributeValue("lasterr", this.ParserErrorMessage);

			funcStorage.SetAttributeValue("firstT", this.FirstTImages);
			funcStorage.SetAttributeValue("isfirst", this.IsFirstImages);
			funcStorage.SetAttributeValue("expr", this.FormulaExpression);
			funcStorage.SetAttributeValue("abs", this.IsAbsoluteValues);
		}

		public bool CalculateExpression(bool justCheckExpression)
        {
            // An empty formula counts as valid and leaves Output untouched.
            if (string.IsNullOrEmpty(this.FormulaExpression))
            {
                this.ParserErrorMessage = string.Empty;
                return true;
            }
            var image1 = new ImageDocument();
            var image2 = new ImageDocument();
            ImageDocument subset1 = null;
            ImageDocument subset2 = null;
            try
            {
                var exprTree = new ExpressionTree();
				var subfunctionCallCount = 0;

                // Check mode skips all copying, so the images stay empty and the call count stays
                // 0. Execution starts the count at 3, for the two input copies and the final
                // result copy, and each subset adds one.
                if (justCheckExpression == false)
                {
					// Prepare image channel 1
					subfunctionCallCount = 3;
					using (var copyFunc = new CopyImageFlat())
					{
						copyFunc.Output = image1;
						// Channel 0 copies the whole first input; any other number copies only
						// that channel.
						copyFunc.Input = this.SelectedChannel1 == 0 ?
							this.Input :
							(subset1 = this.CreateSubset(
								this.Input, "C(" + this.selectedChannel1 + ")", ref subfunctionCallCount));
						this.composer.ExecuteSubFunction(copyFunc, SubfunctionCallProgressWeight);
						// Clears the first copy's settings before the same function copies the
						// second image.
						copyFunc.Reset();

						// Prepare image channel 2
						var subsetStr = new StringBuilder();
						if (this.SelectedChannel2 != 0)
						{
							subsetStr.Append("C(").Append(this.selectedChannel2).Append(")");
						}
						if (this.IsFirstImages)
						{
							if (subsetStr.Length != 0)
							{
								subsetStr.Append('|');
							}
							// Example: channel 3 with the first 5 time points gives "C(3)|T(1-5)".
							// With channel 0, only "T(1-5)" is used, and with neither option the
							// second input is copied whole.
							subsetStr.Append("T(1-").Append(this.firstTImages).Append(")");
						}
						copyFunc.Output = image2;
						copyFunc.Input = subsetStr.Length == 0 ? this.Input2 : (subset2 = this.CreateSubset(this.Input2, subsetStr.ToString(), ref subfunctionCallCount));
						this.composer.ExecuteSubFunction(copyFunc, SubfunctionCallProgressWeight);
					}

					// we have to instruct the parser what we are going to do with negative values
					ExpressionTree.Environment.AbsoluteValues = this.absoluteValues;

					// provide PixelMaxValue for calculations
					if (!this.absoluteValues)
					{
						// The maximum comes from the first image's pixel type only. Since the
						// environment is shared, check mode leaves AbsoluteValues and
						// PixelMaxValue as the last execution set them.
						double maxPixelVal = PixelHelper.GetMaxValue(image1.PixelType);
						ExpressionTree.Environment.AddVariable("PixelMaxValue",
                            new DoubleOperand(maxPixelVal));
					}
				}

				var dsop1 = new ImageOperand(image1, justCheckExpression);
                // S and S1 name the same operand, so formulas may use either name for the first
                // image.
                ExpressionTree.Environment.AddVariable("S", dsop1);
                ExpressionTree.Environment.AddVariable("S1", dsop1);
				ExpressionTree.Environment.AddVariable("S2", new ImageOperand(image2, justCheckExpression));

                exprTree.SetExpression(this.FormulaExpression);
                exprTree.ParseExpression();

				if (this.composer != null)
				{
				    // The evaluation's share is what the copies leave. Channel 2 for the first
				    // input plus the first 5 time points for the second give 3 + 2 = 5 calls, so
				    // the evaluation gets 1 - 5 × 0.05 = 0.75.
				    this.composer.OnSubProcessStarting(
				        exprTree.EvaluationProgress,
				        1 - (subfunctionCallCount * SubfunctionCallProgressWeight));
				}

				// Sets the cancel handle and resets it if it already exists
                var cancelEvent = ((IGetJobHandles)this).GetCancelHandle();
				// Otherwise a signal left from an earlier run would cancel this evaluation
				// straight away.
				cancelEvent.Reset();
				exprTree.CancelHandle = cancelEvent;

                BaseOperand result = exprTree.Evaluate();

                if (this.composer != null)
                {
                    this.composer.OnSubProcessCompleted();
                }

                // Only an image result is copied to Output; a result of another type still returns
                // true and leaves Output unchanged.
                if (!justCheckExpression && result != null &&
                    result is ImageOperand)
                {
					var imageOp = (ImageDocument)result.GetValue();
					if (imageOp != null)
					{
						using (var copyFunc = new CopyImageFlat())
						{
							copyFunc.Input = imageOp;
							copyFunc.Output = this.Output;
							this.composer.ExecuteSubFunction(
						        copyFunc, SubfunctionCallProgressWeight);
						}
					}
                }

                // Success clears any earlier error text.
                this.parserErrorMessage = string.Empty;
                return true;
            }
            catch (ParserException pe)
            {
                // Only parser errors are caught; failures in the copy or subset steps propagate to
                // the caller.
                this.parserErrorMessage = pe.Message;
                return false;
            }
            finally
            {
                if (subset1 != null)
                {
                    subset1.Dispose();
                }
                if (subset2 != null)
                {
                    subset2.Dispose();
                }
                image1.Dispose();
                image2.Dispose();
            }
        }

		/// <summary>
		/// Runs CreateSubsetFlat into a new document that the caller then owns. The count grows
		/// only after the step succeeds; on failure the document is disposed before the exception
		/// is rethrown.
		/// </summary>
		private ImageDocument CreateSubset(IImage input, string subsetString, ref int subfunctionCallCount)
		{
			var createSubsetFlat1 = new ImageDocument();
			try
			{
				using (var subSetFunc = new CreateSubsetFlat())
				{
					subSetFunc.Input = input;
					subSetFunc.Output = createSubsetFlat1;
					subSetFunc.SubsetString = subsetString;
					this.composer.ExecuteSubFunction(subSetFunc, SubfunctionCallProgressWeight);
				}

				subfunctionCallCount++;
			}
			catch
			{
				createSubsetFlat1.Dispose();
				throw;
			}
			return createSubsetFlat1;
		}

		protected override void ExecuteCore()
		{
			this.composer = new FunctionComposer(this);
			try
			{
				// The result is not checked, so a parser error shows only through
				// ParserErrorMessage.
				this.CalculateExpression(false);
			}
			finally
			{
				// Cleared even on failure, so GetProgressInfo falls back to the base progress
				// afterwards.
				this.composer = null;
			}
		}

		private static readonly string defaultProgressMessage =
	        Localizer.Instance.GetString("ImageProcessing_ImageCalculator_EvaluationProgressMessage", "Calculating...");
	}
}
