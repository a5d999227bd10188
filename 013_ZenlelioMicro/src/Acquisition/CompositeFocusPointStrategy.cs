/*
 * Combines two or more focus point strategies by running each on the same tile regions and joining
 * their points. The constructor checks and copies the strategy array once. CalculateFocusPoints
 * then queries the components in parallel while keeping their results in component order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Represents a combination of several <see cref="IFocusPointStrategy"/> instances.
    /// </summary>
    public sealed class CompositeFocusPointStrategy : IFocusPointStrategy
    {
        /// <summary>
        /// The strategies.
        /// </summary>
        [NotNull]
        private readonly ReadOnlyCollection<IFocusPointStrategy> strategies;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeFocusPointStrategy"/> class.
        /// </summary>
        /// <param name="strategies">The strategies.</param>
        public CompositeFocusPointStrategy([NotNull] params IFocusPointStrategy[] strategies)
        {
            // Check args.
            if (strategies == null)
            {
                throw new ArgumentNullException("strategies");
            }

            if (strategies.Length < 2)
            {
                const string ParamName = "strategies";
                throw new ArgumentException("You must specify at least two strategies.", ParamName);
            }

            // Null members are refused here, so the parallel query never meets one. The array is
            // then cloned, so later changes to the caller's array do not reach this instance.
            if (strategies.Any(s => s == null))
            {
                const string ParamName = "strategies";
                throw new ArgumentException("Strategies must be non-null.", ParamName);
            }

            // Save the state.
            this.strategies = new ReadOnlyCollection<IFocusPointStrategy>(
                (IFocusPointStrategy[])strategies.Clone());
        }

        /// <summary>
        /// Gets composites focus point strategy.
        /// </summary>
        /// <value>
        /// The composite focus point strategy.
        /// </value>
        public ReadOnlyCollection<IFocusPointStrategy> ComponentStrategies
        {
            get
            {
                return strategies;
            }
        }

        /// <summary>
        /// Calculates the focus points for the specified tiles.
        /// </summary>
        /// <param name="tileRegions">The tile positions.</param>
        /// <param name="tileSize">The dimensions of the tiles.</param>
        /// <returns>The calculated focus points.</returns>
        public IEnumerable<Point3D> CalculateFocusPoints(IEnumerable<IList<Point3D>> tileRegions, Size tileSize)
        {
            FocusPointStrategyHelper.CheckArgs(tileRegions, tileSize);
            // The query is lazy: nothing runs until the result is enumerated, and each enumeration
            // runs every component again. AsOrdered puts all points of the first strategy before
            // those of the second, and a point chosen by several strategies appears once per
            // strategy.
            return ComponentStrategies.AsParallel().AsOrdered().SelectMany(s => s.CalculateFocusPoints(tileRegions, tileSize));
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public override string ToString()
        {
            // Produces, for example, CompositeFocusPointStrategy { ComponentStrategies =
            // {CenterOfGravityFocusPointStrategy, FixedNumberOfPointsFocusPointStrategy(5) } },
            // with each component shown through its own ToString.
            var sb = new StringBuilder(GetType().Name);
            sb.Append(" { ComponentStrategies = {");
            sb.Append(string.Join(", ", ComponentStrategies));
            sb.Append(" } }");
            return sb.ToString();
        }
    }
}
