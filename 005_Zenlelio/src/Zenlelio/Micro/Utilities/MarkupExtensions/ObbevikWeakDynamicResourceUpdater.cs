/*
 * Links one target dependency property to one resource key. It looks up the resource on creation
 * and again on each resources-updated event, then writes it to the target, which it reaches only
 * through a weak reference. All updaters are kept in a static list. Cleanups remove entries whose
 * target has been collected from that list and from the event manager; they run on every lookup
 * and when the list outgrows a moving threshold.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro.Utilities.MarkupExtensions
{
    internal class ObbevikWeakDynamicResourceUpdater : IWeakEventListener
    {
        private static List<ObbevikWeakDynamicResourceUpdater> existingUpdaters = new List<ObbevikWeakDynamicResourceUpdater>();
        private WeakReference _targetObject;
        private DependencyProperty _targetProperty;
        private object _resourceKey;
        internal object currentResource;
        /// <summary>
        /// Starts at 0, so the first Create runs a cleanup; afterwards it is the live count plus
        /// 20.
        /// </summary>
        private static int nextCleanupAt = 0;

        internal ObbevikWeakDynamicResourceUpdater(object resourceKey, DependencyObject target, DependencyProperty targetProperty)
        {
            _resourceKey = resourceKey;
            // Weak, so the updater does not keep the target alive; a null target yields a
            // reference that is never alive.
            _targetObject = new WeakReference(target, false);
            _targetProperty = targetProperty;
            UpdateResource();
            ResourceUpdatedEventManager.AddListener(this);
        }

        /// <summary>
        /// Always reports the event as handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            UpdateTarget();
            return true;
        }

        private DependencyObject TargetObject
        {
            get
            {
                if (_targetObject.IsAlive)
                    return _targetObject.Target as DependencyObject;
                return null;
            }
        }

        private void UpdateTarget()
        {
            DependencyObject obj = TargetObject;
            if (obj == null)
                return;

            UpdateResource();
            // TryFindResource returns null when the key is not found, so the property is then set
            // to null.
            obj.SetValue(_targetProperty, currentResource);
        }

        private void UpdateResource()
        {
            // Cleanup runs on every lookup too, so dead updaters also go away during update
            // events.
            CleanList();
            DependencyObject obj = TargetObject;
            if (obj == null)
                return;

            // FrameworkElement and FrameworkContentElement targets search their own resources;
            // other targets fall back to the application resources.
            FrameworkElement element = obj as FrameworkElement;
            FrameworkContentElement contentElement = obj as FrameworkContentElement;
            // When there is no element, content element or application to search, currentResource
            // keeps its previous value.
            if (element != null)
                currentResource = element.TryFindResource(_resourceKey);
            else if (contentElement != null)
                currentResource = contentElement.TryFindResource(_resourceKey);
            else if (System.Windows.Application.Current != null)
                currentResource = System.Windows.Application.Current.TryFindResource(_resourceKey);
        }

        internal static ObbevikWeakDynamicResourceUpdater Create(object resourceKey, DependencyObject targetDependencyObject, DependencyProperty targetDependencyProperty)
        {
            // For example, a cleanup that leaves 5 live updaters sets the threshold to 25, so the
            // next cleanup from Create runs once 25 updaters are listed.
            if (existingUpdaters.Count >= nextCleanupAt)
            {
                CleanList();
            }

            ObbevikWeakDynamicResourceUpdater updater = new ObbevikWeakDynamicResourceUpdater(resourceKey, targetDependencyObject, targetDependencyProperty);

            existingUpdaters.Add(updater);
            return updater;
        }

        internal static void CleanList()
        {
            List<ObbevikWeakDynamicResourceUpdater> pendingList = new List<ObbevikWeakDynamicResourceUpdater>();

            foreach (ObbevikWeakDynamicResourceUpdater existingUpdater in existingUpdaters)
            {
                // Collect the dead ones first.

                if (!existingUpdater._targetObject.IsAlive)
                {
                    pendingList.Add(existingUpdater);
                }
            }

            // Clean up the list.  The dead ones are removed in a second pass so that
            // the collection is not modified while it is being enumerated.

            foreach (ObbevikWeakDynamicResourceUpdater pending in pendingList)
            {
                existingUpdaters.Remove(pending);
                ResourceUpdatedEventManager.RemoveListener(pending);
            }

            nextCleanupAt = existingUpdaters.Count + 20;
        }
    }
}
