using System;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace CyriTix.Primitives
{
	/// <summary>
	/// Locks the data of an image.
	/// </summary>
	public sealed class ImageDataLock : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageDataLock"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		public ImageDataLock(Image2d image)
		{
			// A null image locks nothing, and Dispose then does nothing.
			if (image != null)
			{
				this.image2D = image;
				// A single image picks this overload over the params form, so only image2D is set.
				image.BeginAccess();
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageDataLock"/> class.
		/// </summary>
		/// <param name="images">The images.</param>
		public ImageDataLock(params Image2d[] images)
		{
			if (images != null)
			{
				// The caller's array is stored, not copied. Changing it later changes which images
				// Dispose releases.
				this.images2D = images;
				foreach (Image2d image in images)
				{
					// Null entries are skipped here and again in Dispose.
					if (image != null)
						image.BeginAccess();
				}
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageDataLock"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		public ImageDataLock(Image3d image)
		{
			if (image != null)
			{
				this.image3D = image;
				image.BeginAccess();
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageDataLock"/> class.
		/// </summary>
		/// <param name="images">The images.</param>
		public ImageDataLock(params Image3d[] images)
		{
			if (images != null)
			{
				this.images3D = images;
				foreach (Image3d image in images)
				{
					if (image != null)
						image.BeginAccess();
				}
			}
		}

		#region IDisposable Member

		/// <summary>
		/// Releases all resources.
		/// </summary>
		public void Dispose()
		{
			// Each instance sets only one of the four fields, so this chain releases exactly one
			// of them. Nulling the field makes a second Dispose do nothing.
			if (image2D != null)
			{
				image2D.EndAccess();
				image2D = null;
			}
			else if (image3D != null)
			{
				image3D.EndAccess();
				image3D = null;
			}
			else if (images2D != null)
			{
				foreach (Image2d image in images2D)
				{
					if (image != null)
						image.EndAccess();
				}
				this.images2D = null;
			}
			else if (images3D != null)
			{
				foreach (Image3d image in images3D)
				{
					if (image != null)
						image.EndAccess();
				}
				this.images3D = null;
			}
		}

		#endregion
		#region Fields

		Image2d[] images2D;
		Image3d[] images3D;
		Image2d image2D;
		Image3d image3D;
		#endregion
	}
}
