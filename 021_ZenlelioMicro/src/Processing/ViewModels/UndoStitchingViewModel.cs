/*
 * Exposes an UndoStitching function, created in the constructor, to batch processing. It
 * implements the batch interfaces explicitly, so these members are reachable only through the
 * interfaces, and forwards them to that single function instance. Batch context, consistency info
 * and consistency checks pass straight through, incoming parameters are unwrapped before they are
 * merged, and SetInput assigns the image to the function's input.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;
using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// A view model for <see cref="UndoStitching"/>.
	/// </summary>
	[DataContextEntry("UndoStitchingViewModel")]
	public class UndoStitchingViewModel : ViewModelBase, IBatchableFunctionViewModel
	{
		#region Properties

		#region Function

		/// <summary>
		/// Gets or sets the value of the Function property.
		/// </summary>
		public UndoStitching Function { get; set; }

		#endregion Function

		/// <summary>
		/// Gets the underlying <see cref="IBatchableFunction"/>
		/// </summary>
		private IBatchableFunction BatchableFunction
		{
			// The implicit conversion requires UndoStitching itself to implement
			// IBatchableFunction; the forwarding members go through this view, so the view model
			// stores no batch state of its own.
			get { return Function; }
		}


		IBatchInfoBlock IBatchableFunction.BatchContext
		{
			get { return BatchableFunction.BatchContext; }
			set { BatchableFunction.BatchContext = value; }
		}

		IConsistencyInfo IBatchableFunction.ConsistencyInfo
		{
			get { return BatchableFunction.ConsistencyInfo; }
			set { BatchableFunction.ConsistencyInfo = value; }
		}

		#endregion Properties

		#region Methods


		IConsistencyInfo IBatchableFunction.CheckConsistency()
		{
			return BatchableFunction.CheckConsistency();
		}
		/// <summary>
		/// Returns the same instance that the batch members forward to.
		/// </summary>
		FunctionBase IGetFunction.GetFunction()
		{
			return Function;
		}


		bool IBatchableFunction.MergeAndApplyParameters(IXStorage parameters)
		{
			// Accepts either storage that nests the values under a "FunctionParameters" element or
			// storage that holds them directly.
			IXStorage functionParams = parameters.GetElement("FunctionParameters") ?? parameters;
			return Function.MergeAndApplyParameters(functionParams);
		}

		void IBatchableFunctionViewModel.ResetFunctionParameters()
		{
		}


		void IBatchableFunctionViewModel.SetInput(ImageDocument image)
		{
			Function.Input = image;
		}

		#endregion Methods

		#region Construction & Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="UndoStitchingViewModel"/> class.
		/// </summary>
		public UndoStitchingViewModel()
		{
			Function = new UndoStitching();
		}

		#endregion Construction & Destruction

		void IXPersistable.LoadFromXml(IXStorage st)
		{
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
		}
	}
}
