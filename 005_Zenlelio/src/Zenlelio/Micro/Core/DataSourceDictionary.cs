using System.Collections.Generic;

using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.Core
{
    class DataSourceDictionary : Dictionary<string, IZisDataSource>
    {
        // we return a data source even for bad keys
        // this way the binding will not read null and use the dummy instead
        public new IZisDataSource this[string key]
        {
            get
            {
                if (!ContainsKey(key))
                {
                    base.Add(key, new Zenlelio.Micro.BusinessObjects.ZisDataSource());
                }
                return base[key];
            }
            // Setting an existing key is ignored, so the first registered source stays.
            set
            {
                if (!ContainsKey(key))
                {
                    base.Add(key, value);
                }
            }      
        }
        /// <summary>
        /// register all datasources which were initialized by the backend
        /// </summary>
        public void RegisterAll(string prefix)
        {
            // Names become prefix + "." + key, e.g. "main.Orders".
            foreach (var item in this)
            {
                Zenlelio.Micro.App.ZisApplication.Current.ObjectNamespace[prefix + "." + item.Key] = item.Value;
            }
        }
     }
}
