using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Tests.Analyzing
{
    /// <summary>
    /// Analysis settings, tiling and the pixel classifier: a cloned step is saved like the loaded
    /// one, a tile hull is clipped to a clip rectangle that does not start at the origin, a particle
    /// size that raises the tile size is kept, and fuzzy c-means learns separate centres for more
    /// than three classes.
    /// </summary>
    public class AnalysisCoreTests
    {
        [Fact]
        public void ClonedStepKeepsTheElementsItDoesNotHandle()
        {
            const string xml = "<AnalysisStep Name=\"Segmentation\"><MustExecute>true</MustExecute>"
                + "<IsInteractive>false</IsInteractive><Tolerance>7</Tolerance></AnalysisStep>";
            var step = new AnalysisStep().LoadFromXmlString(xml);

            var clone = (AnalysisStep)step.Clone();

            Assert.Equal(step.GetUnformattedXmlString("AnalysisStep"), clone.GetUnformattedXmlString("AnalysisStep"));
        }

        [Fact]
        public void InflatedRectangleIsClippedToTheRightAndBottomEdgesOfTheClipRectangle()
        {
            // Common is internal; FrameTiles1 grows each tile hull through it.
            MethodInfo inflate = typeof(AnalysisStep).Assembly.GetType("Zenlelio.Micro.Analyzing.Common")
                .GetMethod("Inflate", BindingFlags.Public | BindingFlags.Static);

            var clip = new Int32Rect(100, 100, 50, 50);
            var result = (Int32Rect)inflate.Invoke(null, new object[] { new Int32Rect(120, 120, 10, 10), clip, 5 });

            Assert.Equal(new Int32Rect(115, 115, 20, 20), result);
        }

        /// <summary>
        /// In an application domain of its own, as InteractiveMeasurementTests: in the test host's
        /// domain an earlier test has left the viewer type of AnalysisTiling's field unloadable.
        /// </summary>
        [Fact]
        public void TileSizeRaisedForAParticleSizeKeepsThatParticleSize()
        {
            AppDomain domain = AppDomain.CreateDomain("AnalysisCoreTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                ((TilingRun)domain.CreateInstanceAndUnwrap(typeof(TilingRun).Assembly.FullName, typeof(TilingRun).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public sealed class TilingRun : MarshalByRefObject
        {
            public void Run()
            {
                var setting = new Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting
                {
                    TilingMode = Zenlelio.Micro.Analyzing.Regions.ImageAnalysisTilingMode.Tiling,
                    TileSize = 1000,
                };
                var tiling = new Zenlelio.Micro.Analyzing.ViewModels.AnalysisTiling { ImageAnalysisSetting = setting };

                // Five times 300 is more than the tile size of 1000, so the tile size goes to 1500.
                tiling.MaxParticleSize = 300;

                Assert.Equal(1500, tiling.TileSize);
                Assert.Equal(300, tiling.MaxParticleSize);
            }
        }

        [Fact]
        public void FuzzyCMeansFindsFourSeparateCentres()
        {
            // ClassifierFCM is internal; the pixel classifier segmenter learns its centres through Learn.
            Type fcmType = typeof(AnalysisStep).Assembly.GetType("Zenlelio.Micro.Analyzing.Classify.ClassifierFCM");
            object fcm = Activator.CreateInstance(fcmType, true);

            double[] centres = { 0.0, 100.0, 200.0, 300.0 };
            var samples = new MyMatrix(centres.Length * 3, 1);
            for (int i = 0; i < samples.RowCount; i++)
                samples[i][0] = centres[i / 3] + (i % 3) - 1;

            fcmType.GetMethod("Learn").Invoke(fcm, new object[] { samples, centres.Length });
            var means = (MyMatrix)fcmType.GetProperty("Means").GetValue(fcm);

            double[] learned = Enumerable.Range(0, means.RowCount).Select(r => means[r][0]).OrderBy(v => v).ToArray();
            Assert.Equal(centres.Length, learned.Length);
            Assert.True(learned[learned.Length - 1] - learned[0] > 100.0, string.Join(", ", learned));
        }
    }
}
