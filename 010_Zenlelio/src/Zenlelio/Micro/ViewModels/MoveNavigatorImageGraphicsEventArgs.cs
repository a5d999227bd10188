/*
 * Carries the NavigationDirection of a zoom-navigator move; the value is set once in the
 * constructor and exposed read-only.
 */
using System;

namespace Zenlelio.Micro.ViewModels
{
    public class MoveNavigatorImageGraphicsEventArgs : EventArgs
    {
        private NavigationDirection navigationDirection;

        public MoveNavigatorImageGraphicsEventArgs(NavigationDirection navigationDirection)
        {
            this.navigationDirection = navigationDirection;
        }

        public NavigationDirection NavigationDirection
        {
            get
            {
                return navigationDirection;
            }
        }
    }
}
