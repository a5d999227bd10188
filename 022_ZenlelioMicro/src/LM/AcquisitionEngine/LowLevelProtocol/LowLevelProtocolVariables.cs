/*
 * A keyed collection of typed protocol variables that can describe all of its entries as one line
 * of text.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    #region LowLevelProtocolVariables

    public class LowLevelProtocolVariables : Dictionary<string, LowLevelProtocolVariableBase>
    {
        #region meta

        public virtual string ToStringEx()
        {
            string result = string.Empty;

            foreach(KeyValuePair<string, LowLevelProtocolVariableBase> element in this)
            {
                // Every entry, including the last, ends with "; ", for example "a: 1; b: 2; ". An
                // empty collection yields an empty string.
                result += element.Value.ToStringEx() + "; ";
            }

            return result;
        }

        #endregion meta
    }

    #endregion LowLevelProtocolVariables
}
