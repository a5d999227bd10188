/*
 * Wraps an IBatchableFunction's XML persistence for batch runs in fixed child elements: function
 * values go under "FunctionParameters" and view model options under "ViewModelParameters". Saving
 * creates the child with OpenElement, and loading looks it up with GetElement, so a load reads
 * only what a save with the same element name wrote. After loading or merging function values, the
 * caller's notify action is invoked.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// The batch XML helper.
    /// </summary>
    internal static class BatchXmlHelper
    {
        /// <summary>
        /// The load from Xml.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="function">
        /// The function.
        /// </param>
        /// <param name="notifyAction">
        /// The notify action.
        /// </param>
        public static void LoadFromXml(IXStorage parameters, IBatchableFunction function, Action notifyAction)
        {
            var functionParameters = parameters.GetElement("FunctionParameters");
            // Unlike MergeAndApplyParameters, there is no fallback here: the function always gets
            // whatever GetElement returns for FunctionParameters.
            function.LoadFromXml(functionParameters);
            notifyAction.Invoke();
        }

        /// <summary>
        /// The load view model parameters.
        /// </summary>
        /// <param name="st">
        /// The storage.
        /// </param>
        /// <param name="loadAction">
        /// The load action.
        /// </param>
        public static void LoadViewModelParameters(IXStorage st, Action<IXStorage> loadAction)
        {
            var viewModelParams = st.GetElement("ViewModelParameters");
            // The load action receives the ViewModelParameters child, which mirrors what
            // SaveViewModelParameters writes.
            loadAction.Invoke(viewModelParams);
        }

        /// <summary>
        /// The save view model parameters.
        /// </summary>
        /// <param name="st">
        /// The storage.
        /// </param>
        /// <param name="saveAction">
        /// The save action.
        /// </param>
        public static void SaveViewModelParameters(IXStorage st, Action<IXStorage> saveAction)
        {
            var viewModelParams = st.OpenElement("ViewModelParameters");
            saveAction.Invoke(viewModelParams);
        }

        /// <summary>
        /// The merge and apply parameters.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="function">
        /// The function.
        /// </param>
        /// <param name="notifyAction">
        /// The notify action.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool MergeAndApplyParameters(IXStorage parameters, IBatchableFunction function, Action notifyAction)
        {
            // Storage without a FunctionParameters child is passed on whole, so both storage
            // wrapped by SaveToXml and bare parameter storage are accepted.
            var functionParameters = parameters.GetElement("FunctionParameters") ?? parameters;
            var result = function.MergeAndApplyParameters(functionParameters);
            // The notify action runs whether the merge reported true or false, before the result
            // is returned.
            notifyAction.Invoke();
            return result;
        }

        /// <summary>
        /// The save to Xml.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="function">
        /// The function.
        /// </param>
        public static void SaveToXml(IXStorage parameters, IBatchableFunction function)
        {
            // The element name must match the one that LoadFromXml and MergeAndApplyParameters
            // look up.
            var functionParameters = parameters.OpenElement("FunctionParameters");
            function.SaveToXml(functionParameters);
        }
    }
}
