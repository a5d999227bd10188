/*
 * Summarizes the plug-in compositions that AssemblyAttributeReflector finds in the loaded
 * assemblies. Update builds a new collection each time and raises the change for Items, because
 * the view must rebind to the new object. UpdatePlugIns runs first and merges all types marked
 * with PlugInAttribute or a derived attribute into one entry per contract name. It counts the
 * classes and joins their type names. UpdateAttributesDerivedFromPlugIn then adds one entry per
 * other loaded attribute type, listing the types that carry it. The constructor calls Update, so
 * the list is filled as soon as the view model exists.
 */
using Zenlelio.Micro.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Class CompositionListViewModel
    /// </summary>
    public class CompositionListViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced on every Update, unlike the append-only lists of assemblies and modules.
        /// </summary>
        private CompositionItemCollection items = new CompositionItemCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositionListViewModel"/> class.
        /// </summary>
        public CompositionListViewModel()
        {
            Update();
        }

        /// <summary>
        /// Gets the collection of composition items.
        /// </summary>
        /// <value>The composition items.</value>
        public CompositionItemCollection Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Updates the list of composition items on a demand basis.
        /// </summary>
        public void Update()
        {
            // A fresh collection rather than a cleared one, which is why the Items change must be
            // raised at the end; plug-in entries are added before attribute entries.
            items = new CompositionItemCollection();
            UpdatePlugIns();
            UpdateAttributesDerivedFromPlugIn();
            OnPropertyChanged("Items");
        }

        private void UpdateForAttribute(Type attributeType)
        {
            TypesCollection dict = AssemblyAttributeReflector.Instance.GetTypesForAttribute(attributeType);
            CompositionItem compositionItem = new CompositionItem();
            // One entry per attribute type, keyed by its full name, which differs from the plug-in
            // keys because those end in "_PlugIn".
            compositionItem.CompositionType = "Typed attribute";
            compositionItem.Name = attributeType.Name;
            compositionItem.FullName = attributeType.FullName;
            compositionItem.NumberClasses = dict.Count;
            compositionItem.Key = attributeType.FullName;
            compositionItem.ClassesList = "";

            foreach (var type in dict.Values)
            {
                // Each type name is followed by a newline, so with types A and B the list reads
                // "A", newline, "B", newline, ending in a trailing newline.
                compositionItem.ClassesList += type.TypeName + Environment.NewLine;
            }
            items.Add(compositionItem);
        }

        private void UpdateAttributesDerivedFromPlugIn()
        {
            IEnumerable<Type> t = AssemblyAttributeReflector.Instance.GetLoadedAttributeTypes();
            foreach (Type type in t)
            {
                if (type == typeof(PlugInAttribute))
                    continue; // we don't need all PlugIns now, because they're identified by the ContractName attribute
                UpdateForAttribute(type);
            }
        }

        private void UpdatePlugIns()
        {
            TypesCollection dict = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(PlugInAttribute));

            foreach (KeyValuePair<string, TypeInformation> kvp in dict)
            {
                Attribute attr = kvp.Value.Attribute;
                // Both checks throw a plain Exception, which leaves Update, and therefore the
                // constructor, unfinished with items only partly filled.
                if (attr == null)
                    throw new Exception("No attribute set!");

                if (!(attr is PlugInAttribute))
                    throw new Exception("Attribute does not derive from PlugInAttribute!");


                // All types with the same contract share one key. For example, two types with
                // contract "X.Y.Filter" produce one entry keyed "X.Y.Filter_PlugIn" with
                // NumberClasses 2 and ClassesList "A", newline, "B".
                string key = ((PlugInAttribute) attr).ContractName + "_PlugIn";

                if (items.Contains(key))
                {
                    items[key].NumberClasses += 1;

                    items[key].ClassesList += Environment.NewLine + kvp.Value.TypeName; 
                }
                else
                {
                    CompositionItem compositionItem = new CompositionItem();


                    string fullname;
                    // The first type seen for a contract decides whether the entry is "Derived
                    // PlugIn", named after the attribute class, or "PlugIn", named after the
                    // contract; later types with that contract only add to the count and list.
                    if (attr.GetType() != typeof(PlugInAttribute))
                    {
                        fullname = attr.GetType().Name;
                        compositionItem.CompositionType = "Derived PlugIn";
                    }
                    else
                    {
                        fullname = ((PlugInAttribute) attr).ContractName;
                        compositionItem.CompositionType = "PlugIn";
                    }

                    // The display name is the part after the last dot: "X.Y.Filter" becomes
                    // "Filter", and a name without a dot is used whole.
                    if (fullname.Contains('.'))
                        compositionItem.Name = fullname.Substring(fullname.LastIndexOf('.') + 1);
                    else
                        compositionItem.Name = fullname;

                    compositionItem.FullName = fullname;
                    compositionItem.Key = key;
                    compositionItem.NumberClasses = 1;
                    compositionItem.ClassesList = kvp.Value.TypeName;

                    items.Add(compositionItem);
                }
            }
        }
    }

    /// <summary>
    /// Class CompositionItem
    /// </summary>
    public class CompositionItem
    {
        /// <summary>
        /// Gets or sets the type of the composition.
        /// </summary>
        /// <value>The type of the composition.</value>
        public string CompositionType { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        /// <value>The full name.</value>
        public string FullName { get; set; }
        /// <summary>
        /// Gets or sets the number classes.
        /// </summary>
        /// <value>The number classes.</value>
        public int NumberClasses { get; set; }
        /// <summary>
        /// Gets or sets the classes list.
        /// </summary>
        /// <value>The classes list.</value>
        public string ClassesList { get; set; }
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        internal string Key { get; set; }
    }

    /// <summary>
    /// Class CompositionItemCollection
    /// </summary>
    public class CompositionItemCollection : ObservableKeyedCollection<string, CompositionItem>
    {
        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override string GetKeyForItem(CompositionItem item)
        {
            // Keys come from the Key property set while building items, so a duplicate key makes
            // Add throw.
            return item.Key;
        }
    }
}
