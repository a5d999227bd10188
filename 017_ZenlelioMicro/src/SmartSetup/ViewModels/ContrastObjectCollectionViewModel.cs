/*
 * Wraps each channel contrast object of a collection in its own view model and sorts these into
 * lists for binding. Items holds all of them in source order, three more lists split them by
 * illumination type, and Index maps each source object to its view model. SetData rebuilds
 * everything from scratch, so callers replace the whole set at once instead of adding single
 * items. GetData returns whatever collection was last passed in, including null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Zenlelio.Micro;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class ContrastObjectCollectionViewModel : ViewModelBase
    {
        //--------------------------------------------------------------------
        private ContrastObjectCollection contrastObjects;
        /// <summary>
        /// Lookup from a source contrast object to the view model built for it, filled in the same
        /// loop as items so both refer to the same view model instances.
        /// </summary>
        private Dictionary<ChannelContrastObject, ContrastObjectViewModel> index = new Dictionary<ChannelContrastObject,ContrastObjectViewModel>();
        private ObservableCollection<ContrastObjectViewModel> items = new ObservableCollection<ContrastObjectViewModel>();
        /// <summary>
        /// Each view model also lands in at most one of the three illumination lists; an object
        /// whose type is none of the three appears only in Items and Index.
        /// </summary>
        private ObservableCollection<ContrastObjectViewModel> transmittedLightItems =
            new ObservableCollection<ContrastObjectViewModel>();
        private ObservableCollection<ContrastObjectViewModel> reflectedLightItems =
            new ObservableCollection<ContrastObjectViewModel>();
        private ObservableCollection<ContrastObjectViewModel> fluorescenceItems =
            new ObservableCollection<ContrastObjectViewModel>();
        
        //--------------------------------------------------------------------
        public ContrastObjectCollectionViewModel()
        {
        }

        //--------------------------------------------------------------------
        public Dictionary<ChannelContrastObject, ContrastObjectViewModel> Index
        {
            get { return index; }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public ObservableCollection<ContrastObjectViewModel> Items
        {
            get { return (items); }
        }

        //--------------------------------------------------------------------
        public ObservableCollection<ContrastObjectViewModel> TransmittedLightItems
        {
            get { return (transmittedLightItems); }
        }

        //--------------------------------------------------------------------
        public ObservableCollection<ContrastObjectViewModel> ReflectedLightItems
        {
            get { return (reflectedLightItems); }
        }

        //--------------------------------------------------------------------
        public ObservableCollection<ContrastObjectViewModel> FluorescenceItems
        {
            get { return (fluorescenceItems); }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // The same collection instances are emptied rather than replaced, so bound views stay
            // attached and see the removals as collection change notifications.
            index.Clear();
            items.Clear();
            transmittedLightItems.Clear();
            reflectedLightItems.Clear();
            fluorescenceItems.Clear();
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the data.
        /// </summary>
        public ContrastObjectCollection GetData()
        {
            return (contrastObjects);
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="contrastObjects">The contrast objects.</param>
        public void SetData(ContrastObjectCollection contrastObjects)
        {
            // Clearing first makes every call a replacement: lists left over from a previous
            // collection never mix with the new one.
            Clear();

            // Stored before the null check, so after SetData(null) the lists are empty and GetData
            // returns null.
            this.contrastObjects = contrastObjects;
            
            if (contrastObjects == null)
                return;
    
            ContrastObjectViewModel contrastObject;

            foreach (ChannelContrastObject co in contrastObjects.Items)
            {
                // A fresh view model per object, so no cached spectra carry over from an earlier
                // call.
                contrastObject = new ContrastObjectViewModel();

                contrastObject.SetData(co);
                
                // The indexer overwrites, so if the same object occurs twice, Index keeps the
                // later view model while Items holds both.
                index[co] = contrastObject;

                items.Add(contrastObject);

                // Three separate checks against a single enum value, so at most one of them adds
                // the item.
                if (co.IlluminationType == IlluminationType.Transmitted)
                {
                    transmittedLightItems.Add(contrastObject);
                }
                if (co.IlluminationType == IlluminationType.Reflected)
                {
                    reflectedLightItems.Add(contrastObject);
                }
                if (co.IlluminationType == IlluminationType.Fluorescence)
                {
                    fluorescenceItems.Add(contrastObject);
                }
            }
        }
    }
}
