// Stand-in for WPF's System.Windows.UIPropertyMetadata under Mono (runtime only): the metadata (default value) of the UI configuration's dependency properties.
namespace System.Windows
{
    public class UIPropertyMetadata : PropertyMetadata
    {
        public UIPropertyMetadata(object defaultValue) : base(defaultValue)
        {
        }

        public UIPropertyMetadata(PropertyChangedCallback propertyChangedCallback) : base(propertyChangedCallback)
        {
        }
    }
}
