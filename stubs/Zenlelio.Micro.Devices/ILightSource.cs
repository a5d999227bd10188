// Stand-in for the device host's light source contract (lamps, LEDs, lasers): a source that is switched on and off and lies on one light path.
using System;

namespace Zenlelio.Micro.Devices
{
    public interface ILightSource
    {
        event EventHandler ActivationChanged;

        ComponentId ComponentId { get; }

        bool IsActive { get; }

        bool IsAvailable { get; }

        LightPathType GetLightPathType();

        void AddDependentLightSource(ILightSource lightSource);

        void Activate();

        void Deactivate();
    }
}
