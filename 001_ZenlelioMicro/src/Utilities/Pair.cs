/*
 * A mutable pair of two values. Unlike a tuple, First and Second can be changed after creation,
 * which callers use to hand a result back through a pair they share (e.g. a wait handle and the
 * answer it waits for).
 */
namespace Zenlelio.Micro
{
    /// <summary>
    /// Holds two values that can be read and replaced.
    /// </summary>
    /// <typeparam name="TFirst">Type of the first value.</typeparam>
    /// <typeparam name="TSecond">Type of the second value.</typeparam>
    public class Pair<TFirst, TSecond>
    {
        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            this.First = first;
            this.Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", this.First, this.Second);
        }
    }
}
