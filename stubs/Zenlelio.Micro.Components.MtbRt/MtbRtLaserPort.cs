// Stand-in for the service's MTB real-time laser port component: an output port of the real-time laser module of the microscope stand-in (e.g. the FRAP port), with the laser lines that reach it.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.MtbRt
{
    public class MtbRtLaserPort : MtbComponent
    {
        private readonly List<MtbRtLaserLine> lines;

        public MtbRtLaserPort(string componentId, Zenlelio.Micro.Devices.MtbRt.LaserPort port, IEnumerable<MtbRtLaserLine> lines, SubHardwareManager manager)
            : base(componentId, port, manager)
        {
            this.lines = lines.ToList();
        }

        public IEnumerable<MtbRtLaserLine> Lines
        {
            get { return lines; }
        }
    }
}
