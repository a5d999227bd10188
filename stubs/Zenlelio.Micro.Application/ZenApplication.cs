// Stand-in for the main program's WPF application class: the time-line editor converters show their parts only when the running application is this one, so under any other host they stay hidden.
namespace Zenlelio.Micro.Application
{
    public class ZenApplication : System.Windows.Application
    {
    }
}
