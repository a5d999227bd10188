using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Processing;

namespace Tests.Acquisition017
{
    public class AutofocusSetupTests
    {
        // A focus map setup keeps the sharpness measure set chosen from the autofocus
        // configuration when an experiment is saved and loaded again.
        [Fact]
        public void FocusMapSetupKeepsItsSharpnessMeasureSetThroughSaveAndLoad()
        {
            var setup = new FocusMapSetup();
            setup.SharpnessMeasureSet = new AutofocusConfigurator().GetSharpnessMeasureSetOrNull("Best");

            IXStorage st = new XStorage("FocusMapSetup");
            ((IXPersistable)setup).SaveToXml(st);
            var loaded = new FocusMapSetup();
            ((IXPersistable)loaded).LoadFromXml(XStorage.Parse(st.StorageElement.ToString()));

            Assert.Equal("Best", loaded.SharpnessMeasureSet.Name);
            Assert.Equal(new[] { ScoreType.HaarGradient, ScoreType.Variance },
                new[] { loaded.SharpnessMeasureSet.SharpnessMeasureList[0].ScoreType, loaded.SharpnessMeasureSet.SharpnessMeasureList[1].ScoreType });
        }

        // A measure stored in the older form, its parameters as Parameter_N attributes, loads
        // with one value per attribute.
        [Fact]
        public void SharpnessMeasureReadsParametersOfTheAttributeForm()
        {
            var measure = new SharpnessMeasure();
            ((IXPersistable)measure).LoadFromXml(XStorage.Parse(
                "<SharpnessMeasure ScoreType=\"Variance\" DecisionWeight=\"2\"><Parameters Parameter_0=\"3\" Parameter_1=\"5\" /></SharpnessMeasure>"));

            Assert.Equal(ScoreType.Variance, measure.ScoreType);
            Assert.Equal(2d, measure.DecisionWeight);
            Assert.Equal(new[] { 3d, 5d }, measure.Parameters);
        }

        // The optimal z distance of a glycerol objective uses glycerol's refractive index.
        [Fact]
        public void GlycerolObjectiveUsesTheRefractiveIndexOfGlycerol()
        {
            Assert.Equal(1.47, OptimalDistanceCalculations.GetRefractiveIndexFromImmersionTypes(ObjectiveImmersionTypes.Glycerine));
            Assert.Equal(0.668 * 1.47 * 0.5 / (0.8 * 0.8),
                OptimalDistanceCalculations.GetOptimalDistanceWidefield(500, 0.8, ObjectiveImmersionTypes.Glycerine), 6);
        }
    }
}
