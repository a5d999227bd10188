// Stand-in for the uc480 camera SDK's value range (uc480.Types.Range): smallest and largest value and the step between.
namespace uc480.Types
{
    public struct Range<T>
    {
        public Range(T minimum, T maximum, T increment)
            : this()
        {
            Minimum = minimum;
            Maximum = maximum;
            Increment = increment;
        }

        public T Minimum { get; set; }

        public T Maximum { get; set; }

        public T Increment { get; set; }
    }
}
