/*
 * Sends images, point sets and x/y series to a Show method on a Plot type in a separately built
 * test assembly, found by reflection, so they can be viewed while debugging. Each public Plot
 * overload is marked Conditional("DEBUG"), so calls to it are removed from builds compiled without
 * that symbol. When a call is kept, it passes its PlotCore counterpart to OnDispatcher, which
 * makes the plot always run on a thread that has a WPF dispatcher. Every PlotCore call reloads the
 * type through GetPlotType and picks the Show overload by its exact parameter types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;

namespace Zenlelio.Micro.Processing.Debugging
{
	/// <summary>
	/// A helper class for debugging.<br />
	/// Use this code in <b>debug build only</b>! It uses reflection to plot images and does not have version checking.
	/// </summary>
	internal static class DebugHelper
	{
		[Conditional("DEBUG")]
		public static void Plot(Image3d image)
		{
			OnDispatcher(() => PlotCore(image));
		}

		[Conditional("DEBUG")]
		public static void Plot(IEnumerable<Point> points)
		{
			OnDispatcher(() => PlotCore(points));
		}

		[Conditional("DEBUG")]
		public static void Plot(IEnumerable<double> x, IEnumerable<double> y)
		{
			OnDispatcher(() => PlotCore(x, y));
		}

		[Conditional("DEBUG")]
		public static void Plot(Image2d image)
		{
			OnDispatcher(() => PlotCore(image));
		}

		[Conditional("DEBUG")]
		public static void Plot(IImage image)
		{
			OnDispatcher(() => PlotCore(image));
		}

		#region Use Zenlelio.Micro.Tests.Plot
		private static void PlotCore(IImage image)
		{
			Type plotType = GetPlotType();

			// Pass image to plot utility
			MethodInfo m = plotType.GetMethod("Show", new[] { typeof(ImageDocument), typeof(SubsetBounds), typeof(bool), typeof(int), typeof(int) });
			// A document for an IImage is built through the image's accessor, and its name is the
			// image's ToString text, or empty if that text is null.
			var doc = image.CreateAccessor().CreateDocument();
			doc.Name = image + "";

			m.Invoke(null, new object[] { doc, null, true, int.MaxValue, int.MaxValue });
		}

		/// <summary>
		/// Makes sure the operation invokes in the UI thread.
		/// </summary>
		/// <param name="action"></param>
		private static void OnDispatcher(Action action)
		{
			// The current thread already runs a dispatcher context, so the action runs directly.
			if (SynchronizationContext.Current is DispatcherSynchronizationContext)
			{
				action();
			}
			else if (Application.Current != null && Application.Current.Dispatcher != null)
			{
				// A running WPF application exists, so the action is marshalled synchronously to
				// its dispatcher and the caller blocks until it returns.
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, action);
			}
			else
			{
				// There is no application dispatcher, so a temporary STA thread with its own
				// dispatcher loop runs the action and is then shut down.
				using (var wait = new ManualResetEvent(false))
				{
					DispatcherFrame frame = null;
					Exception error = null;
					var t = new Thread(() =>
					{
						SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

						// We need to set it in the run event handler. Otherwise BeginInvoke would run the event before the application starts running.
						Action showAction = () =>
						{
							try
							{
								action();
							}
							catch (Exception ex)
							{
								error = ex;
							}
							finally
							{
								wait.Set();
							}
						};
						// The queued action only runs once PushFrame starts pumping, and frame is
						// assigned before that, so frame is already set when wait is signalled.
						Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, showAction);

						frame = new DispatcherFrame();
						// PushFrame blocks this thread and pumps messages until frame.Continue
						// becomes false.
						Dispatcher.PushFrame(frame);
					});

					// WPF windows need a single-threaded apartment, and the apartment state must
					// be set before Start.
					t.SetApartmentState(ApartmentState.STA);
					t.Start();

					// The caller blocks until the action has run. Clearing Continue then lets
					// PushFrame return, so that Join can complete.
					wait.WaitOne();
					if (frame != null)
					{
						frame.Continue = false;
					}

					t.Join();
					if (error != null)
					{
						ExceptionDispatchInfo.Capture(error).Throw();
					}
				}
			}
		}

		private static void PlotCore(IEnumerable<double> x, IEnumerable<double> y)
		{
			Type plotType = GetPlotType();

			// Pass image to plot utility
			var doubleEnumerable = typeof(IEnumerable<double>);
			MethodInfo m = plotType.GetMethod("Show", new[] { doubleEnumerable, doubleEnumerable });
			m.Invoke(null, new object[] { x, y });
		}

		private static void PlotCore(IEnumerable<Point> points)
		{
			Type plotType = GetPlotType();

			// Pass image to plot utility
			MethodInfo m = plotType.GetMethod("Show", new[] { typeof(IEnumerable<Point>) });
			m.Invoke(null, new object[] { points });
		}

		private static void PlotCore(Image2d image)
		{
			Type plotType = GetPlotType();

			// Pass image to plot utility
			MethodInfo m = plotType.GetMethod("Show", new[] { typeof(ImageDocument), typeof(SubsetBounds), typeof(bool), typeof(int), typeof(int) });
			m.Invoke(null, new object?[] { CreateDocument(image), null, true, int.MaxValue, int.MaxValue });
		}

		private static ImageDocument CreateDocument(Image2d image)
		{
			ImageDocument document = image.CreateDocument();
			document.Name = image + "";
			return document;
		}

		private static void PlotCore(Image3d image)
		{
			Type plotType = GetPlotType();

			// Pass image to plot utility
			MethodInfo showMethod = plotType.GetMethod("Show", new[] { typeof(Image3d) });
			showMethod.Invoke(null, new object[] { image });
		}

		/// <summary>
		/// The folder comes from the ZIS_HOME environment variable, with a fixed folder as the
		/// fallback, and the assembly is loaded on every call. A missing file makes LoadFrom throw.
		/// A missing type returns null, and the callers then fail on GetMethod.
		/// </summary>
		private static Type GetPlotType()
		{
			// Look for Zenlelio.Micro.Tests.Plot, which is stored in the test library.
			string home = Environment.GetEnvironmentVariable("ZIS_HOME") ?? @"D:\ZIS";
			string libraryPath = Path.Combine(home, "Main", "ReferenceAssemblies", "Zenlelio.Micro.Processing.Tests.dll");
			Assembly libraryWithPlot = Assembly.LoadFrom(libraryPath);

			// Grab type of Zenlelio.Micro.Tests.Plot
			Type plotType = libraryWithPlot.GetType("Zenlelio.Micro.Tests.Plot");
			return plotType;
		}
		#endregion
	}
}
