using System.Linq;
using CyriTix.Codecs;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Specifies an additional mapping between a Compression Id from the .zis-file and the <see cref="IRawImageDataDecoder"/> which knows
    /// how to deal with a raw image plane for this given compression id. This is useful if you want to introduce a new raw compression scheme to ZIF.
    /// </summary>
    /// <example>If the <see cref="ZisRawCompression"/> is CUSTOM, i.e. the content of the plane is compressed according to your own algorithm,
    /// you need to create an assembly that carries a number of <see cref="IRawImageDataDecoder"/> implementation each of which has a 
    /// <see cref="RawImageDataDecoder"/> attribute that links to the <see cref="ZisRawCompression"/> enumeration value telling ZIF which assembly to load
    /// and from which type to instantiate the decode instance if a Compression Id=CUSTOM is being encounted. It is recommened that you start using your
    /// own compression scheme with a CompressionId in the range [50 ... 50000]. Values lower than 50 
    /// are reserved for built-in decoders, values > 50000 are reserved for vendors who want to provide a new scheme and that need working code internally
    /// that the user is not really supposed to see.
    /// In the <see cref="RawImageDataDecoder"/> subclasses, you have full flexibility and any number of constructors. However, only one constructor with no parameters 
    /// at all and no constructor with one parameter of type <see cref="RawImageDataDecoder"/> <b>is required</b>. The second version will be called twice, once with
    /// values of zero to generate a default object from it (it will be cached internally), then with the actual set of parameters as provided by the <see cref="RawImageDataDecoder"/> attribute.
    /// For example:
    /// <code>
    /// [RawImageDataDecoder(50)]
    /// public class MyRawDataDecoder : IRawImageDataDecoder {
    ///   public MyRawDataDecoder() {
    ///     // this is just a dummy constructor so we can construct a new default instance of this object.
    ///     // required if you implement the constructor with parameters.
    ///   }
    ///   public MyRawDataDecoder(RawImageDataDecoder decoderInfo) {
    ///    // decoderInfo.Id will be zero if we attempt to construct a default decoder
    ///    // decoderInfo.Id will be 50 for the actual decode instance, i.e. 50 was specified in the attribute of the class above.
    ///     .
    ///     .
    ///     .
    ///   }
    /// }
    /// </code>
    /// </example>
    public sealed class RawImageDataDecoder : PlugInAttribute
    {
        /// <summary>
        /// Specifies the compression Id 
        /// </summary>
        /// <param name="compressionId">The compression Id that is inscribed in the Compression field of a .zis file.</param>
        public RawImageDataDecoder(ZisRawCompression compressionId)
            : base(typeof(RawImageDataDecoder), compressionId.ToString())
        {
           
        }

        /// <summary>
        /// Constructs the attribute without a compression id, for cases where no specific id
        /// applies.
        /// </summary>
        internal RawImageDataDecoder() : base(typeof(RawImageDataDecoder))
        {
            
        }
    }
}
