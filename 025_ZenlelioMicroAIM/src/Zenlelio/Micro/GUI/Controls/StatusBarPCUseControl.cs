/*
 * A dispatcher timer fires every two seconds and samples this process's CPU time, the available
 * physical memory and the free space on ready fixed drives. It writes the three values into data
 * sources looked up by name in the application's object namespace.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Win32;

using Zenlelio.Micro.App;

namespace Zenlelio.Micro.GUI.Controls
{
	/// <summary>
	/// Interaction logic for StatusBarPCUseControl.xaml
	/// </summary>
	public partial class StatusBarPCUseControl : UserControl
	{
		public StatusBarPCUseControl()
		{
			status_CPUUsage = Zenlelio.Micro.App.ObbevikApplication.Current.ObjectNamespace["StatusBar.CPUUsage"] as IZisDataSource;
			status_FreeHD =  Zenlelio.Micro.App.ObbevikApplication.Current.ObjectNamespace["StatusBar.FreeHD"] as IZisDataSource;
			status_FreeRam =  Zenlelio.Micro.App.ObbevikApplication.Current.ObjectNamespace["StatusBar.FreeRam"] as IZisDataSource;
			
			this.InitializeComponent();

			timer.Interval = new TimeSpan(0, 0, 2);
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();
		}

		DispatcherTimer timer = new DispatcherTimer();
		TimeSpan oldTotalCPU = new TimeSpan();
		IZisDataSource status_CPUUsage;
		IZisDataSource status_FreeHD;
		IZisDataSource status_FreeRam;
        
		double cpuUsagePercent;

		void timer_Tick(object sender, EventArgs e)
		{
			//Current process
			Process process = Process.GetCurrentProcess();

			//CPU Usage
			TimeSpan currentTotalCPU = process.TotalProcessorTime;
			process.Dispose();
			// The first tick only records a baseline, so the reported CPU usage stays 0 until the
			// second tick.
			if (oldTotalCPU.TotalSeconds > 0)
			{
				double d = currentTotalCPU.TotalSeconds - oldTotalCPU.TotalSeconds;
				// Process CPU seconds over the interval as a percentage: 1.5 s used in a 2 s
				// interval gives 75, and with several cores busy the value can exceed 100.
				cpuUsagePercent = (d / timer.Interval.TotalSeconds) * 100;
			}

			API.MEMORYSTATUS mem = new API.MEMORYSTATUS();
			API.GlobalMemoryStatus(mem);
			status_FreeRam.DoubleValue = mem.dwAvailPhys;
		
			oldTotalCPU = currentTotalCPU;

			status_CPUUsage.DoubleValue = cpuUsagePercent;

			//Drive info:
			DriveInfo[] driveInfo = DriveInfo.GetDrives();
			// Free space in bytes summed over fixed drives that are ready, so removable, network
			// and not-ready drives are left out.
			double sum = 0;
			foreach(DriveInfo d in driveInfo)
			{
				if(d.DriveType == DriveType.Fixed && d.IsReady)
				{
					sum += d.AvailableFreeSpace;
				}
			}
			status_FreeHD.DoubleValue = sum;
		}
	}
}
