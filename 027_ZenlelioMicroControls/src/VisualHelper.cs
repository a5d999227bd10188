/*
 * Walks a visual tree depth-first, from each element's last child to its first. It calls Dispose
 * on every descendant that implements IDisposable before descending into it; the root itself is
 * never disposed.
 */
namespace Zenlelio.Micro.Controls {
    using System;
    using System.Windows;
    using System.Windows.Media;

    public class VisualHelper : Visual {
        public static void DisposeChilds(Visual ctl) {
            Visual v = null;
            for (int j = VisualTreeHelper.GetChildrenCount(ctl) - 1; j >= 0; j--) {
                v = VisualTreeHelper.GetChild(ctl, j) as Visual;
                if (v != null) {
                    if (v is IDisposable) ( v as IDisposable ).Dispose();
                    DisposeChilds(v);
                }
            }
        }
    }
}
