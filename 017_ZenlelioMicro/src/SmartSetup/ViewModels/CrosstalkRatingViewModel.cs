/*
 * Wraps a band or sampled crosstalk rating for display, passing its efficiencies and contrasts
 * through and turning its spectrum ratings into coloured drawings. Both constructors do the same
 * work: they keep the rating as its CrosstalkRating base and build two drawing collections once,
 * the target one in the target colour and the crosstalk one in the crosstalk colour. Each spectrum
 * rating becomes two drawings, its reference spectrum as a thin outline and its own spectrum as a
 * filled shape. Nothing is rebuilt afterwards, so the drawings show the rating as it was at
 * construction.
 */
using Zenlelio.Micro.LM;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class CrosstalkRatingViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept as the common base type so that every pass-through property works with either
        /// constructor.
        /// </summary>
        private CrosstalkRating crosstalkRating;
        private string name = string.Empty;
        private SpectrumDrawingCollection targetSpectra = new SpectrumDrawingCollection();
        private SpectrumDrawingCollection crosstalkSpectra = new SpectrumDrawingCollection();

        public CrosstalkRatingViewModel(BandCrosstalkRating crosstalkRating)
        {
            this.crosstalkRating = crosstalkRating;

            // create target spectra
            if (crosstalkRating.TargetSpectrumRating != null)
            {
                var rating = crosstalkRating.TargetSpectrumRating;
                // The reference spectrum has no fill and is outlined with a 0.33-wide pen in the
                // target colour; the next drawing fills the rated spectrum and has no outline.
                targetSpectra.Add(new SpectrumDrawing(null, new Pen(targetBrush, 0.33), rating.ReferenceSpectrum));
                targetSpectra.Add(new SpectrumDrawing(targetBrush, null, rating.Spectrum));
            }

            // create crosstalkSpectra
            foreach (var rating in crosstalkRating.CrosstalkSpectrumRatings)
            {
                crosstalkSpectra.Add(new SpectrumDrawing(null, new Pen(crosstalkBrush, 0.33), rating.ReferenceSpectrum));
                crosstalkSpectra.Add(new SpectrumDrawing(crosstalkBrush, null, rating.Spectrum));
            }
        }

        /// <summary>
        /// Same body as the band overload; the static type of the caller's argument decides which
        /// overload is used.
        /// </summary>
        public CrosstalkRatingViewModel(SampledCrosstalkRating crosstalkRating)
        {
            this.crosstalkRating = crosstalkRating;

            // create target spectra
            if (crosstalkRating.TargetSpectrumRating != null)
            {
                var rating = crosstalkRating.TargetSpectrumRating;
                targetSpectra.Add(new SpectrumDrawing(null, new Pen(targetBrush, 0.33), rating.ReferenceSpectrum));
                targetSpectra.Add(new SpectrumDrawing(targetBrush, null, rating.Spectrum));
            }

            // create crosstalkSpectra
            foreach (var rating in crosstalkRating.CrosstalkSpectrumRatings)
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
                return crosstalkRating.TargetEfficiency;
            }
        }

        public double CrosstalkEfficiency
        {
            get
            {
                return crosstalkRating.CrosstalkEfficiency;
            }
        }

        public double Efficiency
        {
            get
            {
                return crosstalkRating.Efficiency;
            }
        }

        public string TargetContrastName
        {
            get
            {
                // Returns the literal none when there is no target, the same case in which
                // TargetSpectra is empty.
                if (TargetContrast == null)
                    return "none";

                return TargetContrast.Name;
            }
        }

        public string CrosstalkContrastsName
        {
            get
            {
                // Combines the names of all crosstalk contrasts into one string with
                // ContrastObjectCollection.CombineNames.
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

        public ChannelContrastObject TargetContrast
        {
            get
            {
                return crosstalkRating.TargetContrast;
            }
        }

        public List<ChannelContrastObject> CrosstalkContrasts
        {
            get
            {
                return crosstalkRating.CrosstalkContrasts;
            }
        }

        public List<ChannelContrastObject> Contrasts
        {
            get
            {
                return crosstalkRating.ContrastObjects;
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
        /// Static, so all instances share the two brushes. Static initializers run before the first
        /// instance constructor, so the constructors above always see them set. The colours are
        /// RGB: light green for targets and light red for crosstalk.
        /// </summary>
        private static Brush targetBrush = new SolidColorBrush(Color.FromRgb(120, 255, 120));
        private static Brush crosstalkBrush = new SolidColorBrush(Color.FromRgb(255, 120, 120));
    }
}
