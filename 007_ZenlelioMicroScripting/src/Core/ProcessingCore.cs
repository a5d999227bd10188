/*
 * Each public method wraps one image-processing function in the same way. It creates the function,
 * sets its inputs, its parameters and often a fresh output document, and then runs it through
 * Execute. Execute builds a generalized function with the scripting defaults, registers
 * post-processing, starts the run, stores the function's parameters and waits for post-processing
 * to finish. After the run, LastError is turned into an exception: a cancellation stays an
 * OperationCanceledException and any other error becomes an ImageProcessingException. Output
 * documents are disposed on failure and handed to the caller on success. Last-used parameters are
 * kept in the shared parameters storage under the function key with spaces removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// IP core
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ProcessingCore
    {
        /// <summary>
        /// Split Scenes function.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="targetFolder">The target folder for saving.</param>
        /// <param name="compressionMethod">the desired compression method.</param>
        /// <param name="isSceneInfoIncluded">indicates whether to enable inserting scene info into tiff metadata.</param>
        public void SplitScenes(ImageDocument input, DirectoryInfo targetFolder, Zenlelio.Micro.Processing.SplitScenes.CompressionMethod compressionMethod, bool isSceneInfoIncluded)
        {
            // The function is created outside the try block, so the finally block disposes it
            // whether the run succeeds or an error is rethrown.
            SplitScenes function = new SplitScenes();
            try
            {
                function.Input = input;
                function.TargetFolder = targetFolder;
                function.Compression = compressionMethod;
                function.IsSceneInfoIncluded = isSceneInfoIncluded;
                // Execute only returns after post-processing for this run has been waited on, so
                // the outcome is read from LastError afterwards.
                Execute(function);
                // A cancellation keeps its type as a new OperationCanceledException that wraps the
                // original. Any other error becomes an ImageProcessingException carrying the
                // function name, so scripts can tell a cancel from a failure.
                if (function.LastError != null)
                {
                    // IsInstanceOfType also matches derived types such as TaskCanceledException,
                    // so those are reported as cancellations too.
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
            finally
            {
                function.Dispose();
            }
        }

        /// <summary>
        /// Image Statistics scripting function.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="histogramLength">The length of the histogram bins.</param>
        /// <param name="scaleHistogram">A value indicating whether to scale the histogram to the full data range.</param>
        /// <param name="maximum2dDataSize">Reduce the data area to this size. Measured in Pixels.</param>
        /// <param name="evaluationMode">Evaluate two-dimensional data or plain data.</param>
        /// <returns>A named list of calculated histograms.</returns>
        public Zenlelio.Micro.Processing.Primitives.HistogramCollection ImageHistogramScripting(ImageDocument input, int histogramLength, bool scaleHistogram, int maximum2dDataSize, Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode evaluationMode)
        {
            // The using block disposes the function only after its Histogram property has been
            // read and returned.
            using (ImageHistogram function = new ImageHistogram())
            {
                function.Input = input;
                function.HistogramLength = histogramLength;
                function.ScaleHistogram = scaleHistogram;
                function.Maximum2dDataSize = maximum2dDataSize;
                function.EvaluationMode = evaluationMode;
                Execute(function);
                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                // Histogram is read while the function is still alive, before the using block
                // disposes it.
                return function.Histogram;
            }
        }

		/// <summary>
		/// Image Statistics scripting function.
		/// </summary>
		/// <param name="input">The input image.</param>
		/// <param name="histogramLength">The length of the histogram bins.</param>
		/// <param name="scaleHistogram">A value indicating whether to scale the histogram to the full data range.</param>
		/// <param name="maximum2dDataSize">Reduce the data area to this size. Measured in Pixels.</param>
		/// <param name="evaluationMode">Evaluate two-dimensional data or plain data.</param>
		/// <returns>A named list of calculated histograms.</returns>
		public Zenlelio.Micro.Processing.Primitives.HistogramCollection ImageHistogramInteractiveScripting(ImageDocument input, int histogramLength, bool scaleHistogram, int maximum2dDataSize, Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode evaluationMode)
		{
			// Same setup as ImageHistogramScripting, but a parameter window is requested before
			// the run, using the values set below as its starting point.
			using (ImageHistogram function = new ImageHistogram())
			{
				function.Input = input;
				function.HistogramLength = histogramLength;
				function.ScaleHistogram = scaleHistogram;
				function.Maximum2dDataSize = maximum2dDataSize;
				function.EvaluationMode = evaluationMode;

				//Control for the function parameters
				InteractiveScriptingControl control = new InteractiveScriptingControl(
				   function.Key,
					InteractiveScriptingControl.ControlType.FunctionParameter,
					null,
					null,
					function);
				// The control wraps the function object itself as a FunctionParameter control, so
				// the window works on the same instance that Execute runs afterwards.
				List<InteractiveScriptingControl> lscontrols = new List<InteractiveScriptingControl>();
				lscontrols.Add(control);

				//..and the additional properties
				Dictionary<string, object> properties = new Dictionary<string, object>();
				// The window is titled with the function key and offers Apply and Cancel but no OK
				// button.
				properties.Add("Title", function.Key);
				properties.Add("HasApplyButton", true);
				properties.Add("HasOkButton", false);
				properties.Add("HasCancelButton", true);

				// The payload is an object array holding the control list first and the property
				// dictionary second, sent with the "ShowWindow" command under the function key.
				InteractiveScriptingRequest requestInteractiveScriptingWindow =
				    new InteractiveScriptingRequest(function.Key, "ShowWindow", new object[] { lscontrols, properties });

				// The run follows this request directly; an empty control list afterwards is
				// treated as cancellation.
				InteractiveScriptingProvider.Instance.ProcessRequest(requestInteractiveScriptingWindow);
				if (lscontrols.Count == 0)
				{
					throw new OperationCanceledException();
				}
				Execute(function);
				if (function.LastError != null)
				{
					if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
					{
						throw new OperationCanceledException(function.LastError.Message, function.LastError);
					}
					throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
				}
				return function.Histogram;

            }
		}

        /// <summary>
        /// Copy annotations scripting function.
        /// </summary>
        /// <param name="input">The document storing the annotation objects.</param>
        /// <param name="output">The document getting the annotation objects.</param>
        /// <returns>The document containing the new annotation objects.</returns>
        public ImageDocument CopyAnnotationsScripting(ImageDocument input, ImageDocument output)
        {
            // CopyAnnotations writes into the document the caller passes as output rather than
            // into a newly created one.
            using (CopyAnnotations function = new CopyAnnotations())
            {                
                    function.Input = input;
                // On any failure the exception is rethrown and the caller's own output document
                // stays with the caller.
                try
                {
                    function.Output = output;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    // The same instance the caller passed in is returned, now holding the copied
                    // annotations.
                    return output;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Ome Tiff Export scripting function.
        /// </summary>
        /// <param name="input">The input document to be exported.</param>
        /// <param name="xml">The function settings.</param>
        /// <param name="prefix">The prefix of filename.</param>
        /// <param name="destinationFolder">The destinationFolder where the filen is supposed to be saved.</param>
        public void OmeTiffExport(ImageDocument input, string xml, string prefix, string destinationFolder)
        {
            // Settings are applied in a fixed order: XML first, then the prefix and folder
            // overrides, then TryToOverwrite. For example, if the XML sets the prefix to "A" and
            // the prefix argument is "B", the export uses "B".
            using (OmeTiffExport function = new OmeTiffExport())
            {
				function.Input = input;

                // A null or empty xml skips parsing, so the settings keep their defaults.
                if (!string.IsNullOrEmpty(xml))
                    function.OmeTiffExportSettings.LoadFromXml(XStorage.Parse(xml));

				// Only null skips the override; an empty prefix string is still assigned.
				if (prefix != null)
                    function.OmeTiffExportSettings.Prefix = prefix;

				if (destinationFolder != null)
                    function.OmeTiffExportSettings.DestinationFolder = destinationFolder;

				// This is set after LoadFromXml, so the global ZenProcessingOptions value always
				// replaces any overwrite flag carried in the XML.
				function.OmeTiffExportSettings.TryToOverwrite = ZenProcessingOptions.TryToOverwriteCore;

				Execute(function);
                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Export Single File scripting function.
        /// </summary>
        /// <param name="input">The input document to be exported.</param>
        /// <param name="xml">The function settings.</param>
        /// <param name="prefix">The prefix of filename.</param>
        /// <param name="destinationFolder">The destinationFolder where the filen is supposed to be saved.</param>
        public void SingleFileExport(ImageDocument input, string xml, string prefix, string destinationFolder)
        {
            // Same order as OmeTiffExport: XML, then the non-null prefix and folder, then the
            // global overwrite flag from ZenProcessingOptions.
            using (SingleFileExport function = new SingleFileExport())
            {
				function.Input = input;

                if (!string.IsNullOrEmpty(xml))
                    function.FileExportSettings.LoadFromXml(XStorage.Parse(xml));

				if (prefix != null)
                    function.FileExportSettings.Prefix = prefix;

				if (destinationFolder != null)
                    function.FileExportSettings.DestinationFolder = destinationFolder;

				function.FileExportSettings.TryToOverwrite = ZenProcessingOptions.TryToOverwriteCore;

				Execute(function);
                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Movie Export scripting function.
        /// </summary>
        /// <param name="input">The input document to be exported.</param>
        /// <param name="xml">The function settings.</param>
        /// <param name="prefix">The prefix of filename.</param>
        /// <param name="destinationFolder">The destinationFolder where the filen is supposed to be saved.</param>
        public void MovieExport(ImageDocument input, string xml, string prefix, string destinationFolder)
        {
            // Same settings order as the other exports, applied to MovieExportSettings.
            using (MovieExport function = new MovieExport())
            {
				function.Input = input;

                if (!string.IsNullOrEmpty(xml))
                    function.MovieExportSettings.LoadFromXml(XStorage.Parse(xml));

				if (prefix != null)
                    function.MovieExportSettings.Prefix = prefix;

				if (destinationFolder != null)
                    function.MovieExportSettings.DestinationFolder = destinationFolder;

				function.MovieExportSettings.TryToOverwrite = ZenProcessingOptions.TryToOverwriteCore;

				Execute(function);
                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Latest ZVI Export scripting function.
        /// </summary>
        /// <param name="input">The input document to be exported.</param>
        /// <param name="xml">The ZVI export settings.</param>
        public void ZviExport(ImageDocument input, string xml)
        {
            using (ZviExport function = new ZviExport())
            {
				function.Input = input;

                // Unlike the other exports, xml goes to XStorage.Parse without an emptiness check.
                // There is no prefix, folder or TryToOverwrite override.
                function.ZviExportSettings.LoadFromXml(XStorage.Parse(xml));
                Execute(function);

                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        #region General function scripting
        /// <summary>
        /// Runs a function that returns a document as output.
        /// </summary>
        /// <param name="function">Any function that returns a document.</param>
        /// <returns></returns>
        protected ImageDocument RunAndReturnOutput(FunctionBase function)
        {
            // The result document is created first so it can be bound as the function's output and
            // disposed if anything fails.
            ImageDocument result = new ImageDocument();
            try
            {
                // Wrapping the function gives access to its properties as FunctionProperties,
                // which is how the output image slot is found.
                GeneralizedFunction generalizedFunction = new GeneralizedFunction(function);

                try
                {
                    // Single requires exactly one property for which IsOutputImage is true. If
                    // there is none or more than one, the exception is swallowed and the run
                    // continues without result being bound.
                    generalizedFunction.FunctionProperties.
                    Single(fp => fp.IsOutputImage()).Value = result;
                }
                catch { }

                // This calls the GeneralizedFunction overload of Execute, so the builder wraps the
                // already generalized function.
                Execute(generalizedFunction);
                // Faults are raised here through ProcessingExceptionHelper.ThrowIfFaulted with the
                // tag "InteractiveFunctionExecute" rather than through a LastError check.
                ProcessingExceptionHelper.ThrowIfFaulted("InteractiveFunctionExecute", function);
                // This method takes ownership of function and disposes it on both paths. result is
                // disposed only on failure; on success it passes to the caller.
                function.Dispose();
                return result;
            }
            catch
            {
                function.Dispose();
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// ExportIPFunction1Out
        /// </summary>
        public ImageDocument InteractiveIPFunction1Out(Zenlelio.Micro.Processing.Import.ImportFunctionBase function)
        {
            // A null function returns null without running anything.
            if (function != null)
            {
                try
                {
                    // The output document is bound before Execute, and the outer finally disposes
                    // the function on every path, including the normal return.
                    ImageDocument output = new ImageDocument();

                    try
                    {
                        function.Output = output;
                        Execute(function);
                        if (function.LastError != null)
                        {
                            if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            {
                                throw new OperationCanceledException(function.LastError.Message, function.LastError);
                            }
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                        }

                        return output;
                    }
                    catch (Exception)
                    {
                        // The bare throw rethrows the exception and keeps its original stack
                        // trace.
                        output.Dispose();
                        throw;
                    }
                }
                finally
                {
                    function.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// ExportIPFunction
        /// </summary>
        public void InteractiveIPFunction(Zenlelio.Micro.Processing.ImageProcessingFunction function)
        {
            // A null function is ignored. Otherwise the function is run and always disposed, even
            // when the run fails.
            if (function != null)
            {
                try
                {
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    function.Dispose();
                }
            }
        }

        /// <summary>
        /// Executes a core function interactively and returns the result. Cancellation throws an OperationCanceledException.
        /// </summary>
        /// <param name="function">Any document returning core function wrapped in a generalized function.</param>
        /// <param name="parameter">The parameter to pre initialize the function. If left empty, a user dialog is displayed for user input.</param>
        /// <returns>Result image document.</returns>
        public ZenImage InteractiveFunctionExecute(FunctionBase function, Zenlelio.Micro.Scripting.ProcessingSettings.FunctionSetting parameter = null, Dictionary<string, object> additionalProperties = null, List<InteractiveScriptingControl> controls = null)
        {
            // When a setting is supplied, FunctionSettingsHelper applies it through a cast to
            // ImageProcessingFunction. A FunctionBase of any other type makes that cast throw
            // InvalidCastException.
            if (parameter != null)
                ZenProcessing.FunctionSettingsHelper(parameter, (Zenlelio.Micro.Processing.ImageProcessingFunction)function, additionalProperties);
            // The function's own parameter control is built here and then appended after any
            // controls the caller passed in.
            InteractiveScriptingControl control =
                    new InteractiveScriptingControl(
                        function.Key,
                        InteractiveScriptingControl.ControlType.FunctionParameter,
                        null,
                        null,
                        function,
                        "0-1",
                        "0");
            //Control Group for Parameters
            if (controls == null)
                controls = new List<InteractiveScriptingControl>();
            // The caller's list object itself is changed when one was supplied, so the same list
            // cannot be reused without this entry being added again.
            controls.Add(control);
            //...and the additional properties
            Dictionary<string, object> properties =
                    new Dictionary<string, object>();
            // This window uses the function name as its title and has OK and Cancel buttons,
            // unlike the histogram window.
            properties.Add("Title", function.Name);
            properties.Add("HasOkButton", true);
            properties.Add("HasCancelButton", true);
            InteractiveScriptingRequest requestInteractiveScriptingWindow =
            new InteractiveScriptingRequest(function.Key, "ShowWindow", new object[] { controls, properties });
            // ProcessRequest is called before the run, and the controls list is checked right
            // after it returns.
            InteractiveScriptingProvider.Instance.ProcessRequest(requestInteractiveScriptingWindow);
            // An empty control list after the request is treated as cancellation.
            if (controls.Count == 0)
            {
                // The function is disposed here because RunAndReturnOutput, which would otherwise
                // dispose it, is not reached on this path.
                function.Dispose();
                throw new OperationCanceledException();
            }
            // RunAndReturnOutput owns and disposes the function; its result document is wrapped in
            // a ZenImage for the script.
            return new ZenImage(RunAndReturnOutput(function));
        }

        /// <summary>
        /// Exposes the same storage that SaveLastParameters and InitializeWithLastParameters use,
        /// so replacing it swaps the whole set of remembered parameters.
        /// </summary>
        internal IXStorage Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        /// <summary>
        /// Executes a generalized function with defaults for Scripting.
        /// </summary>
        protected void Execute(GeneralizedFunction function)
        {
            // The two Execute overloads differ only in what the builder wraps; both go through
            // BuildAndExecute with identical defaults.
            var builder = new GeneralizedFunctionBuilder(function);
            BuildAndExecute(builder);
        }

        /// <summary>
        /// Executes a function with defaults for Scripting.
        /// </summary>
        protected void Execute(FunctionBase function)
        {
            var builder = new GeneralizedFunctionBuilder(function);
            BuildAndExecute(builder);
        }

        private void BuildAndExecute(GeneralizedFunctionBuilder builder)
        {
            // Every scripted run gets the same options: explicit output initialization, a
            // job-manager entry, attachment copying from attachmentsToCopy, locked documents, a
            // local event log, a refresh of modified images, an audit trail and application
            // metadata. The pyramid option receives a factory that creates a new
            // ScriptingPyramidHandler each time it is called.
            var function = builder
                .WithExplicitOutputInitialization()
                .WithShowInJobManager()
                .WithCopyAttachments(attachmentsToCopy)
                .WithLockedDocuments()
                .WithPyramid(() => { return new ScriptingPyramidHandler(); })
                .WithLocalEventLog()
                .WithRefreshModifiedImagesWhenDone()
                .WithAuditTrail()
                .WithApplicationMetadata()
                .GetFunction();

            // Post-processing is registered before the run is started and waited on after it, so
            // both calls refer to the same built function.
            ZenWrapperCore.Instance.Processing.RegisterPostProcessing(function);

            function.ExecuteAsync();

            // The parameters are saved after ExecuteAsync returns and before the wait, using the
            // values held by CoreFunction at that point.
            SaveLastParameters(function.CoreFunction as FunctionBase);
            // This wait is what lets every caller read LastError and outputs as soon as Execute
            // returns.
            ZenWrapperCore.Instance.Processing.WaitOnPostProcessing(function);
        }

        /// <summary>
        /// Saves the parameters of the function in the core.
        /// </summary>
        public void SaveLastParameters(FunctionBase function)
        {
            // A null function is ignored, so nothing is stored.
            if (function == null)
                return;

            // Entries are keyed by function.Key with every space removed, so "Copy Image" is
            // stored as "CopyImage". Keys that differ only in spaces share one entry.
            IXStorage pXml = parameters.GetElement(function.Key.Replace(" ", ""));
            if (pXml == null)
            {
                // The element is created and added on the first save; later saves write into the
                // same element again.
                pXml = new XStorage(function.Key.Replace(" ", ""));
                parameters.AddElement(pXml);
            }

            // PersistableFunction writes the function's parameters into that element, replacing
            // the remembered values for this key.
            new PersistableFunction(function).SaveToXml(pXml);
        }

        /// <summary>
        /// Takes the saved parameters of the function in the core to initialize this function.
        /// </summary>
        public void InitializeWithLastParameters(FunctionBase function)
        {
            if (function == null)
                return;

            // The lookup uses the same space-free key as SaveLastParameters. If nothing was saved
            // yet, the function is left unchanged.
            IXStorage pXml = parameters.GetElement(function.Key.Replace(" ", ""));
            if (pXml != null)
                new PersistableFunction(function).LoadFromXml(pXml);
        }
		#endregion


		#region Functions 
		/// <summary>
		/// Copy Image script function
		/// </summary>
		public ImageDocument CopyImage(ImageDocument input)
        {
            // Standard pattern: a new output document per call, disposed on any failure and owned
            // by the caller on success. The using block disposes the function itself.
            using (CopyImage function = new CopyImage())
            {
                function.Input = input;
                var output = new ImageDocument();

                try
                {
                    function.Output = output;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// Copy Image Flat script function internal function
        /// </summary>
        public ImageDocument CopyImageFlat(ImageDocument input, int width, int height, int startX, int startY)
        {
            // Width, height, startX and startY are forwarded unchanged; no range check happens
            // here.
            using (CopyImageFlat function = new CopyImageFlat())
            {
                function.Input = input;
                var output = new ImageDocument();

                try
                {
                    function.Output = output;
                    function.Width = width;
                    function.Height = height;
                    function.StartX = startX;
                    function.StartY = startY;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Create All Scenes to subset script function.
        /// </summary>
        public ImageDocument CreateSubset(ImageDocument input, string subsetString = "")
        {
            // subsetString is passed through as given, including the default empty string.
            using (CreateSubset function = new CreateSubset())
            {
                function.Input = input;
                var output = new ImageDocument();

                try
                {
                    function.Output = output;
                    function.SubsetString = subsetString;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Fuse to subset script function.
        /// </summary>
        public ImageDocument FuseSubset2In(ImageDocument targetImage, ImageDocument subsetImage, string subset, bool modifiesTargetInPlace)
        {
            // With modifiesTargetInPlace true, the output is targetImage itself and the fused
            // result lands in it. With false, a new document receives the result and targetImage
            // is returned untouched.
            using (FuseSubset2In function = new FuseSubset2In())
            {
                function.SubsetImage = subsetImage;
                function.TargetImage = targetImage;
                // The same flag is also given to the function below, so the chosen output and the
                // function's mode always agree.
                var output = (modifiesTargetInPlace) ? targetImage : new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Subset = subset;
                    function.ModifiesTargetInPlace = modifiesTargetInPlace;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    // The reference comparison ensures the caller's target is never disposed; only
                    // a document created by this method is.
                    if (output != targetImage)
                        output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Create All Scenes with Flat Segmentation script function.
        /// </summary>
        public ImageDocument CreateSubsetFlat(ImageDocument input, string subsetString = "")
        {
            // Same ownership pattern as CreateSubset; the subset string, including the default, is
            // forwarded as given.
            using (CreateSubsetFlat function = new CreateSubsetFlat())
            {
                function.Input = input;
                var output = new ImageDocument();

                try
                {
                    function.Output = output;
                    function.SubsetString = subsetString;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Fill script function.
        /// </summary>
        public ImageDocument Fill(ImageDocument input, int red, int green, int blue)
        {
            // The red, green and blue values are forwarded without any range check here.
            using (Fill function = new Fill())
            {
                function.Input = input;
                var output = new ImageDocument();

                try
                {
                    function.Output = output;
                    function.Red = red;
                    function.Green = green;
                    function.Blue = blue;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Merge script function.
        /// </summary>
        public ImageDocument Merge(ImageDocument input, ImageDocument input2)
        {
            // Both input documents are only read by reference; only the new output document is
            // created and, on failure, disposed here.
            using (Merge function = new Merge())
            {
                function.Input = input;
                function.Input2 = input2;
                var output = new ImageDocument();

                try
                {
                    function.Output = output;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// MultiFuse script function.
        /// </summary>
        public ImageDocument MultiFuse(ImageDocument input, string subsetString)
        {
            // The subset string is forwarded unchanged; the output ownership matches the other
            // functions in this region.
            using (MultiFuse function = new MultiFuse())
            {
                function.Input = input;
                var output = new ImageDocument();

                try
                {
                    function.Output = output;
                    function.SubsetString = subsetString;
                    Execute(function);
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }
    }
    #endregion
}
