/*
 * Carries the experiment request sent with an experiment-changed event; ExperimentContext reads
 * its command to detect a stop.
 */
using System;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
    public class ExperimentChangedEventArgs : EventArgs
    {
        public ExperimentChangedEventArgs(ExperimentRequest experimentRequest)
        {
            ExperimentRequest = experimentRequest;
        }

        public ExperimentRequest ExperimentRequest { get; private set; }
    }
}
