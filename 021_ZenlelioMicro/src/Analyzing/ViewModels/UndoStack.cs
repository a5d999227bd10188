/*
 * Keeps a linear history in which the top of the undo stack is the current state, and the redo
 * stack holds states that were undone from it. Callers push each new state with PushUndo, step
 * back with Undo and step forward with Redo. Every method that changes the stacks raises change
 * events for CanUndo, CanRedo and CountString. For example, after pushing A, B and C, Undo moves C
 * to the redo stack and returns B, and Redo moves C back and returns it.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel;


    public class UndoStack<T> : INotifyPropertyChanged
    {
        private Stack<T> m_UndoStack = new Stack<T>();
        private Stack<T> m_RedoStack = new Stack<T>();

        private readonly IEqualityComparer<T> comparer;

        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public UndoStack()
            : this(null)
        {
        }

        public UndoStack(IEqualityComparer<T> comparer)
        {
            this.comparer = comparer;
        }


        /// <summary>
        /// When a comparer is set, a state equal to the current top is dropped, so repeated pushes
        /// add no step; any accepted push clears the redo stack, which ends the forward branch.
        /// </summary>
        public void PushUndo(T undoItem)
        {
            if (!this.IsEmpty && this.comparer != null && this.comparer.Equals(undoItem, this.m_UndoStack.Peek()))
            {
                return;
            }
            m_UndoStack.Push(undoItem);
            m_RedoStack.Clear();
            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
            this.OnPropertyChanged("CountString");
        }

        /// <summary>
        /// Returns the new current state, or default(T) once the stack is empty; Stack.Pop throws
        /// InvalidOperationException when there is nothing to pop.
        /// </summary>
        public T Undo()
        {
            T undoItem = m_UndoStack.Pop();
            m_RedoStack.Push(undoItem);
            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
            this.OnPropertyChanged("CountString");


            if(m_UndoStack.Count > 0)
                undoItem = m_UndoStack.Peek();
            else
                undoItem = default(T);

            return undoItem;
        }

        public T Redo()
        {
            T undoItem = m_RedoStack.Pop();
            m_UndoStack.Push(undoItem);
            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
            this.OnPropertyChanged("CountString");

            return undoItem;
        }

        public void RedoPop()
        {
            m_RedoStack.Pop();
            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
            this.OnPropertyChanged("CountString");
        }

        public void Reset()
        {
            m_UndoStack.Clear();
            m_RedoStack.Clear();
            this.OnPropertyChanged("CanUndo");
            this.OnPropertyChanged("CanRedo");
            this.OnPropertyChanged("CountString");
        }

        /// <summary>
        /// Needs two items because the top one is the current state, so undoing the only item would
        /// leave no state to return.
        /// </summary>
        public bool CanUndo
        {
            get { return m_UndoStack.Count > 1; }
        }

        public bool CanRedo
        {
            get { return !(m_RedoStack.Count == 0);}
        }

        public bool IsEmpty
        {
            get
            {
                return m_UndoStack.Count == 0;
            }
        }

        public string CountString
        {
            get
            {
                return string.Format("{0} <-> {1}", this.m_UndoStack.Count, this.m_RedoStack.Count);
            }
        }
    }
}
