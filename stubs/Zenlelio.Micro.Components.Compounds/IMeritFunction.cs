// Stand-in for the autofocus component's merit function: rates the sharpness of an image (higher is sharper).
using System;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Components.Compounds
{
    public interface IMeritFunction : IDisposable
    {
        double CalculateScore(Image2d image);
    }
}
