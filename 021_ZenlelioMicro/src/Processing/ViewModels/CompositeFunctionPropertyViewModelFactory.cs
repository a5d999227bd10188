/*
 * Combines several property view model factories into one, consulting them in the order of
 * Factories, so earlier entries take precedence.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using Processing.Reflection;
    using Utilities;

    public class CompositeFunctionPropertyViewModelFactory : IFunctionPropertyViewModelFactory
    {
        readonly List<IFunctionPropertyViewModelFactory> factories = new List<IFunctionPropertyViewModelFactory>();

        public IList<IFunctionPropertyViewModelFactory> Factories
        {
            get { return factories; }
        }

        public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
        {
            // Returns the first non-null view model the factories produce, or null when the list
            // is empty or none produced one.
            var newViewModels = from f in this.Factories select f.TryCreateViewModel(functionProperty);
            return newViewModels.WhereNotNull().FirstOrDefault();
        }

        public bool CanCreateViewModel(IFunctionProperty functionProperty)
        {
            // True when at least one factory accepts the property, and false for an empty list.
            return (from f in this.Factories where f.CanCreateViewModel(functionProperty) select f).Any();
        }
    }

}
