/*
 * Finds the laser lines available for TIRF excitation, either on the laser bench port or on the
 * first AOTF configured for excitation, and connects them together with a fresh reflector changer.
 * It then derives two outputs from their spectra: the line whose spectrum, sampled along its
 * reflected light path, has the largest area, and a chart combining the changer's transmitted
 * spectrum with each line's. Initialize must run first and does nothing until the microscope is
 * initialized. Both outputs are recomputed whenever the changer's position settles, and
 * Uninitialize disconnects the devices.
 */
using Purl.Net.Exeml;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.MtbRt;
using Zenlelio.Micro.SmartSetup.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Viewmodel for showing tirf filterset selection.
    /// </summary>
    public class TIRFFiltersetSelectionViewModel : ViewModelBase
    {
        #region members

        private IList<LightPathDevice> laserLines = new List<LightPathDevice>();
        private LightPathDevice proposedLaserLine;
        private SpectralChartViewModel combinedSpectrum;
        private ReflectorChanger reflectorChanger;
        /// <summary>
        /// Set on Initialize; decides both which fill method populates laserLines and which
        /// LaserLine type GetWavelenghtFromLaserLine casts to, so the two stay in step.
        /// </summary>
        private bool isLaserBenchModule;
        private int selectedReflectorChangerPosition;

        #endregion

        #region construction

        public TIRFFiltersetSelectionViewModel()
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the combined spectrum of all available laser lines
        /// </summary>
        public SpectralChartViewModel CombinedSpectrum
        {
            get
            {
                return combinedSpectrum;
            }
            private set
            {
                // Reference comparison; UpdateCombinedSpectrum builds a new chart every time, so
                // every update raises the change.
                if (combinedSpectrum != value)
                {
                    combinedSpectrum = value;
                    OnPropertyChanged("CombinedSpectrum");
                }
            }
        }

        /// <summary>
        /// Gets the proposed laser line from spectra.
        /// </summary>
        public LightPathDevice ProposedLaserLine
        {
            get
            {
                return proposedLaserLine;
            }
            private set
            {
                // Null when no laser line has a spectrum area above zero, including when no lines
                // were found at all.
                if (proposedLaserLine != value)
                {
                    proposedLaserLine = value;
                    OnPropertyChanged("ProposedLaserLine");
                }
            }
        }

        /// <summary>
        /// Gets the reflectorchanger selected position.
        /// </summary>
        public int SelectedReflectorChangerPosition
        {
            get
            {
                return selectedReflectorChangerPosition;
            }
            private set
            {
                if (selectedReflectorChangerPosition != value)
                {
                    selectedReflectorChangerPosition = value;
                    OnPropertyChanged("SelectedReflectorChangerPosition");
                }
            }
        }

        #endregion

        #region internal interface

        internal void Initialize(bool isLaserBenchModule)
        {
            // Leaves every field untouched when the microscope isn't ready, so an Uninitialize
            // after this has no lines or changer to disconnect unless an earlier call set them up.
            if (DeviceManager.Instance.IsMicroscopeInitialized == false)
            {
                return;
            }

            this.isLaserBenchModule = isLaserBenchModule;

            // Devices must come first: both updates read laserLines, and UpdateCombinedSpectrum
            // dereferences reflectorChanger, which InitializeDevices creates.
            InitializeDevices();
            UpdateProposedLaserLineFromSpectra();
            UpdateCombinedSpectrum();
        }

        internal void Uninitialize()
        {
            UninitializeDevices();
        }

        #endregion

        #region private implementation

        private void InitializeDevices()
        {
            // initially re-connect reflectorchanger
            if (this.reflectorChanger != null)
            {
                // Detaches the handler from a changer left by an earlier Initialize, so the
                // replaced instance no longer drives the updates.
                this.reflectorChanger.ActualPositionSettled -= ReflectorChanger_ActualPositionSettled;
            }
            this.reflectorChanger = new ReflectorChanger();
            this.reflectorChanger.ConnectComplete();
            this.SelectedReflectorChangerPosition = this.reflectorChanger.ActualPosition;

            InitializeLaserLines();
            
            // Subscribed only after the laser lines are filled and connected, because the handler
            // reads laserLines.
            this.reflectorChanger.ActualPositionSettled += ReflectorChanger_ActualPositionSettled;
            // Wires the light path chain: the changer's reflected path gets no predecessor, and
            // each laser line's reflected path names the changer as its predecessor.
            this.reflectorChanger.ReflectedLightPath.Predecessor = null;
            foreach (LightPathDevice laserLine in this.laserLines)
            {
                laserLine.ReflectedLightPath.Predecessor = this.reflectorChanger;
            }
        }

        private void UninitializeDevices()
        {

            // Laser lines are disconnected first; the changer then loses its handler before its
            // own disconnect, so no later settle event reaches this view model.
            foreach (var ll in this.laserLines)
            {
                ll.Disconnect();

            }
            // SPR #82558: Disconnect Reflector Changer
            if (this.reflectorChanger != null)
            {
                this.reflectorChanger.ActualPositionSettled -= ReflectorChanger_ActualPositionSettled;

                this.reflectorChanger.Disconnect();
            }
        }

        private void InitializeLaserLines()
        {
            this.laserLines.Clear();
            if (this.isLaserBenchModule)
            {
                FillLaserBenchLaserLines();
            }
            else
            {
                FillAOTFLaserLines();
            }
            foreach (LightPathDevice laserLine in this.laserLines)
            {
                laserLine.ConnectComplete();
            }
        }

        private void FillLaserBenchLaserLines()
        {
            Microscope scope = Microscope.Instance;
            TIRFLaserPort lp = Microscope.Instance.GetDeviceByLocation("MTBTIRFLaserPort") as TIRFLaserPort;
            // The port serves only as a presence check: without it no bench line is added, even if
            // line devices exist.
            if (lp != null)
            {
                if (scope.HasDevice("MTBTIRFLaserLine1"))
                {
                    this.laserLines.Add(new  Devices.MtbRt.LaserLine(
                        ComponentIds.TIRFLaserLine1));
                }
                if (scope.HasDevice("MTBTIRFLaserLine2"))
                {
                    this.laserLines.Add(new Devices.MtbRt.LaserLine(
                        ComponentIds.TIRFLaserLine2));
                }
                if (scope.HasDevice("MTBTIRFLaserLine3"))
                {
                    this.laserLines.Add(new Devices.MtbRt.LaserLine(
                        ComponentIds.TIRFLaserLine3));
                }
                if (scope.HasDevice("MTBTIRFLaserLine4"))
                {
                    this.laserLines.Add(new Devices.MtbRt.LaserLine(
                        ComponentIds.TIRFLaserLine4));
                }
                if (scope.HasDevice("MTBTIRFLaserLine5"))
                {
                    this.laserLines.Add(new Devices.MtbRt.LaserLine(
                        ComponentIds.TIRFLaserLine5));
                }
                if (scope.HasDevice("MTBTIRFLaserLine6"))
                {
                    this.laserLines.Add(new Devices.MtbRt.LaserLine(
                        ComponentIds.TIRFLaserLine6));
                }
            }
        }

        private void FillAOTFLaserLines()
        {
            bool isAOTF1Used = false;
            Microscope scope = Microscope.Instance;
            AOTF1 aotf1 = Microscope.Instance.GetDeviceByLocation("MTBAOTF1") as AOTF1;
            // Bitmask test: AOTF1 qualifies only if its configured functions include the
            // Excitation flag, whatever other flags are set; if AOTF1 is missing or lacks the
            // flag, AOTF2 is tried instead.
            if ((aotf1 != null) && ((aotf1.Configuration.Functions & AOTFFunctions.Excitation) == AOTFFunctions.Excitation))
            {
                if (scope.HasDevice("MTBAOTF1LaserLine1"))
                {
                    this.laserLines.Add(new AOTF1LaserLine1());
                }
                if (scope.HasDevice("MTBAOTF1LaserLine2"))
                {
                    this.laserLines.Add(new AOTF1LaserLine2());
                }
                if (scope.HasDevice("MTBAOTF1LaserLine3"))
                {
                    this.laserLines.Add(new AOTF1LaserLine3());
                }
                if (scope.HasDevice("MTBAOTF1LaserLine4"))
                {
                    this.laserLines.Add(new AOTF1LaserLine4());
                }
                if (scope.HasDevice("MTBAOTF1LaserLine5"))
                {
                    this.laserLines.Add(new AOTF1LaserLine5());
                }
                if (scope.HasDevice("MTBAOTF1LaserLine6"))
                {
                    this.laserLines.Add(new AOTF1LaserLine6());
                }
                // Set even when none of AOTF1's six lines exists, which still keeps AOTF2 out and
                // leaves the list empty.
                isAOTF1Used = true;
            }

            // RuleID 4799 : Both AOTFs are equivalent with respect to their hardware device location IDs so aotf2 
            // can be checked only if aotf1 is not being used
            if (!isAOTF1Used)
            {
                AOTF2 aotf2 = Microscope.Instance.GetDeviceByLocation("MTBAOTF2") as AOTF2;
                // Same Excitation requirement as AOTF1; an AOTF2 without it leaves the list empty.
                if ((aotf2 != null) && ((aotf2.Configuration.Functions & AOTFFunctions.Excitation) == AOTFFunctions.Excitation))
                {
                    if (scope.HasDevice("MTBAOTF2LaserLine1"))
                    {
                        this.laserLines.Add(new AOTF2LaserLine1());
                    }
                    if (scope.HasDevice("MTBAOTF2LaserLine2"))
                    {
                        this.laserLines.Add(new AOTF2LaserLine2());
                    }
                    if (scope.HasDevice("MTBAOTF2LaserLine3"))
                    {
                        this.laserLines.Add(new AOTF2LaserLine3());
                    }
                    if (scope.HasDevice("MTBAOTF2LaserLine4"))
                    {
                        this.laserLines.Add(new AOTF2LaserLine4());
                    }
                    if (scope.HasDevice("MTBAOTF2LaserLine5"))
                    {
                        this.laserLines.Add(new AOTF2LaserLine5());
                    }
                    if (scope.HasDevice("MTBAOTF2LaserLine6"))
                    {
                        this.laserLines.Add(new AOTF2LaserLine6());
                    }
                }
            }
        }

        private void ReflectorChanger_ActualPositionSettled(object sender, EventArgs e)
        {
            // Recomputes both outputs for the new filter position; the position is updated last,
            // so its notification arrives after the new proposal and chart are in place.
            UpdateProposedLaserLineFromSpectra();
            UpdateCombinedSpectrum();

            SelectedReflectorChangerPosition = reflectorChanger.ActualPosition;
        }

        private void UpdateProposedLaserLineFromSpectra()
        {
            // The running maximum starts at zero, so only lines with a positive integrated area
            // can win; with no lines, or all areas zero, the proposal becomes null.
            double endAreaOfSpectra = 0d;
            LightPathDevice laserLineProposed = null;
            foreach (LightPathDevice lpd in laserLines)
            {
                LightPathInformation reflectedLp = lpd.ReflectedLightPath;
                // Each line's spectrum is sampled from its reflected light path and integrated
                // into one area used for ranking.
                SpectrumDataCollection sdcLaserLine = reflectedLp.GetSampledSpectrumTowardSuccessor(string.Empty, true);
                double integrate = sdcLaserLine.Integrate();
                // Strict comparison keeps the first line on ties: with areas 0.2, 0.7 and 0.7, the
                // second line is proposed.
                if (integrate > endAreaOfSpectra)
                {
                    endAreaOfSpectra = integrate;
                    laserLineProposed = lpd;
                }
            }

            ProposedLaserLine = laserLineProposed;
        }

        private void UpdateCombinedSpectrum()
        {
            // The changer's transmitted spectrum, drawn in white, is always the first entry in
            // Spectra, ahead of the laser lines.
            SpectrumDataCollection sdcExcitation = reflectorChanger.GetSampledSpectrum(string.Empty, LightPathType.Transmitted);
            SpectrumViewModel excitation = new SpectrumViewModel(SpectrumViewModel.Type.Excitation, sdcExcitation, Brushes.White, null);
            SpectralChartViewModel combined = new SpectralChartViewModel("Combined");
            combined.Spectra.Add(excitation);
            foreach (LightPathDevice lpd in laserLines)
            {
                // Each laser curve gets a colour computed from its configured wavelength.
                double wl = GetWavelenghtFromLaserLine(lpd);

                byte r, g, b;
                WavelengthToRgb.Calculate(wl, out r, out g, out b);

                Color c = Color.FromRgb(r, g, b);
                Brush br = new SolidColorBrush(c);

                // Laser curves use the transmitted path, unlike the reflected path ranked by
                // UpdateProposedLaserLineFromSpectra.
                SpectrumDataCollection sdc = lpd.GetSampledSpectrum(string.Empty, LightPathType.Transmitted);
                SpectrumViewModel svm = new SpectrumViewModel(SpectrumViewModel.Type.Excitation, sdc, br, null);

                combined.Spectra.Add(svm);
            }
            this.CombinedSpectrum = combined;
        }

        private double GetWavelenghtFromLaserLine(LightPathDevice laserLine)
        {
            // The cast follows isLaserBenchModule, the same flag that selected which fill method
            // created the entries in laserLines.
            if (this.isLaserBenchModule)
            {
                Devices.MtbRt.LaserLine ll = laserLine as Devices.MtbRt.LaserLine;
                return ll.Configuration.Wavelength;
            }
            
            Devices.LaserLine l = laserLine as Devices.LaserLine;
            return l.Configuration.Wavelength;
        }

        #endregion
    }
}
