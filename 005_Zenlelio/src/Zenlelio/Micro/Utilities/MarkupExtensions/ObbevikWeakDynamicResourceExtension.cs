/*
 * A markup extension that resolves a resource by key and keeps the target up to date through an
 * updater that holds the target only weakly. ProvideValue checks the target with Helper, creates
 * an updater for the target dependency object and property, and returns the value the updater
 * found. ResourceUpdatedEventManager is a single, lazily created instance that holds updaters as
 * listeners; RaiseResourcesUpdatedEvent tells each one to look up its resource again and set it on
 * its target. The type converter lets the extension be written out as a call to the constructor
 * that takes the resource key.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design.Serialization;

namespace Zenlelio.Micro.Utilities.MarkupExtensions
{
    [TypeConverter(typeof(ObbevikWeakDynamicResourceExtensionConverter))]
    [MarkupExtensionReturnType(typeof(object))]
    public class ObbevikWeakDynamicResourceExtension : MarkupExtension
    {
        private object _resourceKey;

        public ObbevikWeakDynamicResourceExtension()
        {
        }

        public ObbevikWeakDynamicResourceExtension(object resourceKey)
        {
            if (resourceKey == null)
            {
                throw new ArgumentNullException("resourceKey");
            }
            _resourceKey = resourceKey;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (ResourceKey == null)
            {
                // The key is required; the parameterless constructor leaves it null until
                // ResourceKey is set.
                throw new InvalidOperationException(SR.Get(SRID.MarkupExtensionResourceKey));
            }

            if (serviceProvider != null)
            {
                DependencyObject targetDependencyObject;
                DependencyProperty targetDependencyProperty;

                IProvideValueTarget provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
                Helper.CheckCanReceiveMarkupExtension(this, provideValueTarget, out targetDependencyObject, out targetDependencyProperty);

                // When the target isn't a dependency property, the target object is null, the
                // updater finds nothing and null is returned; its listener stays registered until
                // the next list cleanup drops it.
                ObbevikWeakDynamicResourceUpdater zwdru = ObbevikWeakDynamicResourceUpdater.Create(_resourceKey, targetDependencyObject, targetDependencyProperty);
                return zwdru.currentResource;
            }
            // Without a service provider there is no target to bind, so nothing is looked up.
            return null;
        }

        [ConstructorArgument("resourceKey")]
        public object ResourceKey
        {
            get { return _resourceKey; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _resourceKey = value;
            }
        }
    }

    public class ResourceUpdatedEventManager
    {
        /// <summary>
        /// Listeners are held by strong references until removed; updaters themselves keep only a
        /// weak reference to their targets.
        /// </summary>
        private List<IWeakEventListener> listeners = new List<IWeakEventListener>();
        private static ResourceUpdatedEventManager _instance;

        private ResourceUpdatedEventManager()
        {
        }

        public static void RaiseResourcesUpdatedEvent()
        {
            // Deliver our own custom event.
            CurrentManager.DeliverEvent(null, EventArgs.Empty);
        }

        private void DeliverEvent(object sender, EventArgs eventArgs)
        {
            // Iterates over a copy because listeners can be removed while the event is being
            // delivered, since updaters clean the list during their lookup.
            foreach (IWeakEventListener listener in listeners.ToArray())
            {
                listener.ReceiveWeakEvent(typeof(ResourceUpdatedEventManager), sender, eventArgs);
            }
        }

        /// <summary>
        /// Add a specific listener.  The listener is expected to handle the weak event itself.
        /// </summary>
        public static void AddListener(IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(listener);
        }

        public static void RemoveListener(IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(listener);
        }

        private void ProtectedAddListener(IWeakEventListener listener)
        {
            listeners.Add(listener);
        }

        private void ProtectedRemoveListener(IWeakEventListener listener)
        {
            listeners.Remove(listener);
        }

        private static ResourceUpdatedEventManager CurrentManager
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ResourceUpdatedEventManager();
                }
                return _instance;
            }
        }

    }

    public class ObbevikWeakDynamicResourceExtensionConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
        }

        [System.Security.SecurityCritical]
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Other destination types go to the base converter.
            if (destinationType != typeof(InstanceDescriptor))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            ObbevikWeakDynamicResourceExtension dynamicResourceExtension = value as ObbevikWeakDynamicResourceExtension;
            if (dynamicResourceExtension == null)
            {
                throw new ArgumentException(SR.Get(SRID.MustBeOfType, "value", "ObbevikWeakDynamicResourceExtension"), "value");
            }

            // The descriptor rebuilds the extension through the one-argument constructor with the
            // current ResourceKey.
            ConstructorInfo ctorInfo = typeof(ObbevikWeakDynamicResourceExtension).GetConstructor(new Type[] { typeof(object) });
            return new InstanceDescriptor(ctorInfo, new object[] { dynamicResourceExtension.ResourceKey });
        }
    }
}
