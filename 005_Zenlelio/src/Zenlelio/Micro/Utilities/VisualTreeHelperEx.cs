/*
 * Provides thin static wrappers over the WPF VisualTreeHelper, plus four recursive searches. Two
 * searches walk up the parent chain, by type or by element name. The other two search the
 * descendants depth-first, by name or by exact type. When a node has no visual children, those
 * downward searches fall back to its logical children.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Media3D = System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Utilities {
  /// <summary>
  /// Every member is static. Each wrapper forwards its arguments unchanged to VisualTreeHelper, so
  /// errors and null handling are exactly those of VisualTreeHelper.
  /// </summary>
  public class VisualTreeHelperEx {
    public static BitmapEffect GetBitmapEffect(Visual reference) {
      return VisualTreeHelper.GetBitmapEffect(reference);
    }
    public static BitmapEffectInput GetBitmapEffectInput(Visual reference) {
      return VisualTreeHelper.GetBitmapEffectInput(reference);
    }
    /// <summary>
    /// childIndex must be between 0 and GetChildrenCount(reference) - 1.
    /// </summary>
    public static DependencyObject GetChild(DependencyObject reference, int childIndex) {
      return VisualTreeHelper.GetChild(reference, childIndex);
    }

    public static int GetChildrenCount(DependencyObject reference) {
      return VisualTreeHelper.GetChildrenCount(reference);
    }

    public static Geometry GetClip(Visual reference) {
      return VisualTreeHelper.GetClip(reference);
    }

    public static Rect GetContentBounds(Visual reference) {
      return VisualTreeHelper.GetContentBounds(reference);
    }

    /// <summary>
    /// The Visual3D overloads return a 3D box (Rect3D) rather than a 2D Rect.
    /// </summary>
    public static Media3D.Rect3D GetContentBounds(Media3D.Visual3D reference) {
      return VisualTreeHelper.GetContentBounds(reference);
    }

    public static Rect GetDescendantBounds(Visual reference) {
      return VisualTreeHelper.GetDescendantBounds(reference);
    }

    public static Media3D.Rect3D GetDescendantBounds(Media3D.Visual3D reference) {
      return VisualTreeHelper.GetDescendantBounds(reference);
    }

    public static DrawingGroup GetDrawing(Visual reference) {
      return VisualTreeHelper.GetDrawing(reference);
    }

    public static EdgeMode GetEdgeMode(Visual reference) {
      return VisualTreeHelper.GetEdgeMode(reference);
    }

    public static Vector GetOffset(Visual reference) {
      return VisualTreeHelper.GetOffset(reference);
    }

    public static double GetOpacity(Visual reference) {
      return VisualTreeHelper.GetOpacity(reference);
    }

    public static Brush GetOpacityMask(Visual reference) {
      return VisualTreeHelper.GetOpacityMask(reference);
    }

    public static DependencyObject GetParent(DependencyObject reference) {
      return VisualTreeHelper.GetParent(reference);
    }

    public static Transform GetTransform(Visual reference) {
      return VisualTreeHelper.GetTransform(reference);
    }

    public static DoubleCollection GetXSnappingGuidelines(Visual reference) {
      return VisualTreeHelper.GetXSnappingGuidelines(reference);
    }

    public static DoubleCollection GetYSnappingGuidelines(Visual reference) {
      return VisualTreeHelper.GetYSnappingGuidelines(reference);
    }

    public static void HitTest(Visual reference, HitTestFilterCallback filterCallback, HitTestResultCallback resultCallback, HitTestParameters hitTestParameters) {
      VisualTreeHelper.HitTest(reference, filterCallback, resultCallback, hitTestParameters);
    }

    public static void HitTest(Media3D.Visual3D reference, HitTestFilterCallback filterCallback, HitTestResultCallback resultCallback,
      Media3D.HitTestParameters3D hitTestParameters) {
      VisualTreeHelper.HitTest(reference, filterCallback, resultCallback, hitTestParameters);
    }

    /// <summary>
    /// Find type of element within parents
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public static DependencyObject FindVisualParent(DependencyObject reference, Type type) {
      // The search starts at the parent, so reference itself is never tested, and it recurses once
      // per ancestor until a match or the root. For example, a Button inside a StackPanel inside a
      // Window, searched with typeof(Panel), returns the StackPanel because StackPanel derives
      // from Panel.
      DependencyObject parent = GetParent(reference);

      if (parent == null)
        return null;

      // IsSubclassOf ignores interfaces, so passing an interface type never matches; the search
      // climbs to the root and returns null.
      if (!parent.GetType().Equals(type) && !parent.GetType().IsSubclassOf(type))
        return FindVisualParent(parent, type);
      return parent;
    }

    /// <summary>
    /// Find type name of element within the parents
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static DependencyObject FindVisualParent(DependencyObject reference, string name) {
      DependencyObject parent = GetParent(reference);

      if (parent == null)
        return null;

      FrameworkElement element = parent as FrameworkElement;
      // The climb stops with null at the first ancestor that is not a FrameworkElement, even if a
      // matching name exists further up.
      if (element == null)
        return null;
      // string.Compare without options is culture-sensitive and case-sensitive, so "OkButton" does
      // not match "okbutton".
      if (string.Compare(element.Name, name) != 0)
        return FindVisualParent(parent, name);

      return parent;
    }


    /// <summary>
    /// Find child with given name
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static DependencyObject FindVisualChild(DependencyObject reference, string name) {
      // Only Visual and Visual3D nodes report visual children. Any other node gets 0 and is
      // searched through its logical children instead.
      int children = (reference is Visual || reference is Media3D.Visual3D) ? GetChildrenCount(reference) : 0;

      // Falls back to logical children only when there are no visual children. Each
      // DependencyObject child is tested and searched in order.
      if (children < 1) {
        // Logical children can include plain objects such as strings; the check below skips
        // anything that is not a DependencyObject.
        System.Collections.IEnumerable children2 = LogicalTreeHelper.GetChildren(reference);

        foreach (object child in children2) {
          if (child is DependencyObject) {
            FrameworkElement childElement = child as FrameworkElement;
            // Requiring a non-empty Name means unnamed elements never match, even when name is
            // empty.
            if (childElement != null && childElement.Name.Length > 0 && childElement.Name == name)
              return childElement;
            // The search is depth-first in pre-order: a child is tested before its subtree, and
            // the first hit is returned. For example, if child 0's subtree contains a match, child
            // 1 is never examined.
            DependencyObject result = FindVisualChild((DependencyObject)child, name);
            if (result != null)
              return result;
          }
        }
      }

      // When the logical branch ran, children is 0 and this loop does nothing, so each node is
      // searched through exactly one of the two trees.
      for (int i = 0; i < children; ++i) {
        DependencyObject child = GetChild(reference, i);
        if (child != null) {
          FrameworkElement childElement = child as FrameworkElement;
          if (childElement != null && childElement.Name.Length > 0 && childElement.Name == name)
            return child;

          DependencyObject result = FindVisualChild(child, name);
          if (result != null)
            return result;
        }
      }

      // Returns null when no descendant matches; reference itself is never compared.
      return null;
    }
    /// <summary>
    /// Find child with given type
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public static DependencyObject FindVisualChild(DependencyObject reference, Type type) {
      int children = (reference is Visual || reference is Media3D.Visual3D) ? GetChildrenCount(reference) : 0;

      if (children < 1) {
        System.Collections.IEnumerable children2 =LogicalTreeHelper.GetChildren(reference);

        foreach (object child in children2) {
          if (child is DependencyObject) {
            FrameworkElement childElement = child as FrameworkElement;
            // Unlike FindVisualParent(type), this is an exact type match, so searching for
            // typeof(Panel) does not return a StackPanel.
            if (childElement != null && childElement.GetType() == type)
              return childElement;
            // As in the name search, each logical DependencyObject child is tested and searched.
            DependencyObject result = FindVisualChild((DependencyObject)child, type);
            if (result != null)
              return result;
          }
        }
      }

      for (int i = 0; i < children; ++i) {
        DependencyObject child = GetChild(reference, i);
        if (child != null) {
          FrameworkElement childElement = child as FrameworkElement;
          if (childElement != null && childElement.GetType() == type)
            return child;

          DependencyObject result = FindVisualChild(child, type);
          if (result != null)
            return result;
        }
      }

      // Returns null when no descendant has exactly the requested type.
      return null;
    }

  }
}
