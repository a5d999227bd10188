/*
 * Passes exporter progress on to a function execute site and turns that site's cancellation flag
 * into the exporter's continue-or-stop answer. It keeps only the site given at construction and
 * calls it on every progress report.
 */
using System;
using Zenlelio.Micro.Utilities;
using System.Windows;
using Zenlelio.Micro.Interfaces;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Forwards image export progress to a function execute site.
	/// </summary>
	internal class ExportProgressAdapter : IImageExportEvents
	{

        #region constructors

        /// <summary>
        /// create a ExportProgressAdapter Object
        /// </summary>
        /// <param name="funcExecuteSite">site that receives the progress</param>
        public ExportProgressAdapter( IFunctionExecuteSite funcExecuteSite )
        {
			// The parameterless constructor leaves this null, so Progress would throw on an
			// instance made that way.
			functionExecuteSite = funcExecuteSite;
        }

		/// <summary>
		/// create a ExportProgressAdapter Object
		/// </summary>
		private ExportProgressAdapter()
		{
		}

        #endregion

        #region IImageExportEvents implementation
		/// <summary>
		/// Reports frames done out of total, then returns false once cancellation is pending,
		/// telling the exporter to stop; otherwise it returns true.
		/// </summary>
		public bool Progress( ExportProgressInfo progressInfo )
		{
			functionExecuteSite.SetProgress( progressInfo.FramesProcessed, progressInfo.TotalFrames, null );
			bool cancellationPending = functionExecuteSite.CancellationPending;
            return !cancellationPending;
		}
		#endregion

		#region member
		private IFunctionExecuteSite functionExecuteSite;
        #endregion
	}
}
