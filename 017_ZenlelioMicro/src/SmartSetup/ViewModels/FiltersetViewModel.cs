/*
 * Turns one filter set record into the lists a view binds to. It resolves the record's excitation,
 * beam-splitter and emission filter ids into filter view models, taking them from the index of an
 * already-filled FilterCollectionViewModel, so filter sets share those instances with the filter
 * list. SetData must run first: until then the record is null and the name properties fail.
 * Spectra is built lazily from the three role lists on first read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class FiltersetViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until SetData assigns it; Id, Name and NameAndId read straight through it and throw
        /// before then.
        /// </summary>
        private FiltersetRecord filterset;

        /// <summary>
        /// Holds every resolved filter of the set in the order excitation, splitter, emission; the
        /// three role lists below hold the same instances split by role.
        /// </summary>
        private ObservableCollection<FilterViewModel> filters = new ObservableCollection<FilterViewModel>();
        private ObservableCollection<FilterViewModel> excitationFilters = new ObservableCollection<FilterViewModel>();
        private ObservableCollection<FilterViewModel> beamSplitters = new ObservableCollection<FilterViewModel>();
        private ObservableCollection<FilterViewModel> emissionFilters = new ObservableCollection<FilterViewModel>();

        /// <summary>
        /// Null until Spectra is first read, then cached and never rebuilt.
        /// </summary>
        private List<SpectrumViewModel2> spectra;

        public FiltersetViewModel()
        {
        }


        #region Properties

        public string Id
        {
            get { return this.filterset.Id; }
        }

        public string Name
        {
            get { return this.filterset.Name; }
        }

        public string NameAndId
        {
            get { return string.Format("{0} ({1})", this.filterset.Name, this.filterset.Id); }
        }

        public ObservableCollection<FilterViewModel> Filters
        {
            get { return filters; }
        }

        public ObservableCollection<FilterViewModel> ExcitationFilters
        {
            get { return excitationFilters; }
        }

        public ObservableCollection<FilterViewModel> BeamSplitters
        {
            get { return beamSplitters; }
        }

        public ObservableCollection<FilterViewModel> EmissionFilters
        {
            get { return emissionFilters; }
        }

        /// <summary>
        /// Builds one spectrum per filter, labelled by role, in the order excitation, splitter,
        /// emission, using each filter's name and data. Because the list is cached, it shows the
        /// filters present at the first read. Example: one excitation, one splitter and two
        /// emission filters give four entries labelled Excitation, Splitter, Emission, Emission.
        /// </summary>
        public List<SpectrumViewModel2> Spectra
        {
            get
            {
                if (this.spectra == null)
                {
                    this.spectra = new List<SpectrumViewModel2>();

                    foreach (FilterViewModel filter in this.excitationFilters)
                    {
                        this.spectra.Add(new SpectrumViewModel2(
                            "Excitation",
                            filter.Filter.Name,
                            filter.Filter.Data,
                            LM.TransmittanceDataCollection.One,
                            false));
                    }

                    foreach (FilterViewModel filter in this.beamSplitters)
                    {
                        this.spectra.Add(new SpectrumViewModel2(
                            "Splitter",
                            filter.Filter.Name,
                            filter.Filter.Data,
                            LM.TransmittanceDataCollection.One,
                            false));
                    }

                    foreach (FilterViewModel filter in this.emissionFilters)
                    {
                        this.spectra.Add(new SpectrumViewModel2(
                            "Emission",
                            filter.Filter.Name,
                            filter.Filter.Data,
                            LM.TransmittanceDataCollection.One,
                            false));
                    }
                }

                return this.spectra;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resolves ids in record order and appends to the existing collections without clearing
        /// them. An id that appears twice is added twice. Example: emission ids "a" and "b" where
        /// only "a" is in the index give one emission filter, and Filters grows by one.
        /// </summary>
        internal void SetData(FiltersetRecord filterset, FilterCollectionViewModel filters)
        {
            this.filterset = filterset;
            
            foreach (string id in filterset.ExcitationFilterIds)
            {
                // Ids missing from the index are skipped silently, so a set can end up with fewer
                // filters than its record lists.
                if (filters.Index.ContainsKey(id))
                {
                    this.filters.Add(filters.Index[id]);
                    this.excitationFilters.Add(filters.Index[id]);
                }
            }

            foreach (string id in filterset.BeamSplitterIds)
            {
                if (filters.Index.ContainsKey(id))
                {
                    this.filters.Add(filters.Index[id]);
                    this.beamSplitters.Add(filters.Index[id]);
                }
            }

            foreach (string id in filterset.EmissionFilterIds)
            {
                if (filters.Index.ContainsKey(id))
                {
                    this.filters.Add(filters.Index[id]);
                    this.emissionFilters.Add(filters.Index[id]);
                }
            }
        }

        #endregion
    }
}
