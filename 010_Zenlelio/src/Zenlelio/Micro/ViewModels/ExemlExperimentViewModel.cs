/*
 * Presents one experiment to the editor. It exposes the experiment's spectrometer, sample and
 * reference lists as child list view models, plus one wavelength field whose meaning depends on
 * the experiment's runtime type. The children are created lazily on first access and refilled from
 * the current experiment whenever Data changes. The Update methods copy only when the child
 * exists, so a child created before any experiment is assigned gets its list on the next
 * assignment.
 */
using System.Globalization;
using System.Windows;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels {
   public class ExemlExperimentViewModel : DyeEditorViewModelBase {
      private Experiment experiment;
      private ExemlPropertiesViewModel spectrometer;
      private ExemlPropertiesViewModel sample;
      private ExemlReferencesViewModel references;

      public ExemlExperimentViewModel() {
      }

      public Experiment Data {
         get { return this.experiment; }
         set {
            // This is a reference comparison, so assigning the same experiment does nothing;
            // otherwise edit mode is left before the lists are swapped.
            if (this.experiment != value) {
               IsEditing = false;
               this.experiment = value;
               UpdateSpectrometer();
               UpdateSample();
               UpdateReferences();
               // An empty property name tells listeners that every property may have changed. This
               // refreshes Wavelength, WavelengthLabel, WavelengthVisibility and the Is flags,
               // which raise no notifications of their own when the experiment changes.
               OnPropertyChanged(string.Empty);
            }
         }
      }

      public ExemlPropertiesViewModel Spectrometer {
         get {
            if (this.spectrometer == null) {
               this.spectrometer = new ExemlPropertiesViewModel();
               UpdateSpectrometer();
            }
            return this.spectrometer;
         }
      }

      public ExemlPropertiesViewModel Sample {
         get {
            if (this.sample == null) {
               this.sample = new ExemlPropertiesViewModel();
               UpdateSample();
            }
            return this.sample;
         }
      }

      public ExemlReferencesViewModel References {
         get {
            if (this.references == null) {
               this.references = new ExemlReferencesViewModel();
               UpdateReferences();
            }
            return this.references;
         }
      }

      /// <summary>
      /// The value is shown as invariant-culture text. An emission experiment displays its
      /// excitation wavelength, an excitation experiment its emission wavelength, and any other
      /// experiment, or none, shows "NaN".
      /// </summary>
      public string Wavelength {
         get {
            EmissionExperiment em = this.Data as EmissionExperiment;
            ExcitationExperiment exc;
            if (em != null) {
               return em.ExcitationWavelength.ToString(CultureInfo.InvariantCulture);
            } else if ((exc = this.Data as ExcitationExperiment) != null) {
               return exc.EmissionWavelength.ToString(CultureInfo.InvariantCulture);
            } else {
               return "NaN";
            }
         }
         set {
            EmissionExperiment em = this.Data as EmissionExperiment;
            // Parsing comes before the type check, so malformed or null text throws even when
            // there is no wavelength to set. "532.5" parses to 532.5 under any UI culture.
            double val = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (em != null) {
               // The notification is raised only when the stored value actually differs.
               if (em.ExcitationWavelength != val) {
                  em.ExcitationWavelength = val;
                  OnPropertyChanged("Wavelength");
               }
            } else {
               ExcitationExperiment exc = this.Data as ExcitationExperiment;
               if (exc != null && exc.EmissionWavelength != val) {
                  exc.EmissionWavelength = val;
                  OnPropertyChanged("Wavelength");
               }
            }
         }
      }

      public string WavelengthLabel {
         get {
            if (this.IsEmission) {
               return "Excitation wavelength";
            } else if (this.IsExcitation) {
               return "Emission wavelength";
            } else {
               return string.Empty;
            }
         }
      }

      public Visibility WavelengthVisibility {
         get {
            return this.IsExtinction ? Visibility.Collapsed : Visibility.Visible;
         }
      }

      public bool IsEmission {
         get { return this.experiment is EmissionExperiment; }
      }

      public bool IsExcitation {
         get { return this.experiment is ExcitationExperiment; }
      }

      public bool IsExtinction {
         get { return this.experiment is ExtinctionExperiment; }
      }

      private void UpdateSpectrometer() {
         // Nothing happens when the child is null; assigning a null experiment clears the
         // child's current list.
         if (this.spectrometer != null) {
            this.spectrometer.Items = this.experiment != null ? this.experiment.Spectrometer : null;
         }
      }

      private void UpdateSample() {
         if (this.sample != null) {
            this.sample.Items = this.experiment != null ? this.experiment.Sample : null;
         }
      }

      private void UpdateReferences() {
         if (this.references != null) {
            this.references.Items = this.experiment != null ? this.experiment.References : null;
         }
      }
   }
}
