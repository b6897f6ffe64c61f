using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the role show's actions by id and runs them: by a click (StartAction), as the start
/// action when a role config has been restored (OnAnimLoaded), after an idle time without input
/// or every few seconds (AddTimedAnim). Also holds the interaction armed by a button.
/// </summary>
public class ActionMgr : MonoSingleton<ActionMgr>
{
    // Set while an interaction is armed and the cursor shows its icon; tap areas leave the cursor alone.
    public bool resetMouse;
    // The interaction armed by a button; a tap area runs it once, then it is disarmed.
    public ActionInfo curInteration;

    private const int FirstID = 1000;

    private class TimedAction
    {
        public string id;
        public bool isIdle;
        public float nextTime; // timer: when it runs next
        public bool idleDone;  // idle: already run since the last input
    }

    private readonly Dictionary<string, ActionInfo> actionDict = new Dictionary<string, ActionInfo>();
    private readonly List<string> idList = new List<string>();
    private readonly List<TimedAction> timedActions = new List<TimedAction>();
    private readonly Dictionary<string, int> runCounts = new Dictionary<string, int>();
    private string appearanceID;
    private bool isAnimLoaded;
    private float lastInputTime;

    /// <summary>Forgets all actions, timers, the start action and the armed interaction.</summary>
    public void Init()
    {
        actionDict.Clear();
        timedActions.Clear();
        runCounts.Clear();
        appearanceID = null;
        Disarm();
    }

    /// <summary>Lets the ids be handed out again from 1000.</summary>
    public void ResetIDList()
    {
        idList.Clear();
    }

    /// <summary>The first number from 1000 that is neither handed out nor in the dict.</summary>
    public string GenerateUniqueID()
    {
        int n = FirstID;
        while (idList.Contains(n.ToString()) || actionDict.ContainsKey(n.ToString()))
        {
            n++;
        }
        string id = n.ToString();
        idList.Add(id);
        return id;
    }

    public bool IsExistsInTheDict(string id)
    {
        return !string.IsNullOrEmpty(id) && actionDict.ContainsKey(id);
    }

    /// <summary>Adds or replaces the action under its id, or removes it.</summary>
    public void UpdataActionDict(ActionInfo info, bool remove = false)
    {
        if (info == null || string.IsNullOrEmpty(info.actionID)) return;

        if (remove)
        {
            DelActionDictItem(info.actionID);
            return;
        }
        actionDict[info.actionID] = info;
        if (!idList.Contains(info.actionID))
        {
            idList.Add(info.actionID);
        }
    }

    /// <summary>Removes the action with its timer, start role and armed state.</summary>
    public void DelActionDictItem(string id)
    {
        if (string.IsNullOrEmpty(id)) return;

        actionDict.Remove(id);
        timedActions.RemoveAll(t => t.id == id);
        runCounts.Remove(id);
        if (appearanceID == id)
        {
            appearanceID = null;
        }
        if (curInteration != null && curInteration.actionID == id)
        {
            Disarm();
        }
    }

    /// <summary>Makes the action the start action, run when a role config has been restored.</summary>
    public void SetAppearnceAnim(string id)
    {
        appearanceID = id;
    }

    /// <summary>
    /// Starts the action's timer: an idle command runs once each time its interval passes without
    /// input; a timer command runs every interval seconds (once when the interval is 0).
    /// </summary>
    public void AddTimedAnim(string id)
    {
        if (string.IsNullOrEmpty(id) || !actionDict.TryGetValue(id, out ActionInfo info)) return;
        if (info.interval < 0) return;

        timedActions.RemoveAll(t => t.id == id);
        timedActions.Add(new TimedAction
        {
            id = id,
            isIdle = info.type != null && info.type.Contains(ItemType.IDLE_COMMAND.ToString()),
            nextTime = Time.time + info.interval
        });
    }

    /// <summary>
    /// Called when a role config has been restored: the timers start from now and the start
    /// action runs. False stops the timers until the next call with true.
    /// </summary>
    public void OnAnimLoaded(bool loaded)
    {
        isAnimLoaded = loaded;
        if (!loaded) return;

        lastInputTime = Time.time;
        foreach (var timed in timedActions)
        {
            timed.idleDone = false;
            if (actionDict.TryGetValue(timed.id, out ActionInfo info))
            {
                timed.nextTime = Time.time + info.interval;
            }
        }

        if (IsExistsInTheDict(appearanceID))
        {
            StartAction(appearanceID);
        }
    }

    /// <summary>
    /// Runs the action: its animations or skins on the current Spine model, its music, sound,
    /// voice (with the action's prior) and caption. With several music files, sounds, voices or
    /// captions, each run takes the next one. Running the armed interaction disarms it.
    /// </summary>
    public void StartAction(string id)
    {
        if (string.IsNullOrEmpty(id) || !actionDict.TryGetValue(id, out ActionInfo info))
        {
            Debug.LogWarning("ActionMgr.StartAction: no action " + id);
            return;
        }

        runCounts.TryGetValue(id, out int run);
        runCounts[id] = run + 1;

        PlayNames(info);

        var audio = AudioManager.Instance;
        if (audio != null)
        {
            string bgm = Pick(info.bgms, run);
            if (bgm != null) audio.PlayBGMMFromFile(bgm);
            string se = Pick(info.ses, run);
            if (se != null) audio.PlaySEFromFile(se);
            string voice = Pick(info.voices, run);
            if (voice != null) audio.PlayVoiceFromFile(voice, info.prior);
        }

        string dialogue = Pick(info.dialogues, run);
        if (dialogue != null && LogMgr.Instance != null)
        {
            LogMgr.Instance.ShowDialogue(dialogue);
        }

        if (curInteration != null && curInteration.actionID == id)
        {
            Disarm();
        }
    }

    private static string Pick(List<string> list, int run)
    {
        if (list == null || list.Count == 0) return null;
        return list[run % list.Count];
    }

    /// <summary>
    /// nameList by type: a mixed skin or several skins are combined, one skin is selected; a mixed
    /// animation or several animations play together, one animation plays.
    /// </summary>
    private void PlayNames(ActionInfo info)
    {
        if (info.nameList == null || info.nameList.Count == 0) return;
        var spine = MonoSingleton<SpineCreateControl>.Instance;
        if (spine.curControl == null) return;

        var names = info.nameList.FindAll(n => !string.IsNullOrEmpty(n) && n != "<Empty>");
        if (names.Count == 0) return;
        string type = info.type ?? "";

        if (type.Contains(ItemType.MIXSKIN.ToString()))
        {
            spine.curControl.CombineSkin(names);
        }
        else if (type.Contains(ItemType.MIXANIM.ToString()))
        {
            spine.curControl.CombineAnim(names);
        }
        else if (type.Contains(ItemType.SKIN.ToString()))
        {
            if (names.Count == 1) spine.SelectSkin(names[0]);
            else spine.curControl.CombineSkin(names);
        }
        else if (type.Contains(ItemType.ANIM.ToString()))
        {
            if (names.Count == 1) spine.PlayAnim(names[0]);
            else spine.curControl.CombineAnim(names);
        }
    }

    private void Disarm()
    {
        if (curInteration != null)
        {
            curInteration.canInteractive = false;
        }
        curInteration = null;
        if (resetMouse)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            resetMouse = false;
        }
    }

    private void Update()
    {
        float now = Time.time;
        if (Input.anyKeyDown || Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
        {
            lastInputTime = now;
            foreach (var timed in timedActions)
            {
                timed.idleDone = false;
            }
        }

        if (!isAnimLoaded || timedActions.Count == 0) return;

        // A copy: running an action may change the list.
        foreach (var timed in timedActions.ToArray())
        {
            if (!actionDict.TryGetValue(timed.id, out ActionInfo info))
            {
                timedActions.Remove(timed);
                continue;
            }
            if (timed.isIdle)
            {
                if (!timed.idleDone && now - lastInputTime >= info.interval)
                {
                    timed.idleDone = true;
                    StartAction(timed.id);
                }
            }
            else if (now >= timed.nextTime)
            {
                timed.nextTime = info.interval > 0 ? now + info.interval : float.PositiveInfinity;
                StartAction(timed.id);
            }
        }
    }
}
