/*
 * The kinds of menu entry, as the Type attribute of a UIMenuItem names them: a plain command
 * item, a menu holding further items, or a separator line.
 */
namespace Zenlelio.Micro.UI.Configuration {

    public static class MenuItemType {

        public const string Item = "Item";

        public const string Menu = "Menu";

        public const string Separator = "Separator";
    }
}
