using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro;


namespace CyriTix.View
{
	/// <summary>
    /// Provides UI info about the z, t, c, etc. dimensions.
	/// </summary>
	public class DimensionViewAspect : BindableObject, ICollectionChangedHandler, IXPersistable
	{
		#region Fields

        /// <summary>
        /// Holds this instance weakly, so observing the dimension collection does not keep the
        /// aspect alive through the collection's event.
        /// </summary>
        private readonly WeakCollectionChangedEventListener collectionListener;
		private readonly ImageDimensionViewCollection dimensions = new ImageDimensionViewCollection();
		private int x;
		private int y;
		private bool isPlaying = false;
        /// <summary>
        /// While set, property changes from dimension views are ignored, so play flags set here do
        /// not re-enter the play logic.
        /// </summary>
        private bool lockIncomingEvents;

		/// <summary>
		/// Bumped on each change of the current T index; bound views can watch the number instead
		/// of every dimension.
		/// </summary>
		private int timeCurrentModificationId;
		private int blockCurrentModificationId;
		#endregion

		#region Constructor $ dispose

		/// <summary>
		/// Initializes a new instance of the DimensionViewAspect class.
		/// </summary>
		public DimensionViewAspect()
		{
            // Must run before anything is added to the dimension collection, or views added
            // earlier would get no listener through the add handler.
            this.collectionListener = new WeakCollectionChangedEventListener(this);
            this.collectionListener.StartListening(this.dimensions);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the info about the dimensions (z, t, c, etc.)
		/// </summary>
		public ImageDimensionViewCollection Dimensions
		{
			get { return this.dimensions; }
		}

		/// <summary>
		/// Gets or sets the currently shown index of the x dimension within the document.
		/// </summary>
		public int X
		{
			get { return this.x; }
			set
			{
                this.x = value;
                this.OnPropertyChanged("X");
				this.SetModified();
			}
		}

		/// <summary>
		/// Gets or sets the currently shown index of the y dimension within the document.
		/// </summary>
		public int Y
		{
			get { return this.y; }
			set
			{
                this.y = value;
                this.OnPropertyChanged("Y");
				this.SetModified();
			}
		}

		/// <summary>
		/// Gets or sets the currently shown index of the z dimension within the document.
		/// </summary>
		public int Z
		{
            get { return this.GetCurrentIndex(ImageDimension.Z); }
			set
			{
                this.SetCurrentIndex(ImageDimension.Z, value);
			}
		}

		/// <summary>
		/// Gets or sets the currently shown index of the t dimension within the document.
		/// </summary>
		public int T
		{
            get { return this.GetCurrentIndex(ImageDimension.T); }
			set
			{
                this.SetCurrentIndex(ImageDimension.T, value);
			}
		}

		/// <summary>
		/// Gets or sets the currently shown index of the c dimension within the document.
		/// </summary>
		public int C
		{
            get { return this.GetCurrentIndex(ImageDimension.C); }
			set
			{
                this.SetCurrentIndex(ImageDimension.C, value);
			}
		}

        public bool IsPlaying
        {
            get { return this.isPlaying; }
            set
            {
                if (this.isPlaying != value)
                {
                    this.isPlaying = value;
                    this.OnPropertyChanged("IsPlaying");
                }
            }
        }

		#endregion

        #region Public methods

        /// <summary>
        /// Returns 0 when no view exists for the dimension, the same index a dimension of size 1
        /// would show.
        /// </summary>
        public int GetCurrentIndex(ImageDimension dimension)
        {
            foreach (ImageDimensionView v in this.Dimensions)
            {
                if (dimension == v.Dimension)
                {
                    return v.CurrentIndex;
                }
            }

            return 0;            
        }

        /// <summary>
        /// Does nothing when the dimension has no view; the index is not validated here.
        /// </summary>
        public void SetCurrentIndex(ImageDimension dimension, int index)
        {
            foreach (ImageDimensionView v in this.Dimensions)
            {
                if (dimension == v.Dimension)
                {
                    v.CurrentIndex = index;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore ./ Nag#C3CDA"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Ignore ./ Nag#C3CDA"), SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Implemented context specific #C3CDB")]
        public void SetCurrentImageAccessor(ImageAccessor imageAccessor)
        {
            foreach (ImageDimensionView v in this.Dimensions)
            {
                v.ImageAccessor = imageAccessor;
            }
        }

		#endregion

		#region Public methods

		/// <summary>
		/// Synchronize with changes from the data management level.
		/// </summary>
        /// <param name="bounds">The new image bounds</param>
        /// <param name="dimensionsToSkip">An optional set of dimensions that are known to be empty -and therefore
        /// should be skipped from further processing.</param>
        /// <param name="dimensionsWithSwitchableIsVisualDimension">An array of dimension that have isVisual dimension which can be switched</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Templates #C3CC8")]
        public void Synchronize(SubsetBounds bounds, ImageDimension[] dimensionsToSkip, ImageDimension[] dimensionsWithSwitchableIsVisualDimension)
		{
			// Store old dimensions for change tracking.
            List<ImageDimensionView> oldDimensions = new List<ImageDimensionView>();
            oldDimensions.AddRange(this.Dimensions);

			// Synchronize collection.
            this.Dimensions.Synchronize(bounds, dimensionsToSkip, dimensionsWithSwitchableIsVisualDimension);

			// Track new dimensions.
            foreach (ImageDimensionView v in this.Dimensions)
            {
				// Only views that were not there before get a listener. Views re-created by the
				// collection count as new because Contains compares instances.
				if (!oldDimensions.Contains(v))
				{
                    this.StartListening(v);
				}
			}

			// Stop tracking removed dimensions.
            foreach (ImageDimensionView v in oldDimensions)
            {
				// Views dropped by the collection lose their listener so they stop raising
				// Modified on this aspect.
				if (!this.Dimensions.Contains(v))
				{
                    this.StopListening(v);
				}
			}
		}

        /// <summary>
        /// Copies X and Y in full, then, for each other dimension, keeps the whole range if it is
        /// visual or else one slice. Example: for Z with start 0 and size 10 and current index 4,
        /// the result has start 4 and size 1.
        /// </summary>
        public SubsetBounds GetSubsetBounds(SubsetBounds containerBounds, Predicate<ImageDimension> isVisualDimension)
        {
            var result = new SubsetBounds();
            result.StartX = containerBounds.StartX;
            result.StartY = containerBounds.StartY;
            result.SizeX = containerBounds.SizeX;
            result.SizeY = containerBounds.SizeY;

            foreach (ImageDimensionRange r in containerBounds)
            {
                ImageDimension dimension = r.Dimension;

                if (isVisualDimension != null && isVisualDimension(dimension))
                {
                    // Show entire range.
                    result.SetStart(dimension, containerBounds.GetStart(dimension));
                    result.SetSize(dimension, containerBounds.GetSize(dimension));
                }
                else
                {
                    // Only show some slice of this dimension.
                    // Otherwise (if this dimension is not in Dimensions) it is initialized to 0/1 which means the latter case is 1 slice.
                    if (this.Dimensions.Contains((dimension).ToString()))
                    {
                        result.SetStart(dimension, this.GetCurrentIndex(dimension));
                    }
                    else
                    {
                        // A dimension without a view, such as one skipped or of size 1, keeps the
                        // container's own start.
                        result.SetStart(dimension, containerBounds.GetStart(dimension));
                    }
                    result.SetSize(dimension, 1);
                }
            }

            return result;
        }
		#endregion

		#region IXPersistable Members

		public void LoadFromXml(IXStorage st)
		{
			st.LoadElementData("DimensionViews", this.Dimensions);
		}

		public void SaveToXml(IXStorage st)
		{
			st.SaveElementData("DimensionViews", this.Dimensions);
		}

		#endregion IXPersistable Members

		#region ICollectionChangedHandler Members

		/// <summary>
		/// Only Add is handled here; removals are handled in Synchronize through StopListening.
		/// </summary>
		void ICollectionChangedHandler.OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    ImageDimensionView v = item as ImageDimensionView;

                    if (v != null)
                    {
                        this.StartListening(v);
                    }
                }
            }
		}

		#endregion ICollectionChangedHandler Members

        /// <summary>
        /// Playing one dimension turns off play and play-enabled on all others, so only one
        /// dimension plays at a time. Stopping it enables play on all of them again.
        /// </summary>
        public void UpdatePlayAbilityOfDimensions(ImageDimensionView playingDimensionView, bool isEnabled)
        {
            if (isEnabled)
            {
                // If first enabled, then enable all others.
                playingDimensionView.IsPlayEnabled = true;

                foreach (var v in this.dimensions)
                {
                    if (v != playingDimensionView)
                    {
                        // Saves and restores the lock rather than clearing it, so a lock held by
                        // the caller stays in place when this is reached from the event handler.
                        bool lockState = this.lockIncomingEvents;
                        this.lockIncomingEvents = true;
                        v.IsPlayEnabled = false;
                        // Clearing IsPlaying on the other views while locked keeps their change
                        // events from calling back into this method recursively.
                        v.IsPlaying = false;
                        this.lockIncomingEvents = lockState;
                    }
                }
            }
            else
            {
                // If last disabled, enable all.
                foreach (var v in this.dimensions)
                {
                    if (v != playingDimensionView)
                    {
                        bool lockState = this.lockIncomingEvents;
                        this.lockIncomingEvents = true;
                        v.IsPlayEnabled = true;
                        this.lockIncomingEvents = lockState;
                    }
                }
            }
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Suppresses the feedback from flags that UpdatePlayAbilityOfDimensions sets on other
            // views.
            if (this.lockIncomingEvents)
            {
                 return;
            }

            ImageDimensionView ep = sender as ImageDimensionView;

            if (ep != null)
            {
                switch (e.PropertyName)
                {
                    case "Current":		// A single dimension setting's current value has changed.
                        {
                            this.SetModified();

                            if (ep.Dimension == ImageDimension.T)
                            {
                                this.SetTimeCurrentModified();
                            }

                            if (ep.Dimension == ImageDimension.B)
                            {
                                this.SetBlockCurrentModified();
                            }

                            break;
                        }

                    case "IsVisualDimensionCurrently":
                        {
                            this.SetModified();
                            break;
                        }

                    // Updates the other views before mirroring the flag on the aspect, so
                    // listeners of IsPlaying see the final enabled states.
                    case "IsPlaying":
                        {
                            UpdatePlayAbilityOfDimensions(ep, ep.IsPlaying);
                            this.IsPlaying = ep.IsPlaying;
                            break;
                        }

                    case "IsPlayEnabled":
                        {
                            if (ep.IsPlayEnabled)
                            {
                                // Fire the notification that at least one of the enable flags has changed,
                                // so that the other dimensions can update there own playEnabled state.
                                if (ep.Dimension == ImageDimension.T)
                                {
                                    this.OnPropertyChanged("TimePlayEnabled");
                                }
                                else if (ep.Dimension == ImageDimension.B)
                                {
                                    this.OnPropertyChanged("BlockPlayEnabled");
                                }
                            }

                            break;
                        }
                }
            }
        }

        private void SetTimeCurrentModified()
        {
            this.timeCurrentModificationId++;
            this.OnPropertyChanged("TimeCurrentModificationId");
        }

        private void SetBlockCurrentModified()
        {
            this.blockCurrentModificationId++;
            this.OnPropertyChanged("BlockCurrentModificationId");
        }
	}
}
