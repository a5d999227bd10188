// Stand-in for ExtendedVisualTreeHelper of the absent control library Zenlelio.Micro.CoreControls: searches up and down the element tree.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// Finds parents and children of an element by type or name. A type matches when the element
    /// is of that type or derives from it; with exactType it must be that very type.
    /// </summary>
    public static class ExtendedVisualTreeHelper
    {
        /// <summary>
        /// The element itself or its nearest parent of the given type; null when there is none.
        /// </summary>
        public static DependencyObject FindVisualParent(DependencyObject element, Type type)
        {
            return FindVisualParent(element, type, false);
        }

        public static DependencyObject FindVisualParent(DependencyObject element, Type type, bool exactType)
        {
            for (DependencyObject current = element; current != null; current = GetParent(current))
            {
                if (IsMatch(current, type, exactType))
                {
                    return current;
                }
            }

            return null;
        }

        /// <summary>
        /// The element itself or its nearest parent with the given name; null when there is none.
        /// </summary>
        public static DependencyObject FindVisualParent(DependencyObject element, string name)
        {
            for (DependencyObject current = element; current != null; current = GetParent(current))
            {
                FrameworkElement frameworkElement = current as FrameworkElement;
                if (frameworkElement != null && frameworkElement.Name == name)
                {
                    return current;
                }
            }

            return null;
        }

        /// <summary>
        /// The nearest parent (not the element itself) of the given type; null when there is none.
        /// </summary>
        public static DependencyObject FindAncestor(DependencyObject element, Type type)
        {
            return element == null ? null : FindVisualParent(GetParent(element), type, false);
        }

        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            return FindAncestor(element, typeof(T)) as T;
        }

        /// <summary>
        /// The first child below the element (depth first) of the given type; null when there is none.
        /// </summary>
        public static DependencyObject FindVisualChild(this DependencyObject parent, Type type)
        {
            return FindVisualChild(parent, type, false);
        }

        public static DependencyObject FindVisualChild(DependencyObject parent, Type type, bool exactType)
        {
            foreach (DependencyObject child in FindAllVisualChildren(parent))
            {
                if (IsMatch(child, type, exactType))
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// The first element below the parent (depth first) with the given name; null when there is none.
        /// </summary>
        public static DependencyObject FindVisualChild(this DependencyObject parent, string name)
        {
            foreach (DependencyObject child in FindAllVisualChildren(parent))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null && element.Name == name)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// All visual children below the given object, depth first; none when it is no visual.
        /// </summary>
        public static IEnumerable<DependencyObject> FindAllVisualChildren(object parent)
        {
            DependencyObject visual = parent as DependencyObject;
            if (!(visual is Visual || visual is Visual3D))
            {
                yield break;
            }

            int count = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(visual, i);
                yield return child;
                foreach (DependencyObject descendant in FindAllVisualChildren(child))
                {
                    yield return descendant;
                }
            }
        }

        private static bool IsMatch(DependencyObject element, Type type, bool exactType)
        {
            return exactType ? element.GetType() == type : type.IsInstanceOfType(element);
        }

        /// <summary>
        /// The visual parent; for an element outside the visual tree (content elements), its logical parent.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                {
                    return parent;
                }
            }

            return LogicalTreeHelper.GetParent(element);
        }
    }
}
