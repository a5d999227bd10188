/*
 * Declares an internal class in the Processing._Analyzing.Apl namespace that has only an empty
 * parameterless constructor, so it holds no state and does no work.
 */
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing._Analyzing.Apl
{
    /// <summary>
    /// Visible only inside its assembly; instances carry no fields or behaviour.
    /// </summary>
    class Functions2d
    {
        public Functions2d()
        {
        }
    }
}
