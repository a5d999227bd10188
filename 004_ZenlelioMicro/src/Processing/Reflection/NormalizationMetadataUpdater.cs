/*
 * Shows a function property only when the input image exists and has an integer pixel type. In
 * every other case, such as floating-point pixels or a null input, the property is collapsed. One
 * shared, lazily created instance is exposed through Instance.
 */
using CyriTix;
using System;
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
	/// <summary>
	/// Updates the metadata for Normalization operation.
	/// </summary>
	public class NormalizationMetadataUpdater
	{
		private static readonly Lazy<NormalizationMetadataUpdater> instance = new Lazy<NormalizationMetadataUpdater>();

		/// <summary>
		/// Updates the metadata.
		/// </summary>
		/// <param name="metadata">The metadata.</param>
		/// <param name="input">The input image.</param>
		public void UpdateMetadata([NotNull] FunctionPropertyMetadata metadata, [CanBeNull] IImage? input)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException(nameof(metadata));
			}

			if (input != null && input.PixelType.GetIsInteger())
			{
				metadata.Visibility = Visibility.Visible;
			}
			else
			{
				metadata.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static NormalizationMetadataUpdater Instance => instance.Value;
	}
}
