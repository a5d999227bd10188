/*
 * Lists the assemblies loaded into the current application domain for a system-information view.
 * Update walks AppDomain.GetAssemblies and adds one AssemblyItem for each full name not already in
 * the keyed collection. Repeated calls therefore only append assemblies loaded since the last
 * call; they never remove or refresh existing entries. Each new item gets its simple name, and,
 * for assemblies that are not dynamic, its file location and size. Company and file version are
 * taken from the matching custom attributes when present.
 */
using Zenlelio.Micro.Core;
using System;
using System.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// A collection of assemblies.
    /// </summary>
    public class AssemblyListViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once and never replaced, so views bound to Items keep working across Update
        /// calls and receive additions through the observable collection.
        /// </summary>
        private AssemblyItemCollection items = new AssemblyItemCollection();

        /// <summary>
        /// Gets the AssemblyItemCollection representing the assemblies loaded into the current application domain.
        /// </summary>
        /// <value>The assembly items.</value>
        public AssemblyItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;

            Assembly[] assemblies = currentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                // compare Fullname's as universal key 
                if (!items.Contains(a.FullName))
                {
                    AssemblyItem assemblyItem = new AssemblyItem();
                    assemblyItem.FullName = a.FullName;

                    try
                    {
                        // Dynamic assemblies have no backing file, so their Size stays 0 and
                        // Location stays null.
                        if (!a.IsDynamic)
                        {
                            string assemblyLocationWithName = a.Location;
                            // An assembly loaded from bytes reports an empty Location; NaN marks
                            // its size as unknown rather than zero.
                            if (String.IsNullOrEmpty(assemblyLocationWithName))
                            {
                                assemblyItem.Size = Double.NaN;
                            }
                            else
                            {
                                // Size is the file length in bytes, stored as a double so NaN can
                                // stand for unknown.
                                assemblyItem.Size = new System.IO.FileInfo(assemblyLocationWithName).Length;
                            }
                            assemblyItem.Location = assemblyLocationWithName;
                        }

                        object[] attributeArray = a.GetCustomAttributes(false);

                        foreach (object attribute in attributeArray)
                        {
                            // The type comparison is exact, so an attribute class derived from
                            // either of these would not be picked up; other attributes are
                            // skipped.
                            if (attribute.GetType() == typeof(AssemblyCompanyAttribute))
                            {
                                assemblyItem.CompanyName = ((AssemblyCompanyAttribute)attribute).Company;
                            }
                            else if (attribute.GetType() == typeof(AssemblyFileVersionAttribute))
                            {
                                assemblyItem.Version = ((AssemblyFileVersionAttribute)attribute).Version;
                            }
                        }

                        assemblyItem.Name = a.GetName().Name;
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading the file or attributes is shown in Location as
                        // the exception message; the item is still added with whatever fields were
                        // set before the failure.
                        assemblyItem.Location = ex.Message;
                    }
                    items.Add(assemblyItem);
                }
            }
        }
    }

    /// <summary>
    /// Class AssemblyItem
    /// </summary>
    public class AssemblyItem
    {
        /// <summary>Gets the name of this assembly.</summary>
        public string Name { get; set; }
        /// <summary>Gets the file location of this assembly.</summary>
        public string Location { get; set; }
        /// <summary>Gets the full name of this assembly.</summary>
        public string FullName { get; set; }
        /// <summary>Gets the company name for this assembly.</summary>
        public string CompanyName { get; set; }
        /// <summary>Gets the file size, in bytes, of this assembly.</summary>
        public double Size { get; set; }
        /// <summary>Gets the version.</summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// Class AssemblyItemCollection
    /// </summary>
    public class AssemblyItemCollection : ObservableKeyedCollection<string, AssemblyItem>
    {
        /// <summary>
        /// Extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override string GetKeyForItem(AssemblyItem item)
        {
            // The full name is the key, matching the Contains(a.FullName) check in Update that
            // prevents duplicates.
            return item.FullName;
        }
    }
}
