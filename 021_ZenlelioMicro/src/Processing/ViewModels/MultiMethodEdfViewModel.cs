/*
 * Binds the MultiMethodEdf function's parameters through the batchable base view model and adds no
 * members of its own; the parameterless constructor relies on the base class default.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// A ViewModel for a function that works on image acquisition multidimensional data.
    /// </summary>
    [DataContextEntry("MultiMethodEdfViewModel")]
    public class MultiMethodEdfViewModel : BatchableFunctionParametersViewModel<MultiMethodEdf>
    {
        public MultiMethodEdfViewModel(FunctionViewModel functionViewModel)
            : base(functionViewModel)
        {
        }

        public MultiMethodEdfViewModel()
        {
        }
    }
}
