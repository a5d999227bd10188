// Stand-in for the device host's GuiHintType: how a camera or device parameter is shown in the generic parameter views.
namespace Zenlelio.Micro.Devices
{
    public enum GuiHintType
    {
        Default = 0,
        NotDefinedInModel,
        DisplayNone,
        Invisible,
        Visible,
        SearchInvisible,
        GuiVisibleDisabled,
        GuiButtonVisibleEnabled,
        GuiKeyVisibleEnabled,
        RefreshClient,
        Read,
        Label,
        Text,
        TextBox,
        GroupTextBox,
        String,
        StringBasedNumber,
        Integer,
        Boolean,
        Enum,
        CheckBox,
        OnOffButton,
        Combo,
        ComboBox,
        ItemArrayBased,
        Slider,
        SliderLogarithmic,
        TrackBar,
        RectangleUInt,
        WhiteBalance,
    }
}
