/*
 * Copies an untyped sequence into a List<T>. T is the most derived class shared by the runtime
 * types of all elements, found by walking base-class chains. CreateDynamicallyTypedList calls
 * GetCommonBaseClass(IEnumerable), which collects each element's GetType() and hands the array to
 * the Type[] overload.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Collections;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor.TimeLineEditorDragDrop.Utilities
{
    public class TypeUtilities
    {
        /// <summary>
        /// This method takes a IEnumerable of unknown type. It then creates a new List with the same
        /// type as the compile time type of the most derived common base class of the types
        /// contained within the source list. It then populates the new list with the contents
        /// of the old list.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable CreateDynamicallyTypedList(IEnumerable source)
        {
            // The source is enumerated twice, once here to collect types and once below to copy
            // the items, so it must yield the same items on each pass.
            Type dominantType = GetCommonBaseClass(source);
            Type listType = typeof(List<>).MakeGenericType(new Type[] { dominantType });
            // T is known only at run time, so the list is built and filled through reflection
            // rather than a typed call.
            System.Reflection.MethodInfo addMethod = listType.GetMethod("Add");
            object newList = listType.GetConstructor(Type.EmptyTypes).Invoke(null);

            foreach (object o in source)
            {
                addMethod.Invoke(newList, new object[] { o });
            }

            return (IEnumerable)newList;
        }

        public static Type GetCommonBaseClass(IEnumerable e)
        {
            Type[] types = e.Cast<object>()
                 .Select(o => o.GetType())
                 .ToArray();

            return GetCommonBaseClass(types);
        }

        public static Type GetCommonBaseClass(Type[] types)
        {
            // With no elements the result is object, so an empty source becomes an empty
            // List<object>.
            if (types.Length == 0)
                return typeof(object);

            Type ret = types[0];

            for (int i = 1; i < types.Length; ++i)
            {
                // If the next type is ret itself or one of its bases, it becomes the answer
                // directly: Derived then Base gives Base.
                if (types[i].IsAssignableFrom(ret))
                    ret = types[i];
                else
                {
                    // This will always terminate when we hit Object if nothing else
                    while (!ret.IsAssignableFrom(types[i]))
                        ret = ret.BaseType;
                }
            }

            return ret;
        }

    }
}
