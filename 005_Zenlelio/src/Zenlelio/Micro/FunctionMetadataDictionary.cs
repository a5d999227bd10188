using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    /// <summary>
    /// This class is a container to store the metadata of Function properties. It automatically
    /// add entries for properties which are not yet added. This case might occur when ProcessingFunction
    /// properties have been built using Reflection.
    /// </summary>
    public class FunctionMetadataDictionary : Dictionary<string, FunctionPropertyMetadata>, INotifyPropertyChanged
    {
        readonly object owner;
        int nextId;

        /// <summary>
        /// Leaves the owner null, so Add then only accepts metadata that already has a default
        /// value; otherwise owner.GetType() throws.
        /// </summary>
        internal FunctionMetadataDictionary()
        {
        }

        internal FunctionMetadataDictionary(object owner)
        {
            this.owner = owner;
        }

        #region INotifyPropertyChanged Members

        PropertyChangedEventHandler propertyChangedDelegate;

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized instance accessors lock on this dictionary, so concurrent subscribe and
            // unsubscribe calls cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { propertyChangedDelegate = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedDelegate, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { propertyChangedDelegate = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedDelegate, value); }
        }

        #endregion

        /// <summary>
        /// Adds a new function property metadata entry.
        /// </summary>
        /// <param name="value">The metadata.</param>
        public new void Add(FunctionPropertyMetadata value)
        {
            // Metadata without a name is dropped without error, because the name is the key.
            if (value == null || String.IsNullOrEmpty(value.Name))
                return;

            // Init default value if neccessary
            if (value.DefaultValue == null)
            {
                var type = owner.GetType();
                var prop = type.GetProperty(value.Name);
                if (prop != null)
                {
                    // Only value-type properties get a default, taken from the owner's current
                    // value at the time of Add; reference-type defaults stay null.
                    if (prop.PropertyType.IsValueType)
                        value.DefaultValue = prop.GetValue(owner, null);
                }
            }

            // Ids follow the order of Add. A duplicate name makes base.Add throw after the counter
            // has advanced, so Ids can have gaps.
            value.Id = nextId++;
            base.Add(value.Name, value);
        }

        /// <summary>
        /// Explicitely triggers the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        public void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate first, so a handler removed on another thread between the null
            // check and the call cannot cause a null invocation.
            var temp = propertyChangedDelegate;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the <see cref="FunctionPropertyMetadata.ValueData"/> of a property with the given name. If no metadata
        /// exists for the property, an instance will be created and stored.
        /// </summary>
        /// <typeparam name="T">Type of the target <see cref="FunctionPropertyMetadata.ValueData"/>.</typeparam>
        /// <param name="name">Property name.</param>
        /// <returns>the value metadata</returns>
        [NotNull]
        public T GetValueMetadata<T>(string name)
            where T : class,new()
        {
            FunctionPropertyMetadata property;
            if (!TryGetValue(name, out property))
            {
                var value = new T();
                // Uses the indexer rather than Add, so a lazily created entry gets no Id and no
                // default-value lookup.
                base[name] = new FunctionPropertyMetadata(name, value);
                return value;
            }

            return property.GetValueMetadata<T>();
        }

        /// <summary>
        /// Gets default value of property. Returns the default of <typeparamref name="T"/> if the
        /// property is unknown or its default value is not of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">type of the value which should be returned</typeparam>
        /// <param name="name">property name.</param>
        /// <returns>stored default value or default of <typeparamref name="T"/></returns>
        public T GetDefaultValue<T>(string name)
        {
            FunctionPropertyMetadata propertyMetadata;
            if (!TryGetValue(name, out propertyMetadata))
                return default(T);

            // A null default fails the is-test, so the result is default(T). A boxed value type
            // must match T exactly; an int default read as long also returns default(T).
            if ((propertyMetadata.DefaultValue is T) == false)
                return default(T);

            return (T)propertyMetadata.DefaultValue;
        }
    }
}
