/*
 * Wraps a band or sampled multichannel rating for display, exposing its efficiencies and contrast
 * lists and drawing its spectrum ratings as coloured curves. Unlike the crosstalk view model it
 * reads a list of target spectrum ratings, so both drawing collections grow by two drawings per
 * rating and the target side has no null check. The drawings are built once in the constructor.
 * The proposal view models replace the whole view model when ratings change rather than updating
 * it.
 */
using Zenlelio.Micro.LM;
using System.Collections.Generic;
using System.Windows.Media;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Resources;
using System.Windows;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class MultichannelRatingViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept as the common base so the pass-through properties serve both overloads.
        /// </summary>
        private MultichannelRating multichannelRating;
        private string name = string.Empty;
        private SpectrumDrawingCollection targetSpectra = new SpectrumDrawingCollection();
        private SpectrumDrawingCollection crosstalkSpectra = new SpectrumDrawingCollection();

        public MultichannelRatingViewModel(BandMultichannelRating multichannelRating)
        {
            this.multichannelRating = multichannelRating;

            // create target spectra
            foreach (var rating in multichannelRating.TargetSpectrumRatings)
            {
                // The pen width of 0.33 applies to the outline only: the reference is only
                // outlined and the rated spectrum only filled.
                targetSpectra.Add(new SpectrumDrawing(null, new Pen(targetBrush, 0.33), rating.ReferenceSpectrum));
                targetSpectra.Add(new SpectrumDrawing(targetBrush, null, rating.Spectrum));
            }

            // create crosstalkSpectra
            foreach (var rating in multichannelRating.CrosstalkSpectrumRatings)
            {
                crosstalkSpectra.Add(new SpectrumDrawing(null, new Pen(crosstalkBrush, 0.33), rating.ReferenceSpectrum));
                crosstalkSpectra.Add(new SpectrumDrawing(crosstalkBrush, null, rating.Spectrum));
            }
        }

        /// <summary>
        /// Identical to the band overload; only the static type of the argument differs.
        /// </summary>
        public MultichannelRatingViewModel(SampledMultichannelRating multichannelRating)
        {
            this.multichannelRating = multichannelRating;

            // create target spectra
            foreach (var rating in multichannelRating.TargetSpectrumRatings)
            {
                targetSpectra.Add(new SpectrumDrawing(null, new Pen(targetBrush, 0.33), rating.ReferenceSpectrum));
                targetSpectra.Add(new SpectrumDrawing(targetBrush, null, rating.Spectrum));
            }

            // create crosstalkSpectra
            foreach (var rating in multichannelRating.CrosstalkSpectrumRatings)
            {
                crosstalkSpectra.Add(new SpectrumDrawing(null, new Pen(crosstalkBrush, 0.33), rating.ReferenceSpectrum));
                crosstalkSpectra.Add(new SpectrumDrawing(crosstalkBrush, null, rating.Spectrum));
            }
        }

        public string Name
        {
            get 
            {
                return name; 
            }
        }

        public double TargetEfficiency
        {
            get
            {
                return multichannelRating.TargetEfficiency;
            }
        }

        public double CrosstalkEfficiency
        {
            get
            {
                return multichannelRating.CrosstalkEfficiency;
            }
        }

        public double Efficiency
        {
            get
            {
                return multichannelRating.Efficiency;
            }
        }

        public string TargetContrastName
        {
            get
            {
                // Combines the target contrasts into one name with CombineNames. Unlike the
                // single-target crosstalk view model, there is no none fallback.
                return ContrastObjectCollection.CombineNames(TargetContrasts);
            }
        }

        public string CrosstalkContrastsName
        {
            get
            {
                return ContrastObjectCollection.CombineNames(CrosstalkContrasts);
            }
        }

        public string ContrastsName
        {
            get
            {
                return ContrastObjectCollection.CombineNames(Contrasts);
            }
        }

        public List<ChannelContrastObject> TargetContrasts
        {
            get
            {
                return multichannelRating.TargetContrasts;
            }
        }

        public List<ChannelContrastObject> CrosstalkContrasts
        {
            get
            {
                return multichannelRating.CrosstalkContrasts;
            }
        }

        public List<ChannelContrastObject> Contrasts
        {
            get
            {
                return multichannelRating.ContrastObjects;
            }
        }

        public SpectrumDrawingCollection TargetSpectra
        {
            get { return targetSpectra; }
        }

        public SpectrumDrawingCollection CrosstalkSpectra
        {
            get { return crosstalkSpectra; }
        }

        /// <summary>
        /// Shared by all instances and set before any constructor runs; the RGB values give light
        /// green for target curves and light red for crosstalk curves.
        /// </summary>
        private static Brush targetBrush = new SolidColorBrush(Color.FromRgb(120, 255, 120));
        private static Brush crosstalkBrush = new SolidColorBrush(Color.FromRgb(255, 120, 120));
    }
}
