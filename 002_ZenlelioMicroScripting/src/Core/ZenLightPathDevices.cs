using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
}
