/*
 * Records by name which parameters of a settings object a script has set, so other code can tell
 * assigned values from ones never touched.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    /// <summary>
    /// Caches information about modified parameters.
    /// </summary>
    public abstract class ParameterModifiedCache : StandardOleMarshalObject
    {
        internal bool IsParameterModified(string parameterName)
        {
            if (modifiedParameters.Contains(parameterName))
            {
                return true;
            }

            return false;
        }

        protected void SetParameterModified(string parameterName)
        {
            // The check keeps each name in the list once, however often its setter runs.
            if (!modifiedParameters.Contains(parameterName))
            {
                modifiedParameters.Add(parameterName);
            }
        }

        /// <summary>
        /// Nothing in this class removes names, so a parameter stays marked once it has been set.
        /// </summary>
        private List<string> modifiedParameters = new List<string>();
    } 
}
