/*
 * Runs a configured Analyzer on an image, optionally with a mask, as a GeneralizedFunction that
 * logs locally, locks the documents it uses, appears in the job manager and reports errors through
 * HandleError. Run fills the analyzer from its arguments and registers hooks that set InstanceLock
 * while the function runs and clear it afterwards. It then executes synchronously or
 * asynchronously by mode. InstanceLock is static, so all runs share it.
 */
using System;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Processing
{
	public static class RunAnalyzer
	{
		#region Public static (some) properties

		/// <summary>
		/// Set true by a run's start hook and false by its end hook, and also cleared when Run
		/// finds no 2D planes.
		/// </summary>
		public static bool InstanceLock
		{ get; set; }

		#endregion


		#region Methods.Public.Static

		/// <summary>
		/// Runs an analyzer function via a GeneralizedFunctionBuilder/GeneralizedFunction construct.
		/// </summary>
		/// <param name="imageDocument"></param>
    /// <param name="maskImageDocument">A matching mask with 8bit depth; whereas each value >0 is seen as selected regions
    /// otherwise not</param>
    /// <param name="ias">settings for the analysis</param>
    /// <param name="mode">the mode of running</param>
    /// <param name="analyzerMode">the underlyingly analyzer which is executed</param>
    /// <param name="analyzerResultSinkType">the required output; available is memory and Excel(file)</param>
    /// <param name="callback">a call back; object which analyzed the data may arrive from here</param>
    /// <remarks>no callback is invoked for modal runner</remarks>
    public static void Run(ImageDocument imageDocument, ImageDocument maskImageDocument,
      ImageAnalysisSetting ias,
      AnalyzerModes analyzerMode, RunAnalyzerProcessingMode mode, 
      AnalyzerResultSinkType analyzerResultSinkType, RunAnalyzerCallback callback)
    {
      var accessors = imageDocument.CreateAccessor().Split2d();
      // An image without 2D planes clears InstanceLock and returns before any analyzer is built.
      if(accessors.Count <1)
      {
        InstanceLock = false;
        return;
      }


      // options for output in Excel file
      string dir = string.Empty;
      string mappingFileName = string.Empty;

      // For the file sink, an image stored as D:\scans\sample.tif gives FileBaseName sample and
      // FolderPath D:\scans; an empty folder falls back to LocalApplicationData, and the memory
      // sink leaves both empty.
      if (analyzerResultSinkType == AnalyzerResultSinkType.File)
      {
        mappingFileName = imageDocument.FileInfo.Name;
        mappingFileName = System.IO.Path.GetFileNameWithoutExtension(mappingFileName);
        dir = imageDocument.FileInfo.Directory.FullName;
        if (string.IsNullOrEmpty(dir))
          dir = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData); ;
      }

      // execute modal
      var imageAnalyzer = new Analyzer();
      imageAnalyzer.Input = imageDocument;
      imageAnalyzer.MaskDocument = maskImageDocument;
      imageAnalyzer.ImageAnalysisSetting = ias;
      imageAnalyzer.AnalyzerMode = analyzerMode;
      imageAnalyzer.ExecuteParallel = false;
      imageAnalyzer.AnalyzerResultSinkType = analyzerResultSinkType;
      imageAnalyzer.FolderPath = dir;
      imageAnalyzer.FileBaseName = mappingFileName;
      imageAnalyzer.AppendData = false;

      var builder = new GeneralizedFunctionBuilder(imageAnalyzer)
        .WithLocalEventLog()
        .WithLockedDocuments();

      // The callback is registered only for the two ViewerActivate modes and runs only when the
      // function completed without error, so Synchronous never calls it.
      if (mode ==  RunAnalyzerProcessingMode.SynchronousWithViewerActivate ||
             mode == RunAnalyzerProcessingMode.AsynchronousWithViewerActivate)
      {
        builder.WithOnCompleted(e =>
        {
          if ((e.Error == null) && (callback != null))
          {
            callback();
          }
        });
      }

      var generalizedFunction = builder
        .WithShowInJobManager()
        .WithErrorHandler(HandleError)

        // Do something if your background process has some activity.
        .With(
          () => { InstanceLock = true; },
          e => { InstanceLock = false; })
        .GetFunction();

      // The asynchronous mode returns at once while the job runs, both synchronous modes block
      // until it completes, and any other mode value runs nothing.
      switch (mode)
      {
      case RunAnalyzerProcessingMode.AsynchronousWithViewerActivate:
        generalizedFunction.ExecuteAsync();
        break;

      case RunAnalyzerProcessingMode.SynchronousWithViewerActivate:
      case RunAnalyzerProcessingMode.Synchronous:
        generalizedFunction.Execute();
        break;
      }
    }

		/// <summary>
		/// Handles the function exception.
		/// </summary>
		/// <param name="e">The exception</param>
		private static void HandleError(Exception e)
		{
			// Cancellation is not reported; any other exception is logged as an error with a
			// localized title, falling back to Analyzer Error, and the exception message.
			if (!(e is OperationCanceledException))
			{
				var userInformation = new UserInformation(UserInformationType.Error
					, Localizer.Instance.GetString("Analyzer_ErrorTitle", "Analyzer Error")
					, e.Message
					);

				LocalEventLog.Instance.Add(userInformation);
			}
		}

		#endregion

    #region Methods.Other

    public enum RunAnalyzerProcessingMode
    {
      /// <summary>
      /// User interface wait until the operation is completed (modal dialog).
      /// Afterwards the viewer need to be active.
      /// </summary>
      SynchronousWithViewerActivate,

      /// <summary>
      /// User interface is operational
      /// Viewer is set active afterwards
      /// </summary>
      AsynchronousWithViewerActivate,

      /// <summary>
      /// User interface waits till completion of function.
      /// Python may use this mode or static python test function while preserving the python output window
      /// </summary>
      Synchronous
    }
    #endregion
  }
}
