/*
 * Clones processing functions and copies their settings, inputs, outputs and display metadata onto
 * other functions. CloneFunction asks CloneCoreFunction for a copy, which tries the function's own
 * parameter cloning, then ICloneable, then a new instance of the same type. Only in that last case
 * are the properties copied afterwards through CopyFunctionProperties. Properties are reached
 * through GeneralizedFunction wrappers and matched between source and target by name. Inputs and
 * outputs are assigned by reference, while other writable settings are copied via XML, by value,
 * by deep clone or, as a last resort, by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    internal static class FunctionCopyHelper
    {
        static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(FunctionCopyHelper));

        /// <summary>
        /// The out flag tells the caller whether the returned copy already carries the source's
        /// settings; it is false only when a bare instance of the same type is created.
        /// </summary>
        public static FunctionBase CloneCoreFunction(FunctionBase functionBase, bool copyInputs, bool copyOutputs, out bool hasCopiedFunctionProperties)
        {
            hasCopiedFunctionProperties = true;

            ImageProcessingFunction ipf = functionBase as ImageProcessingFunction;
            if (ipf != null)
            {
                return ipf.CloneParameters(copyInputs, copyOutputs);
            }

            ICloneable cloneable = functionBase as ICloneable;
            if (cloneable != null)
            {
                return (FunctionBase)cloneable.Clone();
            }

            try
            {
                hasCopiedFunctionProperties = false;
                // This needs a public parameterless constructor; any failure is rethrown as
                // InvalidOperationException with the original as inner exception.
                return (FunctionBase)Activator.CreateInstance(functionBase.GetType());
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to clone the core function", ex);
            }
        }

        public static FunctionBase CloneFunction(FunctionBase functionBase, bool copyInputs = true, bool copyOutputs = true)
        {
            bool hasCopiedFunctionProperties;
            var coreFunction = CloneCoreFunction(functionBase, copyInputs, copyOutputs, out hasCopiedFunctionProperties);
            // A new instance has default settings, so they are filled in from the source here.
            if (!hasCopiedFunctionProperties)
            {
                CopyFunctionProperties(functionBase, coreFunction, copyInputs, copyOutputs);
            }
            return coreFunction;
        }

        public static void CopyFunctionProperties(FunctionBase sourceFunction, FunctionBase targetFunction, bool copyInputs = true, bool copyOutputs = true)
        {
            IList<IFunctionProperty> fps1 = new GeneralizedFunction(sourceFunction).FunctionProperties;
            // Target properties are keyed by name, so every copied source property needs a target
            // property of the same name, and duplicate names in the target make ToDictionary
            // throw.
            Dictionary<string, IFunctionProperty> fps2 = new GeneralizedFunction(targetFunction).FunctionProperties.ToDictionary(fp => fp.Name);

            if (copyInputs) 
            {
                CopyByRef(fps1, fps2, FunctionPropertyExtensions.IsInput);
            }
            if (copyOutputs)
            {
                CopyByRef(fps1, fps2, FunctionPropertyExtensions.IsOutput);
            }

            // When both functions persist to XML, the XML copy takes the place of the per-property
            // loop below.
            if (CopyFunctionPropertiesXml(sourceFunction as IXPersistable, targetFunction as IXPersistable))
                return;

            foreach (var fp in fps1.Where(p => !p.IsInputOrOutputDocument() && p.CanWrite))
            {
                var value = fp.Value;
                object newValue;
                // Value types and strings are assigned directly because sharing them cannot carry
                // later edits across; other values are cloned via XML or ICloneable, and only
                // otherwise shared with a logged warning.
                if (fp.PropertyType.IsValueType || fp.PropertyType == typeof(string))
                {
                    newValue = value;
                }
                else if (value is IXPersistable)
                {
                    newValue = ((IXPersistable)value).CloneViaXml<IXPersistable>();
                }
                else if (value is ICloneable)
                {
                    newValue = ((ICloneable)value).Clone();
                }
                else
                {
                    var message = "Warning: Copying parameter by ref." + fp;
                    Log.Warn(message);
                    newValue = value;
                }

                fps2[fp.Name].Value = newValue;
            }
        }

        public static void CopyInputs(FunctionBase sourceFunction, FunctionBase targetFunction)
        {
            CopyByRef(sourceFunction, targetFunction, FunctionPropertyExtensions.IsInput);
        }

        public static void CopyOutputs(FunctionBase sourceFunction, FunctionBase targetFunction)
        {
            CopyByRef(sourceFunction, targetFunction, FunctionPropertyExtensions.IsOutput);
        }

        /// <summary>
        /// Walks every source entry by key; a missing target entry is created from the source
        /// entry's runtime type and name, falling back to the base metadata type if that
        /// constructor fails.
        /// </summary>
        public static void CopyMetadata(FunctionMetadataDictionary source, FunctionMetadataDictionary target)
        {
            foreach (var kvp in source)
            {
                var fromFP = kvp.Value;
                FunctionPropertyMetadata toFP;
                if (!target.TryGetValue(kvp.Key, out toFP))
                {
                    // Try to create what ever the source was
                    try
                    {
                        toFP = (FunctionPropertyMetadata)Activator.CreateInstance(fromFP.GetType(), fromFP.Name);
                    }
                    catch (Exception)
                    {
                        toFP = new FunctionPropertyMetadata(fromFP.Name);
                    }
                    
                    target.Add(toFP);
                }

                // Only these three display settings are copied, so other members of an existing
                // target entry keep their values.
                toFP.ShowAll = fromFP.ShowAll;
                toFP.DefaultValue = fromFP.DefaultValue;
                toFP.Visibility = fromFP.Visibility;
            }
        }

        private static void CopyByRef(IEnumerable<IFunctionProperty> source, IDictionary<string, IFunctionProperty> target, Func<IFunctionProperty, bool> predicate)
        {
            // Read-only properties are skipped, and the value itself is assigned, so source and
            // target share the same object.
            foreach (var fp in source.Where(p => predicate(p) && p.CanWrite))
            {
                target[fp.Name].Value = fp.Value;
            }
        }

        private static void CopyByRef(FunctionBase sourceFunction, FunctionBase targetFunction, Func<IFunctionProperty, bool> predicate)
        {
            IList<IFunctionProperty> fps1 = new GeneralizedFunction(sourceFunction).FunctionProperties;
            Dictionary<string, IFunctionProperty> fps2 = new GeneralizedFunction(targetFunction).FunctionProperties.ToDictionary(fp => fp.Name);

            CopyByRef(fps1, fps2, predicate);
        }

        /// <summary>
        /// Returns false without copying when either side is not IXPersistable, so the caller
        /// copies property by property instead.
        /// </summary>
        private static bool CopyFunctionPropertiesXml(IXPersistable source, IXPersistable target)
        {
            if (source == null || target == null)
            {
                return false;
            }
            source.CopyViaXml(target);

            return true;
        }
    }
}
