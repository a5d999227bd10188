/*
 * Writes a lighting object inside an enclosing element of another namespace into an XDocument,
 * reads that element back into a fresh object and compares the values. A second test sets the two
 * inner-surface flags in a set order.
 */
using System.Linq;
using System.Xml.Linq;
using CyriTix.ViewModels;
using Xunit;

namespace Tests.Views
{
    /// <summary>
    /// Render3dLighting is written in its own namespace inside render settings of another one, so its
    /// element carries a namespace declaration that ReadXml meets among the attributes.
    /// </summary>
    public class Render3dLightingTests
    {
        [Fact]
        public void LightingSavedInsideRenderSettingsLoadsBack()
        {
            var saved = new Render3dLighting { Azimuth = 30, Brightness = 60 };
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                writer.WriteStartElement("Render3dSettings", "http://www.zenlelio.example/micro/imaging/view/3D/2011");
                saved.WriteElement(writer);
                writer.WriteEndElement();
            }

            var loaded = new Render3dLighting();
            // Only the first child of the outer element is read, and MoveToContent puts the reader
            // on that element before ReadXml starts.
            using (var reader = document.Root.Elements().First().CreateReader())
            {
                reader.MoveToContent();
                loaded.ReadXml(reader);
            }

            Assert.Equal(30.0, loaded.Azimuth);
            Assert.Equal(60.0, loaded.Brightness);
        }

        [Fact]
        public void InnerSurfaceSwitchedOffWhileUnlitStaysOffWhenLit()
        {
            var lighting = new Render3dLighting();

            // Colouring is switched off first and lighting switched on afterwards; the assertion
            // expects lighting not to turn colouring back on.
            lighting.IsInnerSurfaceColored = false;
            lighting.IsInnerSurfaceLighted = true;

            Assert.False(lighting.IsInnerSurfaceColored);
        }
    }
}
