/*
 * SubsetOverlayViewModel holds the per-dimension switches for a LayersViewModel and decides
 * whether annotation edits are carried over to other subsets. Each dimension setter recomputes
 * OverlayOperationDimension through OnRespectiveDimensionOperationChanged. That method allows
 * transfer only when exactly one counted dimension is on and turns subset overlay on whenever the
 * combined value is nonzero. Turning subset overlay on or off in turn changes the overlay's
 * LayersSource. The copy, remove, set-property and notify methods do nothing unless
 * IsElementChangeTransfered is true; they then call SubsetOverlayOperation with the overlay and
 * the dimension pair T, Z or Z, T, with the timepoint switch checked first. The overlay is held
 * through a weak reference, so Overlay can return null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using CyriTix;
using Zenlelio.Micro.Resources;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Application;
using View = CyriTix.View;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// ViewModel for subset overlay page
    /// </summary>
    public class SubsetOverlayViewModel : ViewModelBase
    {
        /// <summary>
        /// Only a weak reference is kept, so this view model does not keep its LayersViewModel
        /// alive; Overlay returns null after the target has been collected.
        /// </summary>
        private WeakReference overlayReference;
        private bool isSubsetOverlayEnabled = false;
        private OverlayOperationDimension overlayOperationDimension;
        private bool isRespectiveChannelOperationEnabled = false;
        private bool isRespectiveTimepointOperationEnabled = false;
        private bool isRespectiveZstackOperationEnabled = false;
        /// <summary>
        /// The transfer choice itself; OnRespectiveDimensionOperationChanged forces it to false
        /// whenever the count of enabled dimensions is not exactly one.
        /// </summary>
        private bool isElementChangeTransfered;
        private bool isRespectiveSceneOperationEnabled = false;
        private bool isRespectiveRotationOperationEnabled = false;
        /// <summary>
        /// Whether the transfer option is available at all; it is true only while exactly one
        /// counted dimension is enabled.
        /// </summary>
        private bool isElementChangeTransferEnabled;
        /// <summary>
        /// Subset overlay view model.
        /// </summary>
        /// <param name="overlay">The overlay.</param>
        public SubsetOverlayViewModel(LayersViewModel overlay)
        {
            // Goes through the Overlay setter, so the constructor stores only a weak reference to
            // the passed view model.
            this.Overlay = overlay;
        }


        /// <summary>
        /// Gets or sets the overlay.
        /// </summary>
        /// <value>
        /// The overlay.
        /// </value>
        public LayersViewModel Overlay
        {
            get
            {
                // Returns null both when no overlay was ever set and when the referenced view
                // model has been collected.
                return (overlayReference == null) ? null : (overlayReference.Target as LayersViewModel);
            }
            set
            {
                // A new WeakReference is created only when the value differs from the current
                // target; setting null wraps null, so the getter then returns null.
                if (this.Overlay != value)
                {
                    overlayReference = new WeakReference(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is subset overlay enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is subset overlay enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSubsetOverlayEnabled
        {
            get
            {
                return isSubsetOverlayEnabled;
            }
            set
            {
                // OnIsSubsetOverlayEnabled runs before the notification, so Overlay.LayersSource
                // has already switched when bindings see the new value.
                if (isSubsetOverlayEnabled != value)
                {
                    isSubsetOverlayEnabled = value;
                    OnIsSubsetOverlayEnabled();
                    OnPropertyChanged("IsSubsetOverlayEnabled");
                }
            }
        }


        /// <summary>
        /// enabled dimensions
        /// </summary>
        public OverlayOperationDimension OverlayOperationDimension
        {
            get
            {
                return overlayOperationDimension;
            }
            set
            {
                if (overlayOperationDimension != value)
                {
                    overlayOperationDimension = value;
                    OnPropertyChanged("OverlayOperationDimension");
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is respective channel operation enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is respective channel operation enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsRespectiveChannelOperationEnabled
        {
            get
            {
                return isRespectiveChannelOperationEnabled;
            }
            set 
            {
                if (isRespectiveChannelOperationEnabled != value)
                {
                    isRespectiveChannelOperationEnabled = value;
                    if (this.Overlay.View != null)
                    {
                        // When a view exists, channels stop being merged while channel operations
                        // are on and are merged again when they are turned off.
                        this.Overlay.View.DisplaySetting.MergeChannels = !value;
                    }
                    // Channel is not one of the switches OnRespectiveDimensionOperationChanged
                    // combines, so this recompute reflects only the timepoint, Z-stack, scene and
                    // rotation switches.
                    OnRespectiveDimensionOperationChanged();
                    OnPropertyChanged("IsRespectiveChannelOperationEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is respective timepoint operation enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is respective timepoint operation enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsRespectiveTimepointOperationEnabled
        {
            get
            {
                return isRespectiveTimepointOperationEnabled;
            }
            set
            {
                if (isRespectiveTimepointOperationEnabled != value)
                {
                    isRespectiveTimepointOperationEnabled = value;
                    // Recomputes OverlayOperationDimension, the transfer flags and subset overlay
                    // before the new value is announced.
                    OnRespectiveDimensionOperationChanged();
                    OnPropertyChanged("IsRespectiveTimepointOperationEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is respective zstack operation enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is respective zstack operation enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsRespectiveZstackOperationEnabled
        {
            get
            {
                return isRespectiveZstackOperationEnabled;
            }
            set
            {
                if (isRespectiveZstackOperationEnabled != value)
                {
                    isRespectiveZstackOperationEnabled = value;
                    // Same recompute as the timepoint setter, so turning Z on while T is on raises
                    // the count above one and clears transfer.
                    OnRespectiveDimensionOperationChanged();
                    OnPropertyChanged("IsRespectiveZstackOperationEnabled");
                }
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is respective scene operation enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is respective scene operation enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsRespectiveSceneOperationEnabled
		{
			get
			{
				return isRespectiveSceneOperationEnabled;
			}
			set
			{
				if (isRespectiveSceneOperationEnabled != value)
				{
					isRespectiveSceneOperationEnabled = value;
					// Scene counts toward the single-dimension rule, although no transfer method
					// acts on scene alone.
					OnRespectiveDimensionOperationChanged();
					OnPropertyChanged("IsRespectiveSceneOperationEnabled");
				}
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether this instance is respective rotation operation enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is respective rotation operation enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsRespectiveRotationOperationEnabled
		{
			get
			{
				return isRespectiveRotationOperationEnabled;
			}
			set
			{
				if (isRespectiveRotationOperationEnabled != value)
				{
					isRespectiveRotationOperationEnabled = value;
					// Rotation is counted the same way as scene; enabling it alongside timepoint
					// turns transfer off.
					OnRespectiveDimensionOperationChanged();
					OnPropertyChanged("IsRespectiveRotationOperationEnabled");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is element change transfered.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is element change transfered; otherwise, <c>false</c>.
		/// </value>
		public bool IsElementChangeTransfered
		{
			get
			{
				return isElementChangeTransfered;
			}
			set
			{
				// The notification is raised only on a real change, so the self-assignment in
				// OnRespectiveDimensionOperationChanged raises nothing.
				if (isElementChangeTransfered != value)
				{
					isElementChangeTransfered = value;
					OnPropertyChanged("IsElementChangeTransfered");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is element change transfered.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is element change transfered; otherwise, <c>false</c>.
		/// </value>
		public bool IsElementChangeTransferEnabled
		{
			get
			{
				return isElementChangeTransferEnabled;
			}
			set
			{
				if (isElementChangeTransferEnabled != value)
				{
					isElementChangeTransferEnabled = value;
					OnPropertyChanged("IsElementChangeTransferEnabled");
				}
			}
		}
		/// <summary>
		/// Copies the element to all subsequent subsets.
		/// </summary>
		/// <param name="element">The element.</param>
        /// <param name="createNew">Flag to create new</param>
        /// <param name="hostLayerUsage">host layer usage</param>
        public void CopyElementToAllNextSubsets(GraphicElement element, bool createNew,String hostLayerUsage = null)
		{
			// Nothing is copied unless transfer is on. Timepoint is checked first; if the one
			// enabled dimension is scene or rotation, neither branch matches and the call does
			// nothing.
			if (IsElementChangeTransfered)
			{
				if (IsRespectiveTimepointOperationEnabled)
				{
                    // T is passed as the first dimension argument and Z as the second; the Z-stack
                    // branch passes them in the reverse order.
                    SubsetOverlayOperation.CopyElementToAllNextSubsets(this.Overlay,
                        element,createNew, ImageDimension.T, ImageDimension.Z,hostLayerUsage);
				}
				else if (IsRespectiveZstackOperationEnabled)
				{
                    SubsetOverlayOperation.CopyElementToAllNextSubsets(this.Overlay,
                        element,createNew, ImageDimension.Z, ImageDimension.T,hostLayerUsage);
				}
			}
		}

		/// <summary>
		/// Copies the elements to all next subsets.
		/// </summary>
		/// <param name="elements">The elements.</param>
        /// <param name="createNew">Flag to create new element</param>
        ///  <param name="hostLayerUsage">host layer usage</param>
        public void CopyElementsToAllNextSubsets(GraphicElementCollection elements, bool createNew = false, String hostLayerUsage = null)
		{
			// Each element goes through the single-element method, so the transfer and dimension
			// checks are repeated per element; an empty collection does nothing.
			foreach (GraphicElement element in elements)
			{
				CopyElementToAllNextSubsets(element,createNew,hostLayerUsage);
			}
		}
		/// <summary>
		/// Removes the elements.
		/// </summary>
		/// <param name="elements">The elements.</param>
        public void RemoveElements(GraphicElementCollection elements, String hostLayerUsage = null)
		{
            // Removal is passed straight on to RemoveElementsFromAllNextSubsets, so it follows the
            // same transfer and dimension rules.
            RemoveElementsFromAllNextSubsets(elements,hostLayerUsage);
		}
        /// <summary>
        /// Removes the elements from all subsquence.
        /// </summary>
        /// <param name="elements">The elements.</param>
        public void RemoveElementsFromAllNextSubsets(GraphicElementCollection elements, String hostLayerUsage = null)
        {
            // Same gating as the copy methods: transfer must be on and either timepoint or Z-stack
            // must be the enabled dimension.
            if (IsElementChangeTransfered)
            {
                if (IsRespectiveTimepointOperationEnabled)
                {
                    SubsetOverlayOperation.RemoveElementsFromAllNextSubsets(this.Overlay,
                        elements, ImageDimension.T, ImageDimension.Z, hostLayerUsage);
                }
                else if (IsRespectiveZstackOperationEnabled)
                {
                    SubsetOverlayOperation.RemoveElementsFromAllNextSubsets(this.Overlay,
                        elements, ImageDimension.Z, ImageDimension.T, hostLayerUsage);
                }
            }
        }
		/// <summary>
		/// Sets the property of element in all subquence subsets.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="propertyValue">The property value.</param>
        /// <param name="hostLayerUsage">The host layer usage.</param>
		/// <remarks>
		/// This function shall be called when a element's property is 
		/// changed by user, such as DashStyle, EnableAnnotation and etc.
		/// </remarks>

        public void SetElementPropertyInAllNextSubsets(GraphicElement element,
                                                    string propertyName, object propertyValue,
                                                    String hostLayerUsage = null)
        {
            // The property change is applied only through the "next subsets" operation;
            // SetElementPropertyInAllSubsets below calls the all-subsets variant under the same
            // conditions.
            if (IsElementChangeTransfered)
            {
                if (IsRespectiveTimepointOperationEnabled)
                {
                    SubsetOverlayOperation.SetElementPropertyInAllNextSubsets(this.Overlay,
                        element, propertyName, propertyValue, ImageDimension.T, ImageDimension.Z, hostLayerUsage);
                }
                else if (IsRespectiveZstackOperationEnabled)
                {
                    SubsetOverlayOperation.SetElementPropertyInAllNextSubsets(this.Overlay,
                        element, propertyName, propertyValue, ImageDimension.Z, ImageDimension.T, hostLayerUsage);
                }
            }
        }

		/// <summary>
		/// Sets the element property in all subsets.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="propertyValue">The property value.</param>
		/// <param name="hostLayerUsage">host layer usage</param>
		/// <remarks>
		/// This function shall be called when a element's property is 
		/// changed by user, such as DashStyle, EnableAnnotation and etc.
		/// </remarks>
        public void SetElementPropertyInAllSubsets(GraphicElement element,
                                                    string propertyName, object propertyValue,String hostLayerUsage = null)
        {
            // Same conditions and dimension order as SetElementPropertyInAllNextSubsets, but it
            // calls SetElementPropertyInAllSubsets on SubsetOverlayOperation.
            if (IsElementChangeTransfered)
            {
                if (IsRespectiveTimepointOperationEnabled)
                {
                    SubsetOverlayOperation.SetElementPropertyInAllSubsets(this.Overlay,
                                                     element, propertyName, propertyValue,
                                                     ImageDimension.T, ImageDimension.Z,hostLayerUsage);
                }
                else if (IsRespectiveZstackOperationEnabled)
                {
                    SubsetOverlayOperation.SetElementPropertyInAllSubsets(this.Overlay,
                                                  element, propertyName, propertyValue,
                                                  ImageDimension.Z, ImageDimension.T,hostLayerUsage);
                }
            }
        }


        /// <summary>
        /// Notifies the property changed in all subquence subsets.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="hostLayerUsage">The host layer usage.</param>
        /// <remarks>
        /// This function shall be called when a element's property is 
        /// changed by user, such as DashStyle, EnableAnnotation and etc.
        /// </remarks>
        public void NotifyPropertyChangedInAllNextSubsets(GraphicElement element,
                                                     string propertyName, String hostLayerUsage = null)
        {
            // Only a change notification for the named property is sent; no value is passed, and
            // the same transfer and dimension rules apply.
            if (IsElementChangeTransfered)
            {
                if (IsRespectiveTimepointOperationEnabled)
                {
                    SubsetOverlayOperation.NotifyPropertyChangedInAllNextSubsets(this.Overlay,
                        element, propertyName, ImageDimension.T, ImageDimension.Z, hostLayerUsage);
                }
                else if (IsRespectiveZstackOperationEnabled)
                {
                    SubsetOverlayOperation.NotifyPropertyChangedInAllNextSubsets(this.Overlay,
                        element, propertyName, ImageDimension.Z, ImageDimension.T, hostLayerUsage);
                }
            }
        }

        /// <summary>
        /// Enabling subset overlay switches the overlay to the Subset layer source, and disabling
        /// it switches back to Current.
        /// </summary>
        protected virtual void OnIsSubsetOverlayEnabled()
        {
            if (this.IsSubsetOverlayEnabled)
            {
                this.Overlay.LayersSource = GraphicLayersSource.SubsetLayer;
            }
            else
            {
                this.Overlay.LayersSource = GraphicLayersSource.Current;
            }
        }

        private void OnRespectiveDimensionOperationChanged()
        {
            // Starts from OverlayOperationDimension.All and ORs in one flag for each enabled
            // timepoint, Z-stack, scene or rotation switch.
            OverlayOperationDimension overlayDimension = Zenlelio.Micro.ViewModels.OverlayOperationDimension.All;
            if (this.IsRespectiveTimepointOperationEnabled)
            {
                overlayDimension |= Zenlelio.Micro.ViewModels.OverlayOperationDimension.T;
            }
            if (this.IsRespectiveZstackOperationEnabled)
            {
                overlayDimension |= Zenlelio.Micro.ViewModels.OverlayOperationDimension.Z;
            }
            if (this.IsRespectiveSceneOperationEnabled)
            {
                overlayDimension |= Zenlelio.Micro.ViewModels.OverlayOperationDimension.S;
            }
            if (this.IsRespectiveRotationOperationEnabled)
            {
                overlayDimension |= Zenlelio.Micro.ViewModels.OverlayOperationDimension.R;
            }
            // The expression counts how many of bits 2, 4, 8 and 16 are set; for example, a
            // combined value of 6 has bits 2 and 4 set and gives 1 + 1 + 0 + 0 = 2.
            int count = (((int)overlayDimension & 2) / 2) +
                (((int)overlayDimension & 4) / 4) +
                (((int)overlayDimension & 8) / 8) +
                (((int)overlayDimension & 16) / 16);

            // With exactly one dimension the current transfer choice is kept and the option is
            // enabled. Any other count clears both, so a later return to one dimension leaves
            // transfer off until it is set again.
            if (count == 1)
            {
                this.IsElementChangeTransfered = this.IsElementChangeTransfered;
                this.IsElementChangeTransferEnabled = true;
            }
            else
            {
                this.IsElementChangeTransfered = false;
                this.IsElementChangeTransferEnabled = false;
            }

			// Subset overlay follows the combined value: any nonzero value turns it on, and
			// through its setter this also switches Overlay.LayersSource.
			if (overlayDimension != 0)
				IsSubsetOverlayEnabled = true;
			else
				IsSubsetOverlayEnabled = false;

            // The combined value is stored last, after the transfer flags and subset overlay have
            // already been updated from it.
            this.OverlayOperationDimension = overlayDimension;

        }
    }
}
