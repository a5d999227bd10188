/*
 * Provides the shared core of movie writers. It keeps a GUID passed in by each subclass and a
 * small per-instance state object that records whether the movie has been started. Its static
 * AddImageBase pushes one bitmap into an IMovieWriter and keeps retrying while the writer answers
 * TryAgain. Between attempts it checks the caller's cancel callback and pauses briefly. Subclasses
 * own the actual IMovieWriter and use State to set it up only once.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;

    /// <summary>Abstract base class for movie image writers.</summary>
    internal abstract class ExportImageWriterMovieBase
    {
        #region Private fields, (internal) types

        // structure of internal structure
        // (internal) structure
        // constructors and finalizers
        // (public) properties
        // (internal) properties
        // events
        // methods (async methods at end)
        //     implementation of interfaces
        //     (public|internal|protected|private) methods
        //     event handler and structural overrides
        // (internal) types

        //// ----------------------------------------------------------------------------------

        // needed for the Windows build factory
        private System.Guid clsid;

        /// <summary>
        /// One state object per writer instance, starting in Virgin; subclasses switch it to
        /// MovieStarted once their movie writer exists.
        /// </summary>
        private MovieState movieState = new MovieState();

        #endregion Private fields, (internal) types

        //// ----------------------------------------------------------------------------------

        #region Construction and destruction

        /// <summary>Initializes a new instance of the ExportImageWriterMovieBase class.</summary>
        /// <param name="clsid">Guid for build factory</param>
        public ExportImageWriterMovieBase(Guid clsid)
        {
            // Stored unchanged; each subclass passes its own static GUID here.
            this.clsid = clsid;
        }

        #endregion Construction and destruction

        //// ----------------------------------------------------------------------------------
        
        #region Protected properties

        /// <summary>
        /// Gets build factory GUID.
        /// </summary>
        protected Guid Clsid
        {
            // Read-only to subclasses, so the GUID is fixed for the instance's lifetime.
            get { return clsid; }
        }

        /// <summary>
        /// Gets movie state information.
        /// </summary>
        protected MovieState State
        {
            // Exposes the state object itself, so subclasses change State.State in place rather
            // than replacing it.
            get { return movieState; }
        }

        #endregion Protected properties

        //// ----------------------------------------------------------------------------------

        #region Protected methods

        /// <summary>
        /// Adds an image to the base writer.
        /// </summary>
        /// <param name="addInfo">Writer add image information.</param>
        /// <param name="movieWriter">Movie writer.</param>
        /// <param name="movieOptions">Movie options.</param>
        protected static void AddImageBase(
            ExportWriterAddImageInfo addInfo,
            IMovieWriter movieWriter,
            ExportImageWriterMovieOptions2 movieOptions)
        {
            // A null writer turns the call into a no-op, and the image is skipped.
            if (movieWriter != null)
            {
                // Without movie options the frame uses MovieResizeMode.FitAll; the bitmap and its
                // stream time come straight from addInfo.
                AddFrameInfo frameInfo = new AddFrameInfo(addInfo.Bitmap, addInfo.StreamTime, movieOptions != null ? movieOptions.ResizeMode : MovieResizeMode.FitAll);

                // The only ways out are an AddFrameOK result or the cancel exception; the loop keeps
                // asking until one of them happens.
                while (true)
                {
                    // The same frameInfo is resubmitted on every pass, so a retry sends the
                    // identical frame.
                    AddFrameRV addFRV = movieWriter.AddFrame(frameInfo);

                    if (addFRV == AddFrameRV.AddFrameOK)
                    {
                        return;
                    }

                    // AddFrameOutOfMemory means the writer could not take the frame yet; cancellation is
                    // checked only on this path.
                    if (addFRV == AddFrameRV.AddFrameOutOfMemory)
                    {
                        // With no cancel callback, the wait cannot be interrupted from here.
                        if (addInfo.CheckForCancel != null)
                        {
                            bool cancel = addInfo.CheckForCancel();
                            if (cancel)
                            {
                                // Cancellation surfaces as an ExportImageWriterException of
                                // category AbortedByUser, and the frame stays unwritten.
                                throw new ExportImageWriterException("Aborted by user.", ExportImageWriterException.Category.UserAborted, false);
                            }
                        }

                        // small sleep before asking again
                        System.Threading.Thread.Sleep(1);
                    }
                }
            }
        }

        #endregion Protected methods
        
        #region Protected (nested) types

        /// <summary>
        /// Describes the movie state.
        /// </summary>
        protected class MovieState
        {
            /// <summary>
            /// Describes the movie state.
            /// </summary>
            public enum StateValue
            {
                /// <summary>
                /// Virgin State. Only needs to be initialized.
                /// </summary>
                Virgin,

                /// <summary>
                /// The movie is started.
                /// </summary>
                MovieStarted
            }

            #region Private fields

            private StateValue state;

            #endregion Private fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the MovieState class.
            /// </summary>
            public MovieState()
            {
                // Every new state object begins as Virgin, meaning the movie writer still has to
                // be created and initialized.
                this.state = StateValue.Virgin;
            }

            #endregion Constructors

            #region Public properties
            /// <summary>
            /// Plain read and write with no transition checks; callers are responsible for moving
            /// from Virgin to MovieStarted.
            /// </summary>
            public StateValue State
            {
                get 
                { 
                    return state;
                }

                set 
                {
                    this.state = value;
                }
            }
            #endregion Public properties
        }

        #endregion Protected (nested) types
    }
}
