/*
 * Extension methods that track changed parameters in a ParameterCollection through each
 * parameter's IsDirty flag, with an option to exclude pending ones. GetDirtyParameters both reads
 * and consumes that state: it returns clones of the dirty parameters and clears their flags in the
 * source, so calling it again without new changes gives null. SetAllValidAndDirtyToPending moves
 * changed valid parameters into the pending state, which the ignorePendingParameters overloads can
 * then skip. GetMaskedXmlString gives the attribute-escaped XML text of a collection.
 */
using System.Xml.Linq;

using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
    #region ParameterCollectionExtensions
    public static class ParameterCollectionExtensions
    {
        #region Methods

        /// <summary>
        /// Tests whether the parameterCollection holds any dirty parameter.
        /// </summary>
        /// <param name="parameterCollection">Collection to examine.</param>
        /// <param name="ignorePendingParameters">Flag to exclude pending parameters.</param>
        /// <returns>True is a dirty parameter is within the collection.</returns>
        public static bool HasDirtyParameters(this ParameterCollection parameterCollection, bool ignorePendingParameters)
        {
            if (parameterCollection == null)
                throw new System.NullReferenceException();

            foreach (Parameter parameter in parameterCollection)
            {
                // A parameter counts when it is dirty, unless pending ones are ignored and its
                // status is Pending. Example: a dirty Pending parameter is skipped with
                // ignorePendingParameters true and counts with false.
                if (parameter.IsDirty && !(ignorePendingParameters && parameter.Status == ParameterStatus.Pending))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests whether the parameterCollection holds any dirty parameter.
        /// </summary>
        /// <param name="parameterCollection">Collection to examine.</param>
        /// <returns>True is a dirty parameter is within the collection.</returns>
        public static bool HasDirtyParameters(this ParameterCollection parameterCollection)
        {
            return parameterCollection.HasDirtyParameters(false);
        }

        /// <summary>
        /// Collects the dirty parameters of the parameterCollection and clears their dirty flag.
        /// </summary>
        /// <param name="parameterCollection">Collection to examine.</param>
        /// <param name="ignorePendingParameters">Flag to exclude pending parameters.</param>
        /// <returns>The collection that holds the dirty parameter as clones; if no parameter is dirty the method returns null</returns>
        public static ParameterCollection GetDirtyParameters(this ParameterCollection parameterCollection, bool ignorePendingParameters)
        {
            // The pre-check makes the result null, not an empty collection, when nothing
            // qualifies, so callers must test for null.
            if (!parameterCollection.HasDirtyParameters(ignorePendingParameters))
            {
                return null;
            }

            // The result keeps the source's Id so the collected parameters can still be matched to
            // the same collection.
            ParameterCollection clone = new ParameterCollection(parameterCollection.Id);
            foreach (Parameter parameter in parameterCollection)
            {
                if (parameter.IsDirty && !(ignorePendingParameters && parameter.Status == ParameterStatus.Pending))
                {
                    Parameter p = parameter.Clone();
                    clone.Add(p);
                    // Clearing the source flag marks the change as collected; parameters skipped
                    // by the pending filter stay dirty for a later call.
                    parameter.IsDirty = false;
                }
            }

            return clone;
        }

        /// <summary>
        /// Collects the dirty parameters of the parameterCollection and clears their dirty flag.
        /// </summary>
        /// <param name="parameterCollection">Collection to examine.</param>
        /// <returns>The collection that holds the dirty parameter as clones; if no parameter is dirty the method returns null</returns>
        public static ParameterCollection GetDirtyParameters(this ParameterCollection parameterCollection)
        {
            return parameterCollection.GetDirtyParameters(false);
        }

        /// <summary>
        /// Resets the dirty flag of every parameter whatever its status, without collecting
        /// anything.
        /// </summary>
        public static void ClearClientDirty(this ParameterCollection parameterCollection)
        {
            if (parameterCollection == null)
                throw new System.NullReferenceException();

            foreach (Parameter parameter in parameterCollection)
            {
                parameter.IsDirty = false;
            }
        }

        /// <summary>
        /// Sets all dirty and valid parameters to pending state.
        /// </summary>
        /// <param name="parameterCollection">The collection of parameters.</param>
        public static void SetAllValidAndDirtyToPending(this ParameterCollection parameterCollection)
        {
            if (parameterCollection == null)
                throw new System.NullReferenceException();

            foreach (Parameter parameter in parameterCollection)
            {
                // Only Valid parameters move to Pending; clean ones and dirty ones in another
                // status are left alone, and the dirty flag itself is kept.
                if (parameter.IsDirty && parameter.Status == ParameterStatus.Valid)
                {
                    parameter.Status = ParameterStatus.Pending;
                }
            }
        }
        #endregion

        public static string GetMaskedXmlString(this ParameterCollection parameters, string name)
        {
            // XAttribute.ToString renders X="value" with XML escaping, so dropping the first three
            // characters and the final quote leaves only the escaped text. Example: a<"b renders
            // as X="a&lt;&quot;b" and the method returns a&lt;&quot;b.
            string parameterString = new XAttribute("X", parameters.GetXmlString(name)).ToString();
            return parameterString.Substring(3, parameterString.Length - 4);
        }
    }
    #endregion
}
