/*
 * Event data carrying integer x and y positions. Unlike PositionChangedEventArgs, it has no image
 * accessor and its setters are public, so any code holding the instance can change the values.
 */
namespace Zenlelio.Micro.Analyzing.Extra
{
    #region  Using Clauses   ==========================

    using System;
    using System.Windows;
    using System.Windows.Controls;

    #endregion Using Clauses

    public class RegionsChangedEventArgs : EventArgs
    {
        #region  Constructors and Destructors
        public RegionsChangedEventArgs(int xpos, int ypos)
        {
            this.XPosition = xpos;
            this.YPosition = ypos;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the x position.
        /// </summary>

        public int XPosition { get; set; }

        /// <summary>
        /// Gets or sets the y position.
        /// </summary>

        public int YPosition { get; set; }

        #endregion Public Properties
    }
}
