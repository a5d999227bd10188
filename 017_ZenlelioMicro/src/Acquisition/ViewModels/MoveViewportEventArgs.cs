/*
 * Describes a request to move a viewport to a point, with a TopLeft, Center or
 * MinimumViewportChange mode for placing it. The position and mode are fixed at construction.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class MoveViewportEventArgs : EventArgs
    {
        public enum ViewportPositionMode { TopLeft, Center, MinimumViewportChange };

        #region Fields

        private Point position = new Point();
        private ViewportPositionMode positionMode = ViewportPositionMode.Center;



        #endregion Fields

        #region Constructors
        public MoveViewportEventArgs(Point position, ViewportPositionMode positionMode)
        {
            this.position = position;
            this.positionMode = positionMode;
        }
        #endregion Constructors

        #region Properties
        public Point Position
        {
            get { return position; }
        }

        public ViewportPositionMode PositionMode
        {
            get { return positionMode; }
        }

        /// <summary>
        /// This is the only mutable member, so a handler can mark the request as delayed after the
        /// event has been raised.
        /// </summary>
        public bool DelayRequest { get; set; }

        #endregion Properties
    }
}
