/*
 * Bridges a COM AIM UI root object to the managed service distributor: the wrapper implements
 * IAimCommandDistributor and forwards command registration, instance creation and change
 * notifications to whichever IZisUIServiceDistributor is currently set. SetServiceDistributor
 * drives the lifecycle. Setting a non-null distributor runs Register, which hands the COM object
 * the command line, this wrapper, the main window handle and a VBA hook. Replacing or clearing the
 * distributor first runs Unregister. While no distributor is set, the forwarding calls do nothing
 * and return 0.
 */
using System;

namespace Zenlelio.Micro.AIM
{
  using Zenlelio.Micro.Interface;
  using AIMUILib;
  using System.Runtime.InteropServices;
  using System.Windows.Interop;

  class ZisServiceDistributorWrapper : IAimCommandDistributor
  {
    private IZisUIServiceDistributor distributor = null;
    private AimRoot aimUi;
    private AimVbaHook vbaHook;

    public ZisServiceDistributorWrapper()
    {
      // The COM root object is created once per wrapper and kept across distributor changes;
      // Register and Unregister reconfigure it rather than recreating it.
      aimUi = new AimRootClass();
    }

    /// <summary>
    /// Returns false only when no distributor is set; a COMException during setup is swallowed and
    /// true is still returned, with setup stopped at the failing step.
    /// </summary>
    private bool Register()
    {
      if (distributor != null)
      {
        try
        {
          AIMApplicationContext ctx = AIMApplicationContext.Current;
          if (ctx.CommandLine != null)
            aimUi.SetCommandLine(ctx.CommandLine);
          aimUi.SetCommandDistributor(this);

          // Needs the WPF application's main window to exist already, because its handle is passed
          // to the COM object here.
          WindowInteropHelper helper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
          aimUi.SetMainWindow((int)helper.Handle);

          vbaHook = new AimVbaHook();
          vbaHook.DoHook(aimUi.GetIApc());
        }
        catch (COMException)
        {
        }
        return true;
      }
      return false;
    }
    /// <summary>
    /// Shuts the COM object down before detaching this wrapper from it; COM errors are ignored so
    /// that a distributor switch still goes ahead.
    /// </summary>
    private void Unregister()
    {
      try
      {
        aimUi.Shutdown();
        aimUi.SetCommandDistributor(null);
      }
      catch (COMException)
      {
      }
    }

#region IAimCommandDistributor interface implementation
    public bool SetServiceDistributor(IZisUIServiceDistributor distributor)
    {
      // Setting the same distributor again (including null twice) is a no-op that reports success.
      if (this.distributor == distributor)
        return true;

      // The old distributor is unregistered before the field is overwritten, so the COM object is
      // never left pointing at a stale setup.
      if (this.distributor != null)
        Unregister();
     
      this.distributor = distributor;
      if (distributor == null)
        return true;
      return Register();
    }

    public object GetInterfaceLsm()
    {
      object res = null;
      try
      {
        res = aimUi.GetILsm();
      }
      catch (COMException)
      {
      }
      return res;
    }

    public void FireChanged(int lHandle)
    {
      if (distributor != null)
        distributor.FireChanged(lHandle);
    }

    public void FireListChanged(int lHandle)
    {
      if (distributor != null)
        distributor.FireListChanged(lHandle);
    }

    public int RegisterCommandServer(string Command, IAimCommandServer pHandler, int instance, int lHandle)
    {
      int handle = 0;
      if (distributor != null)
      {
        // Each COM handler is wrapped in a ZisServiceProvider that adapts it to the managed
        // provider interface before it is registered.
        ZisServiceProvider provider = new ZisServiceProvider(pHandler);
        if (provider == null)
          throw new InsufficientMemoryException("XXX");
        handle = distributor.RegisterProvider(Command, provider, instance, lHandle);
      }
      return handle;
    }

    public void UnregisterCommandServer(int lHandle)
    {
      if (distributor != null)
        distributor.UnregisterProvider(lHandle);
    }

    public int CreateInstance(string InstanceType, int lHandle)
    {
      if (distributor != null)
        return distributor.CreateInstance(InstanceType, lHandle);
      return 0;
    }

    public void DestroyInstance(int lHandle)
    {
      if (distributor != null)
        distributor.DestroyInstance(lHandle);
    }

#endregion
  }

}
