/*
 * Keeps the string form of a set of values and tells whether a later set matches it position by
 * position, where a null on either side matches anything.
 */
namespace Zenlelio.Micro.Processing
{
    // helper class to store a set of values and compare them with other values
    class ValueComparer
    {
        private string[] values = null;

        public void SetValues(params object[] newValues)
        {
            values = new string[newValues.Length];

            for (int i = 0; i < values.Length; i++)
            {
                if (newValues[i] != null)
                {
                    values[i] = newValues[i].ToString();
                }
            }
        }

        /// <summary>
        /// Compares by ToString, so 3 and "3" match; for example, after SetValues(3, null, "a"),
        /// Equals("3", 7, "a") is true, while a different number of values, or no earlier SetValues
        /// call, gives false.
        /// </summary>
        public bool Equals(params object[] otherValues)
        {
            // unequal lengths cannot be equal
            if (values == null || values.Length != otherValues.Length)
            {
                return false;
            }

            // compare all non null members
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null && otherValues[i] != null)
                {
                    string valueOther = otherValues[i].ToString();

                    if (values[i] != valueOther)
                    {
                        return false;
                    }
                }
            }

            // values are equal
            return true;
        }
    }
}
