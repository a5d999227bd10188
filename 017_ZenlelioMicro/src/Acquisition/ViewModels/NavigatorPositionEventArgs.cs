/*
 * Carries the navigator's last bounds to handlers inside this assembly; the rectangle is fixed at
 * construction.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    internal class NavigatorPositionEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Rect.Empty is only the initial value; the sole constructor always replaces it.
        /// </summary>
        Rect lastNavigatorBounds = Rect.Empty;

        #endregion Fields

        #region Constructors

        public NavigatorPositionEventArgs(Rect lastNavigatorBounds)
        {
            this.lastNavigatorBounds = lastNavigatorBounds;
        }

        #endregion Constructors

        #region Properties

        public Rect LastNavigatorBounds
        {
            get { return lastNavigatorBounds; }
        }

        #endregion Properties
    }
}
