// Stand-in for DynamicResourceExtension of the absent control library Zenlelio.Micro.CoreControls: WPF's dynamic resource reference under the library's name.
namespace Zenlelio.Micro.CoreControls
{
    public class DynamicResourceExtension : System.Windows.DynamicResourceExtension
    {
        public DynamicResourceExtension()
        {
        }

        public DynamicResourceExtension(object resourceKey)
            : base(resourceKey)
        {
        }
    }
}
