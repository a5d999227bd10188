/*
 * Holds the header of one image item kept in OLE storage and converts it in both directions.
 * LoadFromOleStream, or LoadFromOleStorage through its "contents" stream, parses a fixed sequence
 * of tokens into fields, and SaveToOleStream writes the same sequence back, so the two must stay
 * in step. InitializeSubBlock pushes size, pixel type and the C/T/Z/M coordinates into an
 * ImageSubBlock, and InitializeFromSubBlock pulls them back and records stage positions as tags.
 * Both directions use GetScaleFactor to turn a micrometers-per-pixel scaling item into a factor.
 * The isMosaicImage flag, set by InitializeSubBlock or its property, later decides whether
 * InitializeFromSubBlock writes the P index tag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenlelio.Micro;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Win32.Storage;
using Zenlelio.Micro.Document;

namespace CyriTix.Codecs
{
	internal class ZVIImageItemInfo
	{
		/// <summary>
		/// Until a load or InitializeFromSubBlock runs, the item describes Gray8 pixels, and its
		/// valid bits are that type's full bit count.
		/// </summary>
		public ZVIImageItemInfo()
			: base()
		{
			this.pixelType = PixelType.Gray8;
			this.validBitsPerPixel = PixelHelper.GetBitsPerPixel( PixelType.Gray8 );
		}

		public string DocumentSubtype
		{
			get { return documentSubtype; }
			set { documentSubtype = value; }
		}

		public bool IsMosaicImage
		{
			get { return isMosaicImage; }
			set { isMosaicImage = value; }
		}

		/// <summary>
		/// The Id properties read and write CoordinateIds at slot 2 (Z), 3 (C), 4 (T) and 6 (P), so
		/// any array assigned there needs at least seven entries; SaveToOleStream reads eight.
		/// </summary>
		public int IdZ
		{
			get { return CoordinateIds[2]; }
			set { CoordinateIds[2] = value; }
		}

		public int IdT
		{
			get { return CoordinateIds[4]; }
			set { CoordinateIds[4] = value; }
		}

		public int IdC
		{
			get { return CoordinateIds[3]; }
			set { CoordinateIds[3] = value; }
		}

		public int IdP
		{
			get { return CoordinateIds[6]; }
			set { CoordinateIds[6] = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		/// <summary>
		/// Bytes per row with no padding; for example, 100 pixels at 3 bytes each gives 300.
		/// </summary>
		public int Stride
		{
			get { return width * PixelHelper.GetBytesPerPixel( pixelType ); }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		public int Count
		{
			get { return count; }
			set { count = value; }
		}

		public PixelType PixelType
		{
			get { return pixelType; }
		}

		public int ValidBitsPerPixel
		{
			get { return validBitsPerPixel; }
		}

		/// <summary>
		/// The cast to Int64 comes before the multiplications, so the product is computed in 64
		/// bits; 3 × 40000 × 40000 = 4,800,000,000 would overflow Int32.
		/// </summary>
		public Int64 ImageDataSize
		{
			get { return (Int64)PixelHelper.GetBytesPerPixel( pixelType ) * width * height; }
		}

		/// <summary>
		/// Like Scaling and Layers, the getter creates an empty instance on first access, so it
		/// never returns null; a null stored by the setter is replaced on the next get.
		/// </summary>
		public ZviTagCollection ZviTags
		{
			get
			{
				if ( zviTags == null )
				{
					zviTags = new ZviTagCollection();
				}

				return zviTags;
			}
			set
			{
				zviTags = value;
			}
		}

		public Scaling Scaling
		{
			get
			{
				if ( scaling == null )
				{
					scaling = new Scaling();
				}

				return scaling;
			}
			set
			{
				scaling = value;
			}
		}

		public GraphicLayerCollection Layers
		{
			get
			{
				if ( layers == null )
				{
					layers = new GraphicLayerCollection();
				}

				return layers;
			}
			set
			{
				layers = value;
			}
		}

		public int[] CoordinateIds
		{
			get
			{
				return this.coordinateIds;
			}
			set
			{
				this.coordinateIds = value;
			}
		}

		/// <summary>
		/// Only LoadFromOleStream assigns this, and only for files whose version is at or below its
		/// threshold; otherwise it keeps its default value.
		/// </summary>
		public ImageDimension ForceDimension205
		{
			get
			{
				return forceDimension205;
			}
		}

		/// <summary>
		/// Converts a stage coordinate to the pixel index of the image's first column or row. The
		/// stage value is divided by micrometers per pixel, and then half the size, halved as an
		/// integer, is subtracted. Example: 500 µm at 0.5 µm per pixel with size 512 gives 500 × 2
		/// − 256 = 744.
		/// </summary>
		public static int GetPixelStartFromStagePosition( string dimension, double stagePosition, Scaling scaling, int imageSize )
		{
			double scale = GetScaleFactor( dimension, scaling, true );

			double start = scale * stagePosition - imageSize/2;
			return (int) System.Math.Round( start );
		}

		/// <summary>
		/// Returns micrometers per pixel for the named dimension, or its reciprocal when invers is
		/// true. It falls back to 1 when scaling is null, when there is no DistanceUnitItem under
		/// that name, or when that item is not positive. Example: 0.25 µm gives 0.25, or 4 when
		/// inverted.
		/// </summary>
		public static double GetScaleFactor( string dimension, Scaling scaling, bool invers )
		{
			double scale = 1;
			if ( scaling != null )
			{
				DistanceUnitItem dist = scaling[ dimension ] as DistanceUnitItem;
				if ( dist != null && dist.TotalMicrometers > 0 )
				{
					scale = dist.TotalMicrometers;
				}
			}

			if ( invers )
			{
				scale = 1 / scale;
			}

			return scale;
		}

		public void InitializeSubBlock( ImageSubBlock subBlock, Scaling scaling )
		{
			// X and Y starts are assigned below only when the matching stage position tag exists;
			// otherwise this method leaves them alone.
			subBlock.Initialize( PixelType, Width, Height );

			// Initialize blocks coordinates
			subBlock.Bounds.StartC = IdC;
			subBlock.Bounds.StartT = IdT;
			subBlock.Bounds.StartZ = IdZ;
			subBlock.Bounds.StartM = IdP;
			// A positive mosaic index marks the item as part of a mosaic, which
			// InitializeFromSubBlock reads later to decide on the P index tag.
			if ( subBlock.Bounds.StartM > 0 )
			{
				this.isMosaicImage = true;
			}

			if ( ZviTags.Contains( ZviTagIds.StageXPosition ) )
				subBlock.Bounds.StartX = GetPixelStartFromStagePosition( "X", this.ZviTags[ ZviTagIds.StageXPosition ].DoubleValue, scaling, Width );

			if ( ZviTags.Contains( ZviTagIds.StageYPosition ) )
				subBlock.Bounds.StartY = GetPixelStartFromStagePosition( "Y", this.ZviTags[ ZviTagIds.StageYPosition ].DoubleValue, scaling, Height );
		}

		/// <summary>
		/// Reverses InitializeSubBlock: size and pixel type come from the sub-block, valid bits
		/// become that type's bit count, and P comes from the idP argument. Each stage position is
		/// rebuilt as scale × (start + size/2), the centre of the tile. With StartX 744, Width 512
		/// and 0.5 µm per pixel this gives 0.5 × 1000 = 500, which undoes
		/// GetPixelStartFromStagePosition.
		/// </summary>
		public void InitializeFromSubBlock( ImageSubBlock subBlock, Scaling scaling, int idP )
		{
			Width = subBlock.PixelBounds.SizeX;
			Height = subBlock.PixelBounds.SizeY;
			pixelType = subBlock.PixelType;
			validBitsPerPixel = PixelHelper.GetBitsPerPixel( subBlock.PixelType );
			IdC = subBlock.Bounds.StartC;
			IdT = subBlock.Bounds.StartT;
			IdZ = subBlock.Bounds.StartZ;
			IdP = idP;

			double scaleX = 1;
			double scaleY = 1;
			// Without scaling items both factors stay 1, and positions are written in pixel units.
			if ( scaling.Items.Count > 0 )
			{
				scaleX = GetScaleFactor( "X", scaling, false );
				scaleY = GetScaleFactor( "Y", scaling, false );
			}

			// upper/left corner
			double posX = scaleX * (subBlock.Bounds.StartX + Width/2);
			MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.StageXPosition, posX );

			double posY = scaleY * (subBlock.Bounds.StartY + Height/2);
			MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.StageYPosition, posY );

			// When the sub-block carries an OriginalBounds XML tag with valid X and Y, the same
			// centre formula is applied to those bounds and stored as the U/V original-coordinate
			// tags; the stage tags above keep the current bounds.
			string originalBounds = subBlock.Metadata.Tags[ "OriginalBounds" ];
			if ( !string.IsNullOrEmpty( originalBounds ) )
			{
				SubsetBounds bounds = new SubsetBounds();
				bounds.LoadFromXmlString( originalBounds );

				if ( bounds.ValidX && bounds.ValidY )
				{
					posX = scaleX * (bounds.StartX + subBlock.PixelBounds.SizeX/2);
					posY = scaleY * (bounds.StartY + subBlock.PixelBounds.SizeY/2);

					MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.ImageOrgCoordinateU, posX );
					MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.ImageOrgCoordinateV, posY );
				}
			}

			// Each index tag is written only for a dimension that the bounds mark as valid,
			// although the ids above were copied regardless.
			if ( subBlock.Bounds.ValidC )
			{
				MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.ImageIndexC, subBlock.Bounds.StartC );
			}

			if ( subBlock.Bounds.ValidT )
			{
				MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.ImageIndexT, subBlock.Bounds.StartT );
			}

			if ( subBlock.Bounds.ValidZ )
			{
				MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.ImageIndexZ, subBlock.Bounds.StartZ );
			}

			// The IdP setter does not change this flag, so the P tag appears only if
			// InitializeSubBlock or the IsMosaicImage setter set it earlier on this instance.
			if ( IsMosaicImage )
			{
				MetadataToTagsConverter.SetTagValue( this.ZviTags, ZviTagIds.ImageIndexP, idP );
			}
		}

		/// <summary>
		/// Tokens are read in a fixed order that SaveToOleStream mirrors; header values that are
		/// not kept are still read and dropped, so the stream stays aligned for the tokens that
		/// follow.
		/// </summary>
		public void LoadFromOleStream( OleStream oleStream, OleStorage parentStorage )
		{
			version = oleStream.ReadIntegerToken(); // = 805310467
			oleStream.ReadIntegerToken(); // = 1
			typeDescription = oleStream.ReadStringToken();		// = "Zenlelio ZVI Image"
			fileName = oleStream.ReadStringToken(); // = File Name of Document
			width = oleStream.ReadIntegerToken();
			height = oleStream.ReadIntegerToken();
			oleStream.ReadIntegerToken(); // = 1 (size of pixel)
			// The pixel type token arrives as a boxed long and is narrowed to int before mapping.
			int pixelTypeId = (int)(long)oleStream.ReadObjectToken();	// 0=Gray8, 1=Gray16, 18=Bgr24
			pixelType = ZiplPixelTypeMapper.GetPixelType( pixelTypeId );
			count = oleStream.ReadIntegerToken();
			int validBits = oleStream.ReadIntegerToken();

			// Zenlelio internal parser compatibility
			// based on analysis of the ZenlelioInternal parser - documentSubtype is embedded as 16 byte string
			// which can end with a 0 and then again it can be used until its 16 characters long. this is subject of change
			byte[] strdata = oleStream.ReadBinaryToken();
			// An empty token or a leading zero byte means no subtype, which leaves documentSubtype
			// unset for the tag fallback at the end. Otherwise the bytes up to the first zero, or
			// the whole token, become one char each.
			if ( strdata.Length > 0 && strdata[0] != 0 )  /*subtype is something*/
			{
				int n = 0;
				while ( n < strdata.Length && strdata[ n ] != 0 )
					n++;

				char[] chData = new char[ n ];
				for ( int j = 0; j < n; j++ )
				{
					chData[ j ] = (char)strdata[ j ];
				}

				string sDocumentSubtype = new string( chData );
				if ( version <= 805310465 )
				{
					Guid Z2_GUID = new Guid( "{ 0xf697770d, 0x21ff, 0x11d2, { 0xbe, 0xc0, 0x00, 0x60, 0x08, 0x49, 0x3c, 0x9b } }" );
					Guid C2_GUID = new Guid( "{ 0xf6977715, 0x21ff, 0x11d2, { 0xbe, 0xc0, 0x00, 0x60, 0x08, 0x49, 0x3c, 0x9b } }" );
					Guid T2_GUID = new Guid( "{ 0xf6977717, 0x21ff, 0x11d2, { 0xbe, 0xc0, 0x00, 0x60, 0x08, 0x49, 0x3c, 0x9b } }" );

					forceDimension205 = ImageDimension.None;	// we have to work this out from SubsetBounds... must wait until they are read in...
					// The token is treated as a Guid only when it is exactly 16 bytes long;
					// otherwise Guid.Empty matches none of the three, and the dimension stays
					// None.
					Guid g = strdata.Length == 16 ? new Guid( strdata ) : Guid.Empty;
					if ( g == T2_GUID )
					{
						forceDimension205 = ImageDimension.Z;
					}
					else if ( g == C2_GUID )
					{
						forceDimension205 = ImageDimension.C;
					}
					else if ( g == Z2_GUID )
					{
						forceDimension205 = ImageDimension.T;
					}
				}

				// "Complex" is stored as "DFT", the four known names are kept as they are, and any
				// other text clears the subtype.
				switch ( sDocumentSubtype )
				{
					case "Complex":
						this.documentSubtype = "DFT"; // ALDOC_TYPE_DFT;
						break;
					case "DFT":
					case "PSF":
					case "TOPO":
					case "SIM":
						this.documentSubtype = sDocumentSubtype;
						break;
					default:
						this.documentSubtype = null;
						break;
				}
			}

			// Reads up to eight 4-byte ints from the front of the block in the platform's byte
			// order; a shorter block fills only as many slots as it holds whole ints and leaves
			// the rest unchanged.
			byte[] block = oleStream.ReadBinaryToken();
			for ( int i = 0; i < 8 && i * 4 + 4 <= block.Length; i++ )
			{
				this.coordinateIds[ i ] = BitConverter.ToInt32( block, i * 4 );
			}

			ZiplLayers zpLayers = new ZiplLayers();
			oleStream.ReadObjectToken( zpLayers, parentStorage );

			// When the file has no layers, the existing layers field is kept rather than cleared.
			if ( zpLayers.Count > 0 )
			{
				ZiplLayersToLayersConverter converter = new ZiplLayersToLayersConverter();
				converter.DoConvert( zpLayers );

				layers = converter.Layers;
			}

			// Tags and scaling are replaced by fresh instances before reading, so values from an
			// earlier load do not carry over.
			zviTags = new ZviTagCollection();
			oleStream.ReadObjectToken( this.ZviTags, parentStorage );

			this.Scaling = new Scaling();
			oleStream.ReadObjectToken( this.Scaling, parentStorage );

			// Versions whose low 16 bits are above the threshold carry two more objects, which are
			// read and discarded here.
			if ( ( version & 0x0000ffff ) > 0x00001001 )
			{
				oleStream.ReadObjectToken();		// display channel colors
				oleStream.ReadObjectToken();		// display channel settings
			}

			int validBitsFromTags = 0;
			if ( this.ZviTags.Contains( ZviTagIds.CameraImageValidBitsPerPixel ) )
				validBitsFromTags = this.ZviTags[ ZviTagIds.CameraImageValidBitsPerPixel ].Int32Value;

			// The larger of the header value and the camera tag wins: header 8 and tag 12 gives
			// 12, and a missing tag counts as 0.
			validBitsPerPixel = System.Math.Max( validBits, validBitsFromTags );

			// -----
			//  This is needed to handle the uninitialized documentSubtype for some files saved by CLSM/CZ-Light/RDB..
			// -----

			if ( string.IsNullOrEmpty( documentSubtype )
				&& ZviTags.Contains(ZviTagIds.DocumentSubType) )
			{
				// Only "SIM" is taken from the tag; any other tag value leaves the subtype empty.
				string sDocumentSubtype = this.ZviTags[ ZviTagIds.DocumentSubType ].StringValue;
				if ( sDocumentSubtype == "SIM" )
				{
					this.documentSubtype = sDocumentSubtype;
				}
			}
		}

		public void LoadFromOleStorage( OleStorage itemStorage )
		{
			// The stream is disposed after parsing even if parsing throws, and the storage is
			// passed on as the parent storage for object tokens.
			using ( OleStream oleStream = itemStorage.OpenChildStream( "contents" ) )
			{
				LoadFromOleStream( oleStream, itemStorage );
			}
		}

		/// <summary>
		/// Writes the header in the order that LoadFromOleStream reads it. The version field,
		/// either the default or the loaded value, goes first, and the second token and the pixel
		/// size are fixed at 0 and 1.
		/// </summary>
		public void SaveToOleStream( OleStream oleStream, OleStorage parentStorage )
		{
			oleStream.WriteIntegerToken( version ); // = 805310467
			int blockVersion = 0;
			oleStream.WriteIntegerToken( blockVersion );
			oleStream.WriteStringToken( this.typeDescription );		// = "Zenlelio ZVI Image"
			oleStream.WriteStringToken( this.fileName );				// = File Name of Document
			oleStream.WriteIntegerToken( width );
			oleStream.WriteIntegerToken( height );

			// size of subblock
			int size = 1;
			oleStream.WriteIntegerToken( size ); // = 1 (size of pixel)

			// get pixel type
			ZiplPixelType zipType = ZiplPixelTypeMapper.GetZIPixelType( pixelType );
			oleStream.WriteIntegerToken( (int)zipType );	// 0=Gray8, 1=Gray16, 18=Bgr24
			oleStream.WriteIntegerToken( count );

			oleStream.WriteIntegerToken( validBitsPerPixel );

			// Zenlelio internal parser compatibility
			// based on analysis of the ZenlelioInternal parser - documentSubtype is embedded as 16 byte string
			// which can end with a 0 and then again it can be used until its 16 characters long. this is subject of change
			byte[] strdata = new byte[ 16 ];
			// Up to 16 characters are copied, each narrowed to its low byte. A shorter subtype
			// leaves trailing zeros, which the loader treats as the terminator, and a null subtype
			// writes 16 zero bytes that load back as no subtype.
			if ( documentSubtype != null )
			{
				for ( int i = 0; i < strdata.Length && i < documentSubtype.Length; i++ )
				{
					strdata[ i ] = (byte)documentSubtype[ i ];
				}
			}
			oleStream.WriteBinaryToken( strdata, 16 );

			// Only the first 32 bytes hold the eight coordinate ids; the loader reads nothing past
			// eight slots, so the other 96 stay zero.
			byte[] block = new byte[ 128 ];
			for ( int i = 0; i < 8; i++ )
			{
				byte[] v = BitConverter.GetBytes( coordinateIds[ i ] );
				v.CopyTo( block, i * 4 );
			}

			oleStream.WriteBinaryToken( block, 128 );

			ZiplLayers zpLayers = null;
			if ( this.layers != null && this.layers.Count > 0 )
			{
				LayersToZiplLayersConverter converter = new LayersToZiplLayersConverter();
				converter.DoConvert( layers );

				zpLayers = converter.Layers;
			}


			// When there are no layers, a null object token fills the layers slot, so later tokens
			// stay where the loader expects them.
			if ( zpLayers != null )
			{
				oleStream.WriteStoredObjectToken( zpLayers, "Layers", parentStorage );	// write 'Layers' stream
            }
			else
			{
				oleStream.WriteObjectNULLToken();
			}

			// Tags and scaling go into named child streams of parentStorage; the fields are
			// written directly rather than through the lazy getters.
			oleStream.WriteStoredObjectToken( zviTags, "Tags", parentStorage );	// write 'Tags' stream
			oleStream.WriteStoredObjectToken( this.scaling, "Scaling", parentStorage );	// write 'Scaling' stream

			// Both display-channel slots are always written as null tokens.
			oleStream.WriteObjectNULLToken();	// write display channel colors
			oleStream.WriteObjectNULLToken();	// write display channel settings
		}

		/// <summary>
		/// Default header version, written for items that were never loaded; a load overwrites it.
		/// </summary>
		private int version = 805310467;
		private string typeDescription;
		private string fileName;
		private int width;
		private int height;
		private int count;
		private PixelType pixelType;
		private int validBitsPerPixel;
		private int[] coordinateIds = new int[ 8 ];
		private GraphicLayerCollection layers;
		private ZviTagCollection zviTags;
		private Scaling scaling;
		private bool isMosaicImage;
		private string documentSubtype;
		private ImageDimension forceDimension205;

	}
}
