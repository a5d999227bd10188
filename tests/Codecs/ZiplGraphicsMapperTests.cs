/*
 * Checks through reflection that ZiplGraphicsMapper maps fill code 0 to FillStyle.Solid and maps
 * Solid back to 0, because the mapper, its nested code enum and both conversion methods are
 * non-public.
 */
using System;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Graphics;

namespace Tests.Codecs
{
    /// <summary>
    /// The fill codes of shapes in ZVI graphics layers: 0 is a solid fill.
    /// </summary>
    public class ZiplGraphicsMapperTests
    {
        [Fact]
        public void ASolidFillIsReadAndWrittenAsCodeZero()
        {
            // With throwOnError set to true, a missing type throws here and fails the test, rather
            // than passing on a null reference.
            Type mapper = typeof(ImageDocument).Assembly.GetType("CyriTix.Codecs.ZiplGraphicsMapper", true);
            Type code = mapper.GetNestedType("ZiplFillStyle", System.Reflection.BindingFlags.NonPublic);

            // Enum.ToObject builds the value 0 of the non-public nested enum, which Invoke needs
            // as the argument's type.
            object read = mapper.GetMethod("FillStyleFromZiplFillStyle", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new[] { Enum.ToObject(code, 0) });
            object written = mapper.GetMethod("ZiFillStyleFromFillStyle", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { FillStyle.Solid });

            Assert.Equal(FillStyle.Solid, read);
            Assert.Equal(0, Convert.ToInt32(written));
        }
    }
}
