/*
 * Keeps the time-profile function's region, Z-plane and channel parameters in step with the input
 * image document. Update resolves the input document, and the InputDocument setter moves the
 * collection listener from the old document's graphic layers to the new ones before refreshing all
 * three parameter descriptions. Changes to the layer collection or to any layer's elements rebuild
 * the list of candidate regions. A property listener on each listed element refreshes its list
 * text when it is renamed. Both listeners go through the WPF weak event managers, and the document
 * is held through a WeakReference, so this view model never keeps the document or its graphics
 * alive.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using Zenlelio.Micro.Reflection;
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Windows;
	using Graphics;
	using Imaging;
	using Reflection;
	using Utilities;



	[DataContextEntry("TimeProfileImageParametersViewModel")]
	public class TimeProfileImageParametersViewModel : FunctionParametersViewModel {
		/// <summary>
		/// Shared by the layer collection and by every layer's Elements collection;
		/// OnGraphicsCollectionChanged tells the two apart by the sender.
		/// </summary>
		[NotNull]
		readonly IWeakEventListener collectionListener;

		/// <summary>
		/// Attached to each graphic element listed as a CurveRoi choice, and removed when the list
		/// is rebuilt or the element is no longer listed.
		/// </summary>
		[NotNull]
		readonly IWeakEventListener propertyListener;

		/// <summary>
		/// Null until the first input is set; once the document is collected, InputDocument reads
		/// as null.
		/// </summary>
		[CanBeNull]
		WeakReference doc;

		public TimeProfileImageParametersViewModel(FunctionViewModel functionViewModel)
            : base(functionViewModel)
		{
			collectionListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(OnGraphicsCollectionChanged);
			propertyListener = new WeakEventListener<PropertyChangedEventArgs>(OnGraphicsPropertyChanged);
		}

		/// <summary>
		/// The setter writes through the parameter view model, and only when the function is a
		/// TimeProfileImage; otherwise the assignment is ignored.
		/// </summary>
		[CanBeNull]
		GraphicElement CurveRoi {
			get {
				return Function == null ? null : Function.CurveRoi;
			}

			set {
				if (Function != null) {
					this["CurveRoi"].Value = value;
				}
			}
		}

		[CanBeNull]
		TimeProfileImage Function {
			get {
				return FunctionViewModel.Function as TimeProfileImage;
			}
		}

		[CanBeNull]
		IImage Input {
			get {
				return Function == null ? null : Function.Input;
			}
		}

		[CanBeNull]
		ImageDocument InputDocument {
			get {
				var reference = doc;
				return reference == null ? null : reference.Target as ImageDocument;
			}

			// The old layers must be unsubscribed before the reference is replaced, because
			// InputGraphicLayers reads the document through that reference. Per-layer element
			// listeners are not removed here; each is dropped the next time its collection raises
			// an event and fails the check in OnGraphicsCollectionChanged.
			set {
				if (InputDocument != value) {
					var graphicLayers = InputGraphicLayers;
					if (graphicLayers != null) {
						RemoveCollectionListener(graphicLayers);
					}

					doc = new WeakReference(value);
					graphicLayers = InputGraphicLayers;
					if (graphicLayers == null) {
						CurveRoi = null;
					}
					else {
						AddCollectionListener(graphicLayers);
						// Passing the layer collection as the sender takes the path that
						// subscribes to every layer's Elements and then rebuilds the region list.
						OnGraphicsCollectionChanged(graphicLayers, EventArgs.Empty);
					}

					OnInputChanged();
				}
			}
		}

		/// <summary>
		/// Layers are read from the wrapped document when the input is an ImageDocumentWrapper; the
		/// result is null when there is no input document.
		/// </summary>
		GraphicLayerCollection InputGraphicLayers {
			get {
				var inputDocument = InputDocument;
				var wrapper = inputDocument as ImageDocumentWrapper;
				if (wrapper != null) {
					inputDocument = wrapper.WrappedDocument;
				}

				return inputDocument == null ? null : inputDocument.Metadata.Layers;
			}
		}

		[CanBeNull]
		FunctionMetadataDictionary Metadata {
			get {
				return Function == null ? null : Function.Metadata;
			}
		}

		int SelectionZ {
			get {
				return Function == null ? 0 : Function.SelectionZ;
			}

			set {
				if (Function != null) {
					this["SelectionZ"].Value = value;
				}
			}
		}

		/// <summary>
		/// Single throws when no parameter, or more than one, has the given name.
		/// </summary>
		SingleFunctionParameterViewModel this[string name] {
			get {
				return Parameters.Single(vm => vm.Name == name);
			}
		}

		protected override void Update()
		{
			// The setter does nothing when the document is unchanged, so repeated updates do not
			// rebuild the metadata.
			InputDocument = Input as ImageDocument;
			base.Update();
		}

		static string GetText(GraphicElement g)
		{
		    // For example, an element named Line with display id 3 is listed as "Line (3)".
		    return string.Format("{0} ({1})", g.Name, g.DisplayId);
		}

		void OnGraphicsCollectionChanged(object sender, EventArgs e)
		{
			var collection = InputGraphicLayers;
			// A sender that is neither the current layer collection nor one of its layers'
			// Elements is stale, so it is unsubscribed and ignored.
			if (collection == null || (sender != collection && collection.All(l => l.Elements != sender)))
			{
				RemoveCollectionListener(sender);
				return;
			}

			if (sender == collection)
			{
				foreach (var layer in collection)
				{
					RemoveCollectionListener(layer.Elements);
					AddCollectionListener(layer.Elements);
				}
			}

			UpdateCurveRoiMetadata();
		}

		void OnGraphicsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var collection = Metadata;
			if (collection == null || InputDocument == null)
			{
				RemovePropertyListener(sender);
				return;
			}

			var curveRois = collection["CurveRoi"].ValueMetadata as MetadataListItemCollection;
			var item = curveRois == null ? null : curveRois.FirstOrDefault(x => x.Value == sender);
			var graphicElement = sender as GraphicElement;
			// Elements no longer in the CurveRoi list lose their listener here.
			if (item == null)
			{
				RemovePropertyListener(sender);
				return;
			}

			if (graphicElement == null)
			{
				return;
			}

			if (e.PropertyName == "Name" || e.PropertyName == "DisplayId")
			{
				var index = curveRois.IndexOf(item);
				item = new MetadataListItem(graphicElement, GetText(graphicElement));
				// For the selected element, the selection is cleared while the item is replaced
				// and then set again, so it is set against the new item.
				if (graphicElement == CurveRoi)
				{
					CurveRoi = null;
					curveRois[index] = item;
					CurveRoi = graphicElement;
				}
				else
				{
					curveRois[index] = item;
				}
			}
			else if (e.PropertyName == "StrokeThickness" && graphicElement == CurveRoi)
			{
				// Only a thickness change on the selected region raises a Width change.
				OnPropertyChanged("Width");
			}
		}

		void OnInputChanged()
		{
			UpdateCurveRoiMetadata();
			UpdateSelectionZMetadata();
			UpdateSelectionCMetadata();
		}

		void UpdateCurveRoiMetadata()
		{
			var collection = Metadata;
			if (collection == null)
			{
				return;
			}

			// The current selection is read before the list is rebuilt so it can be restored
			// afterwards.
			var selection = CurveRoi;

			var graphicLayers = InputGraphicLayers;
			var graphicElements = graphicLayers == null
                ? new GraphicElement[0]
                : graphicLayers.SelectMany(c => c.Elements).Where(TimeProfileImage.IsProfileDomain).ToArray();

var graphicElementsListMetadata = collection["CurveRoi"].ValueMetadata as MetadataListItemCollection;
			if (graphicElementsListMetadata != null)
			{
				foreach (var item in graphicElementsListMetadata)
				{
					RemovePropertyListener(item.Value);
				}

				graphicElementsListMetadata.Clear();
				foreach (var graphic in graphicElements)
				{
					AddPropertyListener(graphic);
					graphicElementsListMetadata.Add(new MetadataListItem(graphic, GetText(graphic)));
				}
			}

			var viewModel = this["CurveRoi"];
			viewModel.Update();
			// The previous selection is kept if it is still a choice; otherwise the first choice
			// is used, or null when none remains.
			viewModel.Value = graphicElements.Contains(selection) ? selection : graphicElements.FirstOrDefault();
		}

		void RemovePropertyListener(object graphicElement)
		{
		    PropertyChangedEventManager.RemoveListener((INotifyPropertyChanged) graphicElement, propertyListener, string.Empty);
		}

		void AddPropertyListener(object graphicElement)
		{
		    PropertyChangedEventManager.AddListener((INotifyPropertyChanged) graphicElement, propertyListener, string.Empty);
		}

		void RemoveCollectionListener(object collection)
		{
			CollectionChangedEventManager.RemoveListener((INotifyCollectionChanged)collection, collectionListener);
		}

		void AddCollectionListener(object collection)
		{
			CollectionChangedEventManager.AddListener((INotifyCollectionChanged)collection, collectionListener);
		}

		void UpdateSelectionCMetadata()
		{
			var collection = Metadata;
			if (collection == null)
			{
				return;
			}

			var cVisibility = collection["SelectionC"];
			var document = InputDocument;
			var cRange = document == null ? new ImageDimensionRange(ImageDimension.C) : document.Bounds.GetRange(ImageDimension.C);
			// The channel choice is shown only when the document has more than one channel; with
			// no document, a default channel range is used.
			cVisibility.Visibility = cRange.Size > 1 ? Visibility.Visible : Visibility.Collapsed;

			this["SelectionC"].Update();
		}

		void UpdateSelectionZMetadata()
		{
			var collection = Metadata;
			if (collection == null)
			{
				return;
			}

			var zVisibility = collection["SelectionZ"];
			var document = InputDocument;
			var zRange = document == null ? new ImageDimensionRange(ImageDimension.Z) : document.Bounds.GetRange(ImageDimension.Z);
			// Z is offered one-based: a range starting at 0 with size 5 gives a minimum of 1 and a
			// maximum of 5.
			var min = zRange.Start + 1;
			var max = zRange.Size + zRange.Start;
			zVisibility.Visibility = zRange.Size > 1 ? Visibility.Visible : Visibility.Collapsed;
			var metadata = zVisibility.ValueMetadata as RangeMetadata;
			if (metadata != null)
			{
				metadata.Minimum = min;
				metadata.Maximum = max;
			}

			// The selection is clamped into the new range; with a range of 1 to 5, a stored 8
			// becomes 5 and a stored 0 becomes 1.
			var value = SelectionZ;
			if (min > value)
			{
				SelectionZ = min;
			}
			else if (max < value)
			{
				SelectionZ = max;
			}

			this["SelectionZ"].Update();
		}
	}
}
