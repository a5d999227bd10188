// What a snap does with the image document shown: overwrite it when it is modified (AutomaticMode) or always (AlwaysOverwrite); stored as an integer option.
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public enum UserDefinedOptionsAfterSnapModes
    {
        AutomaticMode,
        AlwaysOverwrite
    }
}
