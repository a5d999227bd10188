namespace Zenlelio.Micro
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Resolves objects from the Zenlelio.Micro.Resources assembly by "assembly;type" source
    /// strings.
    /// </summary>
    public static class ResourceLocator
    {
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We do not want to raise an exception because of an wrong resource string!")]
        public static FrameworkElement CreateIcon(string name)
        {
            // The name is appended to the Icons namespace, e.g. "Save" gives
            // "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.Save".
            object obj = Helpers.UIElementFromSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons." + name);

            FrameworkElement retObj = obj as FrameworkElement;

            if (retObj == null)
            {
                // An icon that doesn't resolve to a FrameworkElement becomes a placeholder showing
                // "X", so callers never receive null.
                retObj = new UserControl() { Content = "X" };
                //this suppresses the Xaml lint ERROR-type hard crash
                //caused by dynamically embedding UserControl in testapp
                retObj.Uid = "Icon_" + name + "_ResourcesUid";
            }

            return retObj;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We do not want to raise an exception because of an wrong resource string!")]
        public static object CreateObject(string name)
        {
            object obj = null;
            try
            {
                // Any failure is logged and null is returned, so callers must handle null.
                obj = Helpers.ObjectFromSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources." + name);
            }
            catch (Exception ex)
            {
                Diagnostics.LocalEventLog.Instance.Add(Diagnostics.LocalEventType.Error, ex);
            }

            return obj;
        }
    }
}
