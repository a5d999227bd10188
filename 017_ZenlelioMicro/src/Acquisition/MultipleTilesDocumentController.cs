/*
 * Gives the multiple tiles document two view controllers, a range view and a rangewise parameter
 * view for the height map, both built on ExperimentViewModel.TilesViewModel. Each is created on
 * its first get and returned unchanged afterwards, so ExperimentViewModel and its TilesViewModel
 * must be in place before either property is first read.
 */
#region Using

using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.ViewModels;
using CyriTix;

using Core = Zenlelio.Micro.Acquisition.Composites;

#endregion

#pragma warning disable 1591

namespace Zenlelio.Micro.Acquisition
{
    #region Multiple Tiles Document Controller

    /// <summary>
    ///  Controller class that allows the user to define and change multiple tile regions.
    /// </summary>
    public partial class MultipleTilesDocumentController
    {
        #region Member Variables

        #region Basic

        //accessed only by Lazy initialization pattern
        private RangeViewController tilesViewController;

        //accessed only by Lazy initialization pattern
        private RangewiseParameterViewController heightMapViewController;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets the tiles view controller.
        /// </summary>
        /// <value>The tiles view controller.</value>
        public RangeViewController TilesViewController
        {
            get
            {
                // The controller is built on the TilesViewModel present at first access. Replacing
                // that view model later does not create a new controller here.
                if (tilesViewController == null) //using Lazy initialization pattern
                {
                    tilesViewController = new RangeViewController(ExperimentViewModel.TilesViewModel); //see MultipleTilesDocumentController_Core.cs
                }

                return tilesViewController;
            }
        }

        /// <summary>
        /// Gets the height map view controller.
        /// </summary>
        /// <value>The height map view controller.</value>
        public RangewiseParameterViewController HeightMapViewController
        {
            get
            {
                // Built independently of TilesViewController, so reading one property never
                // creates the other, although both receive the same tiles view model.
                if (heightMapViewController == null) //using Lazy initialization pattern
                {
                    heightMapViewController = new RangewiseParameterViewController(ExperimentViewModel.TilesViewModel); //see MultipleTilesDocumentController_Core.cs
                }

                return heightMapViewController;
            }
        }

        #endregion
    }

    #endregion
}

#pragma warning restore 1591
