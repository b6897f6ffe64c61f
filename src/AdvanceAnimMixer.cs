/*
 * Drives a Unity UI panel that groups a Spine model's skins or animations into switchable bars and
 * marks model parts as tap areas. Four mode buttons each rebuild the shared mixConfig and then
 * show one of three panels. In the mixer, coroutines rebuild the available and picked lists, and
 * clicking an entry moves its name between mixConfig.itemList and mixConfig.pickedList. Creating a
 * bar hands the picked names, group name and icon to a new MixCtrlBar and starts an empty picked
 * list. Tap-area work splits the model into part objects through SpineCreateControl, lets
 * ClickToSelect pick them, mirrors the picks into TapAreaDict and later rebuilds bars from
 * tapSlotNames. mixConfig is saved to and replayed from a ".mixConfig" JSON file beside the
 * current model file, and every StopAllCoroutines call cancels all of this component's pending
 * rebuilds, thumbnail passes and delayed clears at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using nfd;

public class AdvanceAnimMixer : MonoBehaviour
{
    /// <summary>
    /// Points to the most recently awakened instance, so it is still null for any caller that runs
    /// before this object's Awake.
    /// </summary>
    public static AdvanceAnimMixer Instance;
    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Working state of the mixer. OnMixSkin and OnMixAnim replace it with a fresh config, but the
    /// edit methods assign a bar's own config object, so picks made while editing change that bar's
    /// lists directly.
    /// </summary>
    public MixConfig mixConfig;
    public GameObject textItemPrefab;
    public GameObject thumbnailPrefab;
    public GameObject pickedItemTemplate;
    public GameObject skinSwitchBar_Temp;
    public InputField groupName;
    public Dropdown DropdownIcons;
    public Toggle skinThumbnail;

    public Button mixSkin;
    public Button mixAnim;
    public Button tap;
    public Button action;
    public GameObject Mixer;
    public GameObject TapMaker;
    public GameObject ActionMaker;

    public Image bg;
    public GameObject AnimMixBar_T;
    /// <summary>
    /// Registers the UI listeners. Each mode button first rebuilds mixConfig and only then chooses
    /// which of Mixer, TapMaker and ActionMaker is visible. Tap and action go through OnMixAnim, so
    /// they also start with mixState 1.
    /// </summary>
    void Start()
    {
        mixSkin.onClick.AddListener(() =>
        {
            OnMixSkin();
            Mixer.SetActive(true);
            TapMaker.SetActive(false);
            ActionMaker.SetActive(false);
        });
        mixAnim.onClick.AddListener(() =>
        {
            OnMixAnim();
            Mixer.SetActive(true);
            TapMaker.SetActive(false);
            ActionMaker.SetActive(false);
        });
        tap.onClick.AddListener(() =>
        {
            OnMixAnim();
            Mixer.SetActive(false);
            TapMaker.SetActive(true);
            ActionMaker.SetActive(false);
            // Binds the default tap bar to the whole skeleton's collider as soon as the tap panel
            // opens.
            DefaultTapAreaCtrl();
        });
        action.onClick.AddListener(() =>
        {
            OnMixAnim();
            Mixer.SetActive(false);
            TapMaker.SetActive(false);
            ActionMaker.SetActive(true);
        });
        pickSlotToggle.onValueChanged.AddListener((bool isOn) =>
        {
            PickSlot(isOn);
        });
        // Showing or hiding areas first resyncs the default skeleton bar, then flips the box
        // outline and LineRenderer of each registered part. A part without FitBoxColliderToMesh
        // keeps its LineRenderer as it was.
        displayAreaToggle.onValueChanged.AddListener((bool isOn) =>
        {
            DefaultTapAreaCtrl();

            // TapAreaDict stays null until FitBoxColliderToMesh, CreateTapArea or CreateTapArea2
            // has created it.
            if (TapAreaDict == null || TapAreaDict.Count < 1)
            {
                return;
            }
            foreach (var go in TapAreaDict.Keys)
            {
                var boxColliderExtension = go.GetComponent<FitBoxColliderToMesh>();
                if (boxColliderExtension != null)
                {
                    boxColliderExtension.showBoxBounds = isOn;
                    var lineRend = go.GetComponent<LineRenderer>();
                    if (lineRend)
                    {
                        lineRend.enabled = isOn;
                    }
                }
            }
        });

        // Requires SpineCreateControl.Instance to exist by the time Start runs. After that, each
        // load reported as successful rebinds the default tap bar.
        SpineCreateControl.Instance.onSkelAnimLoaded += OnAnimLoaded;
    }

    /// <summary>
    /// mixState 0 creates a skin bar and 1 creates an animation bar. Any other value does nothing.
    /// </summary>
    public void OnClickCreate()
    {
        if (mixConfig.mixState == 0)
        {
            OnCreateSkinSwitcher();
        }
        else if (mixConfig.mixState == 1)
        {
            OnCreateAnimMixer();
        }
    }
    /// <summary>
    /// Deletes the bar held in mixConfig.curSwitchItem; OnDelSkinSwitcher describes the state this
    /// leaves behind.
    /// </summary>
    public void OnClickDel()
    {
        OnDelSkinSwitcher();
    }
    /// <summary>
    /// ToList makes itemList a copy of skins2, so moving names between the lists never alters
    /// SpineCreateControl's skins2. The skin bars already under the template's sibling "Content"
    /// are removed, because the fresh config's switchItems starts empty and no longer tracks them.
    /// </summary>
    public void OnMixSkin()
    {
        mixConfig = new MixConfig();
        mixConfig.mixState = 0;
        mixConfig.itemList = SpineCreateControl.Instance.skins2.ToList();
        mixConfig.pickedList = new List<string>();
        mixConfig.switchItems = new List<MixCtrlBar>();
        RemoveAllChildren(skinSwitchBar_Temp.transform.parent.Find("Content").gameObject);
        OnMixSkin(mixConfig);
    }
    /// <summary>
    /// Reopens the bar's own MixConfig rather than a copy, so every pick or return edits that bar.
    /// </summary>
    public void OnEditSkinSwitcher(MixCtrlBar curMixCtrlBar)
    {
        OnMixSkin(curMixCtrlBar.mixConfig);
    }
    /// <summary>
    /// StopAllCoroutines runs before the two rebuilds. Without it, a rebuild still waiting on the
    /// previous config could finish afterwards and fill the lists with stale names.
    /// </summary>
    public void OnMixSkin(MixConfig mixConfig)
    {
        this.mixConfig = mixConfig;
        gameObject.SetActive(true);

        bg.color = mixSkin.GetComponent<Image>().color;
        StopAllCoroutines();
        StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList));
        StartCoroutine(CreateExchangeItemListUI(thumbnailPrefab, mixConfig.itemList));
    }

    /// <summary>
    /// Generic two-way exchange. It lists sorNames under sorTemplate's "Content" sibling and skips
    /// "&lt;Empty&gt;". A click appends the name to movedNames and restarts the coroutine with the
    /// two templates and lists swapped. Both Content containers are emptied first, so each run
    /// repopulates only the source side.
    /// </summary>
    IEnumerator CreateExchangeListUI0(GameObject sorTemplate, List<string> sorNames, GameObject desTemplate,
        List<string> movedNames)
    {
        {
            Transform parent = desTemplate.transform.parent.Find("Content");
            RemoveAllChildren(parent.gameObject);

            Transform parent2 = sorTemplate.transform.parent.Find("Content");
            RemoveAllChildren(parent2.gameObject);

            // Object.Destroy takes effect only at the end of the frame. Waiting here keeps the old
            // children from sitting beside the new ones.
            yield return new WaitForEndOfFrame();

            if (sorNames.Count > 0)
            {
                foreach (string item in sorNames)
                {
                    if ("<Empty>" == item)
                    {
                        continue;
                    }
                    GameObject slotObj = Instantiate(sorTemplate, parent2);
                    slotObj.SetActive(true);

                    slotObj.GetComponent<Text>().text = item;
                    // The handler runs later, after this loop has finished, so removing from
                    // sorNames inside it does not disturb the enumeration. Each handler captures
                    // its own item and slotObj.
                    slotObj.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                    {
                        StopAllCoroutines();
                        movedNames.Add(item);
                        StartCoroutine(CreateExchangeListUI0(desTemplate, movedNames, sorTemplate, sorNames));
                        Destroy(slotObj);
                        sorNames.Remove(item);
                    });
                }
            }
        }
    }
    /// <summary>
    /// Fills the available-items column. A click moves the name: it is appended to
    /// mixConfig.pickedList and the picked column is rebuilt. Only the clicked slot is destroyed
    /// and its name removed; the rest of this column is not rebuilt.
    /// </summary>
    IEnumerator CreateExchangeItemListUI(GameObject sorTemplate, List<string> sorNames)
    {
        {
            Debug.Log(" CreateExchangeItemListUI");
            Transform parent = sorTemplate.transform.parent.Find("Content");
            RemoveAllChildren(parent.gameObject);
            yield return new WaitForEndOfFrame();
            List<GameObject> slotObjects = new List<GameObject>();
            if (sorNames.Count > 0)
            {
                foreach (string item in sorNames)
                {
                    GameObject slotObj = Instantiate(sorTemplate, parent);
                    slotObj.SetActive(true);

                    slotObj.GetComponentInChildren<Text>().text = item;
                    slotObjects.Add(slotObj);

                    // Toggle.onValueChanged fires on every change of the value, so a single click
                    // on a slot moves its name.
                    slotObj.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                    {
                        Debug.Log(" OnSelectListItem: ");
                        mixConfig.pickedList.Add(item);
                        // Stopping all coroutines here also ends a thumbnail pass that is still
                        // walking through the slots.
                        StopAllCoroutines();
                        StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList));
                        Destroy(slotObj);
                        sorNames.Remove(item);
                    });
                }
            }
            // Thumbnails are optional because each one switches the live model to that skin and
            // renders it.
            if (skinThumbnail.isOn)
            {
                StartCoroutine(CreateExchangeListSkinThumbnail());
            }
            // Works slot by slot. It selects the skin on the current model, waits 0.1 s before
            // reading the mesh, then has TextureControl render the mesh and materials into a
            // texture. With 30 skins the pass takes about 3 s and leaves the model wearing the
            // last skin in the list.
            IEnumerator CreateExchangeListSkinThumbnail()
            {
                foreach (var slotObj in slotObjects)
                {
                    // The preview Image is looked up under the slot's second child and switched on
                    // before its sprite is set.
                    Image imageComponent = slotObj.transform.GetChild(1).GetComponentInChildren<Image>();
                    imageComponent.gameObject.SetActive(true);
                    if (imageComponent != null)
                    {
                        string itemName = slotObj.GetComponentInChildren<Text>().text;
                        SpineCreateControl.Instance.curControl.SelectSkin(itemName);
                        yield return new WaitForSeconds(0.1f);
                        var go = SpineCreateControl.Instance.curControl.curSpineAnimTF.gameObject;
                        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
                        Material[] mats = go.GetComponent<MeshRenderer>().materials;
                        Texture2D img = TextureControl.Instance.CreateThumbnail(mesh, mats);
                        // The sprite covers the whole texture, with its pivot at the centre.
                        imageComponent.sprite = UnityEngine.Sprite.Create(img, new Rect(0, 0, img.width, img.height), new Vector2(0.5f, 0.5f));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills the picked column, which every caller passes as mixConfig.pickedList. A click reverses
    /// the move: the name is appended to mixConfig.itemList and the available column is rebuilt
    /// after a fresh StopAllCoroutines. The clicked slot is then destroyed and its name removed
    /// from sorNames.
    /// </summary>
    IEnumerator CreateExchangePickedListUI(GameObject sorTemplate, List<string> sorNames)
    {
        {
            Transform parent = sorTemplate.transform.parent.Find("Content");
            RemoveAllChildren(parent.gameObject);

            yield return new WaitForEndOfFrame();

            if (sorNames.Count > 0)
            {
                foreach (string item in sorNames)
                {
                    GameObject slotObj = Instantiate(sorTemplate, parent);
                    slotObj.SetActive(true);

                    slotObj.GetComponentInChildren<Text>().text = item;

                    slotObj.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                    {
                        mixConfig.itemList.Add(item);
                        StopAllCoroutines();
                        StartCoroutine(CreateExchangeItemListUI(thumbnailPrefab, mixConfig.itemList));
                        Destroy(slotObj);
                        sorNames.Remove(item);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Adds at most one "&lt;Empty&gt;" placeholder to the picked list. OnSwitchItem and the
    /// animation bars' click handler drop it when combining. Does nothing while pickedList is null,
    /// which is the state OnDelSkinSwitcher leaves.
    /// </summary>
    public void OnAddEmptyPlaceholder()
    {
        if (mixConfig.pickedList != null)
        {
            if (!mixConfig.pickedList.Contains("<Empty>"))
            {
                mixConfig.pickedList.Add("<Empty>");
            }
            StopAllCoroutines();
            StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList));
        }
    }

    /// <summary>
    /// Combines the current item of every switch bar into one skin, skipping bars that show
    /// "&lt;Empty&gt;". Bars showing "hair_a", "&lt;Empty&gt;" and "shirt_b" give
    /// CombineSkin(["hair_a", "shirt_b"]).
    /// </summary>
    public void OnSwitchItem()
    {
        List<string> allSkins = new List<string>();
        foreach (MixCtrlBar item in mixConfig.switchItems)
        {
            if (item.curItemName != "<Empty>")
            {
                allSkins.Add(item.curItemName);
            }
        }
        SpineCreateControl.Instance.curControl.CombineSkin(allSkins);
    }
    /// <summary>
    /// Makes a skin bar from the group name field and the picked list, and registers it in
    /// switchItems. pickedList is then replaced with a new empty list rather than cleared, so this
    /// method does not empty the list object given to the bar as mixedGroup.
    /// </summary>
    public void OnCreateSkinSwitcher()
    {
        var barInfo = CreateMixCtrlBarInfo();
        barInfo.mixType = MixCtrlBarInfo.MixType.SKIN;
        // mixedGroup is null only when pickedList is null, as after OnDelSkinSwitcher. An empty
        // picked list still produces a bar.
        if (barInfo.mixedGroup == null) { return; }
        Transform parent = skinSwitchBar_Temp.transform.parent.Find("Content");
        {
            {
                GameObject go = Instantiate(skinSwitchBar_Temp, parent);
                go.SetActive(true);
                go.GetComponent<MixCtrlBar>().CopyData2(barInfo);
                MixCtrlBar mixCtrlBar = go.GetComponent<MixCtrlBar>();
                mixConfig.curSwitchItem = mixCtrlBar;
                mixConfig.switchItems.Add(mixCtrlBar);

                mixConfig.curSwitchItem = null;
                mixConfig.pickedList = new List<string>();
                StopAllCoroutines();
                StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList)); // sub content

                // Rebuilds the layout at once, so the container's size includes the new bar in
                // this same frame.
                var contentRectTrans = parent.parent.GetComponent<RectTransform>();
                if (contentRectTrans != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(contentRectTrans);
                }
            }
        }
    }

    /// <summary>
    /// mixedGroup receives the same list object as mixConfig.pickedList, not a copy.
    /// </summary>
    MixCtrlBarInfo CreateMixCtrlBarInfo()
    {
        return new MixCtrlBarInfo
        {
            title = groupName.text,
            mixedGroup = mixConfig.pickedList
        };
    }
    /// <summary>
    /// Builds a skin bar by setting its fields directly. It reuses curSwitchItem's object when one
    /// is set and otherwise instantiates a new one. It sets index to -1 before calling NextModel,
    /// then starts a new empty picked list.
    /// </summary>
    public void OnCreateSkinSwitcher0()
    {
        if (mixConfig.pickedList == null) { return; }
        Transform parent = skinSwitchBar_Temp.transform.parent.Find("Content");
        GameObject go = null;
        {
            if (mixConfig.curSwitchItem == null)
            {
                go = Instantiate(skinSwitchBar_Temp, parent);
            }
            else
            {
                go = mixConfig.curSwitchItem.gameObject;
            }
            go.SetActive(true);
            MixCtrlBar curBar = go.GetComponent<MixCtrlBar>();
            mixConfig.curSwitchItem = curBar;
            mixConfig.switchItems.Add(curBar);
            {
                {
                    curBar.MixAnimMaker = this;
                    // The copy constructor gives the bar its own MixConfig, so the bar does not
                    // hold the working config instance.
                    curBar.mixConfig = new MixConfig(mixConfig);
                    curBar.typeIcon_i = DropdownIcons.value;
                    curBar.typeText.text = groupName.text;
                    curBar.GetComponent<Image>().color = new Color(255, 234, 249);
                    curBar.index = -1;
                    curBar.NextModel();
                }
                mixConfig.curSwitchItem = null;
                mixConfig.pickedList = new List<string>();

                StopAllCoroutines();
                StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList)); // sub content
            }

            var contentRectTrans = parent.parent.GetComponent<RectTransform>();
            if (contentRectTrans != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(contentRectTrans);
            }
        }
    }
    /// <summary>
    /// Destroys and unregisters the current bar and sets pickedList to null. Until a mode button or
    /// an edit call installs a config, creating bars and adding placeholders return early.
    /// </summary>
    public void OnDelSkinSwitcher()
    {
        if (mixConfig.curSwitchItem == null) { return; }
        Destroy(mixConfig.curSwitchItem.gameObject);
        mixConfig.switchItems.Remove(mixConfig.curSwitchItem);
        mixConfig.curSwitchItem = null;
        mixConfig.pickedList = null;
    }
    /// <summary>
    /// Children are deactivated first so they vanish this frame. Destroy only happens at the end of
    /// the frame, so the hierarchy being iterated does not change during the loop.
    /// </summary>
    public void RemoveAllChildren(GameObject parent)
    {
        foreach (Transform trans in parent.transform)
        {
            if (trans.gameObject != parent)
            {
                trans.gameObject.SetActive(false);
                Destroy(trans.gameObject);
            }
        }
    }

    /// <summary>
    /// Animation counterpart of OnMixSkin. Bars already under "Content_Anim" are removed.
    /// </summary>
    public void OnMixAnim()
    {
        mixConfig = new MixConfig();
        mixConfig.mixState = 1;
        // A copy, as on the skin path: returning a picked animation adds it to itemList.
        mixConfig.itemList = SpineCreateControl.Instance.anims2.ToList();
        mixConfig.pickedList = new List<string>();
        mixConfig.switchItems = new List<MixCtrlBar>();

        RemoveAllChildren(AnimMixBar_T.transform.parent.Find("Content_Anim").gameObject);
        OnMixAnim(mixConfig);
    }
    /// <summary>
    /// Like OnEditSkinSwitcher, this edits the bar's own config object.
    /// </summary>
    public void OnEditAnimBar(MixCtrlBar curMixCtrlBar)
    {
        OnMixAnim(curMixCtrlBar.mixConfig);
    }
    public void OnMixAnim(MixConfig mixConfig)
    {
        this.mixConfig = mixConfig;
        gameObject.SetActive(true);
        // Falls back to an Image on this object when none is assigned. The colour copy is skipped
        // if there is none either.
        if (bg == null)
        {
            bg = GetComponent<Image>();
        }

        if (bg)
        {
            bg.color = mixAnim.GetComponent<Image>().color;
        }
        StopAllCoroutines();
        StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList)); // sub content
        // The available animations use CreateListUI, whose clicks copy names instead of moving
        // them. The picked column still uses the exchange version.
        StartCoroutine(CreateListUI(textItemPrefab, mixConfig.itemList));


    }

    /// <summary>
    /// Lists the animations. A click appends the name to mixConfig.pickedList and rebuilds the
    /// picked column with CreatePickedListUI. The name stays in this column, so it can be picked
    /// again: clicking "walk" twice gives ["walk", "walk"].
    /// </summary>
    IEnumerator CreateListUI(GameObject sorTemplate, List<string> sorNames)
    {
        {
            Transform parent = sorTemplate.transform.parent.Find("Content");
            RemoveAllChildren(parent.gameObject);

            yield return new WaitForEndOfFrame();

            if (sorNames.Count > 0)
            {
                foreach (string item in sorNames)
                {
                    GameObject slotObj = Instantiate(sorTemplate, parent);
                    slotObj.SetActive(true);

                    slotObj.GetComponentInChildren<Text>().text = item;

                    slotObj.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                    {
                        mixConfig.pickedList.Add(item);
                        StopAllCoroutines();
                        StartCoroutine(CreatePickedListUI(pickedItemTemplate, mixConfig.pickedList));
                    });
                }
            }
        }
    }
    /// <summary>
    /// Picked column for CreateListUI. A click destroys that slot and removes the first equal name
    /// from sorNames, so ["walk", "walk"] becomes ["walk"] after one click.
    /// </summary>
    IEnumerator CreatePickedListUI(GameObject sorTemplate, List<string> sorNames)
    {
        {
            Transform parent = sorTemplate.transform.parent.Find("Content");
            RemoveAllChildren(parent.gameObject);

            yield return new WaitForEndOfFrame();

            if (sorNames.Count > 0)
            {
                foreach (string item in sorNames)
                {
                    GameObject slotObj = Instantiate(sorTemplate, parent);
                    slotObj.SetActive(true);

                    slotObj.GetComponentInChildren<Text>().text = item;

                    slotObj.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                    {
                        Destroy(slotObj);

                        sorNames.Remove(item);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Animation counterpart of OnCreateSkinSwitcher. It tags the info as ANIM and puts the bar in
    /// the "Content" container beside AnimMixBar_T.
    /// </summary>
    public void OnCreateAnimMixer()
    {
        var barInfo = CreateMixCtrlBarInfo();
        barInfo.mixType = MixCtrlBarInfo.MixType.ANIM;
        if (barInfo.mixedGroup == null) { return; }
        Transform parent = AnimMixBar_T.transform.parent.Find("Content");
        {
            {
                GameObject go = Instantiate(AnimMixBar_T, parent);
                go.SetActive(true);
                go.GetComponent<MixCtrlBar>().CopyData2(barInfo);
                MixCtrlBar mixCtrlBar = go.GetComponent<MixCtrlBar>();
                mixConfig.curSwitchItem = mixCtrlBar;
                mixConfig.switchItems.Add(mixCtrlBar);

                mixConfig.curSwitchItem = null;
                mixConfig.pickedList = new List<string>();

                StopAllCoroutines();
                StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList));
            }
        }
    }
    /// <summary>
    /// Builds an animation bar under "Content_Anim" by setting its fields directly, reusing
    /// curSwitchItem's object when one is set. It then starts a new empty picked list.
    /// </summary>
    public void OnCreateAnimMixer0()
    {
        if (mixConfig.pickedList == null) { return; }
        Transform parent = AnimMixBar_T.transform.parent.Find("Content_Anim");
        GameObject go = null;
        {
            if (mixConfig.curSwitchItem == null)
            {
                go = Instantiate(AnimMixBar_T, parent);
            }
            else
            {
                go = mixConfig.curSwitchItem.gameObject;
            }
            go.SetActive(true);
            MixCtrlBar curBar = go.GetComponent<MixCtrlBar>();
            mixConfig.curSwitchItem = curBar;
            mixConfig.switchItems.Add(curBar);
            {
                {
                    curBar.MixAnimMaker = this;
                    curBar.mixConfig = new MixConfig(mixConfig);
                    curBar.typeIcon_i = DropdownIcons.value;
                    curBar.typeText.text = groupName.text;
                    curBar.GetComponent<Image>().color = new Color(255, 254, 225);
                    // The handler reads curBar.mixConfig at click time, so a later edit of that
                    // bar's config changes what it plays. "<Empty>" entries are dropped before
                    // CombineAnim.
                    curBar.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        List<string> allAnims = new List<string>();
                        foreach (string item in curBar.mixConfig.pickedList)
                        {
                            if (item != "<Empty>")
                            {
                                allAnims.Add(item);
                            }
                        }
                        SpineCreateControl.Instance.curControl.CombineAnim(allAnims);
                    });
                }
                mixConfig.curSwitchItem = null;
                mixConfig.pickedList = new List<string>();

                StartCoroutine(CreateExchangePickedListUI(pickedItemTemplate, mixConfig.pickedList)); // sub content
            }
        }
    }


    public void OnCreateTapBySlotName()
    {
    }

    /// <summary>
    /// Turning picking on prepares every part for selection, shows the areas and expands both side
    /// bars. Turning it off must run RemoveBoxColliderToMesh before CreateTapArea, because the
    /// former writes the selected part names into tapSlotNames and the latter builds from them.
    /// </summary>
    private void PickSlot(bool isOn)
    {
        if (isOn)
        {
            FitBoxColliderToMesh();
            // Setting isOn raises the toggle's onValueChanged when the value changes, so the area
            // outlines are shown through that listener.
            displayAreaToggle.isOn = true;
            tapAreaHelper.SetActive(true);

            SiderBarCtrl.ExpendRightSiderBar();
            SiderBarCtrl.ExpendLeftSiderBar();
        }
        else
        {
            RemoveBoxColliderToMesh();
            CreateTapArea();
            CameraResetAction.Instance.Perform();
            SiderBarCtrl.ResetSiderBar();
        }
    }


    /// <summary>
    /// Prepares picking mode. It clears the tap-area list, adds a ClickToSelect with the highlight
    /// material, splits the model into part objects, clears the selection list and starts a fresh
    /// TapAreaDict. Every part moves to the "Tap" layer and gets a FitBoxColliderToMesh with no
    /// width set. With no model or no parts, it stops after adding ClickToSelect.
    /// </summary>
    public void FitBoxColliderToMesh()
    {
        DelayedClearContent(TapAreaPrefab);

        this.ClickToSelect = gameObject.AddComponent<ClickToSelect>();
        this.ClickToSelect.highlightMaterial = highlightMaterial;
        if (SpineCreateControl.Instance.curControl == null) { return; }
        SpineCreateControl.Instance.curControl.ModelToParts();
        if (SpineCreateControl.Instance.curControl.partGos == null) { return; }

        DelayedClearContent(selectedSlotPrefab);

        // From here on, each selection change in ClickToSelect calls OnPickedTapArea.
        this.ClickToSelect.OnPickedItem += OnPickedTapArea;

        TapAreaDict = new Dictionary<GameObject, GameObject>();
        int targetLayer = LayerMask.NameToLayer("Tap");
        foreach (var go in SpineCreateControl.Instance.curControl.partGos)
        {
            go.layer = targetLayer;
            FitBoxColliderToMesh boxColliderToMesh = go.AddComponent<FitBoxColliderToMesh>();
        }
    }

    /// <summary>
    /// Brings TapAreaDict in line with ClickToSelect.selectedGOs. With {A, B} listed and {B, C}
    /// selected, A's entry is destroyed and removed, then C gets a new entry, and B is left
    /// untouched.
    /// </summary>
    void OnPickedTapArea()
    {
        var parent = selectedSlotPrefab.transform.parent.Find("Content");
        // With nothing selected there is still an entry to remove when the last part was deselected.
        if (ClickToSelect.selectedGOs.Count < 1 && TapAreaDict.Count < 1) { return; }

        /* 动态删除 */
        foreach (var item in new List<GameObject>(TapAreaDict.Keys))
        {
            // The keys are iterated from a copy, since removing from a Dictionary while
            // enumerating its Keys would throw.
            if (!ClickToSelect.selectedGOs.Contains(item))
            {
                Destroy(TapAreaDict[item]);
                TapAreaDict.Remove(item);
            }
        }
        /* 动态添加 */
        foreach (var item in ClickToSelect.selectedGOs)
        {
            if (!TapAreaDict.ContainsKey(item))
            {
                GameObject UIgo = Instantiate(selectedSlotPrefab, parent);
                UIgo.SetActive(true);
                // The label drops any extension from the part name, so "arm.png" shows as "arm".
                UIgo.GetComponentInChildren<Text>().text = Path.GetFileNameWithoutExtension(item.name);

                TapAreaDict[item] = UIgo;
                // Clicking an entry removes it from TapAreaDict, destroys it and deselects the
                // part in ClickToSelect.
                UIgo.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                {
                    if (TapAreaDict.ContainsKey(item))
                    {
                        TapAreaDict.Remove(item);
                    }
                    Destroy(UIgo);
                    ClickToSelect.RemovePickedGo(item);
                });
            }
        }
    }
    /// <summary>
    /// Ends picking mode. It destroys ClickToSelect, removes the part rendering and stores the
    /// names of the parts still in TapAreaDict as tapSlotNames. It relies on TapAreaDict existing.
    /// With no model, it returns before tapSlotNames changes.
    /// </summary>
    public void RemoveBoxColliderToMesh()
    {
        if (ClickToSelect != null)
        {
            Destroy(ClickToSelect);
        }
        ClickToSelect = null;
        if (SpineCreateControl.Instance.curControl == null) { return; }
        SpineCreateControl.Instance.curControl.RemovePartRender();

        tapSlotNames = new List<string>();
        foreach (var go in TapAreaDict.Keys)
        {
            tapSlotNames.Add(go.name);
        }
    }


    /// <summary>
    /// Names of the model parts that become tap areas. Written by RemoveBoxColliderToMesh,
    /// OnFindSlotToCreateArea and both CreateTapArea methods.
    /// </summary>
    public List<string> tapSlotNames;
    [Header("Tap area")]
    public Toggle pickSlotToggle;
    public Toggle displayAreaToggle;
    public GameObject TapAreaPrefab;
    public GameObject selectedSlotPrefab;
    public GameObject tapAreaHelper;
    /// <summary>
    /// Maps a model part object to its UI entry. FitBoxColliderToMesh and both CreateTapArea
    /// methods replace it with a new dictionary.
    /// </summary>
    public Dictionary<GameObject, GameObject> TapAreaDict;
    ClickToSelect ClickToSelect;

    public Material highlightMaterial;

    /// <summary>
    /// Bar tied to the whole skeleton's FitBoxColliderToMesh, refreshed by DefaultTapAreaCtrl.
    /// </summary>
    public MixCtrlBar defaultTapAreaCtrl;

    public InputField inputName;

    /// <summary>
    /// Builds tap areas from tapSlotNames, or from the first info's mixedGroup when barInfos is
    /// given, so a non-null list needs at least one entry. Parts whose names are listed move to the
    /// "Tap" layer and get a FitBoxColliderToMesh of width 0.1 and a TAPAREA ItemSlot. Each also
    /// gets a TAP bar whose mixedGroup is that same shared name list.
    /// </summary>
    public void CreateTapArea(List<MixCtrlBarInfo> barInfos = null)
    {
        if (barInfos != null)
        {
            tapSlotNames = barInfos[0].mixedGroup;
        }
        if (tapSlotNames == null || tapSlotNames.Count < 1)
        {
            return;
        }
        if (SpineCreateControl.Instance.curControl == null) { return; }
        SpineCreateControl.Instance.curControl.ModelToParts(tapSlotNames);
        if (SpineCreateControl.Instance.curControl.partGos == null) { return; }

        int targetLayer = LayerMask.NameToLayer("Tap");
        List<GameObject> partGos = SpineCreateControl.Instance.curControl.partGos;

        TapAreaDict = new Dictionary<GameObject, GameObject>();

        var areaObjects = new List<GameObject>();
        foreach (var go in SpineCreateControl.Instance.curControl.partGos)
        {
            if (tapSlotNames.Contains(go.name))
            {
                go.layer = targetLayer;
                FitBoxColliderToMesh boxColliderToMesh = go.AddComponent<FitBoxColliderToMesh>();
                boxColliderToMesh.width = 0.1f;
                go.AddComponent<ItemSlot>().SlotType = SlotType.TAPAREA;

                areaObjects.Add(go);
            }
        }

        {
            // The old entries are collected before the new ones are instantiated, so the delayed
            // destroy cannot reach the new entries.
            DelayedClearContent(TapAreaPrefab);
            var parent = TapAreaPrefab.transform.parent.Find("Content");
            foreach (var item in areaObjects)
            {
                GameObject UIgo = Instantiate(TapAreaPrefab, parent);
                UIgo.SetActive(true);
                UIgo.GetComponentInChildren<Text>().text = Path.GetFileNameWithoutExtension(item.name);
                var barCtrl = UIgo.GetComponent<MixCtrlBar>();
                if (barCtrl)
                {
                    barCtrl.fitBoxColliderToMesh = item.GetComponent<FitBoxColliderToMesh>();
                    var barInfo = new MixCtrlBarInfo();
                    barInfo.mixType = MixCtrlBarInfo.MixType.TAP;
                    barInfo.mixedGroup = tapSlotNames;
                    // The part name serves as both the bar title and its tapSlotName, which is
                    // what CreateTapArea2 compares with part names.
                    barInfo.title = barInfo.tapSlotName = item.name;
                    barCtrl.CopyData(barInfo);
                }
                TapAreaDict[item] = UIgo;
                UIgo.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                {
                    // An entry is removed only when its value change happens in a frame where the
                    // right mouse button went down.
                    if (Input.GetMouseButtonDown(1))
                    {
                        if (TapAreaDict.ContainsKey(item))
                        {
                            TapAreaDict.Remove(item);
                        }
                        Destroy(UIgo);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Restores tap areas from bar infos, using the first info's mixedGroup as the names. It calls
    /// SpineCreateControl's DelayedClearChild and tags matching parts as CreateTapArea does. It
    /// then makes one entry per info whose tapSlotName equals a part name, and mixCtrlBars collects
    /// the bars that found a part.
    /// </summary>
    public void CreateTapArea2(List<MixCtrlBarInfo> barInfos)
    {
        if (barInfos != null && barInfos.Count > 0)
        {
            tapSlotNames = barInfos[0].mixedGroup;
        }
        if (tapSlotNames == null || tapSlotNames.Count < 1)
        {
            return;
        }
        if (SpineCreateControl.Instance.curControl == null) { return; }
        SpineCreateControl.Instance.DelayedClearChild();
        SpineCreateControl.Instance.curControl.ModelToParts(tapSlotNames);
        if (SpineCreateControl.Instance.curControl.partGos == null) { return; }

        int targetLayer = LayerMask.NameToLayer("Tap");
        List<GameObject> partGos = SpineCreateControl.Instance.curControl.partGos;

        TapAreaDict = new Dictionary<GameObject, GameObject>();

        var areaObjects = new List<GameObject>();
        foreach (var go in SpineCreateControl.Instance.curControl.partGos)
        {
            if (tapSlotNames.Contains(go.name))
            {
                go.layer = targetLayer;
                FitBoxColliderToMesh boxColliderToMesh = go.AddComponent<FitBoxColliderToMesh>();
                boxColliderToMesh.width = 0.1f;
                go.AddComponent<ItemSlot>().SlotType = SlotType.TAPAREA;

                areaObjects.Add(go);
            }
        }

        // With null or empty barInfos, the earlier tapSlotNames still tag parts, but the list is
        // only cleared and no entries are created.
        mixCtrlBars = new List<MixCtrlBar>();
        // 这里清理Content
        DelayedClearContent(TapAreaPrefab);
        var parent = TapAreaPrefab.transform.parent.Find("Content");
        if (barInfos == null || barInfos.Count < 1)
        {
            return;
        }

        foreach (var barInfo in barInfos)
        {
            GameObject UIgo = Instantiate(TapAreaPrefab, parent);

            // The copy is still hidden: its inactive title is looked up too.
            UIgo.GetComponentInChildren<Text>(true).text = Path.GetFileNameWithoutExtension(barInfo.tapSlotName);
            var barCtrl = UIgo.GetComponent<MixCtrlBar>();
            // An entry whose tapSlotName matches no part stays inactive in Content and is
            // registered nowhere. A name shared by several parts maps each of them to the same
            // entry and adds the bar once per match.
            if (barCtrl)
            {
                foreach (var partGo in partGos)
                {
                    if (partGo.name == barInfo.tapSlotName)
                    {
                        barCtrl.fitBoxColliderToMesh = partGo.GetComponent<FitBoxColliderToMesh>();
                        barCtrl.CopyData(barInfo);
                        UIgo.SetActive(true);
                        TapAreaDict[partGo] = UIgo;
                        UIgo.GetComponent<Toggle>().onValueChanged.AddListener((bool value) =>
                        {
                            if (Input.GetMouseButtonDown(1))
                            {
                                if (TapAreaDict.ContainsKey(partGo))
                                {
                                    TapAreaDict.Remove(partGo);
                                }
                                Destroy(UIgo);
                            }
                        });
                        mixCtrlBars.Add(barCtrl);
                    }

                }
            }
        }
    }
    /// <summary>
    /// Bars built by the latest CreateTapArea2 call.
    /// </summary>
    public List<MixCtrlBar> mixCtrlBars;

    /// <summary>
    /// A failed load leaves the default tap bar as it was.
    /// </summary>
    void OnAnimLoaded(bool sucess)
    {
        if (sucess)
        {
            DefaultTapAreaCtrl();
        }
    }
    /// <summary>
    /// Points the default tap bar at the skeleton's own FitBoxColliderToMesh, which is null if it
    /// has none, and matches its outline to the display toggle. It expects SpineCreateControl to
    /// have a current control.
    /// </summary>
    public void DefaultTapAreaCtrl()
    {
        var skel = SpineCreateControl.Instance.curControl.curSpineAnimTF;
        if (skel == null) { return; }
        defaultTapAreaCtrl.fitBoxColliderToMesh = skel.gameObject.GetComponent<FitBoxColliderToMesh>();
        var lineRend = skel.GetComponent<LineRenderer>();
        if (lineRend)
        {
            lineRend.enabled = displayAreaToggle.isOn;
        }
    }

    public SiderBarCtrl SiderBarCtrl;

    /// <summary>
    /// Makes a tap area from the single name typed into inputName. Matching parts move to the "Tap"
    /// layer and get a collider with no width set. Unlike CreateTapArea, it creates no list entry
    /// or bar.
    /// </summary>
    public void OnFindSlotToCreateArea()
    {
        tapSlotNames = new List<string> { inputName.text };

        if (SpineCreateControl.Instance.curControl == null) { return; }
        SpineCreateControl.Instance.curControl.ModelToParts(tapSlotNames);

        if (tapSlotNames == null || tapSlotNames.Count < 1)
        {
            return;
        }
        if (SpineCreateControl.Instance.curControl.partGos == null) { return; }

        int targetLayer = LayerMask.NameToLayer("Tap");
        foreach (var go in SpineCreateControl.Instance.curControl.partGos)
        {
            if (tapSlotNames.Contains(go.name))
            {
                go.layer = targetLayer;
                FitBoxColliderToMesh boxColliderToMesh = go.AddComponent<FitBoxColliderToMesh>();
            }
        }
    }

    /// <summary>
    /// Hides every current child of the prefab's sibling "Content" at once and destroys them after
    /// the end of the frame. If StopAllCoroutines runs before then, they remain in place, inactive.
    /// </summary>
    public void DelayedClearContent(GameObject prefab, float delay = 0.5f)
    {
        var contentTrans = prefab.transform.parent.Find("Content");
        var list = new List<Transform>();
        foreach (Transform child in contentTrans)
        {
            child.gameObject.SetActive(false);
            list.Add(child);
        }
        StartCoroutine(DelayedClear(list, delay));

        IEnumerator DelayedClear(List<Transform> objs, float delay)
        {
            // NOTICE 有些操作需要等几帧
            yield return new WaitForEndOfFrame();
            foreach (var trans in objs)
            {
                // A child already destroyed elsewhere compares equal to null and is skipped.
                if (trans != null)
                {
                    Destroy(trans.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Saves beside the current model file under the same base name, so "models/hero.moc3" gives
    /// "models/hero.mixConfig". Nothing is written when there is no config.
    /// </summary>
    public void OnCreateJsonFile()
    {
        if (mixConfig == null)
        {
            return;
        }

        string mocFileName = ConfigController.Instance.config.currentModel.mocFile;
        string fileName = Path.Combine(Path.GetDirectoryName(mocFileName), Path.GetFileNameWithoutExtension(mocFileName) + ".mixConfig");

        mixConfig.SaveJsonFile(fileName);
    }

    /// <summary>
    /// Callback for the native file dialog. Only NFD_OKAY loads the chosen path, so a cancel or an
    /// error is ignored.
    /// </summary>
    public void OnSelectJsonFilePath(NfdResult r, string path, string[] paths)
    {
        if (r == NfdResult.NFD_OKAY)
        {
            OnLoadJsonFile(path);
        }
    }

    /// <summary>
    /// A null or empty path falls back to the same model-derived file that OnCreateJsonFile writes.
    /// Each saved bar is replayed by putting its picked list, icon and title into the working
    /// config and input fields, then calling the matching create method, which reads them back.
    /// Three saved bars yield three new bars, and the fields end up showing the last one.
    /// </summary>
    public void OnLoadJsonFile(string filePath)
    {
        if (filePath == null || filePath == "")
        {
            string mocFileName = ConfigController.Instance.config.currentModel.mocFile;
            filePath = Path.Combine(Path.GetDirectoryName(mocFileName), Path.GetFileNameWithoutExtension(mocFileName) + ".mixConfig");
        }
        if (mixConfig == null)
        {
            mixConfig = new MixConfig();
        }
        mixConfig.LoadJsonFile(filePath);
        // The file's bars take the place of those shown (OnMixAnim, which Tap and Action call too, leaves them).
        RemoveAllChildren((mixConfig.mixState == 0 ? skinSwitchBar_Temp : AnimMixBar_T).transform.parent.Find("Content").gameObject);

        foreach (MixCtrlBarStruct barStruct in mixConfig.MixCtrlBarStructs)
        {
            // The create methods replace pickedList after each bar, so this assignment is what
            // hands each saved list to its own bar.
            mixConfig.pickedList = barStruct.pickedList;
            DropdownIcons.value = barStruct.typeIcon_i;
            groupName.text = barStruct.typeText;
            if (mixConfig.mixState == 0)
            {
                this.OnCreateSkinSwitcher();
            }
            else if (mixConfig.mixState == 1)
            {
                this.OnCreateAnimMixer();
            }
        }
    }
}
