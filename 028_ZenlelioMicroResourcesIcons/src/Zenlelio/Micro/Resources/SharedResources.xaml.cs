/*
 * Resource dictionary singleton: the first instance constructed becomes the shared one, Instance
 * creates one lazily if none exists, and later instances load but never replace it.
 */
using System.Windows;

namespace Zenlelio.Micro.Resources
{
  public partial class SharedResources
  {
    private static ResourceDictionary sharedInstance = null;

    public SharedResources()
    {
      this.InitializeComponent();

      if (sharedInstance == null)
      {
        sharedInstance = this;
      }
    }

    public static ResourceDictionary Instance
    {
      get
      {
        if (sharedInstance == null)
        {
          sharedInstance = new SharedResources();
        }
        return sharedInstance;
      }
    }
  }
}
