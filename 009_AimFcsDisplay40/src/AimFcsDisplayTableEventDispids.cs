/*
 * Names dispatch ID 1 for the table's Changed event.
 */
namespace AimFcsDisplay40 {
    public enum AimFcsDisplayTableEventDispids {
        AimFcsDisplayTableEventDispid_Changed = 1,
    }
}
