/*
 * Defines a node in a chain of nested acquisition loops. Each loop has at most one Child, either
 * another loop or a pixel source, and its sealed lifecycle methods run this level's Core step
 * first and then forward the same call to the child, so one call on the outermost loop reaches
 * every level top-down. Execution goes through PerformChild, which falls back to a pixel source
 * inherited from outer loops when there is no child. Errors and disposal also flow along the
 * chain.
 */
namespace Zenlelio.Micro.AcquisitionEngine
{
    using Acquisition;
    using Acquisition.Processing;
    using System;

    public abstract class LoopEntity : AcquisitionEntity
    {
        /// <summary>
        /// Pixel source set at this level; when it is null, the getter asks the enclosing loops.
        /// </summary>
        private PixelSourceEntity pixelSourceEntity;

        /// <summary>
        /// This level's own error text; the getter combines it with the child's.
        /// </summary>
        private string error = string.Empty;

        protected LoopEntity()
        {
            this.Child = null;
        }
        public AcquisitionEntity Child { get; set; }

        protected abstract bool IsActivated { get; }

        /// <summary>
        /// Returns or sets the active <see cref="PixelSourceEntity"/> if available. Returns
        /// the first alive <see cref="ActivePixelSourceEntity"/> of all <see cref="Parent"/>
        /// <see cref="LoopEntity"/> if the setter is not yet set in the current level.
        /// </summary>
        public PixelSourceEntity ActivePixelSourceEntity
        {
            get
            {
                // The result is not cached: each read with no local value walks the parents again.
                // The walk stops at the first parent that is not a LoopEntity and returns null if
                // no level had a source.
                if (pixelSourceEntity == null)
                {
                    // walk up the list of parents and return the first available pixelsource
                    LoopEntity parent = Parent as LoopEntity;
                    if (parent != null)
                    {
                        return parent.ActivePixelSourceEntity;
                    }
                }
                return pixelSourceEntity;
            }
            protected set
            {
                pixelSourceEntity = value;
            }
        }

        public override string Error
        {
            get
            {
                // Joins this level's error with the child's, separated by a newline: own "A" and
                // child "B" give "A\nB", an empty own error gives just "B", and an empty child
                // error gives just "A". A loop child already includes its own descendants, so the
                // outermost Error holds every level's message top-down.
                string result = error;
                if (Child != null)
                {
                    string childError = Child.Error;

                    if (!String.IsNullOrEmpty(result) && !String.IsNullOrEmpty(childError))
                    {
                        result += "\n" + childError;
                    }
                    else if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(childError))
                    {
                        result = childError;
                    }
                }

                return result;
            }
            set
            {
                error = value;
            }
        }

        /// <summary>
        /// Returns an instance of the parent class of a type T. Null if the class of used type doesn't exist.
        /// </summary>
        /// <typeparam name="T">Any LoopEntity.</typeparam>
        /// <returns>The instance of the class if found otherwise null</returns>
        public T GetParentOfType<T>()
            where T : LoopEntity
        {
            // Searches ancestors only, never this instance, nearest first. The walk ends with null
            // at the first parent that is not a LoopEntity, which could not match T anyway.
            LoopEntity loopEntity = Parent as LoopEntity;

            if (loopEntity != null)
            {
                T parentEntity = Parent as T;

                if (parentEntity != null)
                {
                    return parentEntity;
                }
                else
                {
                    return loopEntity.GetParentOfType<T>();
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a child class of a type T. Null if the class of used type doesn't exist.
        /// </summary>
        /// <typeparam name="T">Any LoopEntity.</typeparam>
        /// <returns>The instance of the class if found otherwise null</returns>
        public T GetChildOfType<T>()
            where T : AcquisitionEntity
        {
            // Unlike GetParentOfType, this checks the instance itself first and then walks down
            // the Child chain. For outer loop A, inner loop B and pixel source C,
            // A.GetChildOfType<PixelSourceEntity>() finds that A and B do not match and returns C;
            // null comes back when the chain ends without a match.
            T entity = this as T;

            if (entity != null)
            {
                return entity;
            }
            else
            {
                LoopEntity loopEntity = Child as LoopEntity;

                if (loopEntity != null)
                {
                    T childEntity = Child as T;
                    if (childEntity != null)
                    {
                        return childEntity;
                    }
                    else
                    {
                        return loopEntity.GetChildOfType<T>();
                    }
                }
                else
                {
                    T childEntity = Child as T;

                    if (childEntity != null)
                    {
                        return childEntity;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public sealed override bool Initialize()
        {
            // Children are initialized only when this level's InitializeCore succeeds. Their own
            // results are not checked, so true means only that this level succeeded. A child can
            // be a loop or a pixel source but not both, and a child of any other type is skipped.
            if (InitializeCore())
            {
                LoopEntity loopEntity = Child as LoopEntity;
                if (loopEntity != null)
                {
                    loopEntity.Initialize();
                }
                PixelSourceEntity pixelSourceEntity = Child as PixelSourceEntity;
                if (pixelSourceEntity != null)
                {
                    pixelSourceEntity.Initialize();
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public sealed override bool Uninitialize()
        {
            // Same rule as Initialize: a failing UninitializeCore returns false before any child
            // is uninitialized.
            if (UninitializeCore())
            {
                LoopEntity loopEntity = Child as LoopEntity;
                if (loopEntity != null)
                {
                    loopEntity.Uninitialize();
                }
                PixelSourceEntity pixelSourceEntity = Child as PixelSourceEntity;
                if (pixelSourceEntity != null)
                {
                    pixelSourceEntity.Uninitialize();
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public sealed override void PrepareProcessingGraph(IProcessingGraph graph)
        {
            // This level adds to the graph before its child does, so outer loops always prepare
            // ahead of inner ones.
            PrepareProcessingGraphCore(graph);
            LoopEntity loopEntity = Child as LoopEntity;
            if (loopEntity != null)
            {
                loopEntity.PrepareProcessingGraph(graph);
            }
            PixelSourceEntity pixelSourceEntity = Child as PixelSourceEntity;
            if (pixelSourceEntity != null)
            {
                pixelSourceEntity.PrepareProcessingGraph(graph);
            }
        }

        public sealed override void Update(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
            // Every level receives the same old and new block and updates itself before its child.
            UpdateCore(oldBlock, newBlock);
            LoopEntity loopEntity = Child as LoopEntity;
            if (loopEntity != null)
            {
                loopEntity.Update(oldBlock, newBlock);
            }
            PixelSourceEntity pixelSourceEntity = Child as PixelSourceEntity;
            if (pixelSourceEntity != null)
            {
                pixelSourceEntity.Update(oldBlock, newBlock);
            }
        }

        public sealed override void Pause()
        {
            // Pause and Resume both act on the outer level before the inner ones.
            PauseCore();
            LoopEntity loopEntity = Child as LoopEntity;
            if (loopEntity != null)
            {
                loopEntity.Pause();
            }
            PixelSourceEntity pixelSourceEntity = Child as PixelSourceEntity;
            if (pixelSourceEntity != null)
            {
                pixelSourceEntity.Pause();
            }
        }

        public sealed override void Resume()
        {
            ResumeCore();
            LoopEntity loopEntity = Child as LoopEntity;
            if (loopEntity != null)
            {
                loopEntity.Resume();
            }
            PixelSourceEntity pixelSourceEntity = Child as PixelSourceEntity;
            if (pixelSourceEntity != null)
            {
                pixelSourceEntity.Resume();
            }
        }

        protected AcquisitionEntityResult PerformChild()
        {
            // A child always takes priority; only a loop without a child runs the pixel source,
            // which may come from an enclosing loop. With neither, the error is recorded and a
            // result built from false and null is returned, and the Error getter of outer loops
            // also reports that error.
            if (Child != null)
            {
                return Child.Perform();
            }
            else
            {
                PixelSourceEntity pixelSourceEntity = ActivePixelSourceEntity;
                if (pixelSourceEntity != null)
                {
                    return pixelSourceEntity.Perform();
                }
                else
                {
                    Error = "Neither child loop entity nor pixel source entity available!";
                    return new AcquisitionEntityResult(false, null);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Disposing the child first and clearing the reference means later Error,
                    // Perform or lifecycle calls see no child. A second Dispose call is stopped by
                    // the Disposed flag.
                    if (Child != null)
                    {
                        Child.Dispose();
                        Child = null;
                    }
                }

                Disposed = true;
            }
        }
    }
}
