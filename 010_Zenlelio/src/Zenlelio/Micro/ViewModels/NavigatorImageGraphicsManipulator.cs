/*
 * Turns a press on one of the navigator image's arrow handles into a navigation direction on the
 * element, and keeps a double click from going further when a navigator button was selected.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    [GraphicManipulator("NavigatorImageGraphicsManipulator", "|NavigatorImageGraphics|")]
    public class NavigatorImageGraphicsManipulator : GraphicManipulator
    {
        private NavigatorImageGraphics navigatorImageGraphics;

        public NavigatorImageGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            navigatorImageGraphics = graphicElement as NavigatorImageGraphics;
        }

        #region Overrides of GraphicManipulator

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            if (CurrentDragHandle != null)
            {
                var navigationDirection = NavigationDirection.None;
                
                // OwnerContext values 1 to 4 map to Left, Right, Up and Down; any other value
                // leaves the direction at None, and nothing is set.
                var handleIndex = (int) CurrentDragHandle.OwnerContext;
                switch (handleIndex)
                {
                    case 1:
                        navigationDirection = NavigationDirection.Left;
                        break;
                    case 2:
                        navigationDirection = NavigationDirection.Right;
                        break;
                    case 3:
                        navigationDirection = NavigationDirection.Up;
                        break;
                    case 4:
                        navigationDirection = NavigationDirection.Down;
                        break;
                }
                if (navigationDirection != NavigationDirection.None)
                {
                    navigatorImageGraphics.SetCurrentNavigationDirection(navigationDirection);
                }
            }
        }
        
        protected override void OnMouseDoubleClickCore(Point point, MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClickCore(point, e);
            // Marking the routed event handled stops later WPF handlers from acting on a double
            // click that landed while a navigator button was selected.
            if (navigatorImageGraphics.WasNavigatorButtonSelected())
            {
                e.Handled = true;
            }
        }

        #endregion
    }
}
