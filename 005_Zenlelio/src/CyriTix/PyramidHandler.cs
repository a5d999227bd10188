/*
 * Decides for each opened or newly produced image document whether to build an image pyramid, and
 * runs a fresh copy of a pyramid function when it should. Documents reach ProcessDocument through
 * the Opened and Completed subscriptions set up by AttachTo, or by direct calls. It checks the
 * enabled state, the size limits and any existing pyramid, then pyramidizes, skips, or queues a
 * question for the user. Only the head of the question queue is posted to the event log, and each
 * answer dequeues it and posts the next. Skips, answers and finished runs are reported through
 * PyramidImageCompleted, and members that call VerifyAccess must run on the dispatcher's owning
 * thread.
 */
using Zenlelio.Micro;

namespace CyriTix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Threading;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Checks for images that need to be pyramidized.
    /// The decision is made in a cascade: knowing there is no need, knowing there is no capability, electronically asking, ...
    /// </summary>
    /// <example>
    /// Typical sequence to pyramidize images before display.
    ///  Start with ProcessDocument when a new document is opened or when a processing function has been executed.
    ///  Eventually ask the user.
    ///  Construct a copy of the pyramidizer function and execute it for one image of the ImageDocument.
    ///  Raise the event to notify subscribers about the result.
    /// </example>
    public class PyramidHandler : DispatcherObject, IDisposable
    {
        /// <summary>
        /// Name of flag that indicates subblocks are out of date and pyramid must be recalculated. 
        /// </summary>
        public const string NeedsPyramidRecalculation = "NeedsPyramidRecalculation";

        /// <summary>
        /// Created on first use of DefaultInstance; it holds null if the default pyramid function
        /// could not be created.
        /// </summary>
        private static readonly Lazy<PyramidHandler> defaultInstance = new Lazy<PyramidHandler>(GetDefaultInstance);

        /// <summary>
        /// Replaces the four limits from the PyramidHandlerLimits option, in the order lower side,
        /// lower tile count, upper side, upper tile count, e.g. "4096;30;5500;60". Static field
        /// initializers run before this body, so these assignments win over the declared defaults.
        /// </summary>
        static PyramidHandler()
        {
            // An exception here is swallowed, leaving every limit not yet assigned at its declared
            // default.
            try
            {
                Options options = Options.Instance;
                if (options != null)
                {
                    string val = options.GetValue("PyramidHandlerLimits", string.Empty);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        // The count of 4 keeps any further separators inside the fourth item; each
                        // parse below passes the current limit as its second argument.
                        string[] items = val.Split(new char[] { '|', ' ', ';', '\t', ',' }, 4);
                        LowerLimitPixelSide = items.GetItemSafe(0).GetInt32FromString(LowerLimitPixelSide);
                        LowerLimitTileCount = items.GetItemSafe(1).GetInt32FromString(LowerLimitTileCount);
                        UpperLimitPixelSide = items.GetItemSafe(2).GetInt32FromString(UpperLimitPixelSide);
                        UpperLimitTileCount = items.GetItemSafe(3).GetInt32FromString(UpperLimitTileCount);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An image counts as large when any pyramid base exceeds 4096 pixels in X or Y or 30 in
        /// SizeM, and too large to ask about above 5500 or 60. For example, 5000 by 3000 pixels
        /// with 10 in SizeM is large but still asked about.
        /// </summary>
        private static readonly int LowerLimitPixelSide = 4096;
        private static readonly int LowerLimitTileCount = 30;
        private static readonly int UpperLimitPixelSide = 5500;
        private static readonly int UpperLimitTileCount = 60;

        /// <summary>
        /// Serves only as a template: Pyramidize runs a new copy per document, and Dispose disposes
        /// this instance.
        /// </summary>
        private readonly FunctionBase pyramidizer = null;

        /// <summary>
        /// Created lazily by QuestionQueue and reset to null once IsEnabled is set to true or
        /// false; its head is the question currently shown.
        /// </summary>
        private Queue<PyramidizerQuestion> questionQueue;

        /// <summary>
        /// Null means undecided, so ProcessDocument queues questions; true or false settles every
        /// later document without asking.
        /// </summary>
        private bool? enabled = null;

        /// <summary>
        /// Dimensions along which GetPyramidBases splits a document into separately tested layers,
        /// used only where valid in the document's bounds.
        /// </summary>
        private static readonly ImageDimension[] SplitDimensions = new[] { ImageDimension.B, ImageDimension.S };

        /// <summary>
        /// Constructor of a pyramidize handler.
        /// </summary>
        /// <param name="pyramidizer">The function that does the generation of the pyramid.</param>
        public PyramidHandler(FunctionBase pyramidizer)
        {
            if (pyramidizer == null)
            {
                throw new ArgumentNullException("pyramidizer");
            }

            this.pyramidizer = pyramidizer;
        }

        /// <summary>
        /// Event that is raised after evaluating no/yes/cancel answers for pyramidization.
        /// </summary>
        public event EventHandler<PyramidImageFinishedEventArgs> PyramidImageCompleted;

        /// <summary>
        /// Gets the default instance which behaviour shall be employed.
        /// </summary>
        public static PyramidHandler DefaultInstance
        {
            get { return defaultInstance.Value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the generation of pyramid subblocks
        /// is practically allowed and enforced. See remarks for more specifications.
        /// </summary>
        /// <value>
        /// Indicator of pyramid generation. Breaks the follow approach (what is often desirable):
        /// true means allowed and enforced. null means not set, triggers automatic decision.
        /// false means forbidden.
        /// Assign false to avoid pyramidization complyingly to the user.
        /// </value>
        protected bool? IsEnabled
        {
            // The IsPyramidHandlerDisabled option overrides the stored value, so the getter can
            // return false while the field holds true or null.
            get
            {
                this.VerifyAccess();
                if (Options.Instance.GetValue("IsPyramidHandlerDisabled", false))
                {
                    return false;
                }

                return this.enabled;
            }

            set
            {
                this.VerifyAccess();
                this.enabled = value;

                // A definite value settles the waiting questions: true starts a run for each
                // queued document, false reports each as not pyramidized; null leaves the queue
                // untouched.
                if (value != null)
                {
                    if (value.Value)
                    {
                        this.PyramidizeAllPending();
                    }
                    else
                    {
                        this.ClearQueue();
                    }

                    // With the queue dropped, an answer to a question still on screen fails the
                    // head check in OnAnswered and does nothing.
                    this.questionQueue = null;
                }
            }
        }

        private bool HasPendingQuestions
        {
            // Reads the field directly, so checking never creates the queue.
            get { return this.questionQueue != null && this.questionQueue.Count != 0; }
        }

        private Queue<PyramidizerQuestion> QuestionQueue
        {
            get
            {
                if (this.questionQueue == null)
                {
                    this.questionQueue = new Queue<PyramidizerQuestion>();
                }

                return this.questionQueue;
            }
        }

        /// <summary>
        /// Check if an image is so large that asking to pyramize it costs more than doing it.
        /// </summary>
        /// <param name="doc">The image document to test.</param>
        /// <returns>True if the image shall be left alone without asking the user.</returns>
        public static bool IsTooLargeToAsk(ImageDocument doc)
        {
            // True as soon as any single layer from GetPyramidBases exceeds an upper limit;
            // evaluation stops at the first such layer.
            return GetPyramidBases(doc).Any(img => IsTooLargeToAsk(img.Bounds));
        }

        private static bool IsTooLargeToAsk(SubsetBounds bounds)
        {
            return bounds.SizeX > UpperLimitPixelSide
                || bounds.SizeY > UpperLimitPixelSide
                || bounds.SizeM > UpperLimitTileCount;
        }

        /// <summary>
        /// Removing before adding keeps a repeated call from subscribing twice.
        /// </summary>
        public void AttachTo(ImageDocument doc)
        {
            this.VerifyAccess();
            doc.Opened -= this.OnOpened;
            doc.Opened += this.OnOpened;
        }

        public void DetachFrom(ImageDocument doc)
        {
            this.VerifyAccess();
            doc.Opened -= this.OnOpened;
        }

        public void AttachTo(ImageProcessingFunction standaloneFunction)
        {
            this.VerifyAccess();
            standaloneFunction.Completed -= this.OnCompleted;
            standaloneFunction.Completed += this.OnCompleted;
        }

        public void DetachFrom(ImageProcessingFunction standaloneFunction)
        {
            this.VerifyAccess();
            standaloneFunction.Completed -= this.OnCompleted;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public void ProcessDocument(ImageDocument doc)
        {
            this.VerifyAccess();

            // A null document is ignored without raising the event.
            if (doc == null)
            {
                return;
            }

            // When disabled, or when the document has a pending update, the document is reported
            // at once as not pyramidized.
            if (this.IsEnabled == false || doc.IsUpdatePending)
            {
                this.DoNotPyramidize(doc);
                return;
            }

            bool tooLargeToAsk = IsTooLargeToAsk(doc);

            bool askOrForce = tooLargeToAsk || IsLargeEnough(doc);
            bool hasPyramid = HasPyramid(doc);
            bool pyramidRecaluclationNeeded = doc.GetPyramidRecalculationNeeded();

            // There is nothing to do when the image is below the lower limits, or when it already
            // has an up-to-date pyramid; && binds tighter than || here.
            if (!askOrForce || hasPyramid && !pyramidRecaluclationNeeded)
            {
                // A small image whose pyramid is out of date gets its pyramid subblocks removed
                // instead of rebuilt.
                if (!askOrForce && hasPyramid && pyramidRecaluclationNeeded)
                {
                    doc.RemovePyramidSubblocks(true, true);
                }

                this.DoNotPyramidize(doc);
                return;
            }

            // Reaching here means the image is large and has no up-to-date pyramid.
            if (this.IsEnabled == true)
            {
                this.Pyramidize(doc);
                return;
            }

            // Skips a document that already has a question waiting, so reopening it does not queue
            // a duplicate.
            bool isAlreadyPending = this.HasPendingQuestions && this.QuestionQueue.Any(t => t.Document == doc);
            if (!isAlreadyPending)
            {
                // Images above the upper limits and stale pyramids take the forced path; the
                // others take the path that asks.
                if (tooLargeToAsk || doc.GetPyramidRecalculationNeeded())
                {
                    this.AddHugeImageToQueue(doc);
                }
                else
                {
                    this.AddLargeImageToQueue(doc);
                }
            }
        }

        /// <summary>
        /// Each modified image that is not an ImageDocumentWrapper goes through ProcessDocument. If
        /// the function was cancelled or failed, or its attribute sets SuppressPyramid, the image
        /// is reported as not pyramidized instead.
        /// </summary>
        public virtual void HandleFunctionCompleted(FunctionCompletedEventArgs e)
        {
            this.VerifyAccess();

            if (e.Function == null)
            {
                // Input at all is required.
                throw new ArgumentException("Function must not be null", "e");
            }

            FunctionBase fb = e.Function;

            ImageProcessingAttribute ipa = fb.GetImageProcessingAttribute();
            bool isPyramid = ipa != null && ipa.SuppressPyramid;

            IEnumerable<ImageDocument> newImages = fb.GetModifiedImages().Where(img => !(img is ImageDocumentWrapper));
            // Stays true only if the loop body never runs, that is, the function modified no
            // unwrapped image.
            bool firstImage = true;
            foreach (ImageDocument img in newImages)
            {
                firstImage = false;
                if (img != null && !e.Cancelled && e.Error == null && !isPyramid)
                {
                    this.ProcessDocument(img);
                }
                else
                {
                    this.DoNotPyramidize(img);
                }
            }

            if (firstImage)
            {
                // no image at all, still notify subscribers
                this.DoNotPyramidize(null);
            }
        }

        /// <summary>
        /// Inserts a new pyramid question to the back of the queue.
        /// </summary>
        /// <param name="doc">The image to pyramidize eventually.</param>
        protected virtual void AddLargeImageToQueue(ImageDocument doc)
        {
            // The false flag builds the question with Yes, No and Cancel Open rather than the
            // OK-only one.
            PyramidizerQuestion question = new PyramidizerQuestion(this, doc, false);
            this.QuestionQueue.Enqueue(question);

            // Only a question that becomes the head is posted right away; later ones are posted by
            // OnAnswered when their turn comes.
            if (this.QuestionQueue.Count == 1)
            {
                LocalEventLog.Instance.Add(question.UserInfo);
            }
        }

        protected virtual void AddHugeImageToQueue(ImageDocument doc)
        {
            // Same as AddLargeImageToQueue, but with the forced wording, where OK is the only
            // choice that acts.
            PyramidizerQuestion question = new PyramidizerQuestion(this, doc, true);
            this.QuestionQueue.Enqueue(question);

            if (this.QuestionQueue.Count == 1)
            {
                LocalEventLog.Instance.Add(question.UserInfo);
            }
        }

        /// <summary>
        /// Starts an asynchronous run of a copy of the template on the document. A null document,
        /// or one with a pending update, is left without raising the event.
        /// </summary>
        protected void Pyramidize(ImageDocument doc)
        {
            this.VerifyAccess();

            if (doc == null || doc.IsUpdatePending)
            {
                return;
            }

            // Unsubscribes from Opened, so reopening this document does not trigger another check.
            this.DetachFrom(doc);

            FunctionBase funcInstance; 
            // A copy gives each run its own input and Completed handler. An
            // ImageProcessingFunction copies its parameters onto a new instance, an IXPersistable
            // round-trips through XML, and anything else gets a default-constructed instance.
            ImageProcessingFunction ipf = this.pyramidizer as ImageProcessingFunction;
            if (ipf != null)
            {
                funcInstance = (FunctionBase)Activator.CreateInstance(this.pyramidizer.GetType());
                ipf.CloneParameters((ImageProcessingFunction)funcInstance, false, false);
            }
            else if (this.pyramidizer is IXPersistable)
            {
                funcInstance = (FunctionBase)((IXPersistable)this.pyramidizer).CloneViaXml();
            }
            else
            {
                funcInstance = (FunctionBase)Activator.CreateInstance(this.pyramidizer.GetType());
            }

            // A public Input property, when present, takes the document directly; otherwise the
            // document is passed as the only input image. PyramidFunctionCompleted reads it back
            // with Single, so exactly one input is expected.
            PropertyInfo pi = funcInstance.GetType().GetProperty("Input");
            if (pi == null)
            {
                funcInstance.SetInputImages(new IImage[] { doc });
            }
            else
            {
                pi.SetValue(funcInstance, doc, null);
            }

            // With the fallback format, a function named Pyramid on a document named a.tif gets
            // the job name "Pyramid (a.tif)".
            funcInstance.Name = Localizer.Instance.GetStringFormat(
                "Processing_ProgressJobNameFromFunctionNameAndInput",
                "{0} ({1})",
                funcInstance.Name,
                doc.Name);
            // Subscribing before starting means completion is not missed; the handler unsubscribes
            // and disposes the copy.
            funcInstance.Completed += this.PyramidFunctionCompleted;
            funcInstance.ExecuteAsync();
        }

        /// <summary>
        /// The image may be null or not an ImageDocument, in which case only the event is raised.
        /// cancelRequested carries the Cancel Open choice to subscribers.
        /// </summary>
        protected void DoNotPyramidize(object image, bool cancelRequested = false)
        {
            ImageDocument doc = image as ImageDocument;

            if (doc != null)
            {
                this.DetachFrom(doc);
            }

            this.OnPyramidImageCompleted(image, false, cancelRequested);
        }

        protected virtual void OnPyramidImageCompleted(object image, bool wasPyramidized, bool cancelRequested)
        {
            // With no subscribers, no event arguments are built.
            if (this.PyramidImageCompleted != null)
            {
                this.PyramidImageCompleted(
                    this,
                    new PyramidImageFinishedEventArgs(image, wasPyramidized, cancelRequested));
            }
        }

        /// <summary>
        /// Disposes only the template function; run copies are disposed as each run completes.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                FunctionBase func = this.pyramidizer;
                if (func != null)
                {
                    func.Dispose();
                }
            }
        }

        private static bool HasPyramid(ImageDocument doc)
        {
            return doc.HasMultiSubblockImagePyramid();
        }

        /// <summary>
        /// Failure to create the default pyramidizer is logged as a warning and yields null, so
        /// DefaultInstance can be null.
        /// </summary>
        private static PyramidHandler GetDefaultInstance()
        {
            PyramidHandler instance;
            try
            {
                FunctionBase func = GetDefaultPyramidizer();
                instance = new PyramidHandler(func);
            }
            catch (Exception ex)
            {
                ILog2 logger = Log4NetWrapper.GetLogger(typeof(PyramidHandler));
                logger.Warn("Failed to construct default pyramid handler: " + ex.Message);
                instance = null;
            }

            return instance;
        }

        protected static FunctionBase GetDefaultPyramidizer()
        {
            // Resolves the function by assembly and type name at run time; Activator throws if
            // either cannot be loaded, which GetDefaultInstance catches.
            FunctionBase func = (FunctionBase)Activator.CreateInstance("Zenlelio.Micro.Processing", "Zenlelio.Micro.Processing.MultipleResolutionRecursivePyramid").Unwrap();
            return func;
        }

        private static bool IsLargeEnough(ImageDocument doc)
        {
            IEnumerable<ImageAccessor> subImgs = GetPyramidBases(doc);
            return subImgs.Any(img => IsLargeEnough(img.Bounds));
        }

        private static bool IsLargeEnough(SubsetBounds bounds)
        {
            return bounds.SizeX > LowerLimitPixelSide
                || bounds.SizeY > LowerLimitPixelSide
                || bounds.SizeM > LowerLimitTileCount;
        }

        /// <summary>
        /// Starts with one accessor over the whole document and, for each of B and S that is valid,
        /// replaces every accessor by one per layer along that dimension. With 2 B and 3 S layers
        /// this gives up to 6 accessors. The sequence is lazy, so Any in the callers splits only
        /// until it finds a match.
        /// </summary>
        private static IEnumerable<ImageAccessor> GetPyramidBases(ImageDocument doc)
        {
            IEnumerable<ImageAccessor> singleSets = new[] { doc.CreateAccessor() };
            foreach (ImageDimension imageDimension in SplitDimensions.Where(doc.Bounds.GetValid))
            {
                // This copy of the loop variable is captured by the deferred SelectMany lambda, so
                // each stage splits along its own dimension.
                ImageDimension dimension = imageDimension;
                singleSets = singleSets.SelectMany(img => Split(img, dimension));
            }

            return singleSets;
        }

        private static IEnumerable<ImageAccessor> Split(ImageAccessor img, ImageDimension imageDimension)
        {
            SubsetBounds bounds = img.Bounds;
            // Produces one candidate per index from the start along that dimension, each narrowed
            // to size 1.
            foreach (int layer in Enumerable.Range(bounds.GetStart(imageDimension), bounds.GetSize(imageDimension)))
            {
                SubsetBounds current = bounds.Clone();
                current.SetStart(imageDimension, layer);
                current.SetSize(imageDimension, 1);

                ImageSubBlockCollection blocks = img.GetSubBlocks(current, 1.0, 0.005);
                // The layer's extent is taken from the subblocks actually found there, clipped to
                // the layer, so the limits apply to stored data rather than to the nominal bounds.
                SubsetBounds lineBounds = blocks.GetBounds();
                lineBounds.Intersect(current);

                // A layer with no subblocks yields nothing and is never tested against the limits.
                if (lineBounds.GetTotalSize() != 0)
                {
                    ImageAccessor prune = img.CreateAccessor(lineBounds);
                    yield return prune;
                }
            }
        }

        private void OnOpened(object source, DocumentOpenEventArgs e)
        {
            this.ProcessDocument(source as ImageDocument);
        }

        private void OnCompleted(object source, FunctionCompletedEventArgs e)
        {
            this.HandleFunctionCompleted(e);
        }

        private void PyramidizeAllPending()
        {
            // Each pass dequeues one question, so the loop ends once the queue is empty.
            while (this.HasPendingQuestions)
            {
                this.Pyramidize(this.QuestionQueue.Dequeue().Document);
            }
        }

        private void ClearQueue()
        {
            while (this.HasPendingQuestions)
            {
                this.DoNotPyramidize(this.QuestionQueue.Dequeue().Document);
            }
        }

        private void PyramidFunctionCompleted(object sender, FunctionCompletedEventArgs e)
        {
            // The sender is one of the copies created in Pyramidize, whose only input is the
            // document.
            FunctionBase func = (FunctionBase)sender;
            func.Completed -= this.PyramidFunctionCompleted;

            ImageDocument doc = (ImageDocument)func.GetInputImages().Single();
            // The recalculation flag is cleared only after a run that neither failed nor was
            // cancelled.
            if (e.Error == null && !e.Cancelled && doc != null)
            {
                doc.SetPyramidRecalculationNeeded(false);
                doc.InvalidateThumbnail();
            }

            // A cancelled run is not logged as an error, even when an error is set.
            if (e.Error != null && !e.Cancelled)
            {
                LocalEventLog.Instance.Add(LocalEventType.Error, e.Error);
            }

            // wasPyramidized follows the function's completion status; the copy is disposed after
            // subscribers have been notified.
            this.OnPyramidImageCompleted(doc, func.CompletionStatus == CompletionStatus.Normal, e.Cancelled);
            func.Dispose();
        }

        /// <summary>
        /// A type that afford the answer of a pending question.
        /// </summary>
        private sealed class PyramidizerQuestion
        {
            /// <summary>
            /// Answer choices are indices into the button array: 0 pyramidizes, 1 skips, and 2
            /// skips with cancel requested. In the forced question the OK button sits at index 0,
            /// so OK pyramidizes.
            /// </summary>
            private const int BtnIdxYes = 0;
            private const int BtnIdxNo = 1;
            private const int BtnIdxCancel = 2;

            private static readonly string accelMsg = Localizer.Instance.GetString(
                "PyramidTrigger_MessageFormat",
                "Do you want to generate an image pyramid for {0} ? This optimizes the image for fast display and might take some time.");

            private static readonly string accelTitle = Localizer.Instance.GetString(
                "PyramidTrigger_Title",
                "Generate Image Pyramid to Optimize the Display");

            private static readonly string forceTitle = Localizer.Instance.GetString(
                "PyramidTrigger_InfoTitle",
                "Generate Image Pyramid to Optimize the Display");

            private static readonly string forceMsg = Localizer.Instance.GetString(
                "PyramidTrigger_InfoMessage",
                "An image pyramid will be generated for {0}. This optimizes the image for fast display and might take some time.");

            private static readonly string optionOK = Localizer.Instance.GetString(
                "UserInformationControl_ButtonOK",
                "OK");

            /// <summary>
            /// Shared by all questions; each constructor changes only its own copy.
            /// </summary>
            private static readonly string[] buttons = new[]
            {
                Localizer.Instance.GetString("PyramidTrigger_OptionYes", "Yes"),
                Localizer.Instance.GetString("PyramidTrigger_OptionNo", "No"),
                Localizer.Instance.GetString("PyramidTrigger_CancelOpen", "Cancel Open")
            };

            private readonly UserInformation userInfo;

            private readonly PyramidHandler owner;
            /// <summary>
            /// Held weakly, so a waiting question does not keep a closed document alive. Document
            /// can then return null, which Pyramidize ignores and DoNotPyramidize reports as a null
            /// image.
            /// </summary>
            private readonly WeakReference imgRef;

            public PyramidizerQuestion(PyramidHandler owner, ImageDocument doc, bool forceToProcess)
            {
                this.owner = owner;
                this.imgRef = new WeakReference(doc);

                string[] locButtons = buttons.ToArray();

                if (doc.FileInfo == null)
                {
                    // remove Cancel for in memory documents.
                    locButtons[2] = null;
                }
                
                if (forceToProcess)
                {
                    locButtons[0] = optionOK;
                    // The forced question offers no No button.
                    locButtons[1] = null;
                    this.userInfo = new UserInformation(
                        string.Format(forceMsg, doc.Name), this.OnAnswered, locButtons)
                                {
                                    MessageType = UserInformationType.Choice,
                                    Title = forceTitle
                                };
                }
                else
                {
                    this.userInfo = new UserInformation(
                        string.Format(accelMsg, doc.Name), this.OnAnswered, locButtons)
                                {
                                    MessageType = UserInformationType.Choice,
                                    Title = accelTitle
                                };
                }
            }

            public ImageDocument Document
            {
                get
                {
                    return (ImageDocument)this.imgRef.Target;
                }
            }

            public UserInformation UserInfo
            {
                get
                {
                    return this.userInfo;
                }
            }

            private void OnAnswered(UserInformationAnswer answer)
            {
                // Only the head of the queue is ever shown; a question that was dropped when the
                // queue was settled is ignored.
                if (!this.owner.HasPendingQuestions || this.owner.QuestionQueue.Peek() != this)
                {
                    return;
                }

                // Dequeuing before acting means Pyramidize or DoNotPyramidize already sees the
                // queue without this question.
                this.owner.QuestionQueue.Dequeue();

                // Any other choice value drops the question without raising the event.
                switch (answer.Choice)
                {
                    case BtnIdxYes:
                        this.owner.Pyramidize(this.Document);
                        break;
                    case BtnIdxNo:
                        this.owner.DoNotPyramidize(this.Document);
                        break;
                    case BtnIdxCancel:
                        this.owner.DoNotPyramidize(this.Document, true);
                        break;
                }

                // Posts the next waiting question now that the head has been answered.
                if (this.owner.HasPendingQuestions)
                {
// ReSharper disable PossibleNullReferenceException
                    LocalEventLog.Instance.Add(this.owner.QuestionQueue.Peek().UserInfo);
// ReSharper restore PossibleNullReferenceException
                }
            }
        }
    }
}
