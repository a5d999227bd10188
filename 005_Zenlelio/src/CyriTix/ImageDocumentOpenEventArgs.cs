using System;

namespace CyriTix
{
  /// <summary>
  /// Event args for event RequestDocumentOpen.
  /// </summary>
  public class ImageDocumentOpenEventArgs : EventArgs
  {
    private ImageOpeningOptions options;

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageDocumentOpenEventArgs"/> class.
    /// </summary>
    /// <param name="options">The options.</param>
    public ImageDocumentOpenEventArgs(
      ImageOpeningOptions options
      )
    {
      // Stored as given; a null options value is not rejected here.
      this.options = options;
    }

    /// <summary>
    /// Gets the options.
    /// </summary>
    public ImageOpeningOptions Options
    {
      get
      {
        return this.options;
      }
    }
  }
}
