// Stand-in for the C++ standard library's std::locale with its facet id, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
namespace std
{
    internal struct locale
    {
        /// <summary>
        /// A facet id (std::locale::id).
        /// </summary>
        internal struct id { }
    }
}
