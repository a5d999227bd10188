/*
 * Wraps a processing function in a chain of decorators so that extra behaviour runs when the
 * function starts and when it reports completion. The builder keeps a single field that first
 * holds the bare function; each With call replaces it with a new wrapper around the previous
 * value, so the wrapper added last is the outermost. Each nested wrapper class overrides
 * OnStarting for work before processing and OnWrappedFunctionCompleted for work afterwards. Most
 * of them pass completion on by calling the base method, but the pyramid wrapper holds completion
 * back until thumbnail levels are rebuilt. GetFunction returns the finished chain as a
 * GeneralizedFunction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Reflection
{
    /// <summary>
    /// This class provides a possibility to add or remove generic behavior to a
    /// FunctionBase instance by successively wrapping it into decorator classes.
    /// </summary>
    public sealed class GeneralizedFunctionBuilder
    {
        /// <summary>
        /// The function built up successively by calling instance methods this class
        /// offers for that purpose.
        /// </summary>
        [NotNull]
        private object function;

        /// <summary>
        /// Creates a new instance of this class using the given function.
        /// </summary>
        /// <param name="function">
        /// The function this builder operates upon.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="function"/> is <see langword="null"/>.
        /// </exception>
        public GeneralizedFunctionBuilder(FunctionBase function)
        {
            // Null is rejected here because every later wrapper is built from this field and
            // depends on it holding a function.
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            // The field starts as the bare FunctionBase. The first With call replaces it with a
            // wrapper; until then GetFunction wraps it on demand.
            this.function = function;
        }

        /// <summary>
        /// Creates a new instance of this class using the given generalized function.
        /// </summary>
        /// <param name="function">
        /// The function this builder operates upon.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="function"/> is <see langword="null"/>.
        /// </exception>
        public GeneralizedFunctionBuilder(GeneralizedFunction function)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            // Storing an existing GeneralizedFunction lets a chain built elsewhere be extended
            // with more wrappers, each around the one given here.
            this.function = function;
        }

        public void Decorate(Func<GeneralizedFunction, GeneralizedFunction> decorator)
        {
            // The decorator receives the current chain as a GeneralizedFunction, so a bare
            // function is wrapped first. Its result replaces the chain only if it is not null,
            // which keeps the field non-null.
            var newFunction = decorator(GetFunction());
            if (newFunction == null)
            {
                throw new ArgumentException("decorate returned null.", "decorator");
            }

            function = newFunction;
        }

        public GeneralizedFunction GetFunction()
        {
            // A GeneralizedFunction is returned as it is. A bare FunctionBase is wrapped in a new
            // GeneralizedFunction, with the constructor chosen by dynamic dispatch on its runtime
            // type. The new wrapper is not stored, so two calls on a builder with no decorators
            // return two distinct wrappers.
            return function as GeneralizedFunction ?? new GeneralizedFunction((dynamic)function);
        }

        /// <summary>
        /// Causes the result function to create an audit trail upon successful 
        /// processing by serializing its current parameter set and that
        /// of its input images.
        /// </summary>
        /// <returns>
        /// This instance.
        /// </returns>
        public GeneralizedFunctionBuilder WithAuditTrail()
        {
            // The dynamic cast makes the runtime pick the constructor overload that matches the
            // field's actual type: FunctionBase before the first wrapper and GeneralizedFunction
            // afterwards. Every With method below uses the same pattern.
            function = new FunctionWithAuditTrail((dynamic)function);
            return this;
        }

        /// <summary>
        /// Causes the result function to handle any errors occuring during processing
        /// by <paramref name="errorAction"/>.
        /// </summary>
        /// <param name="errorAction">
        /// The action to perform to handle errors.
        /// </param>
        /// <returns>
        /// This instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="errorAction"/> is <see langword="null"/>.
        /// </exception>
        public GeneralizedFunctionBuilder WithErrorHandler(Action<Exception> errorAction)
        {
            if (errorAction == null)
            {
                throw new ArgumentNullException("errorAction");
            }

            // The wrapper sees errors only through the completion arguments, so the action runs
            // after processing has ended, not while it runs.
            function = new FunctionWithErrorHandler((dynamic)function, errorAction);
            return this;
        }

        /// <summary>
        /// Causes the result function to check input parameters for validity
        /// before processing is started.
        /// </summary>
        /// <returns>
        /// This instance.
        /// </returns>
        public GeneralizedFunctionBuilder WithInputCheck()
        {
            // The check runs in OnStarting and raises an ImageProcessingInputException there when
            // a required input is empty.
            function = new FunctionWithInputCheck((dynamic)function);
            return this;
        }

        /// <summary>
        /// Causes the result function to lock any input and output images for modification
        /// before processing is started.
        /// </summary>
        /// <returns>
        /// This instance.
        /// </returns>
        public GeneralizedFunctionBuilder WithLockedDocuments()
        {
            // Locks are taken in OnStarting and released when completion is handled, whatever the
            // outcome.
            function = new FunctionWithLockedDocuments((dynamic)function);
            return this;
        }

        /// <summary>
        /// Causes the result function to recalculate miniatures for any output document.
        /// </summary>
        /// <returns>
        /// This instance.
        /// </returns>
        public GeneralizedFunctionBuilder WithPyramid()
        {
            // Without a factory, the wrapper uses its own ProcessingPyramidHandler, which sends
            // both large and huge images straight to Pyramidize.
            function = new FunctionWithPyramid((dynamic)function);
            return this;
        }

        /// <summary>
        /// Causes the result function to recalculate miniatures for any output document using
        /// the provided <see cref="PyramidHandler"/> to control that process.
        /// </summary>
        /// <returns>
        /// This instance.
        /// </returns>
        public GeneralizedFunctionBuilder WithPyramid(Func<PyramidHandler> pyramidHandlerFactory)
        {
            // The factory is called again for every successful run, so each run gets a fresh
            // handler. A null factory behaves like the overload without one.
            function = new FunctionWithPyramid((dynamic)function, pyramidHandlerFactory);
            return this;
        }

        /// <summary>
        /// Causes the result function to store application information in output image documents.
        /// </summary>
        /// <returns>
        /// This instance.
        /// </returns>
        public GeneralizedFunctionBuilder WithApplicationMetadata()
        {
            // Only successful runs write the product name and version into the output image
            // metadata.
            function = new FunctionWithApplicationMetadata((dynamic)function);
            return this;
        }

        public GeneralizedFunctionBuilder WithRefreshModifiedImagesWhenDone()
        {
            // The refresh runs on every completion, including failed ones.
            function = new FunctionWithRefreshModifiedImagesWhenDone((dynamic)function);
            return this;
        }

        public GeneralizedFunctionBuilder WithWriteBackModifiedParametersWhenDone(
            [NotNull] FunctionBase targetFunction, Action notifyAction = null)
        {
            // The target must be given because parameters are written into it. A mismatched
            // target, however, is not an error; see the type check below.
            if (targetFunction == null)
            {
                throw new ArgumentNullException("targetFunction");
            }

            // The core function is read from the current chain. The wrapper is added only when
            // both it and the target are ImageProcessingFunction instances of exactly the same
            // runtime type. For example, a target whose class derives from the core function's
            // class fails the GetType comparison, and the builder is returned unchanged without
            // any error.
            var imageProcessingFunction = GetFunction().CoreFunction as ImageProcessingFunction;
            var imageProcessingTargetFunction = targetFunction as ImageProcessingFunction;

            if (imageProcessingFunction != null && imageProcessingTargetFunction != null &&
                imageProcessingFunction.GetType() == targetFunction.GetType())
            {
                // notifyAction becomes the wrapper's refresh callback, which runs after parameters
                // have been written back. It may be null.
                function = new FunctionWithWriteBackModifiedParametersWhenDone(
                    (dynamic)function, imageProcessingTargetFunction, notifyAction);
            }
            return this;
        }

        public GeneralizedFunctionBuilder WithExplicitOutputInitialization()
        {
            // Output documents are initialized in OnStarting, and only when the core function
            // implements IRequiresExplicitOutputInitialization.
            function = new FunctionWithExplicitOutputInitialization((dynamic)function);
            return this;
        }

        public GeneralizedFunctionBuilder WithShowInJobManager()
        {
            // The progress job is created once, when the wrapper is built, and is shown again on
            // every run.
            function = new FunctionWithShowInJobManager((dynamic)function);
            return this;
        }

        public GeneralizedFunctionBuilder WithLocalEventLog()
        {
            // Writes an informational entry at start and the elapsed time at completion.
            function = new FunctionWithLocalEventLog((dynamic)function);
            return this;
        }

        public GeneralizedFunctionBuilder With(
            [NotNull] Action onStarting, [NotNull] Action<FunctionCompletedEventArgs> onCompleted)
        {
            // Both callbacks are required here. WithOnStarting and WithOnCompleted below pass null
            // for the callback they leave out, and FunctionWithActions skips a null callback.
            if (onStarting == null)
            {
                throw new ArgumentNullException("onStarting");
            }

            if (onCompleted == null)
            {
                throw new ArgumentNullException("onCompleted");
            }

            // The start callback runs before processing. The completion callback runs before this
            // wrapper passes completion on.
            function = new FunctionWithActions((dynamic)function, onStarting, onCompleted);
            return this;
        }

        public GeneralizedFunctionBuilder WithOnStarting(
            [NotNull] Action onStarting)
        {
            if (onStarting == null)
            {
                throw new ArgumentNullException("onStarting");
            }

            // Only the start callback is kept; completion is passed on unchanged.
            function = new FunctionWithActions((dynamic)function, onStarting, null);
            return this;
        }

        public GeneralizedFunctionBuilder WithOnCompleted(
            Action<FunctionCompletedEventArgs> onCompleted)
        {
            if (onCompleted == null)
            {
                throw new ArgumentNullException("onCompleted");
            }

            // Only the completion callback is kept; OnStarting does nothing for this wrapper.
            function = new FunctionWithActions((dynamic)function, null, onCompleted);
            return this;
        }

        /// <summary>
        /// Sets a <see cref="FunctionWithCopyAttachments"/> for the result function.
        /// </summary>
        /// <param name="attachmentsToCopy">
        /// A string array of attachments names that shall be copied to the target function.
        /// </param>
        /// <returns>
        /// The builder itself in order to allow chained method calls.
        /// </returns>
        public GeneralizedFunctionBuilder WithCopyAttachments(string[] attachmentsToCopy)
        {
            // A null array is rejected by the wrapper's constructor with ArgumentNullException
            // rather than here.
            function = new FunctionWithCopyAttachments((dynamic)function, attachmentsToCopy);
            return this;
        }

        /// <summary>
        /// Creates a copy of image document attachments from the given image
        /// to the given image document.
        /// </summary>
        private sealed class FunctionWithCopyAttachments : GeneralizedFunction
        {
            /// <summary>
            /// Names of the attachments to copy, passed unchanged to CopyImage.CopyAttachments on
            /// every start.
            /// </summary>
            private readonly string[] attachmentsToCopy;

            public FunctionWithCopyAttachments(FunctionBase coreFunction, string[] attachmentsToCopy)
                : base(coreFunction)
            {
                if (attachmentsToCopy == null)
                {
                    throw new ArgumentNullException("attachmentsToCopy");
                }

                this.attachmentsToCopy = attachmentsToCopy;
            }

            public FunctionWithCopyAttachments(GeneralizedFunction generalizedFunction, string[] attachmentsToCopy)
                : base(generalizedFunction)
            {
                if (attachmentsToCopy == null)
                {
                    throw new ArgumentNullException("attachmentsToCopy");
                }

                this.attachmentsToCopy = attachmentsToCopy;
            }

            protected override void OnStarting()
            {
                // Only the first input-image property is considered. If its value is not an
                // ImageDocument, the cast yields null and nothing is copied, even when a later
                // input holds a document.
                var input = FunctionProperties.Where(FunctionPropertyExtensions.IsInputImage).
                    Select(fp => fp.Value as ImageDocument).
                    FirstOrDefault();

                var output = FunctionProperties.Where(FunctionPropertyExtensions.IsOutputImage).
                    Select(fp => fp.Value as ImageDocument).
                    FirstOrDefault();

                // Copying happens in OnStarting, so the attachments are on the output before the
                // core function processes it. When either the input or the output image is
                // missing, the step is skipped silently.
                if (input != null && output != null)
                {
                    CopyImage.CopyAttachments(input, output, attachmentsToCopy);
                }
            }
        }

        /// <summary>
        /// Runs callbacks supplied to the builder at start and at completion. Either callback may
        /// be null.
        /// </summary>
        private sealed class FunctionWithActions : GeneralizedFunction
        {
            private readonly Action onStarting;
            private readonly Action<FunctionCompletedEventArgs> onCompleted;

            public FunctionWithActions(GeneralizedFunction function, Action onStarting, Action<FunctionCompletedEventArgs> onCompleted)
                : base(function)
            {
                this.onStarting = onStarting;
                this.onCompleted = onCompleted;
            }

            public FunctionWithActions(FunctionBase function, Action onStarting, Action<FunctionCompletedEventArgs> onCompleted)
                : base(function)
            {
                this.onStarting = onStarting;
                this.onCompleted = onCompleted;
            }

            protected override void OnStarting()
            {
                // A null start callback comes from WithOnCompleted and is skipped.
                if (onStarting != null)
                {
                    onStarting();
                }
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                // The finally block calls the base method even when the callback throws, so a
                // failing callback does not swallow the completion.
                try
                {
                    if (onCompleted != null)
                    {
                        onCompleted(e);
                    }
                }
                finally
                {
                    base.OnWrappedFunctionCompleted(e);
                }
            }
        }

        /// <summary>
        /// Writes the start and the duration of a function's execution to the local event log.
        /// </summary>
        internal sealed class FunctionWithLocalEventLog : GeneralizedFunction
        {
            /// <summary>
            /// Provides a stopwatch for write the duration of a function to the local event log.
            /// </summary>
            private readonly Stopwatch watch = new Stopwatch();

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionWithLocalEventLog"/> class
            /// based upon the given <see cref="FunctionBase"/>.
            /// </summary>
            /// <param name="coreFunction">
            /// The function whose execution shall be logged.
            /// </param>
            public FunctionWithLocalEventLog(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionWithLocalEventLog"/> class
            /// based upon the given <see cref="GeneralizedFunction"/>.
            /// </summary>
            /// <param name="generalizedFunction">
            /// The function whose execution shall be logged.
            /// </param>
            public FunctionWithLocalEventLog(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            /// <summary>
            /// Restarts the stopwatch.
            /// </summary>
            protected override void OnStarting()
            {
                // Restart, unlike Start, resets the elapsed time to zero, so a wrapper that is run
                // again measures only the current run.
                watch.Restart();
                // The start entry uses the core function's ToString, while the completion message
                // prefers the FunctionBase name.
                LocalEventLog.Instance.Add(
                    LocalEventType.Info, "Function " + CoreFunction + " started.");

                base.OnStarting();
            }

            /// <summary>
            /// Stops the stopwatch and writes an message to a local event log with
            /// information about the function's duration.
            /// </summary>
            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                try
                {
                    // Stopping first keeps the time spent on formatting and logging out of the
                    // measured duration.
                    watch.Stop();
                    var coreFunction = CoreFunction as FunctionBase;
                    // When the core is not a FunctionBase, its ToString serves as the name.
                    var name = coreFunction != null ? coreFunction.Name : CoreFunction.ToString();
                    var message = CreateMessage(name, watch.Elapsed);

                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Answer, message));
                }
                finally
                {
                    // The base call sits in finally so that a failure while formatting or logging
                    // still lets completion pass on.
                    base.OnWrappedFunctionCompleted(e);
                }
            }

            /// <summary>
            /// Creates a message regarding the execution time of a processing step.
            /// </summary>
            /// <param name="name">
            /// The progress job's name.
            /// </param>
            /// <param name="elapsed">
            /// The elapsed time since job start.
            /// </param>
            /// <returns>
            /// A string showing relevant job information.
            /// </returns>
            internal static string CreateMessage(string name, TimeSpan elapsed)
            {
                string format;
                // The ranges are chosen so that the leading component of each format never wraps
                // around. %s, %m and %h show only the seconds, minutes or hours component of the
                // TimeSpan, and that equals the total only below the next unit. For example, 42.5
                // s gives "42.500 seconds", 75 s gives "1:15 minutes", 90 min gives "1:30:00
                // hours" and 26 h gives "1.02:00:00 days".
                if (elapsed < TimeSpan.FromMinutes(1))
                {
                    // The pattern is looked up by key with the literal as the default. The
                    // backslashes escape the separators inside the custom TimeSpan format.
                    format = Localizer.Instance.GetString("TimeSpanFormat_Seconds", @"{0:%s\.fff} seconds");
                }
                else if (elapsed < TimeSpan.FromHours(1))
                {
                    format = Localizer.Instance.GetString("TimeSpanFormat_Minutes", @"{0:%m\:ss} minutes");
                }
                else if (elapsed < TimeSpan.FromDays(1))
                {
                    format = Localizer.Instance.GetString("TimeSpanFormat_Hours", @"{0:%h\:mm\:ss} hours");
                }
                else
                {
                    format = Localizer.Instance.GetString("TimeSpanFormat_Days", @"{0:%d\.hh\:mm\:ss} days");
                }

                // Invariant culture keeps digits and separators the same in every culture; only
                // the pattern itself is localized.
                var elapsedString = String.Format(CultureInfo.InvariantCulture, format, elapsed);
                // With the default texts, a function named "Smooth" that ran 42.5 s yields "Smooth
                // finished after 42.500 seconds.".
                return Localizer.Instance.GetStringFormat(
                    "GeneralizedFunctionBuilder_WithLocalEventLogFinishedFormat",
                    "{0} finished after {1}.",
                    name, elapsedString);
            }
        }

        /// <summary>
        /// Shows a progress job for the function in the application job manager while the function
        /// runs.
        /// </summary>
        private sealed class FunctionWithShowInJobManager : GeneralizedFunction
        {
            /// <summary>
            /// Created once in the constructor and reused for every run of this wrapper.
            /// </summary>
            private readonly ProgressJob job;

            public FunctionWithShowInJobManager(FunctionBase coreFunction)
                : base(coreFunction)
            {
                // FunctionProperties can be used here because the base constructor has already
                // run. The job name is therefore based on the inputs set when the wrapper is
                // built.
                job = CreateJob(coreFunction);
            }

            public FunctionWithShowInJobManager(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
                // The cast throws InvalidCastException when the chain's core function is not a
                // FunctionBase.
                var function = (FunctionBase)generalizedFunction.CoreFunction;
                job = CreateJob(function);
            }

            protected override void OnStarting()
            {
                var function = (FunctionBase)CoreFunction;
                // The function is reset before its started handle is read. OnStarting does not
                // wait for the handle; a background task waits for it instead.
                function.Reset();
                IGetJobHandles handles = function;
                var started = handles.GetIsStartedHandle();

                Task.Factory.StartNew(
                    delegate
                        {
                            // The task waits at most 10000 ms for the function to signal that it
                            // has started. If the signal does not arrive in time, the job is never
                            // shown for this run.
                            if (started.WaitOne(10000))
                            {
                                job.Update();

                                // Removing before adding makes sure the job is registered afresh
                                // even if an earlier run left it in the manager.
                                ApplicationJobManager.Instance.Remove(job);
                                ApplicationJobManager.Instance.Add(job);
                            }
                        });
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                // Completion always removes the job, whether the run succeeded, failed or was
                // cancelled.
                ApplicationJobManager.Instance.Remove(job);
                base.OnWrappedFunctionCompleted(e);
            }

            private ProgressJob CreateJob(FunctionBase coreFunction)
            {
                // The core function is passed for all three arguments of ProgressJob.Create.
                var job = ProgressJob.Create(coreFunction, coreFunction, coreFunction);

                var name = coreFunction.Name;

                // Takes the first input property whose value is a non-null DocumentBase. Inputs
                // holding other types or null are skipped.
                var firstInput = FunctionProperties.Where(prop => prop.IsInput()).
                        Select(prop => prop.Value).
                        OfType<DocumentBase>().
                        Where(input => input != null).
                        FirstOrDefault();

                // With the default format, a function "Smooth" whose first input document is named
                // "cells.tif" gets the job name "Smooth (cells.tif)". Without a document input,
                // the plain function name is kept.
                if (firstInput != null)
                {
                    name = Localizer.Instance.GetStringFormat(
                        "Processing_ProgressJobNameFromFunctionNameAndInput", "{0} ({1})",
                        coreFunction.Name, firstInput.Name);
                }

                job.Name = name;
                return job;
            }
        }

        /// <summary>
        /// Records each successful run as a step element in an XML trail that is stored in the
        /// custom metadata of every output image.
        /// </summary>
        private sealed class FunctionWithAuditTrail : GeneralizedFunction
        {
            /// <summary>
            /// Key of the custom metadata attribute that holds the trail XML. Encoded as an XML
            /// name, it also names the trail's root element.
            /// </summary>
            private const string AuditTrailMetadata = "AuditTrail";
            /// <summary>
            /// Attribute on the root element that records the highest step ID given out so far.
            /// </summary>
            private const string LastID = "ProcessingSteps";
            /// <summary>
            /// Attribute on each step element that holds that step's number.
            /// </summary>
            private const string ID = "ID";
            private const string Timestamp = "Timestamp";
            private const string ElapsedTime = "ElapsedTime";

            /// <summary>
            /// Runs from OnStarting to completion. Its elapsed time is written as the step's
            /// ElapsedTime.
            /// </summary>
            private readonly Stopwatch timer = new Stopwatch();

            public FunctionWithAuditTrail(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            public FunctionWithAuditTrail(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            protected override void OnStarting()
            {
                timer.Restart();
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                try
                {
                    timer.Stop();

                    // Only successful runs are recorded. A failed run stops the timer but adds no
                    // step.
                    if (e.Error == null)
                    {
                        var function = e.Function;
                        // e.Function is the function that completed. Its parameters are saved, and
                        // its output images receive the step.
                        AddAuditTrail(function);
                    }
                }
                finally
                {
                    base.OnWrappedFunctionCompleted(e);
                }

            }

            private void AddAuditTrail(FunctionBase function)
            {
                // One step element is built per run and then added to the metadata of every output
                // ImageDocument. Outputs of other types get nothing.
                var auditTrailElement = GetNewAuditTrailElement(function);
                var outputImageMetadataStores = function.GetOutputImages().OfType<ImageDocument>().
                    Select(d => d.Metadata);

                foreach (var i in outputImageMetadataStores)
                {
                    Add(i, auditTrailElement);
                }
            }

            private static void Add(MetadataStore imageMetadataStore, IXStorage newAuditTrailElement)
            {
                long lastId;
                // Reads the existing trail and its highest ID. When the attribute is absent, the
                // trail is null and lastId stays 0.
                var auditTrailElement = GetAuditTrail(imageMetadataStore, out lastId);

                if (auditTrailElement == null)
                {
                    // This is the first step for this image, so a new root is created. EncodeName
                    // leaves "AuditTrail" as it is, since it is already a valid XML name.
                    auditTrailElement = new XStorage(XmlConvert.EncodeName(AuditTrailMetadata));
                }

                // The step's ID is one above the stored counter, and the counter is updated to
                // match. A trail whose ProcessingSteps is 3 gets a step with ID 4 and
                // ProcessingSteps becomes 4; an image without a trail gets ID 1. Because the
                // counter belongs to each image, one run can receive different IDs on different
                // outputs.
                newAuditTrailElement.SetAttributeValue(ID, ++lastId);
                auditTrailElement.SetAttributeValue(LastID, lastId);
                auditTrailElement.AddElement(newAuditTrailElement);
                // The whole trail is serialized back into the custom attribute, replacing the
                // previous string.
                imageMetadataStore.CustomAttributes[AuditTrailMetadata] = auditTrailElement.Xml;
            }

            private static IXStorage GetAuditTrail(MetadataStore imageMetadataStore, out long lastId)
            {
                lastId = 0;

                IXStorage auditTrailElement = null;

                if (imageMetadataStore.CustomAttributes.Contains(AuditTrailMetadata))
                {
                    var auditTrailXml = imageMetadataStore.CustomAttributes[AuditTrailMetadata];
                    auditTrailElement = ParseAuditStorage(auditTrailXml);

                    // A trail without the counter attribute keeps lastId at 0, so the next step
                    // gets ID 1 even if the trail already holds steps.
                    if (auditTrailElement != null && auditTrailElement.HasAttribute(LastID))
                    {
                        lastId = auditTrailElement.GetAttributeValue(LastID, 0);
                    }
                }
                return auditTrailElement;
            }

            private static IXStorage ParseAuditStorage(string auditTrailMetadataXml)
            {
                // A stored null value is treated like a missing trail.
                if (auditTrailMetadataXml == null)
                {
                    return null;
                }

                // XElement.Parse throws XmlException when the stored text is not well-formed XML.
                // The exception leaves Add, and the finally block in OnWrappedFunctionCompleted
                // still passes completion on.
                var changeElement = XElement.Parse(auditTrailMetadataXml);
                return new XStorage(changeElement);
            }

            private IXStorage GetNewAuditTrailElement(FunctionBase function)
            {
                // The step is named after the function key with spaces removed and then
                // XML-encoded, so "Gauss Filter" becomes "GaussFilter". EncodeName escapes
                // characters that are not allowed in XML names.
                var auditTrailElement = new XStorage(XmlConvert.EncodeName(function.Key.Replace(" ", string.Empty)));
                // The step receives the parameters first, then the input file names, then the
                // timestamp and elapsed-time attributes.
                AddParameters(auditTrailElement, function);
                AddInputs(auditTrailElement);
                AddExecutionTime(auditTrailElement);
                return auditTrailElement;
            }

            private void AddExecutionTime(IXStorage auditTrailElement)
            {
                // The timestamp is local time at the moment completion is handled, not the start
                // time.
                auditTrailElement.SetAttributeValue(Timestamp, DateTime.Now);
                // The constant "c" format does not vary with culture; 1.234 s becomes
                // "00:00:01.2340000".
                auditTrailElement.SetAttributeValue(ElapsedTime, timer.Elapsed.ToString("c", CultureInfo.InvariantCulture));
            }

            private void AddParameters(IXStorage auditTrailElement, FunctionBase function)
            {
                // Three cases are tried, most specific first: ImageProcessingFunction, then
                // IXPersistable, and otherwise the properties one by one.
                if (function is ImageProcessingFunction)
                {
                    ((ImageProcessingFunction)function).SaveToXml(auditTrailElement);
                    // The saved parameters include a LastSuccessfulParameterSet element. It is
                    // removed here, so the step holds only the parameters of this run.
                    auditTrailElement.RemoveElement("LastSuccessfulParameterSet");
                }
                else if (function is IXPersistable)
                {
                    ((IXPersistable)function).SaveToXml(auditTrailElement);
                }
                else
                {
                    foreach (var parameter in FunctionProperties)
                    {
                        // Multichannel parameters get one child element per channel, but only when
                        // the function metadata is an ImageProcessingFunctionMetadataDictionary.
                        // Otherwise they are written like any other value.
                        if (parameter.IsMultichannelParameter() && function.Metadata is ImageProcessingFunctionMetadataDictionary)
                        {
                            var parameterValues = MultiChannelHelpers.GetMultiChannelValues((ImageProcessingFunctionMetadataDictionary)function.Metadata, parameter.Name);
                            var element = new XStorage(parameter.Name);
                            auditTrailElement.AddElement(element);

                            for (int i = 0; i < parameterValues.Count; i++)
                            {
                                // Three channel values become Channel0, Channel1 and Channel2
                                // under an element named after the parameter.
                                element.AddElementValue("Channel" + i, parameterValues[i].ToString());
                            }
                        }
                        else
                        {
                            // A null value is written as the literal text "null". Other values use
                            // their ToString, so their format depends on each value's type.
                            auditTrailElement.AddElementValue(parameter.Name, parameter.Value == null ? "null" : parameter.Value.ToString());
                        }
                    }
                }
            }

            private void AddInputs(IXStorage auditTrailElement)
            {
                // Only inputs holding a DocumentBase are recorded, with the encoded property name
                // as the element name and the document's file name as the value.
                var properties = FunctionProperties.Where(fp => fp.IsInput());

                foreach (var property in properties)
                {
                    var document = property.Value as DocumentBase;

                    if (document != null)
                    {
                        auditTrailElement.AddElementValue(XmlConvert.EncodeName(property.Name), document.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the running application's product name and version into the metadata of every
        /// output image after a successful run.
        /// </summary>
        private sealed class FunctionWithApplicationMetadata : GeneralizedFunction
        {
            public FunctionWithApplicationMetadata(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            public FunctionWithApplicationMetadata(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                try
                {
                    // Failed runs leave the output metadata untouched; completion is still passed
                    // on by the finally block.
                    if (e.Error == null)
                    {
                        var function = e.Function;
                        AddApplicationMetadata(function);
                    }
                }
                finally
                {
                    base.OnWrappedFunctionCompleted(e);
                }
            }

            private static void AddApplicationMetadata(FunctionBase function)
            {
                // Only outputs that are ImageDocument instances are written.
                var outputImageMetadataStores = function.GetOutputImages().OfType<ImageDocument>().
                    Select(d => d.Metadata);

                foreach (var store in outputImageMetadataStores)
                {
                    // The product and version of the running application replace any values
                    // already stored in the image.
                    store.Information.Application.Name = ApplicationInfo.Instance.Product;
                    store.Information.Application.Version = ApplicationInfo.Instance.Version.ToString();
                }
            }
        }

        /// <summary>
        /// Lets the core function set up its output documents before processing starts.
        /// </summary>
        private sealed class FunctionWithExplicitOutputInitialization : GeneralizedFunction
        {
            public FunctionWithExplicitOutputInitialization(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            public FunctionWithExplicitOutputInitialization(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            protected override void OnStarting()
            {
                // When the core function does not implement IRequiresExplicitOutputInitialization,
                // nothing happens.
                var requiresInitialization = CoreFunction as IRequiresExplicitOutputInitialization;

                if (requiresInitialization != null)
                {
                    requiresInitialization.InitializeOutputDocuments();
                }
            }
        }

        /// <summary>
        /// Hands the error of a failed run to the action given to the builder.
        /// </summary>
        private sealed class FunctionWithErrorHandler : GeneralizedFunction
        {
            private readonly Action<Exception> errorAction;

            public FunctionWithErrorHandler(FunctionBase coreFunction, Action<Exception> errorAction)
                : base(coreFunction)
            {
                this.errorAction = errorAction;
            }

            public FunctionWithErrorHandler(GeneralizedFunction generalizedFunction, Action<Exception> errorAction)
                : base(generalizedFunction)
            {
                this.errorAction = errorAction;
            }
            
            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
              // The action is called only for failed runs, and before completion is passed on.
              if (e.Error != null)
              {
                  errorAction(e.Error);
              }
                
              base.OnWrappedFunctionCompleted(e);
            }
        }

        /// <summary>
        /// Locks every input and output document for the duration of a run.
        /// </summary>
        private sealed class FunctionWithLockedDocuments : GeneralizedFunction
        {
            /// <summary>
            /// Locks taken in OnStarting and held until completion. This list is the only link
            /// between the two handlers.
            /// </summary>
            private readonly List<IDisposable> locks = new List<IDisposable>();

            /// <summary>
            /// Static fields, so each localized text is read once, when the class is first used.
            /// </summary>
            private static readonly string inputLockFormat = Localizer.Instance.GetString(
                    "ImageProcessing_InputLockInfo", "Input document acquired at {0}");
            private static readonly string outputLockFormat = Localizer.Instance.GetString(
                    "ImageProcessing_OutputLockInfo", "Output document acquired at {0}");
            private static readonly string failedToLockImage = Localizer.Instance.GetString(
                    "ImageProcessingException_FailedToLockImage", "Failed to lock image.");
            private static readonly string imageLockInfoFormat = Localizer.Instance.GetString(
                    "ImageProcessingException_ImageLockInfo", "Previous lock: {0}");

            public FunctionWithLockedDocuments(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            public FunctionWithLockedDocuments(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            /// <summary>
            /// Evaluated on every read, so each lock records the time at which it was acquired.
            /// </summary>
            private static string OutputLockInfo
            {
                get
                {
                    var output = String.Format(
                        CultureInfo.InvariantCulture,
                        outputLockFormat, DateTime.Now);

                    return output;
                }
            }

            private static string InputLockInfo
            {
                get
                {
                    var output = String.Format(
                        CultureInfo.InvariantCulture,
                        inputLockFormat, DateTime.Now);

                    return output;
                }
            }
          
            protected override void OnStarting()
            {
                // If locking fails, LockDocuments has already released its partial list and this
                // list stays empty.
                locks.AddRange(LockDocuments());
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                // Locks are released on every completion, whether the run succeeded or failed.
                // Clearing the list lets the same instance lock again on its next run.
                locks.DisposeAll();
                locks.Clear();
                base.OnWrappedFunctionCompleted(e);
            }

            private IEnumerable<IDisposable> LockDocuments()
            {
                // A core function that is not a FunctionBase has no documents to lock.
                var function = CoreFunction as FunctionBase;
                if (function == null)
                {
                    return Enumerable.Empty<IDisposable>();
                }

                var locks = new List<IDisposable>();

                // Inputs are locked before outputs. If any lock fails, every lock already gathered
                // in the list is disposed before the exception is rethrown, so a failed start
                // keeps no document locked.
                try
                {
                    locks.AddRange(LockInputs(function));
                    locks.AddRange(LockOutputs(function));
                }
                catch
                {
                    locks.DisposeAll();
                    throw;
                }

                return locks;
            }

            private IEnumerable<IDisposable> LockOutputs(FunctionBase function)
            {
                // Output documents are collected in the same way as inputs, including documents
                // reached through images and their wrapped documents.
                var outputs = GetDocuments(FunctionProperties.Where(FunctionPropertyExtensions.IsOutput));

                // Failures on outputs raise ImageProcessingOutputException with the document index
                // and the function name.
                Func<int, string, Exception> error = (index, message) =>
                    new ImageProcessingOutputException(index, function.Name, message);

                // The Select is lazy, so Lock runs while AddRange enumerates it inside the try in
                // LockDocuments. The index counts documents, not properties: an input image whose
                // document is a wrapper yields the wrapper at 0 and the wrapped document at 1, so
                // a following document input gets index 2.
                return outputs.Select((d, i) => Lock(function, d, i, OutputLockInfo, error));
            }

            private IEnumerable<IDisposable> LockInputs(FunctionBase function)
            {
                var inputs = GetDocuments(FunctionProperties.Where(FunctionPropertyExtensions.IsInput));

                Func<int, string, Exception> error = (index, message) =>
                    new ImageProcessingInputException(index, function.Name, message);

                // Input failures use the same indexing and raise ImageProcessingInputException.
                return inputs.Select((d, i) => Lock(function, d, i, InputLockInfo, error));
            }

            private static IDisposable Lock(object function, DocumentBase doc, int index, string lockInfo, Func<int, string, Exception> error)
            {
                // Ownership is compared by reference with the function, which is also the owner
                // passed to BeginUpdate below.
                if (doc.DocumentLocks.Any(documentLock => documentLock.Owner == function))
                {
                    // Already locked by himself and therefore should not be disposed!
                    return null;
                }

                // The function's ToString is passed as a name, and the lock info text carries the
                // time of acquisition.
                var @lock = doc.BeginUpdate(function, function.ToString(), lockInfo);

                // A null result means the lock was refused. The first existing lock, if there is
                // one, is described in the exception message.
                if (@lock == null)
                {
                    var previousLock = doc.DocumentLocks.FirstOrDefault();
                    throw error(index, MakeErrorMessage(previousLock));
                }

                return @lock;
            }

            private static string MakeErrorMessage(DocumentLock previousLock)
            {
                string message;

                if (previousLock == null)
                {
                    message = failedToLockImage;
                }
                else
                {
                    // The message reads "Failed to lock image.", then a line break, then "Previous
                    // lock: " followed by the lock's ToString.
                    var builder = new StringBuilder(failedToLockImage);
                    builder.Append("\n");
                    builder.AppendFormat(imageLockInfoFormat, previousLock);
                    message = builder.ToString();
                }

                return message;
            }

            private static IEnumerable<DocumentBase> GetDocuments(IEnumerable<IFunctionProperty> properties)
            {
                // GetDocs yields null for values that are neither IImage nor DocumentBase, and
                // those nulls are dropped here.
                return GetDocs(properties).WhereNotNull();
            }

            private static IEnumerable<DocumentBase> GetDocs(IEnumerable<IFunctionProperty> properties)
            {
                // Property values that are null are skipped before any type check.
                foreach (var value in properties.Select(p => p.Value).WhereNotNull())
                {
                    var image = value as IImage;
                    if (image == null)
                    {
                        yield return value as DocumentBase;
                        continue;
                    }

                    // For an image, its owning document is returned. When that document is an
                    // ImageDocumentWrapper, the wrapped document follows, so both are locked.
                    var document = ImageProcessingFunctionExtensions.GetDocument(image);
                    yield return document;

                    var wrapper = document as ImageDocumentWrapper;
                    if (wrapper != null)
                    {
                        yield return wrapper.WrappedDocument;
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a run at start when a required input has no value.
        /// </summary>
        private sealed class FunctionWithInputCheck : GeneralizedFunction
        {
            public FunctionWithInputCheck(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            public FunctionWithInputCheck(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            protected override void OnStarting()
            {
                // The inputs are turned into an array so that the position of the missing one can
                // be found with Array.IndexOf.
                var functionProperties = FunctionProperties.Where(fp => fp.IsInput()).ToArray();

                // An input counts as missing only if its value is null, its visibility is Default
                // and its ShowAll mode is not ShowEmpty. Hidden inputs and inputs that allow
                // emptiness pass.
                var invalidParameter = functionProperties.
                    FirstOrDefault(
                        item => item.Metadata.Visibility == System.Windows.Visibility.Visible &&
                        item.Metadata.ShowAll != ShowAllMode.ShowEmpty &&
                        item.Value == null);


                if (invalidParameter != null)
                {
                    var activeFunction = CoreFunction as FunctionBase;
                    var functionName = activeFunction == null ? CoreFunction.ToString() : activeFunction.Name;

                    // With more than one input, the exception carries the index; three inputs with
                    // the second one missing give index 1. With a single input, the index is left
                    // out.
                    ImageProcessingInputException exception = functionProperties.Length > 1
                        ? ProcessingExceptionHelper.MissingInput(functionName, Array.IndexOf(functionProperties, invalidParameter))
                        : ProcessingExceptionHelper.MissingInput(functionName);
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Rebuilds thumbnail levels of modified images after a successful run, and reports
        /// completion only when they are all done.
        /// </summary>
        private sealed class FunctionWithPyramid : GeneralizedFunction
        {
            /// <summary>
            /// Optional factory. When it is null, a new ProcessingPyramidHandler is used for each
            /// run.
            /// </summary>
            private readonly Func<PyramidHandler> handlerFactory;

            public FunctionWithPyramid(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            public FunctionWithPyramid(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            public FunctionWithPyramid(FunctionBase coreFunction, Func<PyramidHandler> handlerFactory)
                : base(coreFunction)
            {
                this.handlerFactory = handlerFactory;
            }

            public FunctionWithPyramid(GeneralizedFunction generalizedFunction, Func<PyramidHandler> handlerFactory)
                : base(generalizedFunction)
            {
                this.handlerFactory = handlerFactory;
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                // On success, completion is held back until the pyramids are finished. On failure,
                // it is passed on at once and no pyramid work is done.
                if (e.Error == null)
                {
                    StartPyramidizing(e);
                }
                else
                {
                    base.OnWrappedFunctionCompleted(e);
                }
            }

            private void OnPyramidizationCompleted(object sender, FunctionCompletedEventArgs e)
            {
                var pp = (PostProcessor)sender;
                // Unsubscribing detaches this wrapper from the post processor once it has
                // reported.
                pp.PyramidizationCompleted -= OnPyramidizationCompleted;
                // RaiseCompleted reports completion with the saved arguments, taking the place of
                // the base call that the success path skipped.
                RaiseCompleted(e);
            }

            /// <summary>
            /// Starts pyramidizing each IMAGE document of the given function if the given
            /// event arguments do not contain an error or the function request cancellation 
            /// via <see cref="CancelEventArgs"/>.
            /// </summary>
            /// <param name="functionCompletedEventArgs">
            /// The event args that were created when the wrapped function raised its
            /// <see cref="FunctionBase.Completed"/> event.
            /// </param>
            private void StartPyramidizing(FunctionCompletedEventArgs functionCompletedEventArgs)
            {
                // Each run gets its own handler and post processor, so the completion state of
                // different runs is kept apart.
                var processingPyramidHandler = handlerFactory != null ? handlerFactory() : new ProcessingPyramidHandler();
                var postProcessor = new PostProcessor(processingPyramidHandler);

                // The handler is subscribed before starting because StartPyramidizing calls Done
                // synchronously when there is nothing to pyramidize.
                postProcessor.PyramidizationCompleted += OnPyramidizationCompleted;
                postProcessor.StartPyramidizing(functionCompletedEventArgs);
            }

            private sealed class ProcessingPyramidHandler : PyramidHandler
            {
                /// <summary>
                /// The handler is based on a MultipleResolutionRecursivePyramid.
                /// </summary>
                public ProcessingPyramidHandler()
                    : base(new MultipleResolutionRecursivePyramid())
                {
                }

                protected override void AddHugeImageToQueue(ImageDocument doc)
                {
                    // Huge and large images both go straight to Pyramidize.
                    Pyramidize(doc);
                }

                protected override void AddLargeImageToQueue(ImageDocument doc)
                {
                    Pyramidize(doc);
                }
            }

            /// <summary>
            /// Follows pyramid completion for every modified image of one run, and raises
            /// PyramidizationCompleted when all of them are done.
            /// </summary>
            private sealed class PostProcessor
            {
                private readonly object lockObject = new object();
                /// <summary>
                /// Pairs each modified image with a flag that is set when its pyramid is finished.
                /// </summary>
                private struct ObjectFinished
                {
                    public bool Finished;
                    public IImage Object;
                }

                /// <summary>
                /// One entry per modified image. It is filled in StartPyramidizing and updated by
                /// the handler's completion callbacks.
                /// </summary>
                private ObjectFinished[] documentsFinished;
                private FunctionCompletedEventArgs functionCompletedEventArgs;
                private readonly PyramidHandler pyramidHandler;

                public PostProcessor(PyramidHandler handler)
                {
                    // Get notified when an image has been completed
                    handler.PyramidImageCompleted += OnPyramidImageCompleted;
                    // The handler is kept so that StartPyramidizing can pass it the completion
                    // arguments.
                    pyramidHandler = handler;
                }

                private void OnPyramidImageCompleted(object sender, PyramidImageFinishedEventArgs e)
                {
                    // Only the event's Document is used to find the matching entry.
                    OnPyramidImageCompleted(e.Document);
                }

                public event EventHandler<FunctionCompletedEventArgs> PyramidizationCompleted;

                public void StartPyramidizing(FunctionCompletedEventArgs eventArgs)
                {
                    var completedFunction = eventArgs.Function;
                    // The function's input and output locks are released before pyramid work
                    // starts.
                    completedFunction.UnlockInputs();
                    completedFunction.UnlockOutputs();

                    // Saved so that Done can forward the same arguments that the wrapped function
                    // reported.
                    functionCompletedEventArgs = eventArgs;

                    // ToArray enumerates the modified images once; the array then serves both the
                    // count and the filling loop.
                    var modifiedImages = completedFunction.GetModifiedImages().ToArray();

                    // Pyramids are built only when the run was not cancelled, had no error and
                    // modified at least one image. Otherwise Done reports completion at once.
                    if (!eventArgs.Cancelled &&
                        eventArgs.Error == null &&
                        modifiedImages.Length > 0)
                    {
                        // Every entry starts with Finished false, the default value of the
                        // struct's bool.
                        documentsFinished = new ObjectFinished[modifiedImages.Count()];

                        int i = 0;
                        foreach (var modifiedImage in modifiedImages)
                        {
                            // Assigning through the array index changes the stored struct itself.
                            // Copying the struct into a local variable first would change only the
                            // copy.
                            documentsFinished[i].Object = modifiedImage;
                            i++;
                        }

                        // The handler receives the whole completion arguments, and each finished
                        // image comes back through OnPyramidImageCompleted.
                        pyramidHandler.HandleFunctionCompleted(eventArgs);
                    }
                    else
                    {
                        Done();
                    }
                }

                private void OnPyramidImageCompleted(object image)
                {
                    // The lock makes marking and checking one step, so completions arriving at the
                    // same time cannot both miss the last flag.
                    lock (lockObject)
                    {
                        bool allDocumentsFinished = true;

                        // One pass marks the matching entry and checks all of them. With two
                        // images, the first completion leaves flags true and false; the second
                        // sets both and calls Done. An image that is not in the array marks
                        // nothing.
                        for (int i = 0; i < documentsFinished.Length; ++i)
                        {
                            if (documentsFinished[i].Object.Equals(image))
                            {
                                documentsFinished[i].Finished = true;
                            }

                            if (!documentsFinished[i].Finished)
                            {
                                allDocumentsFinished = false;
                            }
                        }

                        if (allDocumentsFinished)
                        {
                            Done();
                        }
                    }
                }

                private void Done()
                {
                    // The check avoids calling the event when no handler is subscribed.
                    if (PyramidizationCompleted != null)
                    {
                        PyramidizationCompleted(this, functionCompletedEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every image the function modified once a run ends.
        /// </summary>
        private sealed class FunctionWithRefreshModifiedImagesWhenDone : GeneralizedFunction
        {
            public FunctionWithRefreshModifiedImagesWhenDone(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            public FunctionWithRefreshModifiedImagesWhenDone(FunctionBase coreFunction)
                : base(coreFunction)
            {
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                // The refresh runs on every completion, including failed and cancelled runs, and
                // before completion is passed on. A core function that is not a FunctionBase skips
                // it.
                RefreshModifiedImagesImpl(CoreFunction as FunctionBase);
                base.OnWrappedFunctionCompleted(e);
            }

            private static void RefreshModifiedImagesImpl(FunctionBase function)
            {
                if (function != null)
                {
                    var modifiedImages = function.GetModifiedImages();

                    foreach (var image in modifiedImages)
                    {
                        // For each modified image, the bounds are recalculated, data-changed is
                        // raised and the image is marked modified.
                        image.RecalculateBounds();
                        image.RaiseDataChanged();
                        image.SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// Copies parameters changed during the run back to the function the builder was given.
        /// </summary>
        private sealed class FunctionWithWriteBackModifiedParametersWhenDone : GeneralizedFunction
        {
            /// <summary>
            /// Receives the written-back parameters. It has the same runtime type as the core
            /// function, as the builder checked.
            /// </summary>
            private readonly ImageProcessingFunction targetFunction;
            /// <summary>
            /// Optional callback that runs after the write-back, taken from the builder's
            /// notifyAction.
            /// </summary>
            private readonly Action refresh;

            public FunctionWithWriteBackModifiedParametersWhenDone(
                GeneralizedFunction dc, ImageProcessingFunction targetFunction, Action refresh)
                : base(dc)
            {
                this.targetFunction = targetFunction;
                this.refresh = refresh;
            }

            public FunctionWithWriteBackModifiedParametersWhenDone(
                FunctionBase coreFunction, ImageProcessingFunction targetFunction, Action refresh)
                : base(coreFunction)
            {
                this.targetFunction = targetFunction;
                this.refresh = refresh;
            }

            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                // Write-back and the callback run on every completion, including failed runs, but
                // only when the core function is an ImageProcessingFunction.
                var dc = CoreFunction as ImageProcessingFunction;
                if (dc != null)
                {
                    WriteBackModifiedParameters(dc);
                    if (refresh != null)
                    {
                        refresh();
                    }
                }

                base.OnWrappedFunctionCompleted(e);
            }

            private static void WriteBackModifiedParameters(
                ImageProcessingFunction completedFunction,
                FunctionBase activeFunction,
                XPersistableComparer.ConstrainingElements constraints)
            {
                // All three storages get the same root name, so the comparer sees matching roots;
                // the key "Gauss Filter" becomes "GaussFilter".
                var corePropertyTreeKey = XmlConvert.EncodeName(completedFunction.Key.Replace(" ", string.Empty));
                var arguments = new XStorage(corePropertyTreeKey);
                var forkTreeState = new XStorage(corePropertyTreeKey);
                var portalTreeState = new XStorage(corePropertyTreeKey);

                // The completed function is serialized before the target is checked for
                // IXPersistable.
                completedFunction.SaveToXml(forkTreeState);
                var persistableActiveFunction = activeFunction as IXPersistable;

                // A target that is not IXPersistable receives no parameters.
                if (persistableActiveFunction == null)
                {
                    return;
                }

                persistableActiveFunction.SaveToXml(portalTreeState);

                var conflicts = new XPersistableComparer.ConflictingElements();
                // Only elements reported by the comparer are written back; parameters it does not
                // report keep the target's values. The constraints argument is passed to it
                // unchanged.
                XPersistableComparer.SearchConflictingElements(portalTreeState, forkTreeState, conflicts, constraints);

                if (conflicts.Count > 0)
                {
                    foreach (var conflict in conflicts)
                    {
                        var element = forkTreeState.OpenElement(conflict.Name);
                        // A conflict whose value in the completed function is empty is skipped, so
                        // the target keeps its own value.
                        if (!string.IsNullOrEmpty(element.Value))
                        {
                            // An element with children is copied whole; a leaf is written only as
                            // a value under the same name.
                            if (element.HasElements)
                            {
                                arguments.SetElement(element);
                            }
                            else
                            {
                                arguments.OpenElement(conflict.Name).SetValue(element.Value);
                            }
                        }
                    }
                    // The target loads only the collected elements, and only when there was at
                    // least one conflict.
                    persistableActiveFunction.LoadFromXml(arguments);
                }
            }

            private void WriteBackModifiedParameters(ImageProcessingFunction function)
            {
                // Write-back depends on the completed function's own WriteBackModifiedParameters
                // flag.
                if (function.WriteBackModifiedParameters)
                {
                    WriteBackModifiedParameters(function, targetFunction, null);
                }

                // When the target and the completed function have the same name, the completed
                // function's last successful parameter set is saved under the encoded key and
                // loaded into the target function. This happens whether or not the write-back flag
                // is set.
                if (targetFunction.Name == function.Name)
                {
                    var node = XmlConvert.EncodeName(function.Key.Replace(" ", string.Empty));
                    var lastLoadedParameterSet = new XStorage(node);

                    function.SaveLastSuccessfulParameterSetToXml(lastLoadedParameterSet);

                    targetFunction.LoadLastSuccessfulParameterSetFromXml(lastLoadedParameterSet);
                }
            }
        }
    }
}
