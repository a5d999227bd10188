/*
 * Hosts the view control for the ViewInfo it is given and keeps one control per view name, so
 * returning to a view reuses the earlier control instead of creating another. Views that share a
 * document use the SharedDocumentView name as the key. They share one control, and only the
 * viewer's CurrentViewName changes. New controls are created through AssemblyAttributeReflector
 * from the ControlSource key and the viewer. On unload, the cached controls are disposed only when
 * the document is gone or disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Utilities.UIAutomation;

namespace Zenlelio.Micro.GUI.Controls
{
    internal class ViewControlCreator : System.Windows.Controls.UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty ViewInfoProperty =
            DependencyProperty.Register("ViewInfo", typeof(ViewInfo), typeof(ViewControlCreator),
                new FrameworkPropertyMetadata(null, OnViewInfoChanged));
        #endregion

        #region Fields
        /// <summary>
        /// Keyed by view name, or by shared document view name; entries are added once and never
        /// removed here.
        /// </summary>
        private readonly Dictionary<string, ViewControl> viewControls = new Dictionary<string, ViewControl>();
        #endregion

        #region Constructor
        public ViewControlCreator()
        {
            Unloaded += OnUnloaded;
        }
        #endregion

        #region Public Properties
        public ViewInfo ViewInfo
        {
            get { return (ViewInfo)GetValue(ViewInfoProperty); }
            set { SetValue(ViewInfoProperty, value); }
        }
        #endregion

        #region Protected Methods
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            // Gives UI automation clients the class name "view creator" for this element.
            return new CustomAutomationPeer(this) { LocalizedClassName = "view creator" };
        }
        #endregion

        #region Event Handlers
        private static void OnViewInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewControlCreator viewControlCreator = d as ViewControlCreator;
            if (viewControlCreator == null)
            {
                return;
            }

            viewControlCreator.UpdateViewControl();
        }

        private void OnUnloaded(object sender, System.EventArgs e)
        {
            // While the document is still alive the cached controls are kept, so a reloaded
            // creator can show them again.
            DocumentBase docBase = ViewInfo == null ? null : ViewInfo.Document as DocumentBase;
            if (docBase == null || docBase.IsDisposed)
            {
                foreach (var disposeable in viewControls.Values.OfType<System.IDisposable>())
                {
                    disposeable.Dispose();
                }
            }
        }
        #endregion

        #region Private Methods
        private void UpdateViewControl()
        {
            if (ViewInfo == null)
            {
                return;
            }

            // Any missing piece clears Content instead of leaving the control of the previous
            // ViewInfo on screen.
            if (string.IsNullOrEmpty(ViewInfo.ControlSource) || ViewInfo.Viewer == null ||
                string.IsNullOrEmpty(ViewInfo.Name))
            {
                Content = null;
                return;
            }

            // for shared views, the name of the shared document should be used rather than the name of the view.
            var sharedSourceViewName = ViewInfo.Name;
            // Example: views "A" and "B" that both name shared view "S" map to key "S". The second
            // reuses the first one's control and only sets CurrentViewName to "B".
            if (!string.IsNullOrEmpty(ViewInfo.SharedDocumentView))
            {
                sharedSourceViewName = ViewInfo.SharedDocumentView;
            }

            // if there is already a view control
            // return it since there is no need
            // to create a new one
            if (viewControls.ContainsKey(sharedSourceViewName))
            {
                ViewControl viewcontrol = viewControls[sharedSourceViewName];
                
                Content = viewcontrol;
                viewcontrol.Viewer.CurrentViewName = ViewInfo.Name;
                return;
            }

            ViewControl viewControl = AssemblyAttributeReflector.Instance.InstanceFromAttributeKey<ViewControl>(
                typeof(ViewControlAttribute), ViewInfo.ControlSource, ViewInfo.Viewer);

            // A failed creation is not cached, so the next ViewInfo change tries again.
            if (viewControl == null)
            {
                Content = null;
                return;
            }

            viewControls.Add(sharedSourceViewName, viewControl);

            // When the created control's Viewer is not ViewInfo.Viewer, the ViewInfo's viewer is
            // assigned as its Source.
            if (viewControl.Viewer != ViewInfo.Viewer)
            {
                viewControl.Source = ViewInfo.Viewer;
            }

            viewControl.Viewer.CurrentViewName = ViewInfo.Name;
            Content = viewControl;
        }
        #endregion
    }
}
