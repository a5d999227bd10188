/*
 * Adapts a COM IAimCommandServer to the managed IZisUIServiceProvider interface, so the
 * distributor can query and drive AIM commands through it. Each member that calls the server
 * follows one pattern: status starts as NotExists and stays so when no server was supplied.
 * Otherwise it becomes Unavailable or Ok from the server's success flag, or Ok outright for the
 * calls without a flag, and goes back to NotExists if the COM call throws COMException. Results
 * default to 0, 0.0, false, an empty string or null whenever the call does not complete. Colors
 * are converted between OLE integers and WPF colors on the way in and out.
 */
using System;
using AIMUILib;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.AIM
{
  class ZisServiceProvider : Zenlelio.Micro.Interface.IZisUIServiceProvider
  {
    /// <summary>
    /// The COM server that every call forwards to; when it is null, each method leaves status at
    /// NotExists and returns its default without touching COM.
    /// </summary>
    private IAimCommandServer providerInterface;

    /// <summary>
    /// Stores the handler as given; a null handler is accepted and simply makes every later call
    /// report NotExists.
    /// </summary>
    public ZisServiceProvider(IAimCommandServer providerInterface)
    {
      this.providerInterface = providerInterface;
    }

    /// <summary>
    /// Asks the server to provide the named service for the given id and instance; the server's
    /// success flag decides between Ok and Unavailable.
    /// </summary>
    public void RequestForProvider(int serviceId, int instance, string service, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      // Preset before the try so that both a missing server and a COM failure end up reporting
      // NotExists.
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.RequestForServer(serviceId, instance, service, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable; 
          else 
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;

        }
      }
      catch (COMException)
      {
        // Only COMException is caught here and in the other methods; any other exception thrown by
        // the server escapes to the caller.
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }

    /// <summary>
    /// Has no effect: the server is not told when the last subscriber of a service goes away.
    /// </summary>
    public void AllSubscriberReleased(int serviceId, int instance)
    {
    }

    /// <summary>
    /// The server returns no success flag here, so any call that completes reports Ok; a false
    /// result with NotExists means the server was never asked.
    /// </summary>
    public bool IsVisible(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      bool res = false;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          res = providerInterface.IsVisible(serviceId, instance);
          status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// Same pattern as IsVisible: Ok whenever the call completes, and false with NotExists when
    /// there is no server or COM throws.
    /// </summary>
    public bool IsEnabled(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      bool res = false;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          res = providerInterface.IsEnabled(serviceId, instance);
          status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// Maps the managed "selected" query onto the server's IsChecked; the status rules are the same
    /// as in IsVisible.
    /// </summary>
    public bool IsSelected(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      bool res = false;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          res = providerInterface.IsChecked(serviceId, instance);
          status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// No success flag: a 0.0 paired with NotExists means no minimum was read, so callers must
    /// check status rather than the number itself.
    /// </summary>
    public double GetMinimum(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      double res = 0.0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          res = providerInterface.GetMinimum(serviceId, instance);
          status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// Same as GetMinimum but reads the upper bound; 0.0 with NotExists means the server was absent
    /// or threw.
    /// </summary>
    public double GetMaximum(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      double res = 0.0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          res = providerInterface.GetMaximum(serviceId, instance);
          status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// The server's return value is kept even when success is false, so on Unavailable the number
    /// is whatever the server returned, not necessarily 0.0.
    /// </summary>
    public double GetDoubleValue(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      double res = 0.0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetDoubleValue(serviceId, instance, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// Reads through the server's GetLongValue, whose result is assigned directly to an int; as
    /// with the double getter, a value is returned even on Unavailable.
    /// </summary>
    public int GetIntValue(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
    int res = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetLongValue(serviceId, instance, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// Returns an empty string, not null, when the server is absent or throws; on Unavailable the
    /// string is whatever the server handed back.
    /// </summary>
    public string GetStringValue(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      string res = "";
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetStringValue(serviceId, instance, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// Converts the server's OLE color to an opaque WPF color. Example: OLE 0x000000FF, red in the
    /// low byte, gives R=255, G=0, B=0 and so opaque red. With no server, or on a COM failure, the
    /// default 0 converts to opaque black.
    /// </summary>
    public System.Windows.Media.Color GetColor(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      int oleColor = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      bool success;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
           // The server's unsigned color value is cast to int, because ColorTranslator.FromOle
           // takes an int.
           oleColor = (int)providerInterface.GetColor(serviceId, instance, out success);
           if (!success)
             status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
           else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      // Conversion runs outside the try, so a color is returned on every path, including NotExists
      // and Unavailable; only status tells whether it is real.
      System.Drawing.Color cv = System.Drawing.ColorTranslator.FromOle(oleColor);
      return System.Windows.Media.Color.FromArgb(255, cv.R, cv.G, cv.B);
    }

    /// <summary>
    /// Returns whatever object the server hands back for the service; it stays null when the server
    /// is absent or COM throws.
    /// </summary>
    public object GetInterface(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      object res = null;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetInterface(serviceId, instance, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }

    /// <summary>
    /// Passes the new value to the server; only the status shows whether it was applied,
    /// Unavailable meaning the server reported failure.
    /// </summary>
    public void SetDoubleValue(int serviceId, int instance, double newval, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.SetDoubleValue(serviceId, instance, newval, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }

    /// <summary>
    /// Writes through the server's SetLongValue with the int unchanged; status follows the usual
    /// success-flag mapping.
    /// </summary>
    public void SetIntValue(int serviceId, int instance, int newval, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.SetLongValue(serviceId, instance, newval, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }

    /// <summary>
    /// Forwards the string as given to the server's SetStringValue; the status mapping is the same
    /// as for the other setters.
    /// </summary>
    public void SetStringValue(int serviceId, int instance, string newval, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.SetStringValue(serviceId, instance, newval, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
           status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }

    /// <summary>
    /// Reverse of GetColor: the WPF color goes through System.Drawing into an OLE int with R in the
    /// low byte. Example: R=255, G=128, B=0 becomes 0x000080FF. The alpha passed to FromArgb does
    /// not reach the OLE value, which holds only R, G and B, so the alpha of newval is dropped.
    /// </summary>
    public void SetColor(int serviceId, int instance, System.Windows.Media.Color newval, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      int lColorVal = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          // Conversion runs inside the server check, so with no server nothing is converted and
          // status stays NotExists.
          lColorVal = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(1, newval.R, newval.G, newval.B));
          bool success;
          providerInterface.SetColor(serviceId, instance, (UInt32)lColorVal, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }

    /// <summary>
    /// Reads the list length through the server's GetListSize; 0 with NotExists means no count was
    /// obtained, which differs from an empty list reported with Ok.
    /// </summary>
    public int  GetListCount(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      int res = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res =  providerInterface.GetListSize(serviceId, instance, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }
    public bool GetListEntrySelected(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    /// <summary>
    /// The 64-bit value is cast to Int32 before reaching the server; in the default unchecked
    /// context only the low 32 bits survive, so 4294967297 (2^32 + 1) arrives as 1.
    /// </summary>
    public void SetListLongValue(int serviceId, int instance, int index, Int64 value, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.SetListLongValue(serviceId, instance, index, (Int32)value, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }
    /// <summary>
    /// Reads one list entry by index; the server's value is returned even when success is false,
    /// and the index is passed on without any range check.
    /// </summary>
    public double GetListDoubleValue(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      double res = 0.0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetListDoubleValue(serviceId, instance, index, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }
    /// <summary>
    /// Writes one list entry by index through the server's SetListDoubleValue; any range check on
    /// the index is left to the server.
    /// </summary>
    public void SetListDoubleValue(int serviceId, int instance, int index, double value, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.SetListDoubleValue(serviceId, instance, index, value, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }
    /// <summary>
    /// Fetches the int item at the given index; 0 with NotExists means the server was absent or
    /// threw.
    /// </summary>
    public int GetListItem(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      int res = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetListItem(serviceId, instance, index, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }
    /// <summary>
    /// Resolves a named sub-service through the server's GetSubCommand and returns the int it
    /// yields; 0 with NotExists means it could not be asked.
    /// </summary>
    public int GetSubService(int serviceId, int instance, string serviceSubName, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      int res = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetSubCommand(serviceId, instance, serviceSubName, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }
    /// <summary>
    /// Reads a list entry through the server's GetListLongValue, the list counterpart of
    /// GetIntValue, with the same status mapping.
    /// </summary>
    public int GetListIntValue(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      int res = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetListLongValue(serviceId, instance, index, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }
    /// <summary>
    /// Reads a list string through the server's GetListString; the empty string default is returned
    /// when the server is absent or throws.
    /// </summary>
    public string GetListStringValue(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      string res = "";
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          res = providerInterface.GetListString(serviceId, instance, index, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      return res;
    }
    /// <summary>
    /// Like GetColor, but the alpha is copied from the converted System.Drawing color instead of
    /// being forced to 255; the default 0 still converts to black outside the try.
    /// </summary>
    public System.Windows.Media.Color GetListColor(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      int oleColor = 0;
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      bool success;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          oleColor = (int)providerInterface.GetListColor(serviceId, instance, index, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
      System.Drawing.Color cv = System.Drawing.ColorTranslator.FromOle(oleColor);
      return System.Windows.Media.Color.FromArgb(cv.A, cv.R, cv.G, cv.B);
    }
    /// <summary>
    /// Runs the service's command through the server's ExecuteCommand; Unavailable means the server
    /// reported that the command did not succeed.
    /// </summary>
    public void ExecuteService(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.ExecuteCommand(serviceId, instance, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }
    /// <summary>
    /// Runs the command for one list entry by index through the server's ExecuteListCommand, with
    /// the usual status mapping.
    /// </summary>
    public void ExecuteListService(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.ExecuteListCommand(serviceId, instance, index, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }
    /// <summary>
    /// Selects a list entry by running the server's ExecuteListSelection for that index; status
    /// reports whether the server accepted it.
    /// </summary>
    public void SetListEntrySelected(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
    {
      status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      try
      {
        if (providerInterface != null) // We are initialized?
        {
          bool success;
          providerInterface.ExecuteListSelection(serviceId, instance, index, out success);
          if (!success)
            status = Zenlelio.Micro.Interface.ServiceStatus.Unavailable;
          else
            status = Zenlelio.Micro.Interface.ServiceStatus.Ok;
        }
      }
      catch (COMException)
      {
        status = Zenlelio.Micro.Interface.ServiceStatus.NotExists;
      }
    }
  }

}
