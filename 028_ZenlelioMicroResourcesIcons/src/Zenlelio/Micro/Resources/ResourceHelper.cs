using System;

using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources
{
  /// <summary>
  /// Builds any icon by type name and always returns a Viewbox, never null.
  /// </summary>
  public static class ResourceHelper {
    /// <summary>
    /// resourcePath has the form "Assembly;TypeName". For example,
    /// ";Zenlelio.Micro.Resources.Icons.Lambda" uses this assembly because the assembly part is
    /// empty. A null path, or one without ';', throws and is caught, so the result shows the error
    /// text. A renderWidth of zero or less leaves the width unset.
    /// </summary>
    public static Viewbox GetGraphic(string resourcePath, int renderWidth) {
      Viewbox retValue;
      try {
        // default
        retValue = null;
        // parsing path
        string[] splitSource = resourcePath.Split(';');
        // if assembly is not given, or names the icons' own assembly (now built into this one) - use this assembly
        if (splitSource[0].Length < 1 || splitSource[0] == "Zenlelio.Micro.Resources") splitSource[0] = typeof(ResourceHelper).Assembly.FullName;
        // create "usercontrol"/"ressource" from assembly
        System.Runtime.Remoting.ObjectHandle handle = System.Activator.CreateInstance(splitSource[0], splitSource[1]);
        // Unwraps the created instance; a type that cannot be found or constructed throws and ends
        // in the error Viewbox.
        object graphic = handle.Unwrap();
        retValue = graphic as System.Windows.Controls.Viewbox;
        // if graphic is not a viewbox - create one and add graphic as child
        if (retValue == null) {
          retValue= new Viewbox();
          // If the object is not a FrameworkElement, the new Viewbox is left without a child.
          retValue.Child = graphic as FrameworkElement;
        }
        // set width of viewbox/graphic if render width is set
        if (renderWidth > 0) {
          retValue.Width = renderWidth;
        }
      }
      catch (Exception ex) {
        // if any error occurs - create a textblock with error message
        Viewbox retValue2 = new Viewbox();
        // The exception message is shown as the icon, so failures appear in the UI instead of
        // propagating to the caller.
        System.Windows.Controls.TextBlock errormessage = new System.Windows.Controls.TextBlock();
        errormessage.Text = ex.Message;
        retValue2.Child = errormessage;
        retValue= retValue2;
      }
      // send result
      return retValue;
    }
  }
}
