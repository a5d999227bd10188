/*
 * Compares parameter collections by Id and by IsEqual with true, and hashes a collection by
 * multiplying the hash codes of the parameters it contains. A single shared instance is created on
 * first use of Instance.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Devices;


namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// This class compares to parameter sets, both set the same subset of parameters.
    /// </summary>
    public class ParameterCollectionComparer : IEqualityComparer<ParameterCollection>
    {
        static ParameterCollectionComparer instance;

        public static ParameterCollectionComparer Instance
        {
            get 
            {
                if (instance == null)
                    instance = new ParameterCollectionComparer();
                
                return instance;
            }
        }

        #region Implementation of IEqualityComparer<ParameterCollection>

        /// <summary>
        /// Indicates whether the specified parameter collection are equal.
        /// <para>
        /// All two parameters properties must have the same values.
        /// </para>
        /// </summary>
        /// <param name="x">A parameter collection to compare.</param>
        /// <param name="y">A parameter collection to compare.</param>
        /// <returns>
        /// <c>true</c> if the both objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ParameterCollection x, ParameterCollection y)
        {
            // Collections with different Ids are never equal, whatever their parameters hold.
            if (x.Id != y.Id)
                return false;



            // Is different only in individual parameter's values
            if (!x.IsEqual(y, true))
                return false;


            return true;
        }

        /// <summary>
        /// Returns the hash code of the specified parameter collection. It is
        /// the product of all hash codes of its parameters.
        /// </summary>
        /// <param name="obj">The parameter collection.</param>
        /// <returns>
        /// The hash code of the parameter collection.
        /// </returns>
        public int GetHashCode(ParameterCollection obj)
        {
            // Zero breaks the product, so initialize it with one
            int productOfHashCodes = 1;
            // Multiplication does not depend on order, so the same parameters in any order give
            // the same hash. The product wraps around on overflow in an unchecked context.
            foreach (Parameter item in obj)
            {
                // Bitwise OR does not handle well the negative values (e.g. -2)
                productOfHashCodes *= item.GetHashCode();
            }

            // Int32.GetHashCode returns the value itself, so the product is the hash.
            return productOfHashCodes.GetHashCode();
        }

        #endregion
    }
}
