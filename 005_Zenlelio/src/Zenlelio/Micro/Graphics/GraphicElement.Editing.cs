/*
 * What the overlay editing (layers view model, manipulators, custom graphics) asks of an element
 * beside its geometry: which edits it allows, its size and turn as the dimension fields show them,
 * a text key, the text options small caps and scaling, and named notifications such as
 * "Selected" and "Unselected".
 */
namespace Zenlelio.Micro.Graphics
{
    public abstract partial class GraphicElement
    {
        private GraphicEditFlags editFlags = GraphicEditFlags.AnywherePosition | GraphicEditFlags.AnywhereSize;

        private bool isFontSmallCaps;

        private bool isTextScalable;

        /// <summary>
        /// The edits the user may make: moving and sizing anywhere unless set otherwise.
        /// </summary>
        public GraphicEditFlags EditFlags
        {
            get => editFlags;
            set => SetField(ref editFlags, value, nameof(EditFlags));
        }

        /// <summary>
        /// The width of the element's bounds.
        /// </summary>
        public double DimensionWidth => Bounds.Width;

        /// <summary>
        /// The height of the element's bounds.
        /// </summary>
        public double DimensionHeight => Bounds.Height;

        /// <summary>
        /// The angle by which the element is turned (<see cref="Rotation"/>).
        /// </summary>
        public double DimensionRotation => Rotation;

        /// <summary>
        /// The key that tells the element apart from others (<see cref="UniqueName"/>).
        /// </summary>
        public string Key => UniqueName;

        /// <summary>
        /// Gets or sets whether texts are shown in small capitals.
        /// </summary>
        public bool IsFontSmallCaps
        {
            get => isFontSmallCaps;
            set => SetVisualField(ref isFontSmallCaps, value, nameof(IsFontSmallCaps));
        }

        /// <summary>
        /// Gets or sets whether the texts keep growing with the element when it is zoomed with the image.
        /// </summary>
        public bool IsTextScalable
        {
            get => isTextScalable;
            set => SetField(ref isTextScalable, value, nameof(IsTextScalable));
        }

        /// <summary>
        /// Tells listeners of <see cref="PropertyChanged"/> that <paramref name="eventName"/> happened to the element.
        /// </summary>
        public void RaiseEvent(string eventName)
        {
            OnPropertyChanged(eventName);
        }
    }
}
