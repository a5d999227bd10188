/*
 * Tests the slide scanner's optical data per objective. Each test loads it from the shared Stored
 * fragment, which holds two objectives at positions 0 and 1 with their focus, centre, scaling and
 * draft scaling, plus rotation, direction and flags. The tests then either save and reload it, or
 * apply a parfocality string to it.
 */
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Tests.Acquisition017
{
    public class SlideScannerOpticalDataTests
    {
        /// <summary>
        /// MtbParfocalString holds one triple per objective position (focus, centre X, centre Y),
        /// separated by pipes and written with commas as decimal points.
        /// </summary>
        private const string Stored =
            "<OpticalData Rotation=\"0.25\" DirX=\"-1\" HaveScaling=\"true\" HaveRotation=\"true\" MtbParfocalString=\"0|0|0|12,5|3|-4\">" +
            "<ObjectiveConfiguration_0 FocusPosition=\"100\" CenterX=\"1\" CenterY=\"2\" ExposureTime=\"20\">" +
            "<Objective Position=\"0\" Name=\"Plan 10x\" Magnification=\"10\" /><DraftScaling ScaleX=\"1.3\" ScaleY=\"1.31\" /><Scaling ScaleX=\"0.65\" ScaleY=\"0.66\" />" +
            "</ObjectiveConfiguration_0>" +
            "<ObjectiveConfiguration_1 FocusPosition=\"112.5\">" +
            "<Objective Position=\"1\" Name=\"Plan 40x\" Magnification=\"40\" /><DraftScaling ScaleX=\"0.33\" ScaleY=\"0.33\" /><Scaling ScaleX=\"0.16\" ScaleY=\"0.17\" />" +
            "</ObjectiveConfiguration_1>" +
            "</OpticalData>";

        // The calibration the wizard keeps per objective is written and read back unchanged.
        [Fact]
        public void CalibrationSurvivesSaveAndLoad()
        {
            var array = new SlideScannerOpticalArray();
            array.LoadFromXml(XStorage.Parse(Stored));
            // The edit comes after loading, so the round trip must carry a changed value and
            // cannot just echo the fragment.
            array[1].CenterX = 3;

            // The root node comes from the class itself, so the reload finds the elements where
            // SaveToXml put them.
            var st = new XStorage(SlideScannerOpticalArray.RootNode);
            array.SaveToXml(st);
            var loaded = new SlideScannerOpticalArray();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            Assert.Equal(2, loaded.Count);
            Assert.Equal(0.25, loaded.Rotation);
            Assert.Equal(-1, loaded.DirX);
            Assert.True(loaded.HaveScaling);
            Assert.Equal("Plan 40x", loaded[1].Name);
            Assert.Equal(40, loaded[1].Magnification);
            Assert.Equal(112.5, loaded[1].FocusPosition);
            Assert.Equal(3, loaded[1].CenterX);
            // ScaleX 0.65 comes from Scaling and DraftScaleY 1.31 from DraftScaling, so the two
            // elements must not be mixed up.
            Assert.Equal(0.65, loaded[0].ScaleX);
            Assert.Equal(1.31, loaded[0].DraftScaleY);
        }

        // The stand's parfocality string gives focus and centre per objective position, commas as
        // decimal points, and skips the triple of a position no objective has.
        [Fact]
        public void ParfocalStringSetsFocusAndCentrePerPosition()
        {
            var array = new SlideScannerOpticalArray();
            array.LoadFromXml(XStorage.Parse(Stored));

            // Triple 5|6|7 goes to position 0, triple 12,5|3|-4 goes to position 1 as 12.5, 3 and
            // -4, and the 99 triple belongs to position 2, which has no objective.
            array.ParseMtbParfocalString("5|6|7|12,5|3|-4|99|99|99");

            Assert.Equal(5, array[0].FocusPosition);
            Assert.Equal(7, array[0].CenterY);
            Assert.Equal(12.5, array[1].FocusPosition);
            Assert.Equal(-4, array[1].CenterY);
        }

        // An empty objective position in the middle of the string (written as 0|0|0) doesn't keep
        // the objectives behind it from getting their values.
        [Fact]
        public void ParfocalStringReachesObjectivesBehindAnEmptyPosition()
        {
            var array = new SlideScannerOpticalArray();
            // Moving the second objective to position 2 leaves position 1 without an objective.
            array.LoadFromXml(XStorage.Parse(Stored.Replace("Position=\"1\"", "Position=\"2\"")));

            array.ParseMtbParfocalString("5|6|7|0|0|0|12,5|3|-4");

            Assert.Equal(5, array[0].FocusPosition);
            // array[1] is the objective at position 2, so the index counts objectives in the list
            // and not stand positions.
            Assert.Equal(12.5, array[1].FocusPosition);
            Assert.Equal(3, array[1].CenterX);
        }
    }
}
