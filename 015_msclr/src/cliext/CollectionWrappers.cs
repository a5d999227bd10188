/*
 * Wraps IEnumerable, ICollection and IDictionary so they can be walked in a begin/end iterator
 * style. Each wrapper holds a reference to a container it does not own. begin makes an iterator
 * already moved to the first element, and end makes one with no enumerator. An iterator whose
 * enumerator is null therefore marks the end, and an empty container gives a begin that already
 * looks like end.
 */
using System;
using System.Collections;

namespace cliext
{
    /// <summary>
    /// Copies and op_Assign share the same container instead of copying it. Dispose releases
    /// nothing.
    /// </summary>
    internal class EnumerableWrapper : IDisposable
    {
        internal IEnumerable _Mycont;

        public EnumerableWrapper(IEnumerable _Right)
        {
            _Mycont = _Right;
        }

        public EnumerableWrapper(EnumerableWrapper _Right)
        {
            _Mycont = _Right._Mycont;
        }

        public EnumerableWrapper()
        {
            _Mycont = null;
        }

        /// <summary>
        /// Rebinds this wrapper to the other wrapper's container and returns this wrapper, so
        /// assignments can be chained.
        /// </summary>
        public EnumerableWrapper op_Assign(EnumerableWrapper _Right)
        {
            _Mycont = _Right._Mycont;
            return this;
        }

        public IEnumerable op_Implicit()
        {
            return _Mycont;
        }

        public IEnumerable Container()
        {
            return _Mycont;
        }

        /// <summary>
        /// Requests a fresh enumerator on every call, so each begin starts from the first element.
        /// With a null container this throws NullReferenceException.
        /// </summary>
        public void begin(ref EnumerableIterator iterator)
        {
            iterator = new EnumerableIterator(_Mycont, _Mycont.GetEnumerator());
        }

        /// <summary>
        /// Carries only the container and a null enumerator, the same state a begin iterator
        /// reaches once it passes the last element.
        /// </summary>
        public void end(ref EnumerableIterator iterator)
        {
            iterator = new EnumerableIterator(_Mycont);
        }

        /// <summary>
        /// The identity check makes swapping a wrapper with itself a no-op. Otherwise the two
        /// wrappers exchange containers.
        /// </summary>
        public void swap(EnumerableWrapper _Right)
        {
            if (this != _Right)
            {
                IEnumerable temp = _Mycont;
                _Mycont = _Right._Mycont;
                _Right._Mycont = temp;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A null _Myenum means past-the-end. Otherwise the enumerator sits on the current element.
    /// </summary>
    internal class EnumerableIterator
    {
        internal IEnumerable _Mycont;
        internal IEnumerator _Myenum;

        public EnumerableIterator(IEnumerable _Cont, IEnumerator _Enum)
        {
            _Mycont = _Cont;
            _Myenum = _Enum;
            // An IEnumerator starts before the first element, so it is advanced once here. For an
            // empty container the first MoveNext fails and the iterator becomes an end iterator at
            // once.
            if (!_Myenum.MoveNext())
            {
                _Myenum = null;
            }
        }

        public EnumerableIterator(IEnumerable _Cont)
        {
            _Mycont = _Cont;
            _Myenum = null;
        }
    }

    /// <summary>
    /// Same as EnumerableWrapper, but over ICollection, which adds size().
    /// </summary>
    internal class CollectionWrapper : IDisposable
    {
        internal ICollection _Mycont;

        public CollectionWrapper(ICollection _Right)
        {
            _Mycont = _Right;
        }

        public CollectionWrapper(CollectionWrapper _Right)
        {
            _Mycont = _Right._Mycont;
        }

        public CollectionWrapper()
        {
            _Mycont = null;
        }

        public CollectionWrapper op_Assign(CollectionWrapper _Right)
        {
            _Mycont = _Right._Mycont;
            return this;
        }

        public ICollection op_Implicit()
        {
            return _Mycont;
        }

        public ICollection Container()
        {
            return _Mycont;
        }

        public void begin(ref CollectionIterator iterator)
        {
            iterator = new CollectionIterator(_Mycont, _Mycont.GetEnumerator());
        }

        public void end(ref CollectionIterator iterator)
        {
            iterator = new CollectionIterator(_Mycont);
        }

        /// <summary>
        /// Reads Count live from the container, so it follows later changes. A wrapper with no
        /// container throws here.
        /// </summary>
        public int size()
        {
            return _Mycont.Count;
        }

        public void swap(CollectionWrapper _Right)
        {
            if (this != _Right)
            {
                ICollection temp = _Mycont;
                _Mycont = _Right._Mycont;
                _Right._Mycont = temp;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Uses the same end convention as EnumerableIterator: a null enumerator means past-the-end.
    /// </summary>
    internal class CollectionIterator
    {
        internal ICollection _Mycont;
        internal IEnumerator _Myenum;

        public CollectionIterator(ICollection _Cont, IEnumerator _Enum)
        {
            _Mycont = _Cont;
            _Myenum = _Enum;
            if (!_Myenum.MoveNext())
            {
                _Myenum = null;
            }
        }

        public CollectionIterator(ICollection _Cont)
        {
            _Mycont = _Cont;
            _Myenum = null;
        }
    }

    internal class DictionaryWrapper : IDisposable
    {
        internal IDictionary _Mycont;

        public DictionaryWrapper(IDictionary _Right)
        {
            _Mycont = _Right;
        }

        public DictionaryWrapper(DictionaryWrapper _Right)
        {
            _Mycont = _Right._Mycont;
        }

        public DictionaryWrapper()
        {
            _Mycont = null;
        }

        public DictionaryWrapper op_Assign(DictionaryWrapper _Right)
        {
            _Mycont = _Right._Mycont;
            return this;
        }

        public IDictionary op_Implicit()
        {
            return _Mycont;
        }

        public IDictionary Container()
        {
            return _Mycont;
        }

        public void begin(ref DictionaryIterator iterator)
        {
            // The dictionary's enumerator is used as a plain IEnumerator, so Current yields
            // DictionaryEntry values that carry both key and value.
            iterator = new DictionaryIterator(_Mycont, _Mycont.GetEnumerator());
        }

        public void end(ref DictionaryIterator iterator)
        {
            iterator = new DictionaryIterator(_Mycont);
        }

        public int size()
        {
            return _Mycont.Count;
        }

        public void swap(DictionaryWrapper _Right)
        {
            if (this != _Right)
            {
                IDictionary temp = _Mycont;
                _Mycont = _Right._Mycont;
                _Right._Mycont = temp;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Positioned on a DictionaryEntry while _Myenum is non-null. A null _Myenum means
    /// past-the-end, as for the other iterators.
    /// </summary>
    internal class DictionaryIterator
    {
        internal IDictionary _Mycont;
        internal IEnumerator _Myenum;

        public DictionaryIterator(IDictionary _Cont, IEnumerator _Enum)
        {
            _Mycont = _Cont;
            _Myenum = _Enum;
            if (!_Myenum.MoveNext())
            {
                _Myenum = null;
            }
        }

        public DictionaryIterator(IDictionary _Cont)
        {
            _Mycont = _Cont;
            _Myenum = null;
        }
    }
}
