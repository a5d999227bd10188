// Stand-in for the native CppGauss2d primitive assembly (absent): the recursive Gauss filter of Gauss2d's own managed half, which InvokeAssembly hands out when CppGauss2d.dll is not installed.
namespace Zenlelio.Micro.Processing.Primitives
{
    public class CppGauss2d : Gauss2d
    {
        public CppGauss2d()
            : base(false)
        {
        }
    }
}
