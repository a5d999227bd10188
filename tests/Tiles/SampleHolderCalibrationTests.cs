using System.Windows;
using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Tiles
{
    /// <summary>
    /// The sample holder calibration wizard hands the template what it measured on the stage: the
    /// grid must then lie with its upper left well on the measured centre, at the measured pitch,
    /// and take the measured well size only when the user lets it.
    /// </summary>
    public class SampleHolderCalibrationTests
    {
        [Fact]
        public void ACalibratedPlateLiesOnTheMeasuredCentresAtTheMeasuredPitch()
        {
            var template = new SampleHolderTemplate { Category = SampleHolderTemplateCategory.Microplate };
            template.SetDefaultShapeValues();
            template.AnchorPoint = new Point(1000, 2000);
            var data = new SampleHolderCalibrationData
            {
                ShapesCenterBoundingRectangle = new Rect(5000, 7000, 11 * 9100, 7 * 9100),
                Rotation = 1.5,
                ShapeWidth = 6600,
                ShapeHeight = 6500,
                ShapeDistanceX = 9100,
                ShapeDistanceY = 9100,
                IsShapeDimensionsUpdateEnabled = true,
            };

            template.RearrangeFromCalibration(data);

            Assert.Equal(96, template.Shapes.Count);
            Assert.Equal(new Point(5000, 7000), template.Shapes[0].CenterPosition);
            Assert.Equal(new Point(5000 + 100100, 7000 + 63700), template.Shapes[95].CenterPosition);
            Assert.Equal(new Size(6600, 6500), template.Shapes[0].Size);
            Assert.Equal(1.5, template.Rotation);

            // Without the size update the wells keep their size, and the first still sits on the measured centre.
            data.IsShapeDimensionsUpdateEnabled = false;
            data.ShapeWidth = 1;
            template.RearrangeFromCalibration(data);
            Assert.Equal(6600, template.Shapes[0].Size.Width);
            Assert.Equal(new Point(5000, 7000), template.Shapes[0].CenterPosition);
        }
    }
}
