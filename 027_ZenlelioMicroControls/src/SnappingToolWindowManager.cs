/*
 * Coordinates snapping between registered tool windows. Each move of a free window runs an edge
 * test against the other windows, and the first one with an edge within 7 units marks the mover as
 * WantDock toward it and shows snap feedback on that window's ToolWindow content. When the mover
 * then raises WantDock on mouse release, its Left and Top are animated over 300 ms to the
 * adjoining spot and it becomes Docked. A mover with a non-empty DockGroup instead drags the
 * group's other members along, and lockLocationChanged silences the move handler while the manager
 * repositions windows itself.
 */
namespace Zenlelio.Micro.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;
    using Zenlelio.Micro.Utilities;

    internal class SnappingToolWindowManager
    {
        private List<SnappingToolWindow> windows = new List<SnappingToolWindow>();

        /// <summary>
        /// True while the manager moves windows itself, so the LocationChanged events those moves
        /// cause are ignored instead of re-running the snap test.
        /// </summary>
        bool lockLocationChanged = false;

        /// <summary>
        /// A window that is already wrapped, compared with Equals, is ignored, so each window gets
        /// one wrapper and one set of handlers.
        /// </summary>
        public void AddWindow(Window window)
        {
            foreach (SnappingToolWindow child in windows)
            {
                if (child.window.Equals(window))
                    return;
            }

            SnappingToolWindow snappingToolWindow = new SnappingToolWindow(window);
            snappingToolWindow.LocationChanged += new RoutedEventHandler(snappingToolWindow_LocationChanged);
            snappingToolWindow.WantDock += new RoutedEventHandler(newSnappingToolWindow_WantDock);
            windows.Add(snappingToolWindow);
        }

        /// <summary>
        /// Computes the top-left corner that puts the window on its Dock side of DockWindow with a
        /// 1-unit overlap; for Dock.Left with DockWindow at Left 500 and the window 200 wide, X is
        /// 500 - 200 + 1 = 301, so its right edge sits at 501. DockWindow must be set, and any Dock
        /// value other than the four sides returns (0, 0).
        /// </summary>
        internal Point GetNewWindowLocation(SnappingToolWindow snappingToolWindow)
        {
            Point newLocation = new Point();

            if (snappingToolWindow.Dock == Dock.Left)
            {
                newLocation.X = snappingToolWindow.DockWindow.window.Left - snappingToolWindow.window.RenderSize.Width + 1;
                newLocation.Y = snappingToolWindow.DockWindow.window.Top;

            }
            else if (snappingToolWindow.Dock == Dock.Top)
            {
                newLocation.X = snappingToolWindow.DockWindow.window.Left;
                newLocation.Y = snappingToolWindow.DockWindow.window.Top - snappingToolWindow.window.RenderSize.Height + 1;
            }
            else if (snappingToolWindow.Dock == Dock.Right)
            {
                newLocation.X = snappingToolWindow.DockWindow.window.Left + snappingToolWindow.DockWindow.window.RenderSize.Width - 1;
                newLocation.Y = snappingToolWindow.DockWindow.window.Top;
            }
            else if (snappingToolWindow.Dock == Dock.Bottom)
            {
                newLocation.X = snappingToolWindow.DockWindow.window.Left;
                newLocation.Y = snappingToolWindow.DockWindow.window.Top + snappingToolWindow.DockWindow.window.RenderSize.Height - 1;
            }

            return newLocation;
        }

        void newSnappingToolWindow_WantDock(object sender, RoutedEventArgs e)
        {
            SnappingToolWindow snappingToolWindow = sender as SnappingToolWindow;
            // Ignores the request unless the window is still WantDock with a target, because the
            // move handler clears both when a move ends near no window.
            if (snappingToolWindow == null || snappingToolWindow.DockMode != DockMode.WantDock || snappingToolWindow.DockWindow == null)
                return;

            // Set before animating so the animation's own position changes do not re-run the snap
            // test; it is cleared only when the Top storyboard completes.
            lockLocationChanged = true;

            Point newLocation = GetNewWindowLocation(snappingToolWindow);
            DoubleAnimation animation = new DoubleAnimation(snappingToolWindow.window.Left, newLocation.X, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
            Storyboard.SetTargetProperty(animation, new PropertyPath("Left"));
            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(animation);
            // FillBehavior.Stop drops the animated value once the storyboard ends, so the
            // Completed handler assigns the final coordinate to the property itself.
            storyBoard.FillBehavior = FillBehavior.Stop;
            storyBoard.Completed += (senderB, eB) =>
            {
                storyBoard.Children.Clear();
                snappingToolWindow.window.Left = newLocation.X;
            };
            storyBoard.Begin(snappingToolWindow.window);

            animation = new DoubleAnimation(snappingToolWindow.window.Top, newLocation.Y, new Duration(new TimeSpan(0, 0, 0, 0, 300)));
            Storyboard.SetTargetProperty(animation, new PropertyPath("Top"));
            storyBoard = new Storyboard();
            storyBoard.Children.Add(animation);
            storyBoard.FillBehavior = FillBehavior.Stop;
            // This handler, not the Left one, releases the lock and marks the window Docked; both
            // storyboards last 300 ms.
            storyBoard.Completed += (senderB, eB) =>
            {
                storyBoard.Children.Clear();
                snappingToolWindow.window.Top = newLocation.Y;
                lockLocationChanged = false;
                snappingToolWindow.DockMode = DockMode.Docked;
            };
            storyBoard.Begin(snappingToolWindow.window);

            ((ToolWindow)snappingToolWindow.DockWindow.window.Content).SnapFeebackVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Detaches the move handler and clears the wrapper's window before removing it, and
        /// returning at once stops the foreach from continuing over the modified list. Returns
        /// false when the window was never added.
        /// </summary>
        public bool RemoveWindow(Window window)
        {
            foreach (SnappingToolWindow child in windows)
            {
                if (child.window.Equals(window))
                {
                    child.LocationChanged -= new RoutedEventHandler(snappingToolWindow_LocationChanged);
                    child.window = null;
                    return windows.Remove(child);
                }
            }

            return false;
        }

        void snappingToolWindow_LocationChanged(object sender, RoutedEventArgs e)
        {
            if (lockLocationChanged) return;

            SnappingToolWindow snappingToolWindow = sender as SnappingToolWindow;

            if (snappingToolWindow == null)
                return;

            // A window leading a dock group moves its members instead of being snap-tested: each
            // other member is placed at GetNewWindowLocation relative to its own DockWindow, with
            // the lock set so those moves are not handled.
            if (snappingToolWindow.DockGroup != null && snappingToolWindow.DockGroup.Count > 0)
            {
                lockLocationChanged = true;
                foreach (SnappingToolWindow child in snappingToolWindow.DockGroup)
                {
                    if (!snappingToolWindow.window.Equals(child.window))
                    {
                        Point newLocation = GetNewWindowLocation(child);
                        child.window.Left = newLocation.X;
                        child.window.Top = newLocation.Y;
                    }
                }
                lockLocationChanged = false;
                return;
            }

            // A move of a window outside a group first cancels any pending dock, so a move that
            // ends away from every window leaves it undocked.
            snappingToolWindow.DockMode = DockMode.None;
            snappingToolWindow.DockWindow = null;

            double register = snappingToolWindow.window.Left;
            double register1 = snappingToolWindow.window.Left + snappingToolWindow.window.RenderSize.Width;
            double register2 = snappingToolWindow.window.Top;
            double register3 = snappingToolWindow.window.Top + snappingToolWindow.window.RenderSize.Height;

            foreach (SnappingToolWindow highChild in windows)
            {
                if (!snappingToolWindow.window.Equals(highChild.window))
                {
                    double l = highChild.window.Left,
                        l1 = highChild.window.Left + highChild.window.RenderSize.Width,
                        t = highChild.window.Top,
                        t1 = highChild.window.Top + highChild.window.RenderSize.Height;

			           Dock? dock = null;

                    // Sides are tested in the order Left, Top, Right, Bottom, and the first match
                    // wins. Example for Left: this window's right edge at 503 is within 7 of the
                    // other's left edge at 500; with the other spanning top 100 to bottom 300 and
                    // this one 290 to 400, both 400 >= 107 and 290 <= 307 hold, so the windows
                    // dock.
                    if (register1 >= l - 7 && register1 <= l + 7 &&
                        ((register3 >= t + 7 && register2 <= t1 + 7) || (register2 <= t1 - 7 && register3 >= t - 7)))
                    {
                        dock = Dock.Left;

		              } else if (register3 >= t - 7 && register3 <= t + 7 &&
                        ((register1 >= l + 7 && register <= l1 + 7) || (register <= l1 - 7 && register1 >= l - 7)))
                    {
                        dock = Dock.Top;

                    } else if (register <= l1 + 7 && register >= l1 - 7 &&
                        ((register3 >= t + 7 && register2 <= t1 + 7) || (register2 <= t1 - 7 && register3 >= t - 7)))
                    {
                        dock = Dock.Right;

                    } else if (register2 <= t1 + 7 && register2 >= t1 - 7 &&
                        ((register1 >= l + 7 && register <= l1 + 7) || (register <= l1 - 7 && register1 >= l - 7)))
                    {
                        dock = Dock.Bottom;
                    }

                    // Every window that fails the test has its feedback collapsed; after a match
                    // the break leaves the feedback of later windows unchanged.
                    if (dock == null)
                    {
                        ((ToolWindow)highChild.window.Content).SnapFeebackVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        snappingToolWindow.DockMode = DockMode.WantDock;
                        snappingToolWindow.DockWindow = highChild;
                        snappingToolWindow.Dock = (Dock)dock;
                        ((ToolWindow)highChild.window.Content).SnapFeebackDock = (Dock)dock;
                        ((ToolWindow)highChild.window.Content).SnapFeebackVisibility = Visibility.Visible;
                        break;
                    }
                }
            }
        }
    }
}
