// Stand-in for the device host's light source contract (lamps, LEDs, lasers): a source that is switched on and off and lies on one light path.
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public interface ILightSource
    {
        event EventHandler ActivationChanged;

        ComponentId ComponentId { get; }

        bool IsActive();

        bool IsAvailable();

        LightPathType GetLightPathType();

        void AddDependentLightSource(IEnumerable<ILightSource> lightSources);

        void Activate();

        void Deactivate();
    }
}
