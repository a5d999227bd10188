using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Xunit;
using Zenlelio.Micro.Analyzing.Measurement;

namespace Tests.Analyzing
{
    /// <summary>
    /// The library's internal point helpers (PointOperations), called through reflection: the
    /// operations on a point change the caller's point.
    /// </summary>
    public class PointOperationsTests
    {
        private static object[] Call(string name, params object[] arguments)
        {
            Type type = typeof(MeasureStatisticSum2).Assembly.GetType("Zenlelio.Micro.Analyzing.PointOperations");
            MethodInfo method = type.GetMethods(BindingFlags.Static | BindingFlags.Public).Single(m => m.Name == name && m.GetParameters().Length == arguments.Length);
            method.Invoke(null, arguments);
            return arguments;
        }

        [Fact]
        public void RotatingAPointTurnsTheCallersPointAroundTheCentre()
        {
            // A quarter turn of (2, 1) around (1, 1) in screen coordinates (y down) gives (1, 0).
            var point = (Point)Call("Rotate", new Point(2.0, 1.0), 1.0, 1.0, Math.PI / 2)[0];

            Assert.Equal(1.0, point.X, 12);
            Assert.Equal(0.0, point.Y, 12);
        }

        [Fact]
        public void TranslatingAndResizingAPointChangeTheCallersPoint()
        {
            var moved = (Point)Call("Translate", new Point(2.0, 1.0), 3.0, 4.0)[0];
            var resized = (Point)Call("Resize", new Point(2.0, 1.0), 3.0, 4.0)[0];

            Assert.Equal(new Point(5.0, 5.0), moved);
            Assert.Equal(new Point(6.0, 4.0), resized);
        }
    }
}
