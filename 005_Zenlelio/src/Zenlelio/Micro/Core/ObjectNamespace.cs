using System.Windows.Data;

namespace Zenlelio.Micro.Core
{
    /// <summary>
    /// The application's named data contexts, the source of bindings such as
    /// "[Application].Data.DocumentManager". RegisterDataContext holds an object in an
    /// ObjectDataProvider (a data provider is kept as it is); the indexer stores values such as
    /// the status bar's data sources directly. A key that is not held yet raises
    /// RequestDataContext, whose handler may register it.
    /// </summary>
    public class ObjectNamespace : ObjectNamespaceDictionary
    {
        public event RequestDataContextEventHandler RequestDataContext;

        public new void RegisterDataContext(string key, object dataContext)
        {
            DataSourceProvider provider = dataContext as DataSourceProvider;
            if (provider == null)
            {
                ObjectDataProvider objectDataProvider = new ObjectDataProvider();
                objectDataProvider.ObjectInstance = dataContext;
                provider = objectDataProvider;
            }

            base.RegisterDataContext(key, provider);
        }

        public bool DataContextExists(string key)
        {
            return this.ContainsKey(key);
        }

        protected override object ResolveNamedObject(string key)
        {
            RequestDataContextEventHandler handler = this.RequestDataContext;
            if (handler != null)
            {
                handler(this, new RequestDataContextEventArgs(key));
            }

            object dataContext;
            return this.TryGetValue(key, out dataContext) ? dataContext : base.ResolveNamedObject(key);
        }
    }
}
