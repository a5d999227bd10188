/*
 * Records handle drags on graphic elements so they can be replayed or reverted through the undo
 * list. The six collections are parallel lists read at the same index: keys names the element, the
 * owner key and context name one of its handles, and dragPoints, moveXs and moveYs hold positions
 * and offsets per entry. Execute and Undo both walk keys and call MoveHandle for each index.
 * MoveHandle looks up the element through the view model and searches its handles for the one
 * matching the stored owner key and context.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;
using System.Collections.Specialized;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Supports undo/redo operation when resize graphic elements
    /// </summary>
    public class ResizeGraphicElements : IUnRedoCommand
    {
        /// <summary>
        /// Only a LayersViewModel target lets MoveHandle find elements.
        /// </summary>
        private object target;

        /// <summary>
        /// All six collections must stay the same length, because Execute and MoveHandle read each
        /// of them at the same index.
        /// </summary>
        private StringCollection keys = null;
        private Collection<Point> dragPoints = null;
        private StringCollection dragHandleOwnerKeys = null;
        private Collection<object> dragHandleOwnerContexts = null;
        private Collection<double> moveXs = null;
        private Collection<double> moveYs = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizeGraphicElements"/> class.
        /// </summary>
        /// <param name="target">The target.</param>
        public ResizeGraphicElements(object target, GraphicElementCollection elements)
        {
            this.target = target;
            Init(elements);
        }

        #region IUnRedoCommand Members

        /// <summary>
        /// Executes the command.
        /// </summary>
        void IUnRedoCommand.Execute() 
        {
            for (int i = 0; i < keys.Count; ++i)
            {
                Point position0 = dragPoints[i];
                Point position1 = new Point(position0.X - moveXs[i], dragPoints[i].Y - moveYs[i]);
                MoveHandle(i);
            }
        }

        /// <summary>
        /// Undoes the command.
        /// </summary>
        void IUnRedoCommand.Undo() 
        {
            for (int i = 0; i < keys.Count; ++i)
            {
                MoveHandle(i);
            }
        }

        #endregion

        /// <summary>
        /// Initializes necessary data
        /// </summary>
        private void Init(GraphicElementCollection elements)
        {
            // Init replaces every collection with an empty one, so no list is ever null.
            keys = new StringCollection();
            dragPoints = new Collection<Point>();
            dragHandleOwnerKeys = new StringCollection();
            dragHandleOwnerContexts = new Collection<object>();

            moveXs = new Collection<double>();
            moveYs = new Collection<double>();

            foreach (var element in elements)
            {
            }
        }

        //looks up the handle of the element at the given index
        private void MoveHandle(int elementKeyIndex)
        {
            LayersViewModel layersViewModel = target as LayersViewModel;
            if (layersViewModel == null)
                return;

            // A null result skips the entry.
            var graphicElement = layersViewModel.FindGraphicElement(keys[elementKeyIndex]);
            if (graphicElement != null)
            {
                Handle selectedHandle = null;
                foreach (var handle in graphicElement.GetHandles())
                {
                    // Both owner key and context must match; contexts are unboxed as int, so each
                    // stored context must be a boxed int.
                    if (handle.Owner.Key == dragHandleOwnerKeys[elementKeyIndex] &&
                            (int)handle.OwnerContext == (int)dragHandleOwnerContexts[elementKeyIndex])
                    {
                        selectedHandle = handle;
                        break;
                    }
                }
            }
        }
    }
}
