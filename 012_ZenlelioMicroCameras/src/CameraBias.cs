/*
 * Holds bias levels for gray and for red, green and blue imaging, each set with its own valid
 * flag; Init zeroes all the biases and clears both flags.
 */
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.Cameras
{
  public struct CameraBias
  {
    public void Init()
    {
      RedBias = GreenBias = BlueBias = 
      GrayBias = 0;
      
      GrayValid = ColorValid = false;
    }

    public ushort GrayBias;
    public bool GrayValid;

    public ushort RedBias;
    public ushort GreenBias;
    public ushort BlueBias;
    public bool ColorValid;
  }
}
