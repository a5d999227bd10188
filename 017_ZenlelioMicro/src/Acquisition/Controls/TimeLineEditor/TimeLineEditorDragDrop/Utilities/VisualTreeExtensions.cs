/*
 * Extension methods that search a WPF visual tree, upward through VisualTreeHelper.GetParent and
 * downward depth first through GetChild. The starting object is never itself a result in either
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor.TimeLineEditorDragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Matching uses "as", so the nearest ancestor that is T or derives from T wins. The result
        /// is null once the root is passed.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject dependencyObject) where T : class
        {
            DependencyObject parent = VisualTreeHelper.GetParent(dependencyObject);

            while (parent != null)
            {
                T local = parent as T;

                if (local != null)
                    return local;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Unlike the generic overload, this matches the exact runtime type only, so an ancestor
        /// whose class derives from type is skipped.
        /// </summary>
        public static DependencyObject GetVisualAncestor(this DependencyObject dependencyObject, Type type)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(dependencyObject);

            while (parent != null)
            {
                if (parent.GetType() == type)
                    return parent;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        public static T GetVisualDescendant<T>(this DependencyObject dependencyObject)
            where T : DependencyObject
        {
            // Takes the first hit of the depth-first walk, so the enumeration stops there. The
            // result is null when no descendant is a T.
            return dependencyObject.GetVisualDescendants<T>().FirstOrDefault();
        }

        /// <summary>
        /// Lazy pre-order walk: each child is yielded before its own subtree, and that subtree is
        /// finished before the next sibling is visited.
        /// </summary>
        public static IEnumerable<T> GetVisualDescendants<T>(this DependencyObject dependencyObject)
             where T : DependencyObject
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(dependencyObject);

            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject o = VisualTreeHelper.GetChild(dependencyObject, i);

                if (o is T)
                    yield return (T)o;

                foreach (var c in o.GetVisualDescendants<T>())
                    yield return c;
            }
        }
    }

}
