// Stand-in for BlackReferenceError of the native camera image primitives (absent assembly): the result of a black reference operation; its callers test only for success, which they name Success, Ok, NOERR or None.
namespace Zenlelio.Micro.Cameras.Primitives
{
    public enum BlackReferenceError
    {
        Success = 0,
        Ok = Success,
        NOERR = Success,
        None = Success,
    }
}
