/*
 * Drives one control bar in a mixing UI, with behaviour chosen by the MixType in its
 * MixCtrlBarInfo. SKIN bars step through the names in mixedGroup with Prev and Next and tell the
 * current SpineCreateControl control which one to apply. ANIM bars play their animation group at
 * init and on click, and TAP bars feed a slider value into tapBoxFactor and a FitBoxColliderToMesh
 * scale. Awake finds child widgets by name and wires buttons, Init (from Start, InitData or
 * CopyData2) fills the UI and applies the type's starting state, and OnDestroy notifies the
 * control. MixCtrlBarInfo is the JSON-serialisable data for a bar, storing its sprite by name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MixCtrlBar : MonoBehaviour
{
    [JsonIgnore]
    public AdvanceAnimMixer MixAnimMaker;
    [JsonIgnore]
    public MixConfig mixConfig;

    /// <summary>
    /// Null when no info is set; otherwise the name at index, which NextModel and PrevModel wrap
    /// back into the group's range.
    /// </summary>
    public string curItemName => mixCtrlBarInfo?.mixedGroup[index];

    public int index = 0;
    private int _typeIcon_i = 0;
    /// <summary>
    /// Setting stores the value even when out of range, but the icon sprite changes only when the
    /// value indexes an option of MixAnimMaker.DropdownIcons.
    /// </summary>
    public int typeIcon_i
    {
        get => _typeIcon_i;
        set
        {
            _typeIcon_i = value;
            if (value >= 0 && value < MixAnimMaker.DropdownIcons.options.Count)
            {
                typeIcon.sprite = MixAnimMaker.DropdownIcons.options[value].image;
            }
        }
    }

    [JsonIgnore]
    public Image typeIcon;
    [JsonIgnore]
    public Text itemName;
    [JsonIgnore]
    public Text typeText;


    [Header("")]
    public Image icon;
    public Text title;
    public Text itemTitle;
    public Button prevBtn;
    public Button nextBtn;
    public Slider boxSizeSlider;
    [JsonIgnore]
    public float boxSize = 1;
    public FitBoxColliderToMesh fitBoxColliderToMesh;

    [Header("")]
    public MixCtrlBarInfo mixCtrlBarInfo;

    /// <summary>
    /// Advances and wraps to 0 past the end, e.g. with 3 items index 2 becomes 0, then shows the
    /// new name and applies it.
    /// </summary>
    public void NextModel()
    {
        index++;
        // Only an empty group stops here, and by then index has already been advanced.
        if (mixCtrlBarInfo?.mixedGroup?.Count < 1)
        {
            Debug.LogError("mixedGroup?.Count<1 ");
            return;
        }
        if (index >= mixCtrlBarInfo.mixedGroup.Count)
        {
            index = 0;
        }
        itemName.text = curItemName;
        DoAction();
    }

    /// <summary>
    /// Steps back and wraps to the last item below 0, e.g. with 3 items index 0 becomes 2.
    /// </summary>
    public void PrevModel()
    {
        index--;
        if (index < 0)
        {
            index = mixCtrlBarInfo.mixedGroup.Count - 1;
        }
        itemName.text = curItemName;
        DoAction();
    }

    /// <summary>
    /// Like PrevModel, but wraps to the last position of mixConfig.pickedList rather than of
    /// mixedGroup.
    /// </summary>
    public void PrevModel0()
    {
        index--;
        if (index < 0)
        {
            index = mixConfig.pickedList.Count - 1;
        }
        itemName.text = curItemName;
        DoAction();
    }

    /// <summary>
    /// Passes the whole group together with the chosen name so the current control can switch to
    /// that skin item.
    /// </summary>
    private void DoAction()
    {
        MonoSingleton<SpineCreateControl>.Instance.curControl.OnSwitchMixedSkinItem(mixCtrlBarInfo.mixedGroup, curItemName);
    }

    /// <summary>
    /// Wires the bar's own Button to combine the animations named in mixConfig.pickedList, and the
    /// type icon's Button to open the editor that matches mixConfig.mixState.
    /// </summary>
    private void AddClickListeners()
    {
        var combinedButton = GetComponent<Button>();
        combinedButton?.onClick.AddListener(() =>
        {
            List<string> curNames = new List<string>();
            foreach (var item in mixConfig.pickedList)
            {
                // "<Empty>" placeholders are left out so that only real names reach CombineAnim.
                if (item != "<Empty>")
                {
                    curNames.Add(item);
                }
            }
            MonoSingleton<SpineCreateControl>.Instance.curControl.CombineAnim(curNames);
        });
        var typeIconBtn = typeIcon.GetComponent<Button>();
        typeIconBtn?.onClick.AddListener(() =>
        {
            // State 0 opens the skin switcher editor and 1 the animation bar editor; any other
            // value opens nothing but still tints the bar.
            if (mixConfig.mixState == 0)
            {
                MixAnimMaker.OnEditSkinSwitcher(this);
            }
            else if (mixConfig.mixState == 1)
            {
                MixAnimMaker.OnEditAnimBar(this);
            }

            // The bar's background turns magenta after the click, whatever the state.
            GetComponent<Image>().color = Color.magenta;
        });
    }

    /// <summary>
    /// Reads mixCtrlBarInfo.mixType first, so the info must already be set when the component
    /// wakes.
    /// </summary>
    private void Awake()
    {
        switch (mixCtrlBarInfo.mixType)
        {
            // Prev and Next are found by child name; a missing child leaves the button null and no
            // listener is added.
            case MixCtrlBarInfo.MixType.SKIN:
                prevBtn = transform.Find("Prev")?.GetComponent<Button>();
                prevBtn?.onClick.AddListener(PrevModel);
                nextBtn = transform.Find("Next")?.GetComponent<Button>();
                nextBtn?.onClick.AddListener(NextModel);
                break;
            case MixCtrlBarInfo.MixType.TAP:
                boxSizeSlider = transform.Find("AreaSlider")?.GetComponent<Slider>();
                // Each slider move stores the factor in the info, which is serialized, and scales
                // the fitted collider when one is assigned.
                boxSizeSlider?.onValueChanged.AddListener(v =>
                {
                    mixCtrlBarInfo.tapBoxFactor = v;
                    if(fitBoxColliderToMesh)
                    {
                        fitBoxColliderToMesh.scaleFactor = v;
                    }
                });
                break;
        }

        icon = transform.Find("Icon")?.GetComponent<Image>();
        var iconBtn = icon.GetComponent<Button>();
        iconBtn?.onClick.AddListener(() =>
        {
            // Same dispatch as the type icon: the current mixState picks which editor receives
            // this bar.
            if (mixConfig.mixState == 0)
            {
                MixAnimMaker.OnEditSkinSwitcher(this);
            }
            else if (mixConfig.mixState == 1)
            {
                MixAnimMaker.OnEditAnimBar(this);
            }

            GetComponent<Image>().color = Color.magenta;
        });
        title = transform.Find("Title")?.GetComponent<Text>();
        itemTitle = transform.Find("ItemTitle")?.GetComponent<Text>();
    }

    /// <summary>
    /// Notifies the current control with this bar's group so it can drop the matching switch or
    /// animation bar; TAP bars send nothing.
    /// </summary>
    private void OnDestroy()
    {
        switch (mixCtrlBarInfo.mixType)
        {
            case MixCtrlBarInfo.MixType.SKIN:
                MonoSingleton<SpineCreateControl>.Instance.curControl.OnDestroySwitchBar(mixCtrlBarInfo.mixedGroup);
                break;
            case MixCtrlBarInfo.MixType.ANIM:
                MonoSingleton<SpineCreateControl>.Instance.curControl.OnDestroyMixAnimBar(mixCtrlBarInfo.mixedGroup);
                break;
            case MixCtrlBarInfo.MixType.TAP:
                break;
        }
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// InitData and CopyData2 replace the info and rebuild the UI, while CopyData only replaces the
    /// info and leaves the widgets showing the old data.
    /// </summary>
    public void InitData(MixCtrlBarInfo _mixCtrlBarInfo)
    {
        mixCtrlBarInfo = _mixCtrlBarInfo;
        Init();
    }

    public void CopyData(MixCtrlBarInfo _mixCtrlBarInfo)
    {
        mixCtrlBarInfo = _mixCtrlBarInfo;
    }

    public void CopyData2(MixCtrlBarInfo _mixCtrlBarInfo)
    {
        mixCtrlBarInfo = _mixCtrlBarInfo;
        Init();
    }


    /// <summary>
    /// Looks up any widget reference that is still empty, writes the info's title and sprite into
    /// the widgets, then applies the start state for the type.
    /// </summary>
    void Init()
    {
        if(title == null)
        {
            title = transform.Find("Title")?.GetComponent<Text>();
        }
        if(itemTitle == null)
        {
            itemTitle = transform.Find("ItemTitle")?.GetComponent<Text>();
        }
        if(icon == null)
        {
            icon = transform.Find("Icon")?.GetComponent<Image>();
        }
        title.text = mixCtrlBarInfo.title;
        icon.sprite = mixCtrlBarInfo.sprite;
        switch (mixCtrlBarInfo.mixType)
        {
            case MixCtrlBarInfo.MixType.SKIN:
                {
                    // Starting at -1 makes NextModel land on index 0 and apply the first item; a
                    // restored bar lands on the choice saved for its group.
                    var saved = MonoSingleton<SpineCreateControl>.Instance.curControl.selectedMixSkinDict?.FirstOrDefault(p => p.Key.SequenceEqual(mixCtrlBarInfo.mixedGroup)).Value;
                    // With saved "b" in ["a","b","c"], IndexOf gives 1, index becomes 0 and
                    // NextModel moves to 1; a saved value not in the group gives -1, clamped to 0,
                    // so index -1 leads to item 0.
                    index = Mathf.Max(mixCtrlBarInfo.mixedGroup.IndexOf(saved), 0) - 1;
                    NextModel();
                    break;
                }
            case MixCtrlBarInfo.MixType.ANIM:
                {
                    // Clicking the bar replays its group, and the group also plays once right
                    // away.
                    GetComponent<Button>()?.onClick.AddListener(() =>
                    {
                        MonoSingleton<SpineCreateControl>.Instance.curControl.OnPlayMixedAnim(mixCtrlBarInfo.mixedGroup);
                    });
                    MonoSingleton<SpineCreateControl>.Instance.curControl.OnPlayMixedAnim(mixCtrlBarInfo.mixedGroup);
                    break;
                }
            case MixCtrlBarInfo.MixType.TAP:
                // Restores the saved factor onto the slider, then adds a listener that copies
                // later moves back into the info and onto the fitted collider.
                boxSizeSlider.value = mixCtrlBarInfo.tapBoxFactor;
                boxSizeSlider = GetComponentInChildren<Slider>();
                boxSizeSlider?.onValueChanged.AddListener(v =>
                {
                    mixCtrlBarInfo.tapBoxFactor = v;
                    if (fitBoxColliderToMesh)
                    {
                        fitBoxColliderToMesh.scaleFactor = mixCtrlBarInfo.tapBoxFactor;
                    }
                });
                break;
        }
    }

}

/// <summary>
/// Serializable settings for one bar; JSON skips the Sprite and carries spriteName in its place.
/// </summary>
[Serializable]
public class MixCtrlBarInfo
{
    public enum MixType
    {
        SKIN,
        ANIM,
        TAP
    }
    public MixType mixType = MixType.ANIM;
    public string title = "mix";
    public string spriteName;
    [JsonIgnore]
    public Sprite sprite;
    public List<string> mixedGroup;
    public float tapBoxFactor = 1;
    public string tapSlotName;

    /// <summary>
    /// Records the sprite's name, or an empty string without a sprite, and returns the same
    /// instance so it can go straight to a serializer.
    /// </summary>
    public MixCtrlBarInfo Serialize()
    {
        spriteName = sprite != null ? sprite.name : "";
        return this;
    }

    /// <summary>
    /// Rebuilds the sprite from Resources "Icons/" plus spriteName, using the full texture with a
    /// centred pivot; an empty name leaves sprite as it is, and a missing texture is only logged.
    /// </summary>
    public void Deserialize(string root = "")
    {
        if (!string.IsNullOrEmpty(spriteName)) 
        {
            var texture = Resources.Load<Texture2D>("Icons/" + spriteName);
            if (texture != null)
            {
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                Debug.LogError("Texture not found: " + "Icons/" + spriteName);
            }
        }
        
    }

    
}
