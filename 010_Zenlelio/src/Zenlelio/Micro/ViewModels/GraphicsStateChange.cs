/*
 * One recorded change of graphic elements, for undo: the elements, their serialized state before
 * and after the change, and how they were edited (moved, handle moved...). GraphicManipulator fills
 * it between RecordStartState and the end of the edit; OverlayCommand turns it into an undoable
 * ChangeGraphicElementsState command.
 */
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class GraphicsStateChange
    {
        /// <summary>
        /// Gets or sets the elements whose state was recorded.
        /// </summary>
        public GraphicElementCollection Elements { get; set; }

        /// <summary>
        /// Gets or sets the serialized state of the elements before the change.
        /// </summary>
        public string OldState { get; set; }

        /// <summary>
        /// Gets or sets the serialized state of the elements after the change.
        /// </summary>
        public string NewState { get; set; }

        /// <summary>
        /// Gets or sets how the elements were edited.
        /// </summary>
        public GraphicEditFlags EditMode { get; set; }
    }
}
