/*
 * Carries one brightness value and the phase difference it belongs to, passed from the sniffer to
 * listeners of the event.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeFullPhaseEventArgs : EventArgs
    {
        public ApoTomeFullPhaseEventArgs(int deltaPhase, double brightnessValue)
        {
            this.DeltaPhase = deltaPhase;
            this.BrightnessValue = brightnessValue;
        }

        public double BrightnessValue { get; set; }

        public int DeltaPhase { get; set; }
    }
}
