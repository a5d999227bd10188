using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace CyriTix.View
{
  /// <summary>
  /// Makes all public properties of <see cref="SubWindow4D"/> and 
  /// <see cref="ImageWindowDefinition"/> public so they may be used by
  /// external parties.
  /// </summary>
  public class ImageSubsetDefinition
  {
    /// <summary>
    /// The constructor overwrites this default, so Bounds is null if null is passed in, and the
    /// Start and Size getters then throw.
    /// </summary>
    private SubsetBounds bounds = new SubsetBounds();

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageSubsetDefinition"/> class.
    /// </summary>
    [SuppressMessage(
      "Microsoft.Design",
      "CA1057:StringUriOverloadsCallSystemUriOverloads",
      Justification = "As this is just a simple helper class ..."
      )]
    public ImageSubsetDefinition(
      SubsetBounds bounds
      )
    {
      this.bounds = bounds;
    }

    public SubsetBounds Bounds 
    {
      get
      {
        return this.bounds;
      }
    }

    /// <summary>
    /// These read the bounds live, so later changes to the shared SubsetBounds show up here.
    /// </summary>
    public int StartT
    {
      get
      {
        return this.bounds.StartT;
      }
    }

    public int SizeT
    {
      get
      {
        return this.bounds.SizeT;
      }
    }

    public int StartC
    {
      get
      {
        return this.bounds.StartC;
      }
    }

    public int SizeC
    {
      get
      {
        return this.bounds.SizeC;
      }
    }
  }
}
