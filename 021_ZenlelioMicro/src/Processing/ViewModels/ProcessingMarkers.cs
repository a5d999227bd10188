/*
 * Finds image documents and manages a dedicated overlay layer of named marker graphics on their 2D
 * views. Layers are reached through the document container area, the document's container and its
 * Image2dViewModel; a null at any step yields null instead of an error. The marker layer is
 * recognized by a fixed name and created on first request. Markers inside it are found or created
 * by name, so repeated calls reuse the same objects, while RemoveMarkerLayer empties and removes
 * every layer with that name.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Zenlelio.Micro.Application;
	using Zenlelio.Micro.Graphics;
	using CyriTix;
	using CyriTix.ViewModels;
	using Zenlelio.Micro.Reflection;

	public static class ProcessingMarkers
	{
		#region Constants

		/// <summary>
		/// Fixed name used to recognize the marker layer among a view's layers.
		/// </summary>
		public const string MarkerLayerName = "A470B2AF-CE09-43D4-96A3-7977D39878BF";

		#endregion

		#region Public Methods and Operators

		[CanBeNull]
		public static ImageDocument FindImageDocument(string documentKey)
		{
			DocumentContainerArea documentContainerArea = GetDocumentContainerArea();
			// Returns null when no application context exists or the key resolves to something
			// other than an image document.
			return documentContainerArea == null ? null : documentContainerArea.TryFindItemByDocumentToStringKey(documentKey) as ImageDocument;
		}

		/// <summary>
		/// Returns the first marker with the given name, creating one if none exists. Returns null
		/// when the layer has no element collection.
		/// </summary>
		public static MarkerGraphics GetMarker(string shapeName, GraphicLayer markerLayer)
		{
			MarkerGraphics marker = null;
			GraphicElementCollection markers = markerLayer.Elements;
			if (markers != null)
			{
				foreach (MarkerGraphics element in markers)
				{
					if (element.Name == shapeName)
					{
						marker = element;
						break;
					}
				}

				// ReSharper disable once InvertIf
				if (marker == null)
				{
					// New markers show their name as custom text, keep text and stroke size
					// independent of zoom, and are marked as not affecting document saving.
					marker = new MarkerGraphics
					{
						IsTextScalable = false,
						StrokeZoomWithImage = false,
						IsDisplayIdVisible = false,
						Name = shapeName,
						DataSource = null,
						DoesModificationAffectDocumentSaving = false
					};
					marker.TextCollection.Add(new GraphicElementText("CustomText", marker, shapeName));
					markers.Add(marker);
					marker.IsMeasurementVisible = false;
					marker.CanMeasureEnable = false;
					marker.MeasurementText = string.Empty;
					marker.Metadata.ElementInfo = null;
				}
			}

			return marker;
		}

		[CanBeNull]
		public static GraphicLayer GetMarkerLayer([NotNull] ImageDocument image)
		{
			GraphicLayerCollection graphicLayerCollection = GetLayers(image);
			return graphicLayerCollection == null ? null : GetMarkerLayer(graphicLayerCollection);
		}

		public static void RemoveMarkerLayer([CanBeNull] ImageDocument image)
		{
			GraphicLayerCollection graphicLayerCollection = image == null ? null : GetLayers(image);
			if (graphicLayerCollection != null)
			{
				// Copied to an array because layers are removed from the collection inside the
				// loop; every layer with the marker name is removed, not just the first.
				GraphicLayer[] markerLayerArray = graphicLayerCollection.Where(layer => layer.Name == MarkerLayerName).ToArray();
				foreach (GraphicLayer markerLayer in markerLayerArray)
				{
					// Removes elements from the last index down, so indexes of the remaining
					// elements don't shift while the layer is emptied.
					for (int ii = markerLayer.Elements.Count - 1; ii != -1; ii--)
					{
						markerLayer.Elements.RemoveAt(ii);
					}

					graphicLayerCollection.Remove(markerLayer);
				}
			}
		}

		#endregion

		#region Methods

		[CanBeNull]
		private static DocumentContainerArea GetDocumentContainerArea()
		{
			// Without an application context the container area is never touched, so every lookup
			// in this class returns null.
			return ApplicationContext.Current == null ? null : DocumentContainerArea.Instance;
		}

		private static GraphicLayerCollection GetLayers([NotNull] ImageDocument image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			// ReSharper disable once UseImplicitlyTypedVariable
			var imageWrapper = image as ImageDocumentWrapper;
			// ReSharper disable once UseImplicitlyTypedVariableInBuiltInTypes
			if (imageWrapper != null)
			{
				// The container lookup below uses the inner document instead of the wrapper.
				image = imageWrapper.WrappedDocument;
			}

			// ReSharper disable once UseImplicitlyTypedVariable
			DocumentContainerArea documentContainerArea = GetDocumentContainerArea();

			// ReSharper disable once UseImplicitlyTypedVariable
			DocumentContainer documentContainer = documentContainerArea == null ? null : documentContainerArea.ContainerFromDocument(image);

			// ReSharper disable once UseImplicitlyTypedVariable
			ViewInfo viewInfo = documentContainer == null ? null : documentContainer.ViewInfos[typeof(Image2dViewModel)];

			// ReSharper disable once UseImplicitlyTypedVariable
			var imageViewModel = viewInfo == null ? null : viewInfo.Viewer as Image2dViewModel;

			// ReSharper disable once UseImplicitlyTypedVariable
			GraphicLayerCollection graphicLayerCollection = imageViewModel == null ? null : imageViewModel.Overlay.Layers;

			return graphicLayerCollection;
		}

		/// <summary>
		/// Returns the first layer with the marker name, adding a new enabled layer to the
		/// collection when none exists.
		/// </summary>
		private static GraphicLayer GetMarkerLayer(ICollection<GraphicLayer> graphicLayerCollection)
		{
			GraphicLayer markerLayer = graphicLayerCollection.FirstOrDefault(gl => gl.Name == MarkerLayerName);
			if (markerLayer == null)
			{
				// ReSharper disable once UseObjectOrCollectionInitializer
				markerLayer = new GraphicLayer(MarkerLayerName)
				{
					Usage = GraphicLayerUsage.Annotation.ToString(),
					LayerFlags = GraphicLayerFlags.Visible
				};
				graphicLayerCollection.Add(markerLayer);
			}

			return markerLayer;
		}

		#endregion
	}
}
