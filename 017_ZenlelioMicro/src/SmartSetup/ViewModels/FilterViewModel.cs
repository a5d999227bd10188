/*
 * Wraps one filter record for display and exposes its single transmission spectrum. SetData must
 * be called before any property is read, because all of them read through the record.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Devices;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class FilterViewModel : ViewModelBase
    {       
        private FilterRecord filter;

        private List<SpectrumViewModel2> spectra;

        public FilterViewModel()
        {
        }

        #region Properties

        public string Id
        {
            get { return this.filter.Id; }
        }

        public string Name
        {
            get { return this.filter.Name; }
        }

        public string NameAndId
        {
            get { return string.Format("{0} ({1})", this.filter.Name, this.filter.Id); }
        }

        /// <summary>
        /// Builds a one-entry list on first read and caches it. Unlike the filter set's spectra,
        /// the entry is named by the filter's Id, not its Name.
        /// </summary>
        public List<SpectrumViewModel2> Spectra
        {
            get
            {
                if (this.spectra == null)
                {
                    this.spectra = new List<SpectrumViewModel2>();

                    this.spectra.Add(new SpectrumViewModel2(
                        "Filter",
                        this.Id,
                        this.filter.Data,
                        LM.TransmittanceDataCollection.One,
                        false));
                }

                return this.spectra;
            }
        }

        /// <summary>
        /// Gives FiltersetViewModel access to the record, so it can build role-labelled spectra
        /// from the filter's name and data.
        /// </summary>
        internal FilterRecord Filter
        {
            get { return filter; }
        }

        #endregion

        #region Methods

        internal void SetData(FilterRecord filter)
        {
            this.filter = filter;
        }

        #endregion
    }
}
