using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

using Purl.Net.Exeml;
using Purl.Net.Exeml.Color;

namespace Zenlelio.Micro.LM
{
    /// <summary>
    /// Centrally manages built-in and user-provided dyes.
    /// </summary>
    /// <remarks>
    /// <b>Use from UI applications</b><br/>
    /// If you are using this class from a UI application, you MUST subscribe to
    /// the <see cref="UserDyesChanged"/> event to receive notifications when the
    /// user provided dye files have changed.
    /// </remarks>
    public sealed class DyeManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even with concurrent first
        /// calls. Building it also runs the field initializers, including the synchronous scan of
        /// the user's dye folder.
        /// </summary>
        private static readonly Lazy<DyeManager> instance = new Lazy<DyeManager>(() => new DyeManager());

        /// <summary>
        /// The built-in database loads on the first read of BuiltInDyes and is kept for the life of
        /// the process. InvalidateUserDyes never reloads it.
        /// </summary>
        private readonly Lazy<ExemlCollection> builtInDyes = new Lazy<ExemlCollection>(LoadBuiltinDyes);

        private readonly BackgroundWorker dyeLoader;

        private bool reloadPending;

        /// <summary>
        /// The first load runs synchronously while the singleton is being built. Later loads
        /// replace the whole list at once, so a caller sees either the old list or the new one,
        /// never a mix.
        /// </summary>
        private ReadOnlyCollection<ExemlCollection> userDyes =
            new ReadOnlyCollection<ExemlCollection>(LoadUserDyes());

        private ObservableCollection<ChannelContrastObject> contrastingMethods;
        private DyeManager()
        {
            // The loader keeps a reference back to this instance so it can swap userDyes and raise
            // UserDyesChanged when it completes.
            dyeLoader = new DyeLoader(this);
        }

        /// <summary>
        /// Occurs when the list of user-provided dyes changed.
        /// </summary>
        /// <remarks>
        /// Use this event to keep an up-to-date list of dyes in your UI.
        /// </remarks>
        public event EventHandler UserDyesChanged;

        /// <summary>
        /// Provides access to the singleton instance that is allowed to exist per process.
        /// </summary>
        public static DyeManager Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Gets the built-in dyes collection.
        /// </summary>
        /// <remarks>
        /// This property never returns <see langword="null"/>.<br/>
        /// The value is initialized lazily and modifications to the collection
        /// will throw an <see cref="InvalidOperationException"/>.
        /// </remarks>
        public ExemlCollection BuiltInDyes
        {
            get { return builtInDyes.Value; }
        }

        /// <summary>
        /// Gets the list of available contrast methods.
        /// </summary>
        public ObservableCollection<ChannelContrastObject> ContrastingMethods
        {
            get
            {
                if (contrastingMethods != null)
                    return contrastingMethods;

                // The order of these calls sets the display order. Equals and GetHashCode use Name
                // only, so every Name here must stay unique, while short names may repeat.
                contrastingMethods = new ObservableCollection<ChannelContrastObject>();
                contrastingMethods.Add(new ChannelContrastObject("TL Brightfield", "Brigh", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightBrightfield, ContrastTypes.BrightField));
                contrastingMethods.Add(new ChannelContrastObject("TL Darkfield", "Dark", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightDarkfield, ContrastTypes.DarkField));
                contrastingMethods.Add(new ChannelContrastObject("TL Phase", "PhaCo", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightPhase, ContrastTypes.AllTLPhase));
                contrastingMethods.Add(new ChannelContrastObject("TL DIC", "Dic", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightDIC, ContrastTypes.AllTLDIC));
                contrastingMethods.Add(new ChannelContrastObject("TL Pol", "Pol", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightPol, ContrastTypes.TLPol));
                contrastingMethods.Add(new ChannelContrastObject("TL RAC", "RAC", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightRAC, ContrastTypes.RAC));
                contrastingMethods.Add(new ChannelContrastObject("TL Phase Gradient", "PGC", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightPGC, ContrastTypes.PGC));

                contrastingMethods.Add(new ChannelContrastObject("RL Brightfield", "Brigh", IlluminationType.Reflected, ContrastManagerContrastMethods.ReflectedLightBrightfield, ContrastTypes.RLBrightField));
                contrastingMethods.Add(new ChannelContrastObject("RL Darkfield", "Dark", IlluminationType.Reflected, ContrastManagerContrastMethods.ReflectedLightDarkfield, ContrastTypes.RLDarkField));
                contrastingMethods.Add(new ChannelContrastObject("RL DIC", "DIC", IlluminationType.Reflected, ContrastManagerContrastMethods.ReflectedLightDIC, ContrastTypes.AllRLDIC));
                contrastingMethods.Add(new ChannelContrastObject("RL Pol", "Pol", IlluminationType.Reflected, ContrastManagerContrastMethods.ReflectedLightPol, ContrastTypes.RLPol));

                return contrastingMethods;
            }
        }

        /// <summary>
        /// Gets a collection of all active user defined and built-in dyes.
        /// </summary>
        public IEnumerable<ExemlDataSet> AllDyes
        {
            // Built-in dyes come first. The sequence is deferred, so it reads userDyes at the
            // moment it is enumerated, not when this property is read.
            get { return BuiltInDyes.Concat(UserDyes); }
        }

        /// <summary>
        /// Gets a collection of all active user defined dyes.
        /// </summary>
        public IEnumerable<ExemlDataSet> UserDyes
        {
            // Null entries are skipped. Like AllDyes, this reads the current list each time it is
            // enumerated.
            get { return UserDyesCollections.Where(c => c != null).SelectMany(elements => elements); }
        }

        /// <summary>
        /// Gets the list of exeml collections with dyes that are not built-in.
        /// </summary>
        public ReadOnlyCollection<ExemlCollection> UserDyesCollections
        {
            get { return userDyes; }
        }

        /// <summary>
        /// Finds a built-in dye by its Id attribute.
        /// </summary>
        /// <param name="id">The value of the Id attrbiute.</param>
        /// <exception cref="ArgumentException">Parameter <paramref name="id"/> may not be <see langword="null"/>.</exception>
        public ExemlDataSet FindBuiltInDye(string id)
        {
            // Whitespace-only ids are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("id may not be empty or null.", "id");
            }

            // Checking Contains first means a missing id returns null instead of reaching the
            // indexer.
            if (!BuiltInDyes.Contains(id))
            {
                return null;
            }

            return BuiltInDyes[id];
        }

        /// <summary>
        /// Finds a user-provided dye by id attribute and containing collection.
        /// </summary>
        /// <param name="collection">The unique identifier of the dye's containing collection, or an empty guid for built-in dyes.</param>
        /// <param name="id">The value of the dye's Id attribute.</param>
        /// <exception cref="ArgumentException">Parameter <paramref name="id"/> may not be <see langword="null"/>.</exception>
        public ExemlDataSet FindDye(Guid collection, string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("id may not be empty or null.", "id");
            }

            // Built-in dyes are matched by the built-in collection's own metadata identifier.
            if (collection == BuiltInDyes.Metadata.Identifier)
            {
                return FindBuiltInDye(id);
            }

            // The collections are sorted by identifier, and the first one with a matching
            // identifier is used.
            var collection1 = UserDyesCollections.FirstOrDefault(c => c.Metadata.Identifier == collection);
            if (collection1 == null)
                return null;

            return collection1.Contains(id) ? collection1[id] : null;
        }

        /// <summary>
        /// Invalidates the collection of user-provided dyes and asynchronously reloads,
        /// validates, and loads all dye files from the current user's configuration folder.
        /// </summary>
        /// <remarks>
        /// This method implicitly causes a change notification to be broadcasted via the
        /// <see cref="UserDyesChanged"/> event.<br/>
        /// Although this method is asynchronous, consecutive calls of the <see cref="InvalidateUserDyes"/>
        /// method will cancel pending invalidations, if any. Only the last invalidation wins.<br/>
        /// Note that <see cref="BuiltInDyes"/> will not be invalidated and are loaded only once
        /// during the first access to this singleton class.
        /// </remarks>
        public void InvalidateUserDyes()
        {
            // A run still in progress is asked to cancel. OnRunWorkerCompleted discards any result
            // reported as cancelled and then starts the pending reload.
            if (dyeLoader.IsBusy)
            {
                dyeLoader.CancelAsync();
                reloadPending = true;
                return;
            }

            dyeLoader.RunWorkerAsync();
        }

        private static ExemlCollection LoadBuiltinDyes()
        {
            string m = "Starting to load builtin dyes.";
            LocalEventLog.Instance.Add(LocalEventType.Info, m);

            // This starts as an empty collection, so a missing folder, a missing file or a failed
            // load still returns a non-null result.
            ExemlCollection dyes = new ExemlCollection();

            try
            {
                string dataLocation = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramResources);

                if (!string.IsNullOrEmpty(dataLocation))
                {
                    // locate  ZenlelioEmitterData.exeml
                    string builtInFilePath = Path.Combine(dataLocation, @"Resources\DyeDatabase\ZenlelioEmitterData.exeml");

                    if (File.Exists(builtInFilePath))
                    {
                        // Freezing makes the database read-only, so later changes throw, as
                        // BuiltInDyes documents.
                        dyes = ExemlCollection.Load(builtInFilePath, false);
                        dyes.Freeze();
                    }
                }
            }
            catch (Exception e)
            {
                HandleLoadError(e);
            }

            // This branch runs only if Load returned null. A missing file or an exception leaves
            // the empty collection, which is logged as "0 builtin dyes loaded".
            if (dyes == null)
            {
                m = string.Format("Failed to load builtin dyes.");
                LocalEventLog.Instance.Add(LocalEventType.Warning, m);
            }
            else
            {
                m = string.Format("{0:D} builtin dyes loaded", dyes.Count);
                LocalEventLog.Instance.Add(LocalEventType.Info, m);
            }

            return dyes;
        }

        /// <summary>
        /// This is static so the worker thread can call it without touching instance state. It
        /// never returns null: any failure gives an empty array.
        /// </summary>
        private static ExemlCollection[] LoadUserDyes()
        {
            ExemlCollection[] collections = null;

            try
            {
                string dataLocation = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                if (!string.IsNullOrWhiteSpace(dataLocation))
                {
                    // Subfolders are searched too. Errors in single files go to HandleLoadError,
                    // and dyes that conflict are not added.
                    collections = ExemlCollection.Load(new DirectoryInfo(dataLocation), SearchOption.AllDirectories, false, new DoNotAddConflictResolver(), HandleLoadError);
                    // Sorting by identifier gives a stable order whatever order the directory
                    // listing returns.
                    collections = collections.Where(c => c != null).OrderBy(c => c.Metadata.Identifier).ToArray();
                }
            }
            catch (Exception e)
            {
                HandleLoadError(e);
            }

            if (collections == null)
            {
                // Returning an empty array lets the ReadOnlyCollection constructor and all readers
                // skip null checks.
                collections = new ExemlCollection[0];
            }

            // freeze to avoid accidental modifications after if the collections are passed around
            foreach (ExemlCollection c in collections)
            {
                // During a background reload this freezing happens on the worker thread, before
                // the collections are handed back.
                c.Freeze();
            }

            return collections;
        }

        /// <summary>
        /// Errors are only logged, so the caller continues with whatever has loaded.
        /// </summary>
        private static void HandleLoadError(Exception ex)
        {
            LocalEventLog.Instance.Add(LocalEventType.Error, ex);
        }

        private void OnUserDyesChanged()
        {
            // Copying the delegate first avoids a race with handlers unsubscribing between the
            // null check and the call.
            EventHandler ev = UserDyesChanged;
            if (ev != null)
            {
                List<Exception> exceptions = null;

                // Each handler is called on its own, so one that throws does not stop the others
                // from being notified.
                foreach (EventHandler handler in ev.GetInvocationList())
                {
                    try
                    {
                        handler(this, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        if (exceptions == null)
                        {
                            exceptions = new List<Exception>();
                        }
                        exceptions.Add(ex);
                    }
                }

                if (exceptions != null)
                {
                    // if any exceptions occurred while broadcasting the event, rethrow a merged exception to inform the caller
                    // that there was a problem
                    throw new AggregateException(exceptions);
                }
            }
        }

        /// <summary>
        /// DoWork runs on a thread-pool thread. The completion runs on the SynchronizationContext
        /// captured by RunWorkerAsync, which is the UI thread when the call comes from WPF.
        /// </summary>
        private sealed class DyeLoader : BackgroundWorker
        {
            private readonly DyeManager owner;

            public DyeLoader(DyeManager owner)
            {
                this.owner = owner;
                WorkerSupportsCancellation = true;
            }

            protected override void OnDoWork(DoWorkEventArgs e)
            {
                e.Result = LoadUserDyes();
                e.Cancel = CancellationPending;
                // The base call still raises the DoWork event for any handlers attached from
                // outside.
                base.OnDoWork(e);
            }

            protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
            {
                if (owner.reloadPending)
                {
                    owner.reloadPending = false;
                    RunWorkerAsync();
                }

                // Cancelled and Error are checked first because reading Result throws when the run
                // failed or was cancelled.
                if (!e.Cancelled && e.Error == null && e.Result != null)
                {
                    // Readers holding the previous list keep it. Only new reads of
                    // UserDyesCollections see this one.
                    owner.userDyes = new ReadOnlyCollection<ExemlCollection>(e.Result as ExemlCollection[]);
                    // Exceptions from the handlers come out of here as an AggregateException on
                    // the completion thread.
                    owner.OnUserDyesChanged();
                }
                base.OnRunWorkerCompleted(e);
            }
        }

        /// <summary>
        /// Merge leaves the collection unchanged, so a conflicting dataset is dropped.
        /// </summary>
        private sealed class DoNotAddConflictResolver : IConflictResolver
        {
            public void Merge(ExemlCollection collection, ExemlDataSet dataSetAboutToBeAdded)
            {
                // do not add dataset
            }
        }
    }
}
