using UnityEngine;

/// <summary>
/// Shared UI assets and panels that the scene sets: the item type icons, the tap area cursor and
/// the floating panels of FloatUtil.
/// </summary>
public class UIMgr : MonoSingleton<UIMgr>
{
    [Header("item icons")]
    public Sprite modelIcon;
    public Sprite skinIcon;
    public Sprite animIcon;
    public Sprite voiceIcon;
    public Sprite dialogueIcon;
    public Sprite idleIcon;
    public Sprite timeIcon;
    public Sprite startIcon;
    public Sprite interactionIcon;
    public Sprite mixedSkinIcon;
    public Sprite mixedAnimIcon;

    [Header("cursor")]
    public Texture2D interactiveMouse;

    [Header("float panels")]
    public GameObject infoUtil;
    public GameObject audioListUI;
    public GameObject dialogueListUI;
}
