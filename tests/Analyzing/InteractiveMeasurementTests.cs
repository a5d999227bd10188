using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;

namespace Tests.Analyzing
{
    /// <summary>
    /// Interactive measurement: results saved with the measurements load back, and the low-cost
    /// path of the active contour reaches an end point in the far half of the last pixel.
    /// </summary>
    public class InteractiveMeasurementTests
    {
        [Fact]
        public void AResultSavedWithoutValueLoadsBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "InteractiveMeasurementTests.MeasureResult.xml");
            new MeasureResult("Area", null, "µm²").SaveToXmlFile("MeasureResult", file);

            var loaded = new MeasureResult().LoadFromXmlFile(file);

            Assert.Equal("Area", loaded.Name);
            Assert.Null(loaded.Value);
            Assert.Equal("µm²", loaded.Unit);
        }

        /// <summary>
        /// In an application domain of its own, as ThresholdInteractiveViewModelTests: Mono now and
        /// then failed the interactive measurer's type loads in the test host's domain.
        /// </summary>
        [Fact]
        public void ALowCostPathEndsAtTheLastPixelWhenTheEndPointRoundsPastIt()
        {
            AppDomain domain = AppDomain.CreateDomain("InteractiveMeasurementTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                ((LowCostPathRun)domain.CreateInstanceAndUnwrap(typeof(LowCostPathRun).Assembly.FullName, typeof(LowCostPathRun).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public sealed class LowCostPathRun : MarshalByRefObject
        {
            public void Run()
            {
                var image = new ImageDocument();
                image.Initialize(PixelType.Gray8, 8, 6);
                var path = new List<Point>();

                FeatureMeasurer.MeasureLowCostPath(image.CreateAccessor(), new Point(0, 0), new Point(7.6, 5.6), path);

                // The end point rounds to (8, 6), past the image; the path ends at its last pixel.
                Assert.NotEmpty(path);
                Assert.Equal(new Point(7, 5), path[path.Count - 1]);
            }
        }

        [Fact]
        public void ALowCostPathEndsAtItsEndPoint()
        {
            AppDomain domain = AppDomain.CreateDomain("InteractiveMeasurementTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                ((LowCostPathToEndPointRun)domain.CreateInstanceAndUnwrap(typeof(LowCostPathToEndPointRun).Assembly.FullName, typeof(LowCostPathToEndPointRun).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public sealed class LowCostPathToEndPointRun : MarshalByRefObject
        {
            public void Run()
            {
                var image = new ImageDocument();
                image.Initialize(PixelType.Gray8, 8, 6);
                var path = new List<Point>();

                FeatureMeasurer.MeasureLowCostPath(image.CreateAccessor(), new Point(1, 1), new Point(4, 3), path);

                // The start pixel is left out, and the last point is the end point's pixel.
                Assert.NotEmpty(path);
                Assert.Equal(new Point(4, 3), path[path.Count - 1]);
            }
        }
    }
}
