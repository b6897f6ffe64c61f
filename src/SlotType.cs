/// <summary>
/// What an ItemSlot does with a dropped item (see ItemSlot.EquipItem); NORMALL is the default.
/// </summary>
public enum SlotType
{
    NORMALL,
    BUTTON,
    TAPAREA,
    CONTAINER,
    LIST
}
