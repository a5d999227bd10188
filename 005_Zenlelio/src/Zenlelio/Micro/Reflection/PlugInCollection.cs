namespace Zenlelio.Micro.Reflection
{
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Diagnostics.Contracts;

  /// <summary>
  /// Plug in collection class. Will be deprecated in upcomming releases.
  /// </summary>
  /// <typeparam name="T">Type of the plug ins.</typeparam>
  public class PlugInCollection<T> : List<T> where T : class
  {
    /// <summary>
    /// Tries to find the specified plug in.
    /// </summary>
    /// <typeparam name="E">Type of the plug in.</typeparam>
    /// <returns>Null, if no such a plug in was found. Otherwise, the requested plug in.</returns>
    public E TryFind<E>() where E : class
    {
      // Returns the first match in list order, so insertion order decides which plug-in wins.
      foreach (var plugIn in this)
      {
        if (plugIn is E)
          return plugIn as E;
      }
      return null;
    }

    /// <summary>Tries to find all specified plug ins.</summary>
    /// <typeparam name="E">Type of the plug in.</typeparam>
    /// <returns>Collections containing all plug ins of that type. If none are present, an empty collection is returned.</returns>
    public Collection<E> TryFindAll<E>() where E : class
    {
      // Never returns null; no matches give an empty collection.
      var result = new Collection<E>();
      foreach (var plugIn in this)
      {
        if (plugIn is E)
          result.Add(plugIn as E);
      }
      return result;
    }
  }
}
