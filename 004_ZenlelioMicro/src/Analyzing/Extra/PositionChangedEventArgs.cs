/*
 * Event data carrying integer x and y positions and an ImageAccessor. The setters are internal, so
 * only code in this assembly can change the values after construction.
 */
namespace Zenlelio.Micro.Analyzing.Extra
{
    #region  Using Clauses   ==========================

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using CyriTix;

    #endregion Using Clauses

    public class PositionChangedEventArgs : EventArgs
    {
        #region  Constructors and Destructors
        public PositionChangedEventArgs( int xpos, int ypos, ImageAccessor imageAccessor)
        {
            this.XPosition = xpos;
            this.YPosition = ypos;
            this.ImageAccessor = imageAccessor;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the x position.
        /// </summary>

        public int XPosition { get; internal set; }

        /// <summary>
        /// Gets or sets the y position.
        /// </summary>

        public int YPosition { get; internal set; }

        /// <summary>
        /// Stored exactly as passed, since the constructor does not check it for null.
        /// </summary>
        public ImageAccessor ImageAccessor { get; internal set; }

        #endregion Public Properties
    }
}
