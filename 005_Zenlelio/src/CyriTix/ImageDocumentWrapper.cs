#region Using

using System;
using System.Linq;

#endregion

namespace CyriTix
{
	/// <summary>
	///   A document used for wrapping another <see cref = "ImageDocument" />, taking over a selection of its sub blocks
	///   and a copy of its metadata.
	///   This is useful if we want to present a part of a document without modifying the original source.
	/// </summary>
	public class ImageDocumentWrapper : ImageDocument
	{
		#region Fields

		private readonly ImageDocument wrappedDocument;

		#endregion

		#region Constructor

		/// <summary>
		///	  Initializes a new instance of the <see cref = "ImageDocumentWrapper" /> class.
		/// </summary>
		/// <param name = "wrapped">A reference to the wrapped <see cref = "ImageDocument" />.</param>
		/// <param name = "blockSelector">A predicate selecting the blocks to take over.</param>
		public ImageDocumentWrapper( ImageDocument wrapped, Func<ImageSubBlock , bool> blockSelector)
		{
			if (wrapped == null)
			{
				throw new ArgumentNullException( "wrapped" );
			}

			var wrapped2 = wrapped as ImageDocumentWrapper;
			// Wrapping a wrapper stores that wrapper's source, so WrappedDocument never points at
			// another ImageDocumentWrapper and chains stay one level deep.
			this.wrappedDocument = wrapped2 == null ? wrapped : wrapped2.WrappedDocument;

			// Blocks come from the passed-in document, so wrapping a wrapper filters its
			// already-selected blocks.
			this.SubBlocks.Add(wrapped.SubBlocks.Where(blockSelector));
			// Bounds must be recalculated after the blocks are added so they reflect only the
			// selection.
			this.RecalculateBounds();
			this.SetMetadata(wrapped.Metadata.Clone());
			this.RaiseDataChanged();
		}
		#endregion

		#region Properties

		public ImageDocument WrappedDocument
		{
			get
			{
				return this.wrappedDocument;
			}
		}
		#endregion

		#region Protected Overrides

		/// <summary>
		/// Left empty so disposing the view does not release the wrapped source document.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		}
		#endregion
	}
}
