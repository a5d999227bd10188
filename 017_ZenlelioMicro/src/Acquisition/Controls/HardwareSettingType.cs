// Which hardware setting of an experiment or setup a chooser or node stands for: the one applied before the run, the one applied after it, or none.
namespace Zenlelio.Micro.Acquisition.Controls
{
    public enum HardwareSettingType
    {
        None,
        Before,
        After
    }
}
