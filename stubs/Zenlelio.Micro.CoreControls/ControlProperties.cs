// Stand-in for ControlProperties of the absent control library Zenlelio.Micro.CoreControls: the binding that a configuration entry's VisibilityBinding path names.
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.CoreControls
{
    public static class ControlProperties
    {
        /// <summary>
        /// Builds a binding to the given property path; null for an empty path. The source is the
        /// given one; when it is null and useApplicationContext is true, the running application's
        /// context (whose properties the configured paths name), else the binding target's
        /// DataContext.
        /// </summary>
        public static Binding GetVisibilityBinding(string path, object source, bool useApplicationContext)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var binding = new Binding { Path = new PropertyPath(path) };
            object bindingSource = source ?? (useApplicationContext ? Zenlelio.Micro.Application.ApplicationContext.Current : null);
            if (bindingSource != null)
            {
                binding.Source = bindingSource;
            }

            return binding;
        }
    }
}
