using System;
using System.Collections.ObjectModel;

namespace CyriTix
{
	public class ImageAccessorCollection : Collection<ImageAccessor>, IDisposable
	{
		#region public methods

		/// <summary>
		/// Gets the subset.
		/// </summary>
		/// <param name="bounds">The bounds.</param>
		public ImageAccessorCollection GetSubset(SubsetBounds bounds)
		{
			// The subset holds the same accessor instances as this collection, not copies.
			var map = new ImageAccessorCollection();

			foreach (var accessor in this)
			{
				if (accessor.Bounds.IntersectsWith(bounds))
				{
					map.Add(accessor);
				}
			}

			return map;
		}

		#region public void Dispose()
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		#endregion
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize( this );
		}

		#endregion
		#region protected virtual void Dispose (bool disposing)
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		#endregion
		protected virtual void Dispose( bool disposing )
		{
			// dispose all single ImageAccessors
			foreach (var imageAccessor in this)
			{
				imageAccessor.Dispose();
			}
		}
	}
}
