// Stand-in for the device host's TIRF calculator: computes the evanescent penetration depth from the angle of incidence and the refractive indices of cover slip and specimen.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class TIRFCalculator
    {
        public TIRFCalculator()
        {
            RefractiveIndexCoverSlip = 1.518;
            RefractiveIndexObject = 1.33;
        }

        /// <summary>
        /// Refractive index of the cover slip (glass).
        /// </summary>
        public double RefractiveIndexCoverSlip { get; set; }

        /// <summary>
        /// Refractive index of the specimen medium.
        /// </summary>
        public double RefractiveIndexObject { get; set; }

        /// <summary>
        /// The slider tilt (degrees) at the borders of the objective's pupil, where the beam leaves the
        /// objective at its numerical aperture (the TIRF calibration's default borders).
        /// </summary>
        public const double PupilBorderTilt = 61.5;

        private double numericalAperture = 1.46;

        private double angleCorrection = 1.0;

        /// <summary>
        /// Sets the data of the objective the beam goes through (a TIRF objective 100x/1.46 until set):
        /// its numerical aperture and the correction factor of its slider tilt (1: none).
        /// </summary>
        public void SetObjectiveData(double magnification, double numericalAperture, double angleCorrection)
        {
            if (numericalAperture > 0.0)
            {
                this.numericalAperture = numericalAperture;
            }

            this.angleCorrection = angleCorrection > 0.0 ? angleCorrection : 1.0;
        }

        /// <summary>
        /// The angle of incidence (degrees) on the cover slip for a slider tilt (degrees): the tilt (times the
        /// objective's correction) moves the beam across the pupil, sin(tilt) / sin(border) of its radius, and a beam
        /// at pupil radius r leaves the objective at n_glass sin(angle) = r NA. Past the pupil border: +/-90.
        /// </summary>
        public double CalculateIncidentAngleFromTiltEx(double tilt)
        {
            double pupil = Math.Sin(tilt * this.angleCorrection * Math.PI / 180.0) / Math.Sin(PupilBorderTilt * Math.PI / 180.0);
            double sine = pupil * this.numericalAperture / RefractiveIndexCoverSlip;
            return Math.Asin(Math.Max(-1.0, Math.Min(1.0, sine))) * 180.0 / Math.PI;
        }

        /// <summary>
        /// The slider tilt (degrees) that gives the angle of incidence (degrees): the inverse of
        /// <see cref="CalculateIncidentAngleFromTiltEx"/>; an angle the objective can't reach gives the pupil border's tilt.
        /// </summary>
        public double CalculateTiltFromIncidentAngleEx(double incidentAngle)
        {
            double pupil = RefractiveIndexCoverSlip * Math.Sin(incidentAngle * Math.PI / 180.0) / this.numericalAperture;
            double sine = Math.Max(-1.0, Math.Min(1.0, pupil)) * Math.Sin(PupilBorderTilt * Math.PI / 180.0);
            return Math.Asin(sine) * 180.0 / Math.PI / this.angleCorrection;
        }

        /// <summary>
        /// Depth in nm at which the evanescent field falls to 1/e for light of the wavelength (nm) at the angle of
        /// incidence (degrees, either side): wavelength / (4 pi sqrt(n_glass^2 sin^2(angle) - n_medium^2));
        /// infinite below the critical angle, where the light enters the specimen.
        /// </summary>
        public double CalculatePenetrationDepthFromIncidentAngle(double wavelength, double incidentAngle)
        {
            double sine = Math.Sin(Math.Abs(incidentAngle) * Math.PI / 180.0);
            double n1 = RefractiveIndexCoverSlip;
            double n2 = RefractiveIndexObject;
            double root = (n1 * n1 * sine * sine) - (n2 * n2);
            return root <= 0.0 ? double.PositiveInfinity : wavelength / (4.0 * Math.PI * Math.Sqrt(root));
        }
    }
}
