/*
 * Shows the DeviceManager's target, actual and merged configuration XML in three read-only tabs.
 * The control polls every 200 ms, but only while it is visible. The DispatcherTimer ticks on the
 * UI thread, so TakeSnapshot sets the dependency properties directly and the OneWay bindings in
 * the XAML update the text boxes. The class is registered as a "DiagnosticsControl" plug-in with
 * header "DeviceManager".
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Controls
{
	[PlugIn ("DiagnosticsControl")]
	[PlugInMetadata ("Header", "DeviceManager")]
	public partial class DeviceManagerWatcherControl : UserControl
	{
        public string ActualParametersXml
        {
            get { return (string)GetValue(ActualParametersXmlProperty); }
            set { SetValue(ActualParametersXmlProperty, value); }
        }

        /// <summary>
        /// The empty-string default keeps the text boxes blank until the first tick.
        /// </summary>
        public static readonly DependencyProperty ActualParametersXmlProperty = DependencyProperty.Register("ActualParametersXml", typeof(string), typeof(DeviceManagerWatcherControl), new UIPropertyMetadata(""));

        public string TargetParametersXml
        {
            get { return (string)GetValue(TargetParametersXmlProperty); }
            set { SetValue(TargetParametersXmlProperty, value); }
        }

        public static readonly DependencyProperty TargetParametersXmlProperty = DependencyProperty.Register("TargetParametersXml", typeof(string), typeof(DeviceManagerWatcherControl), new UIPropertyMetadata(""));

        public string ConfigurationXml
        {
            get { return (string)GetValue(ConfigurationXmlProperty); }
            set { SetValue(ConfigurationXmlProperty, value); }
        }

        public static readonly DependencyProperty ConfigurationXmlProperty = DependencyProperty.Register("ConfigurationXml", typeof(string), typeof(DeviceManagerWatcherControl), new UIPropertyMetadata(""));

        /// <summary>
        /// Created in a field initializer on the constructing thread, so its Tick runs on that
        /// thread's dispatcher.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        public DeviceManagerWatcherControl()
		{
			InitializeComponent();

            // The timer is configured here but not started; the first snapshot comes one interval
            // after the control becomes visible.
            timer.Interval = TimeSpan.FromMilliseconds(200);
            timer.Tick += new EventHandler(timer_Tick);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            TakeSnapshot();
        }


        /// <summary>
        /// Stopping the timer when hidden keeps the three XML queries from running while nobody can
        /// see the panel.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
        }

        private void TakeSnapshot()
        {
            var sw = Stopwatch.StartNew();

            // The three calls are separate, so the three texts may reflect slightly different
            // moments.
            TargetParametersXml = DeviceManager.Instance.GetTargetParameterGroupXml();
            ActualParametersXml = DeviceManager.Instance.GetActualParameterGroupXml();
            ConfigurationXml = DeviceManager.Instance.GetMergedConfigurationXml();

            sw.Stop();
        }
    }
}
