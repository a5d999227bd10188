/*
 * Holds one record of measurement values for a single region instance, as boxed values in
 * description order plus the instance ID. StringLength is the fixed byte slot a string value takes
 * in the binary record.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;

namespace Zenlelio.Micro.Analyzing
{
  internal class DataVector : List<object>
  {
    public const int StringLength = 128;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int regionInstanceID;

    public int RegionInstanceID
    {
      get { return this.regionInstanceID; }
      set { this.regionInstanceID = value; }
    }

    private string GetDebugText()
    {
      return string.Format("DataVector: {0}", this.RegionInstanceID);
    }
  }
}
