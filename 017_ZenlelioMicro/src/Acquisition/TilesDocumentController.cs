/*
 * Gives the tiles document its tiles view controller and a toggled parameter view controller for
 * the height map, both built on ExperimentViewModel.TilesViewModel. Each is created on its first
 * get and reused afterwards, so the experiment view model must be in place before either property
 * is first read.
 */
#region Using

using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.ViewModels;
using CyriTix;

using Core = Zenlelio.Micro.Acquisition.Composites;
using Detection = Zenlelio.Micro.Acquisition.Tiles.Detection;

#endregion



#pragma warning disable 1591
namespace Zenlelio.Micro.Acquisition
{
    #region Tiles Document Controller

    /// <summary>
    ///  Controller class that allows the user to define tiles.
    /// </summary>
    public sealed partial class TilesDocumentController
    {
        #region Member Variables

        #region Basic

        /// <summary>
        /// Both stay null until the matching property is first read.
        /// </summary>
        private TilesViewController tilesViewController;
        private ToggledParameterViewController heightMapViewController;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets the tiles view controller.
        /// </summary>
        /// <value>The tiles view controller.</value>
        public TilesViewController TilesViewController
        {
            get
            {
                if (tilesViewController == null)
                {
                    // Built on the TilesViewModel present at first access and kept afterwards,
                    // even if that view model is replaced later.
                    tilesViewController = new TilesViewController(ExperimentViewModel.TilesViewModel);
                }
                return tilesViewController;
            }
        }

        /// <summary>
        /// Gets the height map view controller.
        /// </summary>
        /// <value>The height map view controller.</value>
        public ToggledParameterViewController HeightMapViewController
        {
            get
            {
                if (heightMapViewController == null)
                {
                    // The height map controller is created independently of TilesViewController,
                    // so reading one property never creates the other.
                    heightMapViewController = new ToggledParameterViewController(ExperimentViewModel.TilesViewModel);
                }
                return heightMapViewController;
            }
        }     
        #endregion     
    }

    #endregion 
}

#pragma warning restore 1591
