// Stand-in for BlackReferenceError of the native camera image primitives (absent assembly): the result of a black reference operation; its callers test for success, which they name Success, Ok, NOERR or None, and report any other value by name.
namespace Zenlelio.Micro.Cameras.Primitives
{
    public enum BlackReferenceError
    {
        Success = 0,
        InvalidSize = 1,
        InvalidFrame = 2,
        NoReference = 3,
    }
}
