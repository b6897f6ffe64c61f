using System;
using System.Collections.Generic;

/// <summary>
/// One runnable action of the role show: what it plays (animations or skins, music, sounds,
/// voices, captions) and how it is started (interval and prior).
/// </summary>
[Serializable]
public class ActionInfo
{
    public string actionID = "";
    // Item type names, combined ones appended (e.g. "IDLE_COMMANDANIM"); "" = not built yet.
    public string type = "";
    // -2 interaction, -1 start, >= 0 seconds of an idle or timer command, -3 none of these.
    public float interval = -3;
    public bool canInteractive;
    // 0 idle, 1 timer, 2 normal, 3 start.
    public int prior = 2;
    public List<string> nameList = new List<string>();
    public List<string> bgms = new List<string>();
    public List<string> ses = new List<string>();
    public List<string> voices = new List<string>();
    public List<string> dialogues = new List<string>();

    /// <summary>
    /// Appends the other's type and lists to these; a command entry (interval above -3) also
    /// gives its interval and canInteractive.
    /// </summary>
    public void Combine(ActionInfo other)
    {
        if (other == null) return;

        type = (type ?? "") + other.type;
        nameList = Append(nameList, other.nameList);
        bgms = Append(bgms, other.bgms);
        ses = Append(ses, other.ses);
        voices = Append(voices, other.voices);
        dialogues = Append(dialogues, other.dialogues);

        if (other.interval > -3)
        {
            interval = other.interval;
            canInteractive = other.canInteractive;
        }
    }

    private static List<string> Append(List<string> to, List<string> from)
    {
        if (to == null) to = new List<string>();
        if (from != null) to.AddRange(from);
        return to;
    }
}
