/*
 * Holds one reusable data object together with a link to another holder, forming the nodes of the
 * free list kept by ThreadDataStates.
 */
namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// Thread data state used in some functions.
    /// </summary>
    /// <typeparam name="T">The data type.</typeparam>
    internal class ThreadDataState<T> where T : new()
    {
        private T data;

        /// <summary>
        /// Initializes a new instance of the ThreadDataState class.
        /// </summary>
        public ThreadDataState()
        {
            // Value types start at their default value, while reference types get a new instance
            // through the new() constraint.
            data = typeof(T).IsValueType ? default(T) : new T();
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public T Data
        {
            get { return data; }
        }

        /// <summary>
        /// Gets or sets the next thread data state.
        /// </summary>
        /// <value>The next thread data state.</value>
        public ThreadDataState<T> Next { get; set; }
    }
}
