namespace CyriTix
{
    using System;

    /// <summary>
    /// This file compiles the utility class for (re)creating the histogram.
    /// </summary>
    public partial class ImageSubBlock
    {
        /// <summary>
        /// This compare structure watches for changes in the operation parameters.
        /// </summary>
        private sealed class ValueComparer
        {
            /// <summary>
            /// Array to save the parameters in (all ToString() strings).
            /// </summary>
            private string[] values;

            /// <summary>
            /// Sets the values.
            /// </summary>
            /// <param name="otherValues">The other values.</param>
            public void SetValues(params object[] otherValues)
            {
                this.values = new string[otherValues.Length];
                for (int i = 0; i < this.values.Length; i++)
                {
                    // Values are compared by their ToString text. Every value must be non-null.
                    this.values[i] = otherValues[i].ToString();
                }
            }

            /// <summary>
            /// Determines whether the current state is equal to the parameters.
            /// </summary>
            /// <param name="otherValues">Other values.</param>
            /// <returns>Returns true, if the current state is equal to the given parameters.</returns>
            public bool Equals(params object[] otherValues)
            {
                // Assumes SetValues has run, because values is null before that.
                if (this.values.Length != otherValues.Length)
                {
                    return false;
                }

                for (int i = 0; i < this.values.Length; i++)
                {
                    string other = otherValues[i].ToString();
                    if (this.values[i] != other)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
