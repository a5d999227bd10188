/*
 * Walks a SizedContainer by integer position, the way a random-access iterator does: the iterator
 * holds only the container and an offset. Every move is checked against the range 0 to size(),
 * where size() itself is the end position one past the last element. Comparisons and distances are
 * allowed only between iterators over the same container object, and element access goes through
 * the container's indexer. The explicit interface members either call the public ones or read the
 * same fields, so both views behave alike.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualC.StlClr;
using Microsoft.VisualC.StlClr.Generic;

namespace cliext
{
    internal class VectorIterator : IRandomAccessIterator<object>
    {
        internal SizedContainer _Mycont;
        internal int _Myoffset;
        /// <summary>
        /// Holds the element last read by get_cref or get_ref; the refs they return point at this
        /// field.
        /// </summary>
        internal object _Myval;

        public VectorIterator(SizedContainer _Cont, int _Offset)
        {
            this._Mycont = _Cont;
            this._Myoffset = _Offset;
        }

        public virtual object Clone()
        {
            return new VectorIterator(this._Mycont, this._Myoffset);
        }

        public int get_bias()
        {
            return this._Myoffset;
        }

        public object get_node()
        {
            // A position-based iterator has no node, so null is returned; equal_to relies on this
            // and matches only iterators whose node is null.
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool valid()
        {
            int result = 0;
            SizedContainer container = this._Mycont;
            if (container != null)
            {
                int offset = this._Myoffset;
                // An offset equal to size() still counts as valid, since it is the end position.
                if (0 <= offset && offset <= container.size())
                    result = 1;
            }
            return result != 0;
        }

        public object container()
        {
            return this._Mycont;
        }

        public void next()
        {
            int offset = this._Myoffset + 1;
            SizedContainer container = this._Mycont;
            // The new offset is checked before it is stored, so a failed step leaves the iterator
            // where it was; stepping beyond size() throws InvalidOperationException.
            if (0 > offset || offset > container.size())
                throw new InvalidOperationException();
            this._Myoffset = this._Myoffset + 1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool equal_to(IInputIterator<object> _Right)
        {
            int result = 0;
            SizedContainer container = this._Mycont;
            // Iterators over different containers, or one with no container, can't be compared and
            // raise ArgumentException rather than returning false.
            if (container != null && object.ReferenceEquals(container, _Right.container()))
            {
                if (this._Myoffset == _Right.get_bias() && !(_Right.get_node() != null))
                    result = 1;
                return result != 0;
            }
            throw new ArgumentException();
        }

        public ref object get_cref()
        {
            // Each call reads the element at the current offset again and replaces _Myval.
            this._Myval = this._Mycont[this._Myoffset];
            return ref this._Myval;
        }

        public ref object get_ref()
        {
            this._Myval = this._Mycont[this._Myoffset];
            return ref this._Myval;
        }

        public void prev()
        {
            int offset = this._Myoffset - 1;
            SizedContainer container = this._Mycont;
            // Stepping back from offset 0 gives -1, which fails the check and throws.
            if (0 > offset || offset > container.size())
                throw new InvalidOperationException();
            this._Myoffset = this._Myoffset - 1;
        }

        public int move(int _Offset)
        {
            int offset = this._Myoffset + _Offset;
            SizedContainer container = this._Mycont;
            // For a container of size 5 at offset 3, move(2) reaches the end position 5 and
            // returns it, while move(3) would give 6 and throws; a negative _Offset moves backward
            // under the same check.
            if (0 > offset || offset > container.size())
                throw new InvalidOperationException();
            this._Myoffset = offset;
            return offset;
        }

        public int distance(IRandomAccessIterator<object> _Right)
        {
            SizedContainer container = this._Mycont;
            if (container != null && object.ReferenceEquals(container, _Right.container()))
                return this._Myoffset - _Right.get_bias();
            throw new ArgumentException();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool less_than(IRandomAccessIterator<object> _Right)
        {
            SizedContainer container = this._Mycont;
            if (container != null && object.ReferenceEquals(container, _Right.container()))
                return this._Myoffset < _Right.get_bias();
            throw new ArgumentException();
        }

        public object this[int _Pos]
        {
            get
            {
                // _Pos is a container position, not an offset from _Myoffset: an iterator at
                // offset 2 reads element 1 for this[1].
                return this._Mycont[_Pos];
            }
            set
            {
                this._Mycont[_Pos] = value;
            }
        }

        int IBaseIterator<object>.get_bias()
        {
            return this._Myoffset;
        }

        object IBaseIterator<object>.get_node()
        {
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool IBaseIterator<object>.valid()
        {
            return this.valid();
        }

        object IBaseIterator<object>.container()
        {
            return this._Mycont;
        }

        void IBaseIterator<object>.next()
        {
            this.next();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool IInputIterator<object>.equal_to(IInputIterator<object> _Right)
        {
            return this.equal_to(_Right);
        }

        ref object IInputIterator<object>.get_cref()
        {
            return ref this.get_cref();
        }

        ref object IOutputIterator<object>.get_ref()
        {
            return ref this.get_ref();
        }

        void IBidirectionalIterator<object>.prev()
        {
            this.prev();
        }

        int IRandomAccessIterator<object>.move(int _Offset)
        {
            return this.move(_Offset);
        }

        int IRandomAccessIterator<object>.distance(IRandomAccessIterator<object> _Right)
        {
            return this.distance(_Right);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool IRandomAccessIterator<object>.less_than(IRandomAccessIterator<object> _Right)
        {
            return this.less_than(_Right);
        }
    }
}
