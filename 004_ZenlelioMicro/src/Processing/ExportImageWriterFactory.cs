/*
 * Registers every image writer the export code can use, and creates writers on request from their
 * GUID. A single instance, built lazily through the nested holder class, fills a list that pairs
 * each writer's public description with its concrete Type. The list holds the still-image writers
 * first, then the compound OME-TIFF writer, then each movie writer whose IsAvailable check passes
 * at registration time. GetImageWriters hands callers a copy of the descriptions.
 * CreateImageWriter looks up a GUID in that list and builds a new writer through reflection.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// ExportImageWriterFactory.
	/// </summary>
	/// <remarks>Used inside Zenlelio.Micro.Processing.</remarks>
	internal class ExportImageWriterFactory
	{
		#region nested definitions
		/// <summary>
		/// The categories of available image writers.
		/// </summary>
		public enum ImageWriterCategory
		{
			/// <summary>
			/// Write one still image per call.
			/// </summary>
			SingleStillImage = 0,

			/// <summary>
			/// Save a movie as result.
			/// </summary>
			Movie = 1,

			/// <summary>
			/// Create a still image file with all requested images.
			/// </summary>
			CompoundStillImage = 2
		}

		/// <summary>
		/// carries info about an image writer
		/// </summary>
		public struct ExportImageWriterClassInfo
		{
			/// <summary>
			/// A value type, so every copy handed out by GetImageWriters is independent of the
			/// factory's own list.
			/// </summary>
			private string friendlyName ;
			private Guid clsid ;
			private string longDisplayName ;
			private ImageWriterCategory category ;

			/// <summary>
			/// For most movie writers this text comes from the Localizer, so it can differ by UI
			/// language while Clsid stays fixed.
			/// </summary>
			public string LongDisplayName
			{get { return longDisplayName; } set { longDisplayName = value; } }

			/// <summary>
			/// a short readable explanation of this writers function
			/// </summary>
			public string FriendlyName
			{ get { return friendlyName ; } set { friendlyName = value ; } }

			/// <summary>
			/// programmatic identifier (GUID)
			/// </summary>
			public Guid Clsid
			{ get { return clsid ; } set { clsid = value ; } }

			/// <summary>
			/// Lets callers tell single still-image writers, the compound OME-TIFF writer and movie
			/// writers apart when building a choice list.
			/// </summary>
			public ImageWriterCategory Category
			{get { return category; } set { category = value; } }
		}

		/// <summary>
		/// Keeps the Type next to the public info so CreateImageWriter can instantiate it without
		/// exposing the Type to callers.
		/// </summary>
		private struct ImageWriterInternalInfo
		{
			public ExportImageWriterClassInfo	ClassInfo ;
			public Type							ClassType ;
		}
		#endregion

		/// <summary>
		/// Filled once in the constructor and never changed afterwards; the order of registration
		/// is the order GetImageWriters returns.
		/// </summary>
		private List<ImageWriterInternalInfo> imageWriterIntInfos;

        #region ctor
		/// <summary>
		/// create a FactoryClass Object
		/// </summary>
		private ExportImageWriterFactory()
		{
            // Runs exactly once, because the only instance is created by the Nested holder.
            InitWritersList();
        }

		/// <summary>
		/// provides singleton Instance of past ExportImageWriterFactory
		/// </summary>
		public static ExportImageWriterFactory Instance { get { return Nested.Instance; } }

		#endregion

		#region Public Methods
		/// <summary>
		/// provides a list of available image writers
		/// </summary>
		public List<ExportImageWriterClassInfo> GetImageWriters()
		{
			// Builds a fresh list on every call; callers may reorder or modify it without
			// affecting the factory.
			int numImageWriters = imageWriterIntInfos.Count;
			List<ExportImageWriterClassInfo> imageWriterInfoList = new List<ExportImageWriterClassInfo>(numImageWriters);

			foreach (var intInfo in imageWriterIntInfos)
			{
				imageWriterInfoList.Add(intInfo.ClassInfo);
			}
			
			return imageWriterInfoList;
		}

		/// <summary>
		/// create an image writer object with given interface
		/// </summary>
		/// <param name="clsid"></param>
		/// <returns></returns>
		public IExportImageWriter CreateImageWriter(Guid clsid)
		{
			// Linear search over the registered writers; the first entry with a matching Clsid
			// wins.
			foreach (ImageWriterInternalInfo imgWriterInternalInfo in imageWriterIntInfos)
			{
				ExportImageWriterClassInfo imgWriterClassInfo = imgWriterInternalInfo.ClassInfo;
				if (imgWriterClassInfo.Clsid == clsid)
				{
					// A null argument array selects the parameterless constructor, so every writer
					// type must provide one; each call yields a new writer.
					object obj = Activator.CreateInstance(imgWriterInternalInfo.ClassType, null, null);
					// Gives null if the registered type does not implement IExportImageWriter, the
					// same result as an unknown GUID.
					IExportImageWriter writer = obj as IExportImageWriter;
					return writer;
				}
			}
			return null;
		} 
		#endregion

		/// <summary>
		/// One struct variable is reused for every entry. Because Add stores a copy of the struct,
		/// overwriting its fields for the next writer leaves earlier entries unchanged.
		/// </summary>
		private void InitWritersList()
		{
			imageWriterIntInfos = new List<ImageWriterInternalInfo>();
			var intInfo = new ImageWriterInternalInfo();

			intInfo.ClassInfo.FriendlyName			= "JPEG";
			intInfo.ClassInfo.Category				= ImageWriterCategory.SingleStillImage;
			intInfo.ClassInfo.LongDisplayName		= "JPEG File Interchange Format";
			intInfo.ClassInfo.Clsid					= new Guid("8F588784-B5F9-4021-95AD-E81C680B629E");
			// The Type is taken from a freshly constructed instance, so each writer's constructor
			// runs once during registration.
			intInfo.ClassType						= new ExportImageWriterJPEG().GetType() ;
			imageWriterIntInfos.Add(intInfo);

			intInfo.ClassInfo.FriendlyName			= "BMP";
			intInfo.ClassInfo.Category				= ImageWriterCategory.SingleStillImage;
			intInfo.ClassInfo.LongDisplayName		= "Windows Bitmap";
			intInfo.ClassInfo.Clsid					= new Guid("D8131EAC-7FA5-488D-927E-AF92823F2271");
			intInfo.ClassType						= new ExportImageWriterBMP().GetType() ;
			imageWriterIntInfos.Add(intInfo);


			intInfo.ClassInfo.FriendlyName			= "TIFF";
			intInfo.ClassInfo.Category				= ImageWriterCategory.SingleStillImage;
			intInfo.ClassInfo.LongDisplayName		= "Tagged Image File Format";
			intInfo.ClassInfo.Clsid					= new Guid("6B9E169F-8F55-404C-AF09-771545A0ABA8");
			intInfo.ClassType						= new ExportImageWriterTIFF().GetType() ;
			imageWriterIntInfos.Add(intInfo);


			intInfo.ClassInfo.FriendlyName			= "PNG";
			intInfo.ClassInfo.Category				= ImageWriterCategory.SingleStillImage;
			intInfo.ClassInfo.LongDisplayName		= "Portable Network Graphics";
			intInfo.ClassInfo.Clsid					= new Guid("635B45C4-A2A5-40FD-87D3-2DC7135C73CC");
			intInfo.ClassType						= new ExportImageWriterPNG().GetType() ;
			imageWriterIntInfos.Add(intInfo);

			intInfo.ClassInfo.FriendlyName			= "WDP";
			intInfo.ClassInfo.Category				= ImageWriterCategory.SingleStillImage;
			intInfo.ClassInfo.LongDisplayName		= "JPEG XR";
			intInfo.ClassInfo.Clsid					= new Guid("E199E43B-D1DF-4ACF-9CE8-81ADAF90F725");
			intInfo.ClassType						= new ExportImageWriterWMP().GetType() ;
			imageWriterIntInfos.Add( intInfo );

			// The only compound writer: it puts all requested images into one file rather than
			// writing one file per image.
			intInfo.ClassInfo.FriendlyName			= "OME-TIFF";
			intInfo.ClassInfo.Category				= ImageWriterCategory.CompoundStillImage;
			intInfo.ClassInfo.LongDisplayName		= "OME TIFF";
			intInfo.ClassInfo.Clsid					= new Guid("5205A2AA-D9FA-48AD-987A-B8BF0AB15887");
			intInfo.ClassType						= new OMETIFFImgWriter().GetType() ;
			imageWriterIntInfos.Add( intInfo );

			// also add movie writers
			AddMovieImageWriters();
		}
				
		/// <summary>
		/// create image writer objects for all available Zen movie export writers
		/// </summary>
		private void AddMovieImageWriters()
		{
			// Each movie writer is registered only if its static IsAvailable returns true when the
			// factory is built; availability is not checked again later.
			var intInfo = new ImageWriterInternalInfo();

			if (ExportImageWriterMovieMJPEG.IsAvailable())
			{
				intInfo.ClassInfo.Category			= ImageWriterCategory.Movie;
				intInfo.ClassInfo.FriendlyName		= "M-JPEG";
                // The Localizer is given a resource key together with an English text, and the
                // result becomes the display name.
                intInfo.ClassInfo.LongDisplayName = Localizer.Instance.GetString("Processing.MovieExport_AVIMJPEGFiletype", "AVI (M-JPEG compression)");
				intInfo.ClassInfo.Clsid				= new Guid("75C74F58-83CB-4276-8394-CF769140530B");
				intInfo.ClassType					= new ExportImageWriterMovieMJPEG().GetType();
				imageWriterIntInfos.Add(intInfo);
			}

			if (ExportImageWriterMovieAVIUncomp.IsAvailable())
			{
				intInfo.ClassInfo.Category			= ImageWriterCategory.Movie;
				intInfo.ClassInfo.FriendlyName		= "uncompressed";
                intInfo.ClassInfo.LongDisplayName = Localizer.Instance.GetString("Processing.MovieExport_AVIUncompFiletype", "AVI (uncompressed)");
				intInfo.ClassInfo.Clsid				= new Guid("1A55623E-1124-4E9C-ADD9-0A6C20CE9953");
				intInfo.ClassType					= new ExportImageWriterMovieAVIUncomp().GetType();
				imageWriterIntInfos.Add(intInfo);
			}

			if (ExportImageWriterMovieDV.IsAvailable())
			{
				intInfo.ClassInfo.Category			= ImageWriterCategory.Movie;
				intInfo.ClassInfo.FriendlyName		= "DV";
                intInfo.ClassInfo.LongDisplayName = Localizer.Instance.GetString("Processing.MovieExport_AVIDVFiletype", "AVI (DV)");
				intInfo.ClassInfo.Clsid				= new Guid("B4B49903-63A8-43DA-B8BA-A093087E60B6");
				intInfo.ClassType					= new ExportImageWriterMovieDV().GetType();
				imageWriterIntInfos.Add(intInfo);
			}

			if (ExportImageWriterMSVideo1.IsAvailable())
			{
				intInfo.ClassInfo.Category			= ImageWriterCategory.Movie;
				intInfo.ClassInfo.FriendlyName		= "MS-Video1";
				intInfo.ClassInfo.LongDisplayName	= "AVI (MS-Video1)";
				intInfo.ClassInfo.Clsid				= new Guid("86AE0800-AD83-4472-AEA1-492EF65D546E");
				intInfo.ClassType					= new ExportImageWriterMSVideo1().GetType();
				imageWriterIntInfos.Add(intInfo);
			}

			if (ExportImageWriterWindowsMedia.IsAvailable())
			{
				intInfo.ClassInfo.Category			= ImageWriterCategory.Movie;
				intInfo.ClassInfo.FriendlyName		= "WindowsMedia";
                intInfo.ClassInfo.LongDisplayName = Localizer.Instance.GetString("Processing.MovieExport_WMFiletype", "WMF (WindowsMedia)");
				intInfo.ClassInfo.Clsid				= new Guid("69A26A2E-EC3C-4079-A45D-087B21144CCA");
				intInfo.ClassType					= new ExportImageWriterWindowsMedia().GetType();
				imageWriterIntInfos.Add(intInfo);
			}

			// These two writers supply their GUID from a static field on the writer class rather
			// than from a literal here.
			if (ExportImageWriterMovieFfmpegMovH264.IsAvailable())
			{
				intInfo.ClassInfo.Category			= ImageWriterCategory.Movie;
				intInfo.ClassInfo.FriendlyName		= "MOV";
				intInfo.ClassInfo.LongDisplayName	= "MOV (H.264)";
				intInfo.ClassInfo.Clsid				= ExportImageWriterMovieFfmpegMovH264.ClsidMovieWriter;
				intInfo.ClassType					= new ExportImageWriterMovieFfmpegMovH264().GetType();
				imageWriterIntInfos.Add(intInfo);
			}

			if (ExportImageWriterMovieFfmpegMovMp4.IsAvailable())
			{
				intInfo.ClassInfo.Category			= ImageWriterCategory.Movie;
				// Shares the FriendlyName "MOV" with the H.264 writer, so only LongDisplayName and
				// Clsid tell the two apart.
				intInfo.ClassInfo.FriendlyName		= "MOV";
				intInfo.ClassInfo.LongDisplayName	= "MOV (MPEG4)";
				intInfo.ClassInfo.Clsid				= ExportImageWriterMovieFfmpegMovMp4.ClsidMovieWriter;
				intInfo.ClassType					= new ExportImageWriterMovieFfmpegMovMp4().GetType();
				imageWriterIntInfos.Add(intInfo);
			}
		}

		#region nested classes

        /// <summary>
        /// The CLR initializes this holder class once, no later than the first read of Instance,
        /// which gives a single shared factory without explicit locking.
        /// </summary>
        private static class Nested
        {
            internal static readonly ExportImageWriterFactory Instance = new ExportImageWriterFactory();
        }
		#endregion
	}
}
