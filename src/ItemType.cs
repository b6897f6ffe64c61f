/// <summary>
/// Kind of an item in the role show editor. Saved role configs store it as a number
/// (e.g. an IDLE_COMMAND item as 19), so the order of the names must stay as it is.
/// </summary>
public enum ItemType
{
    NONE,
    NORMAL,
    EMPTY,
    MODEL,
    SKIN,
    ANIM,
    MIXSKIN,
    MIXANIM,
    COMBINE,
    COPY,
    ICO,
    BGM,
    SE,
    VOICE,
    DIALOGUE,
    PASSIVE,
    START_COMMAND,
    END_COMMAND,
    TIMER_COMMAND,
    IDLE_COMMAND,
    INTERACTION_COMMAND
}
