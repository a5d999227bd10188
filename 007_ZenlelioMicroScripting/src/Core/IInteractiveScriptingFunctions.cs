namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// The plug-in contract of the classes that answer interactive scripting requests
    /// (ShowWindow, LoadImage, StartSnap...): InteractiveScriptingProvider looks up the types
    /// registered for this contract and calls the public static method that has the name of the
    /// request, with the request's data as arguments.
    /// </summary>
    public interface IInteractiveScriptingFunctions
    {
    }
}
