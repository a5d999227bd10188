/*
 * Exposes an emitter's names, formulae, properties, providers and references through child view
 * models that are created on first access. A single Update method pushes each part, or null when
 * there is no emitter, into every child that already exists. Update runs both when Data is
 * replaced and when a child is first created. The emitter itself is not observed, so changes
 * inside the same emitter instance reach the children only when Data is assigned a different
 * object.
 */
using Purl.Net.Exeml;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Provides a view model for an emitter.
    /// </summary>
    public class ExemlEmitterViewModel : LightweightViewModelBase
    {
        /// <summary>
        /// Source object; the child view models only receive its parts through Update.
        /// </summary>
        private Emitter emitter;

        private ExemlNamesViewModel names;

        private ExemlFormulaeViewModel formulae;

        private ExemlPropertiesViewModel properties;

        private ExemlProvidersViewModel providers;

        private ExemlReferencesViewModel references;

        /// <summary>
        /// Gets or sets the emitter.
        /// </summary>
        public Emitter Data
        {
            get
            {
                return this.emitter;
            }

            set
            {
                Emitter currentValue = this.emitter;
                // The comparison is by reference, so assigning the same emitter again does not
                // refresh the children.
                if (currentValue != value)
                {
                    this.emitter = value;
                    this.Update();
                    this.OnPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// Gets a view model for the <see cref="Emitter.Names"/>.
        /// </summary>
        public ExemlNamesViewModel Names
        {
            get
            {
                if (this.names == null)
                {
                    this.names = new ExemlNamesViewModel();
                    // Update reassigns the parts of every child already created, not only the new
                    // one.
                    this.Update();
                }

                return this.names;
            }
        }

        /// <summary>
        /// Gets a view model for the <see cref="Emitter.Formulae"/>.
        /// </summary>
        public ExemlFormulaeViewModel Formulae
        {
            get
            {
                if (this.formulae == null)
                {
                    this.formulae = new ExemlFormulaeViewModel();
                    this.Update();
                }

                return this.formulae;
            }
        }

        /// <summary>
        /// Gets a view model for the <see cref="Emitter.Properties"/>.
        /// </summary>
        public ExemlPropertiesViewModel Properties
        {
            get
            {
                if (this.properties == null)
                {
                    this.properties = new ExemlPropertiesViewModel();
                    this.Update();
                }

                return this.properties;
            }
        }

        /// <summary>
        /// Gets a view model for the <see cref="Emitter.Providers"/>.
        /// </summary>
        public ExemlProvidersViewModel Providers
        {
            get
            {
                if (this.providers == null)
                {
                    this.providers = new ExemlProvidersViewModel();
                    this.Update();
                }

                return this.providers;
            }
        }

        /// <summary>
        /// Gets a view model for the <see cref="Emitter.References"/>.
        /// </summary>
        public ExemlReferencesViewModel References
        {
            get
            {
                if (this.references == null)
                {
                    this.references = new ExemlReferencesViewModel();
                    // As with the other children, creating this one triggers a full Update, so
                    // reading all five properties after Data is set runs Update five times.
                    this.Update();
                }

                return this.references;
            }
        }

        /// <summary>
        /// A missing emitter gives every existing child null, so no child keeps showing parts of a
        /// previous emitter.
        /// </summary>
        private void Update()
        {
            bool hasNoData = this.Data == null;

            if (this.names != null)
            {
                this.names.Items = hasNoData ? null : this.Data.Names;
            }

            if (this.formulae != null)
            {
                // Formulae are pushed through the Formulae property, while the other children take
                // theirs through Items.
                this.formulae.Formulae = hasNoData ? null : this.Data.Formulae;
            }

            if (this.properties != null)
            {
                this.properties.Items = hasNoData ? null : this.Data.Properties;
            }

            if (this.providers != null)
            {
                this.providers.Items = hasNoData ? null : this.Data.Providers;
            }

            if (this.references != null)
            {
                this.references.Items = hasNoData ? null : this.Data.References;
            }
        }
    }
}
