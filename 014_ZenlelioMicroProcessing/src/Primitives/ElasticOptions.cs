/*
 * The options of the elastic registration. Values combine as flags.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    [Flags]
    public enum ElasticOptions
    {
        None = 0,
        Rigid = 0x1,
        FitTranslations = 0x2,
        FitAffineTransforms = 0x4,
        MatchGrey = 0x8,
        AccumulateFit = 0x10,
        RefineResults = 0x20,
    }
}
