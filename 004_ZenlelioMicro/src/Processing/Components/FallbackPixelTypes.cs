/*
 * Picks a substitute pixel type when an operation cannot handle the requested one. A static table,
 * built once, lists the candidate substitutes for each source type in order of preference. The
 * default constructor shares that table, while a derived class can pass its own lookup.
 * GetFallbackPixelType walks the candidates for one type and returns the first that the caller's
 * predicate accepts, so the order of the table decides the result.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Linq;

    using CyriTix;
    using Zenlelio.Micro.Reflection;

    public class FallbackPixelTypes
    {
        /// <summary>
        /// Built once from GetDefaultFallbackTable and shared by every instance made with the
        /// public constructor. ILookup exposes no members that change it, so the one instance can
        /// be shared without copying.
        /// </summary>
        private static readonly ILookup<PixelType, PixelType> defaultFallBacks = GetDefaultFallbackTable();

        public FallbackPixelTypes()
            : this(defaultFallBacks)
        {
        }

        /// <summary>
        /// Lets a derived class supply its own preference table. Within each key, the order of the
        /// lookup's elements is the order in which candidates are tried.
        /// </summary>
        protected FallbackPixelTypes([NotNull] ILookup<PixelType, PixelType> fallbacks)
        {
            if (fallbacks == null)
            {
                throw new ArgumentNullException("fallbacks");
            }

            this.FallbackTable = fallbacks;
        }

        [NotNull]
        public ILookup<PixelType, PixelType> FallbackTable { get; private set; }

        /// <summary>
        /// Returns the first candidate listed for pixelType that isPixelTypeSupported accepts.
        /// Candidates are tested lazily, so the predicate is not called again once one passes. For
        /// example, with UInt8 and a predicate that accepts only UInt16, Int8 is tested and
        /// rejected, then UInt16 is returned. With the default table no list includes its own key,
        /// so the result always differs from the requested type.
        /// </summary>
        public PixelType GetFallbackPixelType(PixelType pixelType, Func<PixelType, bool> isPixelTypeSupported)
        {
            // A pixel type with no key in the table yields an empty sequence from the lookup
            // rather than an error, and so ends in the exception below. A null predicate makes
            // Where throw ArgumentNullException.
            foreach (var fallback in FallbackTable[pixelType].Where(isPixelTypeSupported))
            {
                return fallback;
            }

            // Reached when pixelType has no entries or none of its candidates passes the
            // predicate.
            throw new NotSupportedException("The " + pixelType + " pixel type is not supported.");
        }

        /// <summary>
        /// Pairs each source pixel type with its substitutes, most preferred first.
        /// </summary>
        private static ILookup<PixelType, PixelType> GetDefaultFallbackTable()
        {
            // UInt16 is listed twice with the same substitutes, so its group holds that list twice
            // over. Because the first accepted entry is returned, the repeat never changes the
            // answer. SReal appears as a substitute only for Int32, and Int32 heads the list for
            // SReal.
            var table = new[]
                {
                    Tuple.Create(
                        PixelType.Gray8,
                        new[]
                            {
                                PixelType.Int8,
                                PixelType.Gray16,
                                PixelType.Int32,
                                PixelType.Gray64ComplexFloat,
                                PixelType.UInt64,
                                PixelType.UInt32,
                                PixelType.Int16
                            }),
                    Tuple.Create(
                        PixelType.Int8,
                        new[]
                            {
                                PixelType.Gray16,
                                PixelType.Gray64ComplexFloat,
                                PixelType.UInt32,
                                PixelType.UInt64,
                                PixelType.Int16,
                                PixelType.Gray8,
                                PixelType.Int32
                            }),
                    Tuple.Create(
                        PixelType.Gray16,
                        new[]
                            {
                                PixelType.UInt64,
                                PixelType.UInt32,
                                PixelType.Int16,
                                PixelType.Int8,
                                PixelType.Gray64ComplexFloat,
                                PixelType.Gray8,
                                PixelType.Int32
                            }),
                    Tuple.Create(
                        PixelType.Gray16,
                        new[]
                            {
                                PixelType.UInt64,
                                PixelType.UInt32,
                                PixelType.Int16,
                                PixelType.Int8,
                                PixelType.Gray64ComplexFloat,
                                PixelType.Gray8,
                                PixelType.Int32
                            }),
                    Tuple.Create(
                        PixelType.UInt32,
                        new[]
                            {
                                PixelType.Gray16,
                                PixelType.Int16,
                                PixelType.UInt64,
                                PixelType.Int8,
                                PixelType.Gray64ComplexFloat,
                                PixelType.Gray8,
                                PixelType.Int32
                            }),
                    Tuple.Create(
                        PixelType.Int32,
                        new[]
                            {
                                PixelType.Gray8,
                                PixelType.SReal,
                                PixelType.Gray64ComplexFloat,
                                PixelType.Int8,
                                PixelType.UInt64,
                                PixelType.Gray16,
                                PixelType.Int16,
                                PixelType.UInt32
                            }),
                    Tuple.Create(
                        PixelType.SReal,
                        new[]
                            {
                                PixelType.Int32,
                                PixelType.Gray8,
                                PixelType.Gray64ComplexFloat,
                                PixelType.Int8,
                                PixelType.UInt64,
                                PixelType.Gray16,
                                PixelType.Int16,
                                PixelType.UInt32
                            }),
                    Tuple.Create(
                        PixelType.Gray64ComplexFloat,
                        new[]
                            {
                                PixelType.Int8,
                                PixelType.UInt64,
                                PixelType.Gray16,
                                PixelType.Int16,
                                PixelType.UInt32,
                                PixelType.Int32,
                                PixelType.Gray8
                            }),
                    Tuple.Create(
                        PixelType.UInt64,
                        new[]
                            {
                                PixelType.Gray16,
                                PixelType.Int16,
                                PixelType.UInt32,
                                PixelType.Gray64ComplexFloat,
                                PixelType.Int8,
                                PixelType.Int32,
                                PixelType.Gray8
                            }),
                    Tuple.Create(
                        PixelType.Int16,
                        new[]
                            {
                                PixelType.UInt32,
                                PixelType.UInt64,
                                PixelType.Gray16,
                                PixelType.Gray64ComplexFloat,
                                PixelType.Int8,
                                PixelType.Int32,
                                PixelType.Gray8
                            }),
                };

            // Flattens each tuple into (source, substitute) pairs and groups them by source.
            // ToLookup keeps source order within a group, which preserves the preference order,
            // and tuples with the same key are merged in the order they appear.
            return
                table.SelectMany(
                    t => t.Item2.Select(fallback => Tuple.Create(t.Item1, fallback))).ToLookup(
                        pair => pair.Item1,
                        pair => pair.Item2);
        }
    }
}
