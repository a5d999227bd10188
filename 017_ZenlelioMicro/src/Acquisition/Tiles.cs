/*
 * Exposes the calibration tile settings of the current tiling experiment to scripts. The tiling
 * experiment view model is fetched once from the Platform singleton and cached, and TilesViewModel
 * is read through it on every access. The plain methods return 0 or do nothing when TilesViewModel
 * is null, and the Script methods wrap them so that any exception goes to
 * ExceptionHandler.HandleAndThrowScriptException.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Scripting;
using Platform = Zenlelio.Micro.Acquisition.ViewModels.Platform;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Tiles
    /// </summary>
    public class Tiles
    {
        #region Properties
        /// <summary>
        /// Gets the instance of the <see cref="TilingExperimentViewModel"/> used for the current experiment.
        /// </summary>
        /// <value> The TilingExperimentViewModel </value>
        public TilingExperimentViewModel TilingExperimentViewModel
        {
            get
            {
                // A null lookup result is not cached, so the lookup runs again on the next access
                // until a view model is found.
                if (tilingExperimentViewModel == null)
                {
                    tilingExperimentViewModel = Platform.Instance.GetExperimentViewModel<TilingExperimentViewModel, TilingExperimentViewDefinition>();
                }

                return tilingExperimentViewModel;
            }
        }

        /// <summary>
        /// Gets the instance of the <see cref="TilesViewModel"/> used for the current experiment.
        /// </summary>
        /// <value> TilesViewModel </value>
        public TilesViewModel TilesViewModel
        {
            // Without a tiling experiment view model this getter throws NullReferenceException, so
            // the null checks below only cover a missing TilesViewModel. The Script wrappers pass
            // that exception to the exception handler.
            get { return TilingExperimentViewModel.TilesViewModel; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the defined calibration tilerows.
        /// </summary>
        /// <returns>The calibration tilerow.</returns>
        public int GetCalibrationTileRows()
        {
            // Returns 0 instead of failing when there is no tiles view model.
            if (TilesViewModel == null)
                return 0;

            return TilesViewModel.GetExperimentCalibrationTileRows();
        }

        /// <summary>
        /// Gets the defined calibration tile columns.
        /// </summary>
        /// <returns>The calibration tile columns.</returns>
        public int GetCalibrationTileColumns()
        {
            if (TilesViewModel == null)
                return 0;

            // Forwards to the tiles view model; the value is not cached here, so each call asks
            // again.
            return TilesViewModel.GetExperimentCalibrationTileColumns();
        }
        /// <summary>
        /// Gets the calibration surface in TilesDefinition.
        /// </summary>
        public void GetCalibrationSurface()
        {
            if (TilesViewModel == null)
                return;

            // Returns nothing; its effect is AddCalibrationSurface on the tiles view model, and it
            // does nothing when that view model is null.
            TilesViewModel.AddCalibrationSurface();
        }

        #endregion

        #region ScriptMethods

        /// <summary>
        /// Returns defined tile rows for calibration surface
        /// </summary>
        /// <returns>The current tile rows</returns>
        [Script("GetCalibrationTileRows", "1.0", typeof(int), "Gets the tile rows used for the calibration surface.")]
        [PermissionRequired(CategoryPermissions.Acquisition)]
        [Category(ScriptCategory.Acquisition)]
        public int ScriptGetCalibrationTileRows()
        {
            try
            {
                return GetCalibrationTileRows();
            }
            catch (Exception exception)
            {
                // The return 0 after the catch block is reached only if the handler returns
                // instead of throwing.
                ExceptionHandler.HandleAndThrowScriptException(exception);
            }

            return 0;
        }

        /// <summary>
        /// Returns defined tile columns for calibration surface
        /// </summary>
        /// <returns>The current tile columns</returns>
        [Script("GetCalibrationTileColumns", "1.0", typeof(int), "Gets the tile columns used for the calibration surface.")]
        [PermissionRequired(CategoryPermissions.Acquisition)]
        [Category(ScriptCategory.Acquisition)]
        public int ScriptGetCalibrationTileColumns()
        {
            try
            {
                return GetCalibrationTileColumns();
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleAndThrowScriptException(exception);
            }

            return 0;
        }

        /// <summary>
        /// Creates the calibration surface if needed
        /// </summary>
        [Script("GetCalibrationSurface", "1.0", "Creates the calibration surface if needed.")]
        [PermissionRequired(CategoryPermissions.Acquisition)]
        [Category(ScriptCategory.Acquisition)]
        public void ScriptGetCalibrationSurface()
        {
            try
            {
                GetCalibrationSurface();
            }
            catch (Exception exception)
            {
                // This wrapper returns nothing, so if the handler does not throw, the script call
                // simply ends.
                ExceptionHandler.HandleAndThrowScriptException(exception);
            }
        }


        #endregion

        #region Private fields
        /// <summary>
        /// Cache for the lazy getter; stays null until a lookup succeeds.
        /// </summary>
        private TilingExperimentViewModel tilingExperimentViewModel;
        #endregion
    }
}
