/*
 * Parameter view model for a batchable function type T. It creates a T, hands it to the wrapped
 * FunctionViewModel, and forwards batch context, consistency checks and XML load, save and merge
 * to the function that view model currently holds. Loads and merges go through the view model's
 * change callback so that the UI learns of the new values. The parameterless constructor builds
 * its own minimal FunctionViewModel for batch use.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  using Reflection;

  public class BatchableFunctionParametersViewModel<T> : FunctionParametersViewModel, IBatchableFunctionViewModel
    where T : FunctionBase, IBatchableFunction, new()
  {
    readonly T function;

    public BatchableFunctionParametersViewModel(FunctionViewModel functionViewModel) : base(functionViewModel)
    {
      function = new T();
      functionViewModel.Function = Function;
    }

    public BatchableFunctionParametersViewModel() : this(CreateBatchFunctionViewModel())
    {}

    public T Function
    {
      // Prefers the view model's current function when it is a T, and falls back to the instance
      // created in the constructor when that function was replaced by another type or set to null.
      get { return FunctionViewModel.Function as T ?? function; }
    }

    #region IBatchableFunction Members

    public IBatchInfoBlock BatchContext
    {
      get { return Function.BatchContext; }
      set { Function.BatchContext = value; }
    }

    public IConsistencyInfo ConsistencyInfo
    {
      get { return Function.ConsistencyInfo; }
      set { Function.ConsistencyInfo = value; }
    }

    public IConsistencyInfo CheckConsistency()
    {
      return Function.CheckConsistency();
    }

    #endregion

    #region IGetFunction Members

    FunctionBase IGetFunction.GetFunction()
    {
      return Function;
    }

    #endregion

    public override void LoadFromXml(IXStorage st)
    {
      BatchXmlHelper.LoadFromXml(st, Function, FunctionViewModel.OnFunctionPropertyValueChanged);
    }

    public virtual bool MergeAndApplyParameters(IXStorage parameters)
    {
      return BatchXmlHelper.MergeAndApplyParameters(parameters, Function, FunctionViewModel.OnFunctionPropertyValueChanged);
    }

    public virtual void ResetFunctionParameters()
    {
      FunctionViewModel.ResetParameters();
    }

    public override void SaveToXml(IXStorage st)
    {
      BatchXmlHelper.SaveToXml(st, Function);
    }

    public virtual void SetInput(Imaging.ImageDocument image)
    {
      // Precondition: Inputs must hold at least one entry; only the first one is replaced.
      FunctionViewModel.Inputs[0].Document = image;
    }

    protected static FunctionViewModel CreateBatchFunctionViewModel()
    {
      return new FunctionViewModel(false)
      {
        InputViewModel = new object(),
        OutputViewModel = new object()
      };
    }
  }
}
