/*
 * PyramidDown2 as its callers use it, in a using block (013's tile composition). Its working
 * images are made and released within Execute, and input and output belong to the caller, so
 * there is nothing left to release.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class PyramidDown2 : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
