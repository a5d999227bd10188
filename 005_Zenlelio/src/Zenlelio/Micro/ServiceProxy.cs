/*
 * Caches a service of type T for its subclasses. GetService fetches it from
 * ApplicationServiceProvider on first use, passing the default factory. When a new T is
 * registered, the cache is replaced and the ServiceRegistered hook is called.
 */
using System;

namespace Zenlelio.Micro
{
  public abstract class ServiceProxy<T> where T : class
  {
    private Func<Interfaces.IService> defaultService;
    private T service;

    protected ServiceProxy(Func<Interfaces.IService> defaultService)
    {
      this.defaultService = defaultService;
      ApplicationServiceProvider.Instance.ServiceRegistered += OnServiceRegistered;
    }

    protected virtual void ServiceRegistered(T oldValue, T newValue)
    {
    }

    protected T GetService()
    {
      if (this.service == null)
        this.service = ApplicationServiceProvider.Instance.GetService<T>(this.defaultService);

      return this.service;
    }

    private void OnServiceRegistered(object sender, Interfaces.ServiceRegisteredEventArgs args)
    {
      // Registrations of other service types are ignored.
      if (args.Service != typeof(T))
        return;

      this.service = (T)args.NewValue;
      this.ServiceRegistered((T)args.OldValue, (T)args.NewValue);
    }
  }
}
