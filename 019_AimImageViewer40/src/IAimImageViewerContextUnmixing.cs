/*
 * A dual COM interface whose calls the runtime forwards to a COM object. It covers reading and
 * writing an extraction palette, an indexed ExtractionEndChannel property, automatic component
 * extraction, and four methods that exchange objects as IUnknown pointers. Early-bound calls use
 * vtable slots in declaration order, so members must not be reordered. The DispIds skip several
 * numbers and must stay as written.
 */
namespace AimImageViewer40 {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [ComImportAttribute()]
    [GuidAttribute("446B8DB3-7CF2-4878-B660-FC227CDE84CA")]
    [TypeLibTypeAttribute(((short)(4160)))]
    public interface IAimImageViewerContextUnmixing {
        
        [DispIdAttribute(4)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetExtractionPalette([InAttribute()] int Channel, [InAttribute()] int Start, [InAttribute()] int Entries, [InAttribute()] ref byte Red, [InAttribute()] ref byte Green, [InAttribute()] ref byte Blue);
        
        /// <summary>
        /// Here the colour parameters are marked in, as in GetExtractionPalette, so the
        /// marshaller sends the caller's bytes in as the new palette values.
        /// </summary>
        [DispIdAttribute(5)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetExtractionPalette([InAttribute()] int Channel, [InAttribute()] int Start, [InAttribute()] int Entries, [InAttribute()] ref byte Red, [InAttribute()] ref byte Green, [InAttribute()] ref byte Blue);
        
        /// <summary>
        /// The get and set accessors share DispId 7, which makes an indexed property. The getter
        /// takes DestinationChannel and returns an int. The setter takes the same index first and
        /// the new value last, the argument order COM uses for property puts.
        /// </summary>
        [DispIdAttribute(7)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialNameAttribute()]
        int get_ExtractionEndChannel([InAttribute()] int DestinationChannel);
        
        [DispIdAttribute(7)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialNameAttribute()]
        void set_ExtractionEndChannel([InAttribute()] int DestinationChannel, [InAttribute()] int SourceChannel);
        
        [DispIdAttribute(12)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AutomaticComponentExtraction([InAttribute()] int Compontents);
        
        /// <summary>
        /// InitializeExtractChannels and InitializeLinearUnmixing each take one object marshalled
        /// as an IUnknown pointer. A runtime wrapper passes its underlying COM pointer, and a
        /// managed object is exposed through a COM callable wrapper.
        /// </summary>
        [DispIdAttribute(13)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InitializeExtractChannels([InAttribute()] [MarshalAs(UnmanagedType.IUnknown)] object pLinearUnmixing);
        
        [DispIdAttribute(14)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InitializeLinearUnmixing([InAttribute()] [MarshalAs(UnmanagedType.IUnknown)] object LinearUnmixing);
        
        [DispIdAttribute(15)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ToAcqisitionParameters([InAttribute()] [MarshalAs(UnmanagedType.IUnknown)] object AcquisitionController);
        
        /// <summary>
        /// The only parameter is a ref object marshalled as IUnknown, so the caller supplies a
        /// variable that holds an interface pointer.
        /// </summary>
        [DispIdAttribute(16)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetSpectraList([InAttribute()] [MarshalAs(UnmanagedType.IUnknown)] ref object ppSpectraList);
    }
}
