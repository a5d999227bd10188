/*
 * Holds the one list of acquisition dimension setup types that the device-using editions register.
 * Each call builds a new list of six types and assigns it to
 * AcquisitionBlockHelper.RegisteredDimensionSetups, replacing any earlier list rather than adding
 * to it.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Application
{
    public class LMApplication
    {
        public static void RegisterDimensionSetups()
        {
            List<Type> registerTypes = new List<Type>();
            registerTypes.Add(typeof(RegionsSetup));
            registerTypes.Add(typeof(TilesSetup));
            registerTypes.Add(typeof(ApoTomePhaseSetup));
            registerTypes.Add(typeof(MultiTrackSetup));
            registerTypes.Add(typeof(TimeSeriesSetup));
            registerTypes.Add(typeof(ZStackSetup));

            AcquisitionBlockHelper.RegisteredDimensionSetups = registerTypes;
        }
    }
}
