using System;
using System.Windows;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Singleton; Holds a collection of BaseDocument derived objects. Only one instance of the type ApplicationDocumentManager is allowed to exist. Every program can store information in this object.
    /// </summary>
    public sealed class ApplicationDocumentManager : ServiceProxy<IApplicationDocumentService>
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode creates exactly one instance, even if
        /// the first access is concurrent.
        /// </summary>
        private static readonly Lazy<ApplicationDocumentManager> LazyInstance = new Lazy<ApplicationDocumentManager>(() => new ApplicationDocumentManager());

        /// <summary>
        /// Private, so the only instance is the one from Instance. The base class receives a
        /// factory for the backing service and not an instance.
        /// </summary>
        private ApplicationDocumentManager()
            : base(() => new Zenlelio.Micro.Document.DocumentCollectionSet())
        {
        }

        public static ApplicationDocumentManager Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        public Zenlelio.Micro.Document.DocumentCollectionSet Categories
        {
            get
            {
                // The service is fetched on every access instead of being cached here, so the
                // collection set always comes from what the base proxy currently supplies.
                IApplicationDocumentService service = GetService();
                return service.Categories;
            }
        }
    }
}
