// Stand-in for WPF's System.Windows.Data.ObjectDataProvider under Mono (runtime only): wraps an object instance (the service distributor's instances). Mono's DataSourceProvider, its base in WPF, is not implemented (its constructor throws), so this one stands alone.
namespace System.Windows.Data
{
    public class ObjectDataProvider
    {
        public object ObjectInstance { get; set; }
    }
}
