/*
 * Moves the first point of an emission spectrum onto 530, where a point already exists, and checks
 * that one point remains there with the moved point's value 0.5.
 */
using System.Linq;
using System.Windows;
using Purl.Net.Exeml;
using Xunit;

namespace Tests.Core005
{
    public class SpectrumDataCollectionTests
    {
        [Fact]
        public void APointMovedOntoTheNextWavelengthReplacesIt()
        {
            var data = new Emission().Data;
            // Clearing first leaves exactly the three points added below.
            data.Clear();
            data.Add(500, 0.2);
            data.Add(530, 1);
            data.Add(560, 0.3);

            data[0] = new Point(530, 0.5);

            Assert.Equal(new[] { 530.0, 560.0 }, data.Select(p => p.X).ToArray());
            Assert.Equal(0.5, data[0].Y);
        }
    }
}
