/*
 * Typed collection of Handle objects with no added behaviour.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.Micro.Graphics
{
  /// <summary> Collection of handles </summary>
  [EditorBrowsable( EditorBrowsableState.Advanced )]
	public class HandleCollection : Collection<Handle>
	{
    public HandleCollection()
    { }
  }
}
