using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    public static class FunctionBaseExtensions
    {
        /// <summary>
        /// Contains keyvaluepair of PropertyInfo and attributes.
        /// </summary>
        public struct PropertyInfoFuncAttrPair
        {
            /// <summary>
            /// The function property.
            /// </summary>
            public PropertyInfo Prop;

            /// <summary>
            /// The FunctionPropertyAttribute of the property, e.g. with its category and order.
            /// </summary>
            public FunctionPropertyAttribute Attribute;

            /// <summary>
            /// Creates a propertyinfoPair
            /// </summary>
            public PropertyInfoFuncAttrPair(PropertyInfo prop, FunctionPropertyAttribute attr)
            {
                Prop = prop;
                Attribute = attr;
            }
        }

        /// <summary>
        /// The groups come out in the order the categories are given, and each group is sorted by
        /// Order. A category repeated twice gives its properties twice.
        /// </summary>
        public static System.Collections.Generic.IList<FunctionBaseExtensions.PropertyInfoFuncAttrPair> GetPropertiesAndAttributesOrderedMulti(this FunctionBase ipfn, params FunctionPropertyCategories[] category)
        {
            List<PropertyInfoFuncAttrPair> result = new List<PropertyInfoFuncAttrPair>();
            foreach (FunctionPropertyCategories c in category)
            {
                result.AddRange(ipfn.GetPropertiesAndAttributesOrdered(c));
            }

            return result;
        }

        /// <summary>
        /// Get an ordered list of function properties based on the FunctionPropertyAttribute "Order" property.
        /// </summary>
        /// <param name="ipfn">FunctionBase to examine</param>
        /// <param name="category">The category of FunctionProperty we want to get, e.g. "FunctionPropertyCategories.Parameter"</param>
        /// <returns>An ordered IEnumerable of attribute/value pairs. Use pair.Prop.GetValue(fnBase, null) to get the value from the function. </returns>
        private static System.Collections.Generic.IEnumerable<PropertyInfoFuncAttrPair> GetPropertiesAndAttributesOrdered(this FunctionBase ipfn,
                                                                                                                                            FunctionPropertyCategories category)
        {
            // get "prop" properties from ipfn; for each, get "attr" attributes:
            PropertyInfo[] ipfnInfo = ipfn.GetType().GetProperties();
            // The query is lazy: reflection runs when the result is enumerated, not when this
            // method returns.
            var allProps = from prop in ipfnInfo
                           select new
                           {
                               prop,
                               attr = prop.GetCustomAttributes(typeof(FunctionPropertyAttribute), false).FirstOrDefault()
                           };

            // from those prop/attr pairs, get ones that are FunctionPropertyAttributes for category "category",
            // and order by order:
            IEnumerable<PropertyInfoFuncAttrPair> sortedPropAttrs = from kv in allProps
                                                                    where
                                                                        kv.attr != null
                                                                        && ((FunctionPropertyAttribute)kv.attr).Category ==
                                                                        category
                                                                    orderby ((FunctionPropertyAttribute)kv.attr).Order
                                                                    select new PropertyInfoFuncAttrPair(kv.prop,
                                                                                                        (FunctionPropertyAttribute)
                                                                                                        kv.attr);
            return sortedPropAttrs;
        }

        /// <summary>
        /// Executes the function asynchronously and completes the returned task when the function has completed.
        /// </summary>
        /// <returns>A task that will return the function when done</returns>
        public static Task StartTaskAsync(this FunctionBase function)
        {
            TaskCompletionSource<FunctionBase> tcs =
                new TaskCompletionSource<FunctionBase>(function, TaskCreationOptions.None);

            EventHandler<FunctionCompletedEventArgs> handler = null;
            handler = (sender, e) =>
                      {
                          if (e.Cancelled || e.Error is OperationCanceledException)
                          {
                              tcs.TrySetCanceled();
                          }
                          else if (e.Error != null)
                          {
                              tcs.TrySetException(e.Error);
                          }
                          else
                          {
                              // SetResult throws if the task is already completed, unlike the Try
                              // calls above.
                              tcs.SetResult(e.Function);
                          }

                          // The handler removes itself, so each call reacts to one Completed event
                          // only.
                          function.Completed -= handler;
                      };
            function.Completed += handler;
            try
            {
                function.ExecuteAsync();
            }
            catch
            {
                // If starting throws, the handler is detached and the task is cancelled before the
                // exception is thrown again.
                function.Completed -= handler;
                tcs.TrySetCanceled();
                throw;
            }

            return tcs.Task;
        }
    }
}
