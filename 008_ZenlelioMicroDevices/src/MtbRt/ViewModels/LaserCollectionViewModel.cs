/*
 * Keeps a display list of the lasers in a laser module, each with the wavelengths it serves.
 * Lasers is filled from outside, and LaserItems is rebuilt from scratch on every change to Lasers
 * and on every assignment of a different LaserModule. A laser is listed only if at least one laser
 * line in the module's port configuration names its Id. Its entry joins the distinct rounded
 * wavelengths of those lines. With no module, LaserItems stays empty whatever Lasers holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
    /// <summary>A view model for a collection of lasers</summary>
    public class LaserCollectionViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Laser module belonging to the collection. Collection information should not be gathered from this device at all time. Only
        /// one laser at a time can be controlled. Therefore the Lasers from devices are used and not the collection in the module.
        /// </summary>
        private LaserModule laserModule;

        #endregion Members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LaserCollectionViewModel"/> class.
        /// </summary>
        public LaserCollectionViewModel()
        {
            // Subscribing here means every add, remove, replace or reset on Lasers triggers a full
            // rebuild of LaserItems. Nothing can change Lasers before LaserItems is created on the
            // next line, because construction has not finished.
            this.Lasers = new ObservableCollection<Laser>();
            this.Lasers.CollectionChanged += this.Lasers_CollectionChanged;
            this.LaserItems = new ObservableCollection<LaserItemViewModel>();
        }

        #endregion Construction

        #region Public properties

        /// <summary>
        /// Information from this module is needed to fill the LaserItems dictionary.
        /// </summary>
        public LaserModule LaserModule
        {
            get
            {
                return this.laserModule;
            }

            set
            {
                // Assigning the same module does nothing. A different one, including null,
                // rebuilds the items first and then notifies every binding, so views read the new
                // list.
                if (this.laserModule != value)
                {
                    this.laserModule = value;
                    this.UpdateLaserItems();
                    this.RaiseAllPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Gets the collection of lasers.
        /// </summary>
        public ObservableCollection<Laser> Lasers { get; private set; }

        /// <summary>
        /// Gets the information for all lasers available in source.
        /// </summary>
        public ObservableCollection<LaserItemViewModel> LaserItems { get; private set; }

        #endregion Public properties

        #region Private methods

        /// <summary>
        /// Updates the laser items dictionary based on the Source dictionary.
        /// </summary>
        private void UpdateLaserItems()
        {
            // Clearing first means a null module, or lasers without matching lines, leave the list
            // empty rather than stale.
            this.LaserItems.Clear();

            if (this.laserModule == null)
            {
                return;
            }

            // some precalculation
            Dictionary<string, RTLaserConfiguration> lookupLaserConfig = new Dictionary<string, RTLaserConfiguration>();
            // Maps laser Id to its configuration. If two lasers share an Id, the later
            // configuration wins, but both lasers are still visited in the loop below.
            foreach (var laser in this.Lasers)
            {
                string laserId = laser.Configuration.Id;
                lookupLaserConfig[laserId] = laser.Configuration;
            }

            Dictionary<string, List<RTLaserLineConfiguration>> lookupLaserLineConfig = new Dictionary<string, List<RTLaserLineConfiguration>>();
            // Groups every line of every port by the laser Id it names, so a laser reached through
            // several ports gathers all of its lines.
            foreach (var laserPort in this.laserModule.Configuration.Ports)
            {
                foreach (var laserLine in laserPort.Lines)
                {
                    string laserId = laserLine.LaserId;
                    if (!lookupLaserLineConfig.ContainsKey(laserId))
                    {
                        lookupLaserLineConfig[laserId] = new List<RTLaserLineConfiguration>();
                    }

                    lookupLaserLineConfig[laserId].Add(laserLine);
                }
            }

            foreach (var laser in this.Lasers)
            {
                string laserId = laser.Configuration.Id;
                RTLaserConfiguration laserConfig = null;
                List<RTLaserLineConfiguration> laserLineConfigs = null;

                // A laser that no line in the module configuration names is skipped and gets no
                // item.
                if (lookupLaserConfig.TryGetValue(laserId, out laserConfig) && lookupLaserLineConfig.TryGetValue(laserId, out laserLineConfigs))
                {
                    var wavelengths = new List<string>();
                    foreach (var ll in laserLineConfigs)
                    {
                        // F0 rounds to whole numbers, so lines at 488.0 and 488.3 both give "488"
                        // and count once. Lines at 488, 488.3 and 561 end as "488, 561", in port
                        // and line order.
                        string w = string.Format("{0:F0}", ll.Wavelength);
                        if (!wavelengths.Contains(w))
                        {
                            wavelengths.Add(w);
                        }
                    }

                    LaserItemViewModel item = new LaserItemViewModel();
                    item.Laser = laser;
                    item.Wavelengths = string.Join(", ", wavelengths.ToArray());
                    this.LaserItems.Add(item);
                }
            }
        }

        #endregion Private methods

        #region Event handling

        /// <summary>We need to update the laser shortcuts if the collection changes.</summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">A NotifyCollectionChangedEventArgs object.</param>
        private void Lasers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds whatever kind of change occurred, so item order always follows the current
            // order of Lasers.
            this.UpdateLaserItems();
        }

        #endregion Event handling
    }
}
