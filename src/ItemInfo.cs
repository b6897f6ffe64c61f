/*
 * Serializable data for one item: type, name, entry lists and id, plus a sprite that JSON skips.
 * The predicates and type lists group item types into commands and skin or animation kinds by
 * comparing ToString names. SetIconSprite paints an Image by type. Serialize reduces the sprite to
 * its name and a model path to one relative to a root folder; Deserialize rebuilds both. Both
 * change this object in place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using UnityEngine;
using UnityEngine.UI;



[Serializable]
public  class ItemInfo 
{
    public string name;
    public string spriteName;
    /// <summary>
    /// Left out of JSON; spriteName carries it and Deserialize rebuilds it.
    /// </summary>
    [JsonIgnore]
    public Sprite sprite;
    public string description;
    /// <summary>
    /// For MODEL items the first entry is the model path, for SKIN the skin name.
    /// </summary>
    public List<string> shortInfo;
    public string id;
    /// <summary>
    /// Maps ItemType names to entry lists; ItemBase seeds it from ItemType and shortInfo when it is
    /// missing.
    /// </summary>
    public Dictionary<string, List<string>> infoDict;
    public ItemType ItemType;

    /// <summary>
    /// Same set as the parameterless overload, but tested on a type-name key; it includes PASSIVE,
    /// unlike IsCommandItem.
    /// </summary>
    public bool IsUniqueItemType(string key)
    {


        return key == ItemType.IDLE_COMMAND.ToString() ||
               key == ItemType.TIMER_COMMAND.ToString() ||
               key == ItemType.START_COMMAND.ToString() ||
               key == ItemType.END_COMMAND.ToString() ||
               key == ItemType.INTERACTION_COMMAND.ToString() ||
               key == ItemType.PASSIVE.ToString();
    }


    /// <summary>
    /// ItemBase builds no action for these types when they stand alone.
    /// </summary>
    public bool IsUniqueItemType()
    {

        
        return ItemType.ToString() == ItemType.IDLE_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.TIMER_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.START_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.END_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.INTERACTION_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.PASSIVE.ToString();
    }

    /// <summary>
    /// Command types without PASSIVE; GetCommandTypes, by contrast, lists PASSIVE too.
    /// </summary>
    public bool IsCommandItem()
    {


        return ItemType.ToString() == ItemType.IDLE_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.TIMER_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.START_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.END_COMMAND.ToString() ||
               ItemType.ToString() == ItemType.INTERACTION_COMMAND.ToString();
    }
    public bool IsAnimOrSkin()
    {


        return ItemType.ToString() == ItemType.SKIN.ToString() ||
               ItemType.ToString() == ItemType.MIXSKIN.ToString() ||
               ItemType.ToString() == ItemType.ANIM.ToString() ||
               ItemType.ToString() == ItemType.MIXANIM.ToString();
    }


    public bool IsAnimOrSkin(string key)
    {


        return key == ItemType.SKIN.ToString() ||
               key == ItemType.MIXSKIN.ToString() ||
               key == ItemType.ANIM.ToString() ||
               key == ItemType.MIXANIM.ToString();
    }

    public List<string> GetSkinOrAnimTypes()
    {
        // A new list on each call, so a caller's changes do not reach later calls.
        List<string> types = new List<string>();
        types.Add(ItemType.SKIN.ToString());
        types.Add(ItemType.ANIM.ToString());
        types.Add(ItemType.MIXSKIN.ToString());
        types.Add(ItemType.MIXANIM.ToString());
        return types;
    }

    public List<string> GetCommandTypes()
    {
        List<string> types = new List<string>();
        types.Add(ItemType.IDLE_COMMAND.ToString());
        types.Add(ItemType.TIMER_COMMAND.ToString());
        types.Add(ItemType.START_COMMAND.ToString());
        types.Add(ItemType.END_COMMAND.ToString());
        types.Add(ItemType.INTERACTION_COMMAND.ToString());
        types.Add(ItemType.PASSIVE.ToString());


        return types;
    }





    public bool CanUse()
    {
        // A command item with fewer than two entries cannot be used; with infoDict null the lifted
        // comparison is false, so such an item counts as usable.
        if ( infoDict?.Count < 2 && IsCommandItem())
        {
            return false;
        }
        return true;
    }
    public void SetIconSprite(Image icon)
    {

        // Types without a case, such as NORMAL, EMPTY or END_COMMAND, leave the Image untouched.
        switch (ItemType)
        {
            case ItemType.MODEL:
                icon.sprite = UIMgr.Instance.modelIcon;
                icon.color= Color.red;
                break;
            case ItemType.SKIN:
                icon.sprite = UIMgr.Instance.skinIcon;
                icon.color = new Color(1f, 0f, 0.5686275f); // #FF0091
                break;
            case ItemType.ANIM:
                icon.sprite = UIMgr.Instance.animIcon;
                icon.color = new Color(0.627451f, 0.15686275f, 0f); // #A02800
                break;


            // BGM and SE share the voice icon in the animation tint; VOICE differs only by its
            // blue tint.
            case ItemType.BGM:
                icon.sprite = UIMgr.Instance.voiceIcon;
                icon.color = new Color(0.627451f, 0.15686275f, 0f); // #A02800
                break;
            case ItemType.SE:
                icon.sprite = UIMgr.Instance.voiceIcon;
                icon.color = new Color(0.627451f, 0.15686275f, 0f); // #A02800
                break;
            case ItemType.VOICE:
                icon.sprite = UIMgr.Instance.voiceIcon;
                icon.color = new Color(0f, 0.49019608f, 0.6666667f); // #007DAA
                break;



            case ItemType.DIALOGUE:
                icon.sprite = UIMgr.Instance.dialogueIcon;
                icon.color = new Color(0f, 0.7058824f, 0f); // #00B400
                break;
            case ItemType.IDLE_COMMAND:
                icon.sprite = UIMgr.Instance.idleIcon;
                icon.color = Color.black;
                break;
            case ItemType.TIMER_COMMAND:
                icon.sprite = UIMgr.Instance.timeIcon;
                icon.color = Color.black;
                break;
            case ItemType.START_COMMAND:
                icon.sprite = UIMgr.Instance.startIcon;
                icon.color = Color.black;
                break;
            case ItemType.INTERACTION_COMMAND:
                icon.sprite = UIMgr.Instance.interactionIcon;
                icon.color = Color.black;
                break;
            case ItemType.MIXSKIN:
                icon.sprite = UIMgr.Instance.mixedSkinIcon;
                icon.color = new Color(0.79607844f, 0f, 1f); // #CB00FF
                break;
            case ItemType.MIXANIM:
                icon.sprite = UIMgr.Instance.mixedAnimIcon;
                icon.color = new Color(1f, 0.49803922f, 0f); // #FF7F00
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Saves only the sprite's name, and for models makes the path relative to root (with or without
    /// a trailing separator) so saved data does not depend on the install folder.
    /// </summary>
    public ItemInfo Serialize(string root="")
    {
        // A null sprite is saved as an empty name, which Deserialize skips.
        spriteName = sprite != null ? sprite.name : "";
        if (!string.IsNullOrEmpty(root) && ItemType == ItemType.MODEL && shortInfo.Count > 0)
        {
            // Changes shortInfo in place, so this object itself keeps the relative path after
            // saving (and a second save leaves it as it is).
            shortInfo[0] = Path.IsPathRooted(shortInfo[0]) ? Path.GetRelativePath(root, shortInfo[0]) : shortInfo[0];
        }
        // Returns this same object, so the changes above stay on the live item.
        return this;

    }

    public void Deserialize(string root="")
    {
        if (!string.IsNullOrEmpty(spriteName))

        {
            // Icons are loaded as textures from Resources/Icons by saved name and rebuilt as
            // full-size sprites with a centred pivot; a missing texture logs an error and keeps
            // the current sprite.
            Texture2D texture = Resources.Load<Texture2D>("Icons/" + spriteName);
            if (texture != null)
            {
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

            }
            else
            {
                Debug.LogError("Texture not found: Icons/" + spriteName);
            }
        }
        if (!string.IsNullOrEmpty(root) && ItemType == ItemType.MODEL && shortInfo.Count > 0)
        {
            // Path.Combine returns the second path unchanged when it is rooted, so an absolute
            // path, or a second call, leaves shortInfo[0] as it is; on Windows, root "D:\game" and
            // "models\a.skel" give back "D:\game\models\a.skel".
            shortInfo[0] = Path.Combine(root, shortInfo[0]);

        }




    }

  
}
