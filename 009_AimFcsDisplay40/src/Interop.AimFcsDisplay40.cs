/*
 * Declares managed views of unmanaged COM display components: diagrams, a fit-parameter panel, a
 * print preview, a table and three single-call dialogs, plus two event sink interfaces, handler
 * delegates and three enums. Each interface is bound to its unmanaged implementation by its Guid,
 * and none of its members has a managed body, so the runtime forwards each call to the COM object.
 * Early-bound C# calls go through vtable slots in declaration order, and late-bound calls go by
 * DispId. Each windowed component starts with the same four members, taking a parent window
 * handle, a position and size, and a visibility flag. The enums cross the boundary as plain
 * integers.
 */
namespace AimFcsDisplay40
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Base diagram contract. With ComImport and no InterfaceType attribute the runtime treats the
    /// interface as dual, so C# calls use vtable slots in the order the members are declared here.
    /// Reordering, inserting or removing a member shifts every later slot and sends calls to the
    /// wrong unmanaged method. The TypeLibType flags only record how the type library describes the
    /// interface and do not change marshaling.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("9CCB2EB2-2F41-46FA-B4E9-1ABF5163E7DF")]
    public interface IAimFcsDisplayDiagram
    {
        /// <summary>
        /// InternalCall with no body means the runtime supplies the transition into the COM object,
        /// so no managed logic can live in these members. The parent handle is passed as a 32-bit
        /// integer and marshaled in only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Create([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle);

        /// <summary>
        /// The handle comes back as a 32-bit int; wrapping it with new IntPtr(value) sign-extends
        /// it in a 64-bit process.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetWindowHandle();

        /// <summary>
        /// Position and size go as Left, Top, Width and Height rather than as right and bottom
        /// edges, so Left 10 with Width 200 spans x from 10 to 210.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Move([System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height);

        /// <summary>
        /// The parameter shares the method's name, which C# allows. On a COM interface member a
        /// bool is marshaled as VARIANT_BOOL by default, so true crosses as -1 and false as 0.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show([System.Runtime.InteropServices.InAttribute()] bool Show);

        /// <summary>
        /// Nothing is returned, and the signature is not marked PreserveSig, so a failing HRESULT
        /// from the object surfaces in .NET as an exception rather than as a result value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void TextToClipboard();

        /// <summary>
        /// No file name or path is passed, so nothing in this signature chooses where the text is
        /// written.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void TextToFile();

        /// <summary>
        /// Nine in-parameters bound by position: five ints, three doubles and a bool. Swapping two
        /// of the double factors still compiles but hands the object the values in the wrong roles,
        /// so callers must keep this exact order.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DrawToDevice([System.Runtime.InteropServices.InAttribute()] int Destination, [System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height, [System.Runtime.InteropServices.InAttribute()] double TextFactor, [System.Runtime.InteropServices.InAttribute()] double LineFactor, [System.Runtime.InteropServices.InAttribute()] double MarkerTextFactor, [System.Runtime.InteropServices.InAttribute()] bool Fill);

        /// <summary>
        /// A property occupies two vtable slots, getter then setter, and both accessors share
        /// DispId 17 for late binding. The color is an unsigned 32-bit value whose layout this
        /// declaration does not fix.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        uint BackgroundColor { get; set; }

        /// <summary>
        /// Last member of the base interface, so its two slots follow the BackgroundColor setter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        uint ScaleAxisColor { get; set; }
    }
    
    /// <summary>
    /// Derived diagram interface with its own Guid. COM interop does not place inherited members
    /// into a derived interface's vtable, so the base methods are declared again with new, in the
    /// base order and with the same DispIds. Only the seven methods are redeclared here; the two
    /// color properties are not.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("78D25A6F-3833-4F55-9EBA-BDA95A8BBBA4")]
    public interface IAimFcsDisplayFitDiagram : AimFcsDisplay40.IAimFcsDisplayDiagram
    {
        /// <summary>
        /// new hides the base member in C#. A caller holding this interface type reaches this
        /// interface's slot, while a cast to the base interface makes the runtime ask the object
        /// for the base Guid.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Create([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle);

        /// <summary>
        /// Same signature and DispId 11 as the base, so early-bound and late-bound callers reach
        /// the same unmanaged member.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new int GetWindowHandle();

        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Move([System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height);

        /// <summary>
        /// Like the base Show, the bool goes across as VARIANT_BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Show([System.Runtime.InteropServices.InAttribute()] bool Show);

        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void TextToClipboard();

        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void TextToFile();

        /// <summary>
        /// Parameter list copied exactly from the base; any difference would misalign the arguments
        /// on the stack for this slot.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void DrawToDevice([System.Runtime.InteropServices.InAttribute()] int Destination, [System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height, [System.Runtime.InteropServices.InAttribute()] double TextFactor, [System.Runtime.InteropServices.InAttribute()] double LineFactor, [System.Runtime.InteropServices.InAttribute()] double MarkerTextFactor, [System.Runtime.InteropServices.InAttribute()] bool Fill);
    }
    
    /// <summary>
    /// Standalone interface, not derived from the diagram base. It pairs the shared window members
    /// with a model list, fit and history commands, and queries for each command's enabled state.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("9A11EFAF-3196-4FFC-AE18-11683EE5E10A")]
    public interface IAimFcsDisplayFitParameters
    {
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Create([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle);

        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetWindowHandle();

        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Move([System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height);

        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show([System.Runtime.InteropServices.InAttribute()] bool Show);

        /// <summary>
        /// The DispIds here skip 14 and 17, so late-bound callers must use the numbers as listed
        /// rather than count members. The gaps do not affect vtable order.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetModelListCount();

        /// <summary>
        /// The BSTR result is copied into a managed string and then freed by the marshaler, so the
        /// caller owns no unmanaged memory. Use GetModelListCount to bound a loop; this signature
        /// does not fix whether indices start at 0 or 1.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetModelListEntry([System.Runtime.InteropServices.InAttribute()] int lIndex);

        /// <summary>
        /// ExecuteFit and ExecuteFitAll take no arguments, so what they fit is decided by state
        /// held inside the COM object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ExecuteFit();

        [System.Runtime.InteropServices.DispIdAttribute(19)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ExecuteFitAll();

        /// <summary>
        /// Undo and Redo take no arguments, so any history they walk is kept on the unmanaged side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ExecuteUndo();

        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ExecuteRedo();

        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ExecuteWriteToMethod();

        /// <summary>
        /// The answer comes back through pbValue, not a return value. Because the parameter is ref,
        /// C# requires the variable to be assigned before the call, and that initial value is sent
        /// in as well. The bool crosses as VARIANT_BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void IsFitButtonEnabled(ref bool pbValue);

        /// <summary>
        /// Same ref-bool pattern as IsFitButtonEnabled.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void IsFitAllButtonEnabled(ref bool pbValue);

        /// <summary>
        /// Same ref-bool pattern. Checking it before calling ExecuteUndo lets a host mirror the
        /// object's enabled state.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void IsUndoButtonEnabled(ref bool pbValue);

        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void IsRedoButtonEnabled(ref bool pbValue);

        /// <summary>
        /// Same ref-bool pattern, for the write-to-method command.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void IsWriteToMethodButtonEnabled(ref bool pbValue);

        /// <summary>
        /// Separate from the diagram base's BackgroundColor: DispId 28 and the two final slots of
        /// this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        uint BackgroundColor { get; set; }
    }
    
    /// <summary>
    /// Another derived diagram interface whose body matches the fit diagram's member for member.
    /// Only the Guid differs, and that Guid is what the runtime requests from the object when code
    /// casts to this type.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("A14E06DA-8CB5-464E-9861-8E9ECC2CF476")]
    public interface IAimFcsDisplayPhotonCountHistogram : AimFcsDisplay40.IAimFcsDisplayDiagram
    {
        /// <summary>
        /// Redeclared with new for the same slot-layout reason as in the fit diagram.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Create([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle);

        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new int GetWindowHandle();

        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Move([System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height);

        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Show([System.Runtime.InteropServices.InAttribute()] bool Show);

        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void TextToClipboard();

        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void TextToFile();

        /// <summary>
        /// Same nine positional parameters as the base DrawToDevice.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void DrawToDevice([System.Runtime.InteropServices.InAttribute()] int Destination, [System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height, [System.Runtime.InteropServices.InAttribute()] double TextFactor, [System.Runtime.InteropServices.InAttribute()] double LineFactor, [System.Runtime.InteropServices.InAttribute()] double MarkerTextFactor, [System.Runtime.InteropServices.InAttribute()] bool Fill);
    }
    
    /// <summary>
    /// Dialog interface with no window members. The dialog is driven by one call carrying the
    /// controller, the parent window, a detector number, an axis and a fine-adjustment flag.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("778417EE-F33A-4124-87AE-043D59E08793")]
    public interface IAimFcsDisplayPinholeAdjustmentDialog
    {
        /// <summary>
        /// FcsController is marshaled as a raw IUnknown pointer, so the declaration imposes no
        /// interface type on it. Coordinate crosses as its integer value, so
        /// eAimFcsDisplayPinholeCoordinateZ goes as 2. Unlike ReCorrelate, the controller comes
        /// before the window handle.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PinholeAdjustment([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object FcsController, [System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle, [System.Runtime.InteropServices.InAttribute()] int Detector, [System.Runtime.InteropServices.InAttribute()] AimFcsDisplay40.enumAimFcsDisplayPinholeCoordinate Coordinate, [System.Runtime.InteropServices.InAttribute()] bool FineAdjustment);

        /// <summary>
        /// Nothing is passed in, so any state it saves must already be held by the object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SaveAdjustment();
    }
    
    /// <summary>
    /// Preview window with printing, layout and page navigation. After Show, every member takes no
    /// arguments except NumberPages and CurrentPage, which return their values through out
    /// parameters.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("DAC99E86-C029-489E-BDB3-97A66779CB37")]
    public interface IAimFcsDisplayPreview
    {
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Create([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle);

        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetWindowHandle();

        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Move([System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height);

        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show([System.Runtime.InteropServices.InAttribute()] bool Show);

        /// <summary>
        /// Print and Setup take no arguments, so nothing here selects a printer or its settings.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Print();

        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Setup();

        /// <summary>
        /// Orientation is chosen by calling Landscape or Portrait, which are separate parameterless
        /// methods rather than one setter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Landscape();

        [System.Runtime.InteropServices.DispIdAttribute(17)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Portrait();

        /// <summary>
        /// Compressed, Standard and Full are likewise separate parameterless calls.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Compressed();

        [System.Runtime.InteropServices.DispIdAttribute(19)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Standard();

        [System.Runtime.InteropServices.DispIdAttribute(20)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Full();

        /// <summary>
        /// All, Selection and Current follow the same one-method-per-choice pattern.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void All();

        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Selection();

        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Current();

        /// <summary>
        /// With out, the caller need not initialize plPages. If the call fails, an exception is
        /// thrown instead of a value being returned.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void NumberPages(out int plPages);

        /// <summary>
        /// PrevPage and NextPage report nothing. To see where navigation stopped, read CurrentPage
        /// afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PrevPage();

        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void NextPage();

        /// <summary>
        /// Returns through an out int like NumberPages, so a page position can be shown as
        /// CurrentPage of NumberPages.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CurrentPage(out int plValue);
    }
    
    /// <summary>
    /// Third derived diagram interface, identical in members to the other two and distinguished
    /// only by its Guid.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("3CF7B03A-83BE-4CCB-A0A7-AAF451E4CA62")]
    public interface IAimFcsDisplayPulseDistanceHistogram : AimFcsDisplay40.IAimFcsDisplayDiagram
    {
        /// <summary>
        /// Redeclared with new so that this interface's own vtable holds the base methods in base
        /// order.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Create([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle);

        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new int GetWindowHandle();

        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Move([System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height);

        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void Show([System.Runtime.InteropServices.InAttribute()] bool Show);

        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void TextToClipboard();

        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void TextToFile();

        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new void DrawToDevice([System.Runtime.InteropServices.InAttribute()] int Destination, [System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height, [System.Runtime.InteropServices.InAttribute()] double TextFactor, [System.Runtime.InteropServices.InAttribute()] double LineFactor, [System.Runtime.InteropServices.InAttribute()] double MarkerTextFactor, [System.Runtime.InteropServices.InAttribute()] bool Fill);
    }
    
    /// <summary>
    /// Single-call dialog. The window handle comes first and the data set second, the reverse of
    /// PinholeAdjustment and Scan, which take the controller first.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("D77B1DB3-839F-4CB4-B257-DE267DF12FAD")]
    public interface IAimFcsDisplayReCorrelateDialog
    {
        /// <summary>
        /// pDataSet is passed as an IUnknown pointer with no interface type enforced by the
        /// declaration.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ReCorrelate([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pDataSet);
    }
    
    /// <summary>
    /// Single-call interface for a scan driven by a controller over a start-to-end range.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("7B5AD4E0-0693-436F-BF4B-DD6C7DD112F6")]
    public interface IAimFcsDisplayScanWindow
    {
        /// <summary>
        /// Eleven in-parameters: the controller, the parent handle, a start point and an end point
        /// as doubles in X, Y, Z order, then three ints named Positions for each axis. All are
        /// bound by position, so swapping Start and End or mixing up two axes changes the request
        /// without a compile error.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Scan([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object FcsController, [System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle, [System.Runtime.InteropServices.InAttribute()] double StartX, [System.Runtime.InteropServices.InAttribute()] double StartY, [System.Runtime.InteropServices.InAttribute()] double StartZ, [System.Runtime.InteropServices.InAttribute()] double EndX, [System.Runtime.InteropServices.InAttribute()] double EndY, [System.Runtime.InteropServices.InAttribute()] double EndZ, [System.Runtime.InteropServices.InAttribute()] int PositionsX, [System.Runtime.InteropServices.InAttribute()] int PositionsY, [System.Runtime.InteropServices.InAttribute()] int PositionsZ);
    }
    
    /// <summary>
    /// Table view with the shared window members, export, text retrieval, scrollbar control, colors
    /// and external-size properties.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("6D13B1AB-51C0-47A4-8485-5DD72C5092E1")]
    public interface IAimFcsDisplayTable
    {
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Create([System.Runtime.InteropServices.InAttribute()] int ParentWindowHandle);

        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetWindowHandle();

        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Move([System.Runtime.InteropServices.InAttribute()] int Left, [System.Runtime.InteropServices.InAttribute()] int Top, [System.Runtime.InteropServices.InAttribute()] int Width, [System.Runtime.InteropServices.InAttribute()] int Height);

        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show([System.Runtime.InteropServices.InAttribute()] bool Show);

        /// <summary>
        /// Named CopyToClipboard and WriteToFile, unlike the diagram's TextTo members. The table is
        /// not derived from the diagram base, so the two sets share no slots.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CopyToClipboard();

        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void WriteToFile();

        /// <summary>
        /// Text is an out BSTR: the object allocates it, and the marshaler copies it into a managed
        /// string and frees it. Rows goes as its integer value, so
        /// eAimFcsDisplayTableTextRowsSelected sends 2.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetText([System.Runtime.InteropServices.InAttribute()] AimFcsDisplay40.enumAimFcsDisplayTableTextRows Rows, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string Text);

        /// <summary>
        /// Takes no arguments and returns nothing, so any settings chosen in the dialog stay inside
        /// the object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PropertiesDialog();

        /// <summary>
        /// The DispIds jump from 17 to 23, so 18 to 22 are unused in this declaration. Four values
        /// come back in the order minimum, maximum, page size, position. One is named lMaximum,
        /// which matters only for callers that use named arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetScrollbarProperties([System.Runtime.InteropServices.InAttribute()] AimFcsDisplay40.enumAimFcsDisplayScrollBar ScrollBar, out int Minimum, out int lMaximum, out int PageSize, out int Position);

        /// <summary>
        /// GetScrollbarProperties supplies the minimum and maximum to choose a value from. How the
        /// object treats a value outside them is decided on the unmanaged side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetScrollbarPosition([System.Runtime.InteropServices.InAttribute()] AimFcsDisplay40.enumAimFcsDisplayScrollBar ScrollBar, [System.Runtime.InteropServices.InAttribute()] int Position);

        /// <summary>
        /// Unsigned 32-bit color, like the other color properties, with two vtable slots for get
        /// and set.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        uint BackgroundColor { get; set; }

        [System.Runtime.InteropServices.DispIdAttribute(26)]
        uint TextColor { get; set; }

        /// <summary>
        /// Unlike the colors, this and the next two external-size properties are signed ints.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        int ExternalScrollbarSize { get; set; }

        [System.Runtime.InteropServices.DispIdAttribute(28)]
        int ExternalDisplayWidth { get; set; }

        /// <summary>
        /// Last slots of the table interface; anything added after it must also exist at the same
        /// place in the unmanaged vtable.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        int ExternalDisplayHeight { get; set; }
    }
    
    /// <summary>
    /// Dispatch-only sink interface: the unmanaged side calls these members through
    /// IDispatch::Invoke by DispId 1 to 6, so a sink must answer by those numbers and vtable order
    /// plays no part. All six events carry no arguments.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("3C38CBDA-F2CE-42A8-BE14-6768C90C3E20")]
    public interface _IAimFcsDisplayFitParametersEvents
    {
        /// <summary>
        /// DispId 1. The event carries no data about which fit was started.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void FitStarted();

        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void WriteToMethod();

        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ShowLimitsChanged();

        /// <summary>
        /// Carries no state. A handler that needs the new button states has to call the
        /// Is...ButtonEnabled queries.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ButtonStateChanged();

        /// <summary>
        /// Carries no list. Reading the list again means calling GetModelListCount and
        /// GetModelListEntry.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ModelListChanged();

        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SelectedModelChanged();
    }
    
    /// <summary>
    /// Parameterless handler type matching the ButtonStateChanged sink method. The name is built
    /// from the sink interface name, the event name and EventHandler. ComVisible(false) keeps the
    /// type out of what is exposed to COM.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IAimFcsDisplayFitParametersEvents_ButtonStateChangedEventHandler();
    
    /// <summary>
    /// Same pattern for FitStarted.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IAimFcsDisplayFitParametersEvents_FitStartedEventHandler();
    
    /// <summary>
    /// Same pattern for ModelListChanged.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IAimFcsDisplayFitParametersEvents_ModelListChangedEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IAimFcsDisplayFitParametersEvents_SelectedModelChangedEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IAimFcsDisplayFitParametersEvents_ShowLimitsChangedEventHandler();
    
    /// <summary>
    /// Same pattern for WriteToMethod, the last of the six fit-parameter handlers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IAimFcsDisplayFitParametersEvents_WriteToMethodEventHandler();
    
    /// <summary>
    /// Dispatch-only sink with a single event, raised by DispId 1.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("DD7158EB-3521-4917-9EB6-22FB56D44BB6")]
    public interface _IAimFcsDisplayTableEvents
    {
        /// <summary>
        /// Parameterless, so a handler learns only that something changed and must query the table
        /// for details.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Changed();
    }
    
    /// <summary>
    /// Handler type matching Changed, hidden from COM like the other delegates.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IAimFcsDisplayTableEvents_ChangedEventHandler();
    
    /// <summary>
    /// No explicit values, so the members get 0, 1 and 2 in declaration order, and those integers
    /// are what the COM object receives. Reordering or inserting a member changes the meaning of
    /// every later value.
    /// </summary>
    public enum enumAimFcsDisplayPinholeCoordinate
    {
        
        eAimFcsDisplayPinholeCoordinateX,
        
        eAimFcsDisplayPinholeCoordinateY,
        
        /// <summary>
        /// Value 2.
        /// </summary>
        eAimFcsDisplayPinholeCoordinateZ,
    }
    
    /// <summary>
    /// Horizontal is 0 and Vertical is 1, by declaration order.
    /// </summary>
    public enum enumAimFcsDisplayScrollBar
    {
        
        enumAimFcsDisplayScrollBarHorizontal,
        
        enumAimFcsDisplayScrollBarVertical,
    }
    
    /// <summary>
    /// All is 0, Current is 1 and Selected is 2. GetText sends one of these integers to the object.
    /// </summary>
    public enum enumAimFcsDisplayTableTextRows
    {
        
        eAimFcsDisplayTableTextRowsAll,
        
        eAimFcsDisplayTableTextRowsCurrent,
        
        eAimFcsDisplayTableTextRowsSelected,
    }
}
