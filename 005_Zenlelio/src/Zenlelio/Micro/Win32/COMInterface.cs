/*
 * Declares the managed side of COM interop for DirectShow video capture and for Windows Shell
 * folder and icon access, plus one helper that creates a COM object from a CLSID and casts it to
 * an interface. The CLSID fields go to CreateComObject, and the IID and category fields go to
 * parameters such as riid or a device category. The nested classes and structs are the memory
 * shapes that the interface methods read and write. Methods marked PreserveSig hand back the raw
 * HRESULT, which callers compare with the constants at the end. For every ComImport interface, the
 * order of its methods fixes its vtable slots.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace Zenlelio.Micro.Win32
{
	/// <summary>
	/// This class contains COM declarations and utility method to work with COM.
	/// </summary>
	public static class COMInterface
	{
		/// <summary>
		/// Creates an instance of a com object from the given guid.
		/// </summary>
		public static T CreateComObject<T>(Guid guid) where T : class
		{
			// Resolves the CLSID to a runtime type that wraps the COM class. No object is created
			// yet, so an unknown CLSID does not fail at this step.
			Type type = Type.GetTypeFromCLSID(guid);
			// The actual CoCreateInstance-style activation happens here. If the class is not
			// registered or cannot be created, this throws a COMException; it does not return
			// null.
			object comObject = Activator.CreateInstance(type);

			// Because T is constrained to class, default(T) is null, so a caller gets null rather
			// than an exception on this path.
			if (comObject == null)
				return default(T);

			// For a COM object, this cast asks the wrapper to QueryInterface for T's Guid. If the
			// object does not support that interface, an InvalidCastException is thrown. Example:
			// CreateComObject<IGraphBuilder>(CLSID_FilterGraph) succeeds only if the created
			// object answers IGraphBuilder's IID.
			return (T)comObject;
		}

		#region GUIDS

		/// <summary>
		/// These IIDs are plain static fields, not readonly. That lets them be passed directly to
		/// ref Guid parameters such as IShellFolder.BindToObject's riid; the C# compiler rejects
		/// passing a static readonly field by ref.
		/// </summary>
		public static Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
		public static Guid IID_IShellFolder = new Guid("{000214E6-0000-0000-C000-000000000046}");
		public static Guid IID_IExtractIcon = new Guid("{000214FA-0000-0000-c000-000000000046}");
		public static Guid IID_IPropertyBag = new Guid("{55272A00-42CB-11CE-8135-00AA004BB851}");

		/// <summary>
		/// The CLSID fields below are static readonly. To use one with a ref Guid parameter, such
		/// as ICreateDevEnum.CreateClassEnumerator's pType, first copy it into a local variable.
		/// </summary>
		public static readonly Guid CLSID_FilterGraph = new Guid(0xE436EBB3, 0x524F, 0x11CE, 0x9F, 0x53, 0x00,
			0x20, 0xAF, 0x0B, 0xA7, 0x70);

		public static readonly Guid CLSID_SystemDeviceEnum = new Guid(0x62BE5D10, 0x60EB, 0x11d0,
			0xBD, 0x3B, 0x00, 0xA0,0xC9, 0x11, 0xCE, 0x86);

		/// <summary>
		/// Must match the Guid attribute on ISampleGrabberCB further down. Keep the two in sync if
		/// either changes.
		/// </summary>
		public static Guid IID_ISampleGrabberCB = new Guid("{0579154A-2B53-4994-B0D0-E773148EFF85}");

		public static readonly Guid CLSID_SampleGrabber = new Guid(0xC1F400A0, 0x3F08, 0x11d3,
			0x9F, 0x0B, 0x00, 0x60, 0x08, 0x03, 0x9E, 0x37);

		/// <summary>
		/// A device category passed to ICreateDevEnum.CreateClassEnumerator to enumerate video
		/// input devices, which are returned as monikers.
		/// </summary>
		public static readonly Guid CLSID_VideoInputDeviceCategory = new Guid(0x860BB310, 0x5D01, 0x11d0,
			0xBD, 0x3B, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		#endregion GUIDS

		#region COM STRUCTS

		/// <summary>
		/// This is a class, not a struct, so passing it with UnmanagedType.LPStruct sends a pointer
		/// to a sequential copy. With [Out], the native side fills in the caller's instance. The
		/// field order must stay exactly as declared, because it is the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential), ComVisible(false)]
		public class AMMediaType
		{
			public Guid majorType;
			public Guid subType;

			[MarshalAs(UnmanagedType.Bool)]
			public bool fixedSizeSamples;

			[MarshalAs(UnmanagedType.Bool)]
			public bool temporalCompression;
			public int sampleSize;
			public Guid formatType;

			/// <summary>
			/// An opaque interface pointer carried in the media type. It is not reference-counted
			/// by the runtime because it is a plain IntPtr.
			/// </summary>
			public IntPtr unkPtr;

			public int formatSize;
			/// <summary>
			/// Points to native memory of formatSize bytes, and formatType tells how to read it.
			/// Example: when formatType equals FormatType.VideoInfo and formatSize is at least the
			/// size of VideoInfoHeader, Marshal.PtrToStructure(formatPtr, typeof(VideoInfoHeader))
			/// yields the video header.
			/// </summary>
			public IntPtr formatPtr;
		}


		/// <summary>
		/// CharSet.Unicode makes the inline name buffer UTF-16, matching the wide-character native
		/// struct that IBaseFilter.QueryFilterInfo fills through [Out].
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), ComVisible(false)]
		public class FilterInfo
		{
			/// <summary>
			/// The name is stored inline as a fixed array of 128 UTF-16 characters (256 bytes). One
			/// character is the terminator, so at most 127 characters come back.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public String achName;
			[MarshalAs(UnmanagedType.IUnknown)]
			public Object pUnk; // Must be freed by caller
		}

		/// <summary>
		/// This is a class rather than a struct, so LPStruct parameters such as
		/// IMediaSample.SetTime can receive null. Null marshals as a null pointer, which leaves
		/// that time unset.
		/// </summary>
		[StructLayout(LayoutKind.Sequential), ComVisible(false)]
		public class DsOptInt64
		{
			public long Value;

			public DsOptInt64(long Value)
			{
				this.Value = Value;
			}
		}

		/// <summary>
		/// Holds major-type Guids to compare against AMMediaType.majorType. Equality is the only
		/// meaningful test, because these are identifiers, not bit masks.
		/// </summary>
		[ComVisible(false)]
		public class MediaType
		{
			public static readonly Guid Video = new Guid(0x73646976, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA,
				0x00, 0x38, 0x9B, 0x71);

			public static readonly Guid Interleaved = new Guid(0x73766169, 0x0000, 0x0010, 0x80, 0x00,
				0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);

			public static readonly Guid Audio = new Guid(0x73647561, 0x0000, 0x0010, 0x80, 0x00, 0x00,
				0xAA, 0x00, 0x38, 0x9B, 0x71);

			public static readonly Guid Text = new Guid(0x73747874, 0x0000, 0x0010, 0x80, 0x00, 0x00,
				0xAA, 0x00, 0x38, 0x9B, 0x71);

			public static readonly Guid Stream = new Guid(0xE436EB83, 0x524f, 0x11CE, 0x9f, 0x53, 0x00,
				0x20, 0xaf, 0x0b, 0xa7, 0x70);
		}

		/// <summary>
		/// Holds subtype Guids to compare against AMMediaType.subType, for example when picking a
		/// capture format or setting the sample grabber's media type.
		/// </summary>
		[ComVisible(false)]
		public class MediaSubType
		{
			public static readonly Guid YUYV = new Guid(0x56595559, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA,
				0x00, 0x38, 0x9B, 0x71);

			public static readonly Guid IYUV = new Guid(0x56555949, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA,
				0x00, 0x38, 0x9B, 0x71);

			public static readonly Guid DVSD = new Guid(0x44535644, 0x0000, 0x0010, 0x80, 0x00, 0x00,
				0xAA, 0x00, 0x38, 0x9B, 0x71);

			public static readonly Guid RGB1 = new Guid(0xE436EB78, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid RGB4 = new Guid(0xE436EB79, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid RGB8 = new Guid(0xE436EB7A, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid RGB565 = new Guid(0xE436EB7B, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid RGB555 = new Guid(0xE436EB7C, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid RGB24 = new Guid(0xE436EB7D, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid RGB32 = new Guid(0xE436EB7E, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid Avi = new Guid(0xE436EB88, 0x524F, 0x11CE, 0x9F, 0x53, 0x00, 0x20,
				0xAF, 0x0B, 0xA7, 0x70);

			public static readonly Guid Asf = new Guid(0x3DB80F90, 0x9412, 0x11D1, 0xAD, 0xED, 0x00, 0x00,
				0xF8, 0x75, 0x4B, 0x99);
		}

		/// <summary>
		/// Holds format-type Guids that tell how to interpret AMMediaType.formatPtr. Only VideoInfo
		/// has a matching managed layout here (VideoInfoHeader).
		/// </summary>
		[ComVisible(false)]
		public class FormatType
		{
			public static readonly Guid None = new Guid(0x0F6417D6, 0xC318, 0x11D0, 0xA4,
				0x3F, 0x00, 0xA0, 0xC9, 0x22, 0x31, 0x96);

			public static readonly Guid VideoInfo = new Guid(0x05589f80, 0xc356, 0x11ce,
				0xbf, 0x01, 0x00, 0xaa, 0x00, 0x55, 0x59, 0x5a);

			public static readonly Guid VideoInfo2 = new Guid(0xf72a76A0, 0xeb0a, 0x11d0, 0xac, 0xe4,
				0x00, 0x00, 0xc0, 0xcc, 0x16, 0xba);

			public static readonly Guid WaveEx = new Guid(0x05589f81, 0xc356, 0x11ce, 0xbf, 0x01,
				0x00, 0xaa, 0x00, 0x55, 0x59, 0x5a);

			public static readonly Guid MpegVideo = new Guid(0x05589f82, 0xc356, 0x11ce, 0xbf, 0x01,
				0x00, 0xaa, 0x00, 0x55, 0x59, 0x5a);

			public static readonly Guid MpegStreams = new Guid(0x05589f83, 0xc356, 0x11ce, 0xbf, 0x01,
				0x00, 0xaa, 0x00, 0x55, 0x59,0x5a);

			public static readonly Guid DvInfo = new Guid(0x05589f84, 0xc356, 0x11ce, 0xbf, 0x01,
				0x00, 0xaa, 0x00, 0x55, 0x59, 0x5a);
		}

		/// <summary>
		/// Sequential layout: two 16-byte rectangles (0 to 32), BitRate and BitErrorRate (32 to
		/// 40), then AvgTimePerFrame at offset 40, which is already 8-byte aligned. BmiHeader
		/// starts at offset 48.
		/// </summary>
		[StructLayout(LayoutKind.Sequential), ComVisible(false)]
		public class VideoInfoHeader
		{
			public DsRECT SrcRect;
			public DsRECT TagRect;
			public int BitRate;
			public int BitErrorRate;
			/// <summary>
			/// Frame duration in 100-nanosecond units. For example, 30 frames per second gives
			/// 10,000,000 / 30 ≈ 333,333.
			/// </summary>
			public long AvgTimePerFrame;
			public DsBITMAPINFOHEADER BmiHeader;
		}

		/// <summary>
		/// Pack = 2 still gives 40 bytes in total: 3 ints (12 bytes), 2 shorts (4 bytes), then 6
		/// ints (24 bytes). The ints after the shorts stay 4-byte aligned because the two shorts
		/// add up to 4 bytes. For uncompressed RGB, rows are padded to 4 bytes, so RGB24 at 640×480
		/// has a stride of 1,920 and an ImageSize of 921,600.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2), ComVisible(false)]
		public struct DsBITMAPINFOHEADER
		{
			public int Size;
			public int Width;
			public int Height;
			public short Planes;
			public short BitCount;
			public int Compression;
			public int ImageSize;
			public int XPelsPerMeter;
			public int YPelsPerMeter;
			public int ClrUsed;
			public int ClrImportant;
		}

		/// <summary>
		/// A counted array: cElems Guids, each 16 bytes, begin at pElems. Element i is read from
		/// pElems + i * 16, and when cElems is zero, nothing at pElems should be read.
		/// </summary>
		[ComVisible(false)]
		public struct DsCAUUID
		{
			public int cElems;
			public IntPtr pElems;
		}

		[ComVisible(false)]
		public struct DsRECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		#endregion COM STRUCTS

		#region COM ENUMS

		/// <summary>
		/// Values follow declaration order (Stopped = 0, Paused = 1, Running = 2), matching the
		/// numbers returned by GetState calls, including IMediaControl.GetState's uint pfs.
		/// </summary>
		[Flags]
		public enum FilterState
		{
			Stopped,
			Paused,
			Running
		}

		[Flags, ComVisible(false)]
		public enum PinDirection
		{
			Input,
			Output
		}

		/// <summary>
		/// Masks in this enum are unions of single bits. For example, CAPABILITYMASK 0x177 =
		/// CANCOPY | CANMOVE | CANLINK | CANRENAME | CANDELETE | HASPROPSHEET | DROPTARGET, which
		/// leaves out STORAGE (0x8). Pass the wanted bits in through GetAttributesOf's ref
		/// rgfInOut, then test which ones are still set.
		/// </summary>
		[Flags]
		public enum SFGAOF : uint
		{
			CANCOPY = 0x00000001,
			CANMOVE = 0x00000002,
			CANLINK = 0x00000004,
			STORAGE = 0x00000008,
			CANRENAME = 0x00000010,
			CANDELETE = 0x00000020,
			HASPROPSHEET = 0x00000040,
			DROPTARGET = 0x00000100,
			CAPABILITYMASK = 0x00000177,
			ENCRYPTED = 0x00002000,
			ISSLOW = 0x00004000,
			GHOSTED = 0x00008000,
			LINK = 0x00010000,
			SHARE = 0x00020000,
			READONLY = 0x00040000,
			HIDDEN = 0x00080000,
			/// <summary>
			/// 0x000FC000 is exactly ISSLOW | GHOSTED | LINK | SHARE | READONLY | HIDDEN (0x4000 +
			/// 0x8000 + 0xF0000).
			/// </summary>
			DISPLAYATTRMASK = 0x000FC000,
			FILESYSANCESTOR = 0x10000000,
			FOLDER = 0x20000000,
			FILESYSTEM = 0x40000000,
			HASSUBFOLDER = 0x80000000,
			/// <summary>
			/// This shares its value with HASSUBFOLDER. The same happens below with CANMONIKER,
			/// HASSTORAGE and STREAM (0x00400000), so ToString shows only one of the names, and a
			/// switch cannot list both names as separate cases.
			/// </summary>
			CONTENTSMASK = 0x80000000,
			VALIDATE = 0x01000000,
			REMOVABLE = 0x02000000,
			COMPRESSED = 0x04000000,
			BROWSABLE = 0x08000000,
			NONENUMERATED = 0x00100000,
			NEWCONTENT = 0x00200000,
			CANMONIKER = 0x00400000,
			HASSTORAGE = 0x00400000,
			STREAM = 0x00400000,
			STORAGEANCESTOR = 0x00800000,
			/// <summary>
			/// 0x70C50008 = STORAGE | LINK | READONLY | STREAM | STORAGEANCESTOR | FILESYSANCESTOR
			/// | FOLDER | FILESYSTEM.
			/// </summary>
			STORAGECAPMASK = 0x70C50008
		}

		/// <summary>
		/// Flags choose what IShellFolder.EnumObjects lists. To get both folders and files, pass
		/// FOLDERS | NONFOLDERS (0x60); with only one of them, the other kind is skipped.
		/// </summary>
		[Flags]
		public enum SHCONTF : uint
		{
			FOLDERS = 0x00000020,
			NONFOLDERS = 0x00000040,
			INCLUDEHIDDEN = 0x00000080,
			INIT_ON_FIRST_NEXT = 0x00000100,
			NETPRINTERSRCH = 0x00000200,
			SHAREABLE = 0x00000400,
			STORAGE = 0x00000800
		}

		[Flags]
		public enum SHGNO : uint
		{
			/// <summary>
			/// NORMAL is zero, so HasFlag(NORMAL) is true for any value. A combination such as
			/// INFOLDER | FORPARSING equals 0x8001.
			/// </summary>
			NORMAL = 0x00000000,
			INFOLDER = 0x00000001,
			FOREDITING = 0x00001000,
			FORADDRESSBAR = 0x00004000,
			FORPARSING = 0x00008000
		}

		/// <summary>
		/// One enum serves both directions of GetIconLocation. Input flags and output flags reuse
		/// bit values: OPENICON and SIMULATEDOC are both 0x1, and FORSHELL and PERINSTANCE are both
		/// 0x2. The meaning of a bit therefore depends on whether it came from uFlags or from
		/// pwFlags.
		/// </summary>
		[Flags]
		public enum GIL : uint
		{
			ASYNC = 0x0020,
			DEFAULTICON = 0x0040,
			FORSHELL = 0x0002,
			FORSHORTCUT = 0x0080,
			OPENICON = 0x0001,
			DONTCACHE = 0x0010,
			NOTFILENAME = 0x0008,
			PERCLASS = 0x0004,
			PERINSTANCE = 0x0002,
			SIMULATEDOC = 0x0001
		}

		#endregion COM ENUM

		#region COM INTERFACE

		/// <summary>
		/// The methods are declared in vtable order. Because of PreserveSig, QueryInterface returns
		/// the HRESULT rather than throwing, and ppv is a raw pointer that the caller owns.
		/// </summary>
		[ComImport, System.Runtime.InteropServices.Guid("00000000-0000-0000-C000-000000000046"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IUnknown
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int QueryInterface(ref Guid riid, out System.IntPtr ppv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int AddRef();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Release();
		}

		/// <summary>
		/// .NET COM interop does not inherit vtable slots from base interfaces. This is why
		/// GetClassID and the MediaFilter methods are repeated here, ahead of the filter-specific
		/// methods, in the same order as IMediaFilter. Reordering or dropping any of them would
		/// shift every later call to the wrong slot.
		/// </summary>
		[ComImport, ComVisible(true), Guid("56a86895-0ad4-11ce-b03a-0020af0ba770")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IBaseFilter
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetClassID(out Guid pClassID);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Stop();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Pause();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Run(long tStart);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetState(uint dwMilliSecsTimeout, out FilterState State);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetSyncSource(
				[In]IReferenceClock pClock);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetSyncSource(out IReferenceClock pClock);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint EnumPins(out IEnumPins ppEnum);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint FindPin([In]
			[MarshalAs(UnmanagedType.LPWStr)] string Id, out IPin ppPin);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint QueryFilterInfo([Out] FilterInfo pInfo);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint JoinFilterGraph([In] IFilterGraph pGraph, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint QueryVendorInfo([MarshalAs(UnmanagedType.LPWStr)] out string pVendorInfo);

		}

		[ComImport, ComVisible(true)]
		[Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), 
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface ICreateDevEnum
		{
			/// <summary>
			/// The category Guid is taken by ref, so callers pass a local copy of a readonly field
			/// such as CLSID_VideoInputDeviceCategory. A result other than S_OK can still leave
			/// ppEnumMoniker null, so check it before enumerating.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint CreateClassEnumerator(
				[In] ref Guid pType,
				out System.Runtime.InteropServices.ComTypes.IEnumMoniker ppEnumMoniker,
				[In]uint dwFlags);
		}

		[Guid("56a86893-0ad4-11ce-b03a-0020af0ba770")]
		[ComImport(), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IEnumFilters
		{
			/// <summary>
			/// SizeParamIndex = 0 makes cFilters the length of the ppFilter array, and pcFetched
			/// reports how many entries were filled.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Next([In]uint cFilters,
			[Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IBaseFilter[] ppFilter,
			out uint pcFetched);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Skip([In]uint cFilters);

			/// <summary>
			/// Reset and Clone use PreserveSig, so a failing HRESULT is returned here instead of
			/// throwing a COMException.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Reset();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Clone(out IEnumFilters ppEnum);
		}

		[ComImport]
		[Guid("000214F2-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IEnumIDList
		{
			/// <summary>
			/// Hands back one item ID list pointer per call in rgelt. The result is compared with
			/// S_OK, and any other value ends a typical enumeration loop.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Next(uint celt, out IntPtr rgelt, out IntPtr pceltFetched);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Skip(uint celt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Reset();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Clone(out IEnumIDList ppenum);
		}

		[Guid("89c31040-846b-11ce-97d3-00aa0055595a"), ComVisible(true),
		ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IEnumMediaTypes
		{
			/// <summary>
			/// The single AMMediaType is marshaled as a pointer to a caller-provided layout, so
			/// only one media type fits each call.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Next(uint cMediaTypes, [Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType ppMediaTypes,
			out uint pcFetched);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Skip(uint cMediaTypes);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Reset();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Clone(out IEnumMediaTypes ppEnum);
		}

		[Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), ComVisible(true),
		ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IEnumPins
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Next([In] uint cPins, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
			IPin[] ppPins, out uint pcFetched);
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Skip([In]
			uint cPins);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Reset();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Clone(out IEnumPins ppEnum);
		}

		[ComImport, Guid("000214FA-0000-0000-c000-000000000046"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IExtractIcon
		{
			/// <summary>
			/// szIconFile must be a StringBuilder whose capacity is at least cchMax, because the
			/// native side writes up to cchMax wide characters into it. The returned pwFlags use
			/// the output meanings of GIL.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetIconLocation(GIL uFlags, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder szIconFile,
				uint cchMax, out Int32 piIndex, out GIL pwFlags);

			/// <summary>
			/// nIconSize packs two sizes: large in the low word and small in the high word. For
			/// 32-pixel large and 16-pixel small icons, pass (16 &lt;&lt; 16) | 32 = 0x00100020.
			/// The outputs are raw icon handles.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Extract([MarshalAs(UnmanagedType.LPWStr)] String pszFile, uint nIconIndex,
				out System.IntPtr phiconLarge, out System.IntPtr phiconSmall, uint nIconSize);
		}

		[ComImport]
		[Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
		public interface IFilterGraph
		{
			/// <summary>
			/// Filter names are passed as wide strings. The graph needs a filter added here before
			/// its pins can be connected through ConnectDirect.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint AddFilter(
				[In] IBaseFilter pFilter,
				[In, MarshalAs(UnmanagedType.LPWStr)] string pName);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint RemoveFilter(
				[In] IBaseFilter pFilter);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint EnumFilters(
				out IEnumFilters ppEnum);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint FindFilterByName(
				[In, MarshalAs(UnmanagedType.LPWStr)] string pName,
				out IBaseFilter ppFilter);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint ConnectDirect(
				[In] IPin ppinOut,
				[In] IPin ppinIn,
				[In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Reconnect(
				[In] IPin ppin);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Disconnect(
				[In] IPin ppin);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetDefaultSyncSource();
		}

		/// <summary>
		/// Repeats IFilterGraph's methods first, in identical order, for the same vtable-slot
		/// reason as IBaseFilter. The graph-builder methods follow from Connect onward.
		/// </summary>
		[ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[ComVisible(true)]
		public interface IGraphBuilder
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint RemoveFilter([In] IBaseFilter pFilter);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint EnumFilters(out IEnumFilters ppEnum);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint FindFilterByName([In, MarshalAs(UnmanagedType.LPWStr)] string pName, out IBaseFilter ppFilter);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint ConnectDirect([In] IPin ppinOut, [In] IPin ppinIn, 
				[In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Reconnect([In] IPin ppin);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Disconnect([In] IPin ppin);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetDefaultSyncSource();

			/// <summary>
			/// Unlike ConnectDirect, this takes no media type, so the graph negotiates one itself
			/// and may insert intermediate filters.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Connect([In] IPin ppinOut, [In] IPin ppinIn);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Render([In] IPin ppinOut);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint RenderFile([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFile,
				[In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrPlayList);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint AddSourceFilter([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName,
				[In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName,
				out IBaseFilter ppFilter);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetLogFile(IntPtr hFile);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Abort();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint ShouldOperationContinue();
		}

		[ComImport, Guid("00000002-0000-0000-C000-000000000046"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IMalloc
		{
			/// <summary>
			/// PreserveSig keeps the native return types (pointer, size, flag or nothing), because
			/// these methods do not return an HRESULT.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			IntPtr Alloc(uint cb);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IntPtr Realloc(IntPtr pv, uint cb);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			void Free(IntPtr pv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetSize(IntPtr pv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			short DidAlloc(IntPtr pv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			void HeapMinimize();
		}

		/// <summary>
		/// InterfaceIsDual makes the runtime place IDispatch's four methods ahead of Run in the
		/// vtable, so Run maps to the first slot after them.
		/// </summary>
		[ComImport, System.Runtime.InteropServices.Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"),
		ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
		public interface IMediaControl
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Run();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Pause();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Stop();

			/// <summary>
			/// pfs receives one of the FilterState numbers (0, 1 or 2) and can be cast to that
			/// enum.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetState(uint msTimeout, out uint pfs);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint RenderFile(string strFilename);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint AddSourceFilter([In]string strFilename,
				[MarshalAs(UnmanagedType.IDispatch)]out object ppUnk);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint get_FilterCollection([MarshalAs(UnmanagedType.IDispatch)]out object ppUnk);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint get_RegFilterCollection([MarshalAs(UnmanagedType.IDispatch)]out object ppUnk);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint StopWhenReady();

		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		System.Runtime.InteropServices.Guid("56a86899-0ad4-11ce-b03a-0020af0ba770"), ComVisible(true)]
		public interface IMediaFilter
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetClassID(out Guid pClassID);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Stop();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Pause();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Run(long tStart);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetState(uint dwMilliSecsTimeout, out FilterState State);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetSyncSource([In]IReferenceClock pClock);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetSyncSource(out IReferenceClock pClock);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		System.Runtime.InteropServices.Guid("56a8689a-0ad4-11ce-b03a-0020af0ba770"),ComVisible(true)]
		public interface IMediaSample
		{
			/// <summary>
			/// The buffer pointer stays owned by the sample and is read in place.
			/// GetActualDataLength tells how many of its bytes are valid.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetPointer(out IntPtr ppBuffer);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetSize();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetTime(out Int64 pTimeStart, out Int64 pTimeEnd);

			/// <summary>
			/// Passing null for either DsOptInt64 sends a null pointer for that time.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetTime([In, MarshalAs(UnmanagedType.LPStruct)] DsOptInt64 pTimeStart,
				[In, MarshalAs(UnmanagedType.LPStruct)] DsOptInt64 pTimeEnd);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint IsSyncPoint();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetSyncPoint([In, MarshalAs(UnmanagedType.Bool)] bool bIsSyncPoint);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint IsPreroll();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetPreroll([In, MarshalAs(UnmanagedType.Bool)] bool bIsPreroll);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetActualDataLength();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetActualDataLength(uint len);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetMediaType([MarshalAs(UnmanagedType.LPStruct)] out AMMediaType ppMediaType);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetMediaType([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pMediaType);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint IsDiscontinuity();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetDiscontinuity([In, MarshalAs(UnmanagedType.Bool)] bool bDiscontinuity);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetMediaTime(out long pTimeStart, out long pTimeEnd);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetMediaTime([In, MarshalAs(UnmanagedType.LPStruct)] DsOptInt64 pTimeStart,
				[In, MarshalAs(UnmanagedType.LPStruct)] DsOptInt64 pTimeEnd);

		}

		[ComImport, Guid("0000010c-0000-0000-c000-000000000046"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[ComVisible(true)]
		public interface IPersist
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetClassID(out Guid pClassID);
		}

		[ComImport, Guid("00000109-0000-0000-C000-000000000046"), ComVisible(true),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IPersistStream
		{
			/// <summary>
			/// These methods lack PreserveSig, so a failing HRESULT surfaces as a COMException, and
			/// the native result is not visible. IsDirty keeps its raw int instead.
			/// </summary>
			void GetClassID(ref Guid pClassID);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int IsDirty();

			void Load([In]IStream pStm);

			void Save([In]IStream pStm, [In, MarshalAs(UnmanagedType.Bool)] bool fClearDirty);

			void GetSizeMax(out Int64 pcbSize);
		}

		[ComImport, Guid("7FD52380-4E07-101B-AE2D-08002B2EC713"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
		public interface IPersistStreamInit
		{
			void GetClassID(ref Guid pClassID);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int IsDirty();

			/// <summary>
			/// In this interface, every method except GetClassID returns its raw HRESULT as int. A
			/// negative value means failure.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Load(IStream pstm);

			/// <summary>
			/// A Boolean without MarshalAs is sent as a 4-byte BOOL, as the native method expects.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Save(IStream pstm, Boolean ByValfClearDirty);

			/// <summary>
			/// The size travels as an unsigned 64-bit value, both in and out, through the same
			/// variable.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetSizeMax([In, Out, MarshalAs(UnmanagedType.U8)] ref Int64 pcbSize);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int InitNew();
		}

		[ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
		public interface IPin
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Connect([In] IPin pReceivePin, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint ReceiveConnection([In] IPin pReceivePin, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Disconnect();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint ConnectedTo(out IPin ppPin);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint ConnectionMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint QueryPinInfo(IntPtr pInfo);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint QueryDirection(out PinDirection pPinDir);
			
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint QueryId([MarshalAs(UnmanagedType.LPWStr)] out string Id);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint QueryAccept([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint EnumMediaTypes(out IEnumMediaTypes ppEnum);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint QueryInternalConnections(IntPtr apPin, [In, Out]ref uint nPin);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint EndOfStream();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint BeginFlush();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint EndFlush();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint NewSegment(Int64 tStart, Int64 tStop, Double dRate);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("55272A00-42CB-11CE-8135-00AA004BB851"),ComVisible(true)]
		public interface IPropertyBag
		{
			/// <summary>
			/// pVar is marshaled as a VARIANT: whatever it holds on entry goes in, and the stored
			/// value comes back in it. pErrorLog can be IntPtr.Zero.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Read([In, MarshalAs(UnmanagedType.LPWStr)] String pszPropName,
				[In, Out, MarshalAs(UnmanagedType.Struct)] ref Object pVar, IntPtr pErrorLog);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Write([In,	MarshalAs(UnmanagedType.LPWStr)] String pszPropName,
				[In, MarshalAs(UnmanagedType.Struct)] ref Object pVar);
		}

		[ComImport, Guid("56a86897-0ad4-11ce-b03a-0020af0ba770"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
		public interface IReferenceClock
		{
			/// <summary>
			/// Times are in 100-nanosecond units. The cookies from the Advise methods are what
			/// Unadvise takes back.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetTime(out long pTime);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint AdviseTime(long baseTime, long streamTime,
				IntPtr hEvent, out uint pdwAdviseCookie);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint AdvisePeriodic(long startTime, long periodTime,
				IntPtr hSemaphore, out uint pdwAdviseCookie);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint Unadvise(uint dwAdviseCookie);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("6B652FFF-11FE-4fce-92AD-0266B5D7C78F"), ComVisible(true)]
		public interface ISampleGrabber
		{
			/// <summary>
			/// With SetOneShot(true), the grabber stops passing samples after the first one.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetOneShot([In, MarshalAs(UnmanagedType.Bool)] bool OneShot);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetMediaType([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetConnectedMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetBufferSamples([In, MarshalAs(UnmanagedType.Bool)] bool BufferThem);

			/// <summary>
			/// Copying a frame takes two calls. First pass IntPtr.Zero as pBuffer to learn the
			/// needed size in pBufferSize, then allocate that many bytes and call again. This only
			/// works once SetBufferSamples(true) is in effect.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetCurrentBuffer(ref uint pBufferSize, IntPtr pBuffer);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetCurrentSample(IntPtr ppSample);

			/// <summary>
			/// WhichMethodToCallback picks the callback: 0 calls SampleCB and 1 calls BufferCB on
			/// the supplied object.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetCallback(ISampleGrabberCB pCallback, uint WhichMethodToCallback);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("0579154A-2B53-4994-B0D0-E773148EFF85"), ComVisible(true)]
		public interface ISampleGrabberCB
		{
			/// <summary>
			/// Implemented by managed code and called from native code. pSample and pBuffer are
			/// valid only for the duration of the call, so copy any data that must be kept.
			/// BufferLen is the byte count available at pBuffer.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SampleCB(double SampleTime, IMediaSample pSample);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint BufferCB(double SampleTime, IntPtr pBuffer, uint BufferLen);
		}

		/// <summary>
		/// Without PreserveSig, a failing QueryService throws a COMException instead of returning a
		/// code.
		/// </summary>
		[Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		ComImport]
		interface IServiceProvider
		{
			void QueryService(
				ref Guid guidService,
				ref Guid riid,
				[MarshalAs(UnmanagedType.Interface)]
				out object ppvObject);
		}

		[ComImport, Guid("000214E6-0000-0000-C000-000000000046"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IShellFolder
		{
			/// <summary>
			/// pdwAttributes works both ways: pass in the SFGAOF bits to ask about, and get back
			/// the ones that are set. ppidl receives a newly created item ID list pointer.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint ParseDisplayName(IntPtr hwnd, IntPtr pbc,
				[In, MarshalAs(UnmanagedType.LPWStr)] String pszDisplayName,
				out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);

			/// <summary>
			/// riid is a ref Guid, so a non-readonly field such as IID_IShellFolder can be passed
			/// directly. ppv is a raw interface pointer that the caller owns.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint BindToObject(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, out IntPtr ppv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid,
				[MarshalAs(UnmanagedType.Interface)]out object ppv);

			/// <summary>
			/// The returned HRESULT carries the comparison in its low 16 bits. Cast those bits to
			/// short to get a negative, zero or positive order.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			Int32 CompareIDs(Int32 lParam, IntPtr pidl1, IntPtr pidl2);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid,
				[MarshalAs(UnmanagedType.Interface)]out object ppv);

			/// <summary>
			/// apidl holds cidl item ID pointers. rgfInOut follows the same in/out pattern as in
			/// ParseDisplayName.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetAttributesOf(Int32 cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
				ref SFGAOF rgfInOut);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetUIObjectOf(IntPtr hwndOwner, Int32 cidl,
				[In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, [In]ref Guid riid,
				IntPtr rgfReserved, [MarshalAs(UnmanagedType.Interface)]out object ppv);

			/// <summary>
			/// STRRET is returned by value. Its uType field decides which overlapping field holds
			/// the name.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint SetNameOf(IntPtr hwnd, IntPtr pidl,
				[In, MarshalAs(UnmanagedType.LPWStr)] String pszName, SHGNO uFlags, out IntPtr ppidlOut);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("B196B28B-BAB4-101A-B69C-00AA00341D07"), ComVisible(true)]
		public interface ISpecifyPropertyPages
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			uint GetPages(out DsCAUUID pPages);
		}

		/// <summary>
		/// An explicit layout in which every field after uType starts at the same offset. Writing
		/// one of them overwrites the others.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct STRRET
		{
			[FieldOffset(0)]
			public uint uType;

			/// <summary>
			/// pOleStr, pStr, uOffset and cStr all alias the same bytes, so only the field selected
			/// by uType is meaningful.
			/// </summary>
			[FieldOffset(4)]
			public IntPtr pOleStr;

			[FieldOffset(4)]
			public IntPtr pStr;

			[FieldOffset(4)]
			public uint uOffset;

			[FieldOffset(4)]
			public IntPtr cStr;
		}

		#endregion COM INTERFACE

		#region Retval

		/// <summary>
		/// HRESULTs are kept as uint. Success is compared with S_OK exactly, and the failure codes
		/// below all have the high bit set (0x80000000 or greater), so a signed test such as &lt; 0
		/// does not apply to these values.
		/// </summary>
		public const uint S_OK = 0x00000000;
		public const uint E_POINTER = 0x80004003;
		public const uint E_FAIL = 0x80004005;
		public const uint E_NOTIMPL = 0x80004001;

		#endregion Retval
	}
}
