/*
 * Exercises the event providers behind the AIM display and image viewer event interfaces against a
 * fake COM display. Display implements IConnectionPointContainer and hands out one Point per
 * requested interface GUID, creating it on the first request. Each Point stores advised sinks
 * under increasing cookies and fails the test if Unadvise names an unknown cookie. A test builds a
 * provider through Provider, subscribes handlers, finds the point for the event interface, and
 * calls the sink methods directly, as the display would, to see which handlers run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using AimFcsDisplay40;
using AimImageViewer40;
using Xunit;

namespace Tests.Aim
{
    /// <summary>
    /// The AIM display and image viewer events: a host that subscribes to an event of a display gets a
    /// sink advised at the display's connection point for the event interface, and the display's call
    /// on that sink reaches the host's handler.
    /// </summary>
    public class AimDisplayEventTests
    {
        /// <summary>
        /// A display's connection points: the one it is asked for records the sinks advised to it.
        /// </summary>
        private class Display : IConnectionPointContainer
        {
            /// <summary>
            /// Keyed by the interface GUID passed to FindConnectionPoint, so a test can look up the
            /// point of one event interface.
            /// </summary>
            public readonly Dictionary<Guid, Point> Points = new Dictionary<Guid, Point>();

            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
            {
                throw new NotSupportedException();
            }

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
            {
                Point point;
                if (!Points.TryGetValue(riid, out point))
                {
                    // Later requests for the same GUID get this same point, so all sinks for one
                    // interface gather in one place.
                    Points[riid] = point = new Point();
                }
                ppCP = point;
            }
        }

        private class Point : IConnectionPoint
        {
            public readonly Dictionary<int, object> Sinks = new Dictionary<int, object>();
            /// <summary>
            /// Cookies start at 100 and only grow, so every advised sink gets a distinct cookie.
            /// </summary>
            private int next = 100;

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                pdwCookie = next++;
                Sinks[pdwCookie] = pUnkSink;
            }

            public void Unadvise(int dwCookie)
            {
                // Remove returns false for a cookie missing from the table, which fails the test,
                // so removing a handler must unadvise the exact sink it advised.
                Assert.True(Sinks.Remove(dwCookie), "unadvised with an unknown cookie");
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotSupportedException();
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                throw new NotSupportedException();
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The event provider that the runtime puts behind a display's event interface.
        /// </summary>
        private static T Provider<T>(Type anchor, string name, Display display)
        {
            // The provider type is looked up by name in its event interface's own assembly and
            // namespace, and it is built with the fake container as its single constructor
            // argument.
            Type provider = anchor.Assembly.GetType(anchor.Namespace + "." + name, true);
            return (T)Activator.CreateInstance(provider, new object[] { display });
        }

        [Fact]
        public void TheHostHearsTheTableChangeThatTheDisplayFires()
        {
            var display = new Display();
            var table = Provider<_IAimFcsDisplayTableEvents_Event>(typeof(_IAimFcsDisplayTableEvents), "_IAimFcsDisplayTableEvents_EventProvider", display);
            int changes = 0;

            table.Changed += () => changes++;

            // Subscribing is what makes the provider find the connection point and advise a sink,
            // so exactly one point, the one for the table event interface, must exist afterwards.
            Point point = Assert.Single(display.Points, p => p.Key == typeof(_IAimFcsDisplayTableEvents).GUID).Value;
            var sink = (_IAimFcsDisplayTableEvents)Assert.Single(point.Sinks).Value;
            sink.Changed();
            Assert.Equal(1, changes);
        }

        [Fact]
        public void EachFitParameterHandlerHasItsOwnSinkAndHearsOnlyItsEvent()
        {
            var display = new Display();
            var fit = Provider<_IAimFcsDisplayFitParametersEvents_Event>(typeof(_IAimFcsDisplayFitParametersEvents), "_IAimFcsDisplayFitParametersEvents_EventProvider", display);
            var heard = new List<string>();

            fit.FitStarted += () => heard.Add("fit");
            fit.ButtonStateChanged += () => heard.Add("buttons");

            Point point = Assert.Single(display.Points, p => p.Key == typeof(_IAimFcsDisplayFitParametersEvents).GUID).Value;
            Assert.Equal(2, point.Sinks.Count);
            // Both sinks receive ButtonStateChanged, yet only the buttons handler runs, once, so
            // each sink forwards only the event it was advised for.
            foreach (_IAimFcsDisplayFitParametersEvents sink in point.Sinks.Values)
            {
                sink.ButtonStateChanged();
            }
            Assert.Equal(new[] { "buttons" }, heard);
        }

        [Fact]
        public void RemovingOneOfTwoHandlersUnadvisesOnlyItsSink()
        {
            var display = new Display();
            var context = Provider<_IAimImageViewerContextEvents_Event>(typeof(_IAimImageViewerContextEvents), "_IAimImageViewerContextEvents_EventProvider", display);
            int first = 0, second = 0;
            _IAimImageViewerContextEvents_CropEventHandler firstHandler = () => first++;

            context.Crop += firstHandler;
            context.Crop += () => second++;
            // Removing the first handler must unadvise only its own sink, leaving the second
            // handler's sink as the single one.
            context.Crop -= firstHandler;

            Point point = Assert.Single(display.Points, p => p.Key == typeof(_IAimImageViewerContextEvents).GUID).Value;
            var sink = (_IAimImageViewerContextEvents)Assert.Single(point.Sinks).Value;
            sink.Crop();
            Assert.Equal(0, first);
            Assert.Equal(1, second);
        }
    }
}
