using System;
using System.Threading;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Represents a nested query that only invokes the inner query when the result of the outer query has changed result since last time the cached nested query was invoked.
    /// </summary>
    /// <typeparam name="TOuter">The result type of the outer query.</typeparam>
    /// <typeparam name="TInner">The result type of the inner query.</typeparam>
    public class CachedNestedQuery<TOuter, TInner> where TOuter : class // Limit to reference types so we only invoke potentially heavy operations when a new instance is returned.
    {
        private readonly Func<TOuter> outerQuery;
        private readonly Func<TOuter, TInner> innerQuery;

        // Keep both values in one tuple to atomically update the cached version in case we should be invoked from different threads.
        private Tuple<TOuter, TInner> lastResult;

        /// <summary>
        /// Creates a new instance of the cached nested query class.
        /// </summary>
        /// <param name="outerQuery">The function that invokes/fetches the outer result. This will be invoked every time the nested query is evaluated.</param>
        /// <param name="innerQuery">The function that queries the inner value from the result from the outer query. This will only be invoked if the outer query result changed from last time getting the result.</param>
        public CachedNestedQuery(Func<TOuter> outerQuery, Func<TOuter, TInner> innerQuery)
        {
            this.outerQuery = outerQuery ?? throw new ArgumentNullException("outerQuery");
            this.innerQuery = innerQuery ?? throw new ArgumentNullException("innerQuery");
        }

        /// <summary>
        /// Gets the result of the query, i.e. the result of the inner query (which will only be evaluated if the outer query result changed).
        /// </summary>
        /// <returns>The result of the last inner query (potentially) or a new inner result if the outer query result changed.</returns>
        public TInner GetResult()
        {
            // A single snapshot of the pair is read so the outer value and its inner value always
            // match, even if another thread replaces the pair meanwhile.
            Tuple<TOuter, TInner> result = Volatile.Read(ref lastResult);

            TOuter outerResult = outerQuery.Invoke();
            // The check is by reference, not equality, so an equal but new outer instance still
            // runs the inner query again.
            if(result==null || !ReferenceEquals(outerResult, result.Item1))
            {
                // Two threads may both see a change and each run the inner query; whichever stores
                // last becomes the cached pair, and each caller returns its own result.
                result = Tuple.Create(outerResult, innerQuery.Invoke(outerResult));
                Interlocked.Exchange(ref lastResult, result); //Not absolutely necessary since we don't need any specific memory fence.
            }

            return result.Item2;
        }
    }
}
