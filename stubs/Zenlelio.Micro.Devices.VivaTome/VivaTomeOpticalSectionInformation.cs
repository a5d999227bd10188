// Stand-in for the device host's VivaTome optical section information: the section thickness per wavelength that the unit reports for the grid and objective in use.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.VivaTome
{
    public class VivaTomeOpticalSectionInformation : List<VivaTomeOpticalSectionInformationElement>
    {
    }
}
