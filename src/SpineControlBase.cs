/*
 * Base controller for one loaded Spine model: it keeps the model's assets, animation and skin name
 * lists, selections and display settings, and turns editor actions such as scale, flip, rotation,
 * speed, loop, shadows, highlight and mixed skins or animations into changes on the model's
 * transform and renderer. The empty virtual methods such as LoadSpine, PlayAnim, CombineSkin and
 * CombineAnim do nothing here; the base methods call them after updating their own state, so the
 * real work comes from an override. Size, speed and single-loop settings are shared with
 * SpineCreateControl.Instance: Init and Init2 copy them in, and SetSize, SetSpeed and
 * SetSingleLoop write them back. Loading goes through the asset-taking LoadSpine, and ReleaseModel
 * runs Init2, destroys the object and leaves ControllerDict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SpineControlBase
{
    public Action onSkelAnimCreate;

    public Shader[] shaders;
    public Shader tmpShader;
    public List<string> anims2;
    public List<string> skins2;
    public List<string> slotNames; //tap区名

    public string selectedAnim;
    public string selectedSkin;
    public string selectedShader;

    public int curAnimIndex;
    public int skinIndex;
    public int shaderIndex;

    public string mocFile;
    public float process;

    /// <summary>
    /// Animation speed factor; it stays 1 until Init or Init2 copies the shared value, and SetSpeed
    /// hands it to FixAnimSpeed.
    /// </summary>
    public float animSpeedScal = 1;
    public Material material;
    public TextAsset atlasText;
    public Texture2D[] textures2;
    public TextAsset skeletonJson;
    public byte[] bytes_Skel;
    public Transform parentTF;
    public Transform curSpineAnimTF;
    // The model root, as ModelManager names it.
    public Transform animTF => curSpineAnimTF;
    // The model's config: ModelManager's task config, copied for this model when it loaded.
    public ModelCfg modeCfg;

    /// <summary>
    /// A positive value is a fixed uniform scale for FixScale; zero or less makes FixScale fit the
    /// model to the camera view, and -1 also keeps scale 1 when the model nearly fits already.
    /// </summary>
    public float sizeScale;
    public bool loopSingleAnim;
    public List<string> animNamefilter;
    public List<string> skinNamefilter;
    public bool isCastShadows;

    /// <summary>
    /// Cleared by the asset-taking LoadSpine just before it calls the overridable LoadSpine.
    /// </summary>
    public bool loaded;

    /// <summary>
    /// Part objects that UnfoldingSlot lays out; while this is not null, Init asks
    /// SpineCreateControl to clear children with a delay.
    /// </summary>
    public List<GameObject> partGos;

    // 以下是为switch skin item准备的数据结构
    public Dictionary<List<string>, string> selectedMixSkinDict;
    /// <summary>
    /// As with selectedMixSkinDict, groups are lists: the removal methods match them by reference,
    /// while OnSwitchMixedSkinItem and OnPlayMixedAnim first look for an entry with the same names.
    /// </summary>
    public List<List<string>> mixedAnims;

    /// <summary>
    /// Resets the model for reuse or release: it applies the shared preset scale only when that is
    /// positive (curSpineAnimTF must then be set), copies the shared size, speed and loop settings,
    /// and destroys the held textures.
    /// </summary>
    public void Init2()
    {
        void DestroyTextures()
        {
            if (textures2 != null)
            {
                foreach (var texture in textures2)
                {
                    if (texture != null)
                    {
                        UnityEngine.Object.Destroy(texture);
                    }
                }

                // Clearing the array after destroying each non-null texture makes a second call do
                // nothing.
                textures2 = null;
            }
        }

        var presetScale = SpineCreateControl.Instance.sizeScale;
        if (presetScale > 0)
        {
            curSpineAnimTF.localScale = Vector3.one * presetScale;
        }

        sizeScale = SpineCreateControl.Instance.sizeScale;
        animSpeedScal = SpineCreateControl.Instance.animSpeedScal;

        loopSingleAnim = SpineCreateControl.Instance.loopSingleAnim;

        DestroyTextures();
    }

    /// <summary>Init2, destroys the model's object and leaves ControllerDict.</summary>
    public void ReleaseModel()
    {
        // Without a model object, Init2 and the destroy are skipped and only the removal from
        // ControllerDict runs.
        if (curSpineAnimTF != null)
        {
            Init2();
            // At once: a load in the same frame may reuse this controller, which then makes a new object.
            UnityEngine.Object.DestroyImmediate(curSpineAnimTF.gameObject);
        }

        SpineCreateControl.Instance.ControllerDict.Remove(this);
    }


    /// <summary>
    /// Copies the shared settings, the current skeleton path and the name filters, then readies an
    /// existing model object by showing it and its renderer.
    /// </summary>
    public void Init()
    {
        sizeScale = SpineCreateControl.Instance.sizeScale;
        animSpeedScal = SpineCreateControl.Instance.animSpeedScal;


        loopSingleAnim = SpineCreateControl.Instance.loopSingleAnim;

        mocFile = SpineCreateControl.Instance.curSkelPath;
        skinNamefilter = SpineCreateControl.Instance.skinNamefilter;
        // The filter lists are assigned, not copied, so AnimSkinNameFilter works with the same
        // list objects the shared control holds.
        animNamefilter = SpineCreateControl.Instance.animNamefilter;

        //如果已经有了curSpineAnimTF临时处理
        if (curSpineAnimTF != null)
        {
            curSpineAnimTF.gameObject.SetActive(true);
            var ms = curSpineAnimTF.GetComponent<MeshRenderer>();
            if (ms != null)
            {
                ms.enabled = true;
            }

            // A thumbnail load stops here, leaving the layer and tap-area components unset.
            if (SpineCreateControl.Instance.skelAnimLoaded_ForThumbnail) return;

            var layerValue = LayerMask.NameToLayer("Tap");
            curSpineAnimTF.gameObject.layer = layerValue;


            // Checking for FitBoxColliderToMesh keeps the tap components from being added again
            // when Init runs on a reused object.
            if (!curSpineAnimTF.gameObject.GetComponent<FitBoxColliderToMesh>())
            {
                Debug.Log(
                    " Init()-- curSpineAnimTF.gameObject.GetComponent<FitBoxColliderToMesh>()");
                curSpineAnimTF.gameObject.AddComponent<FitBoxColliderToMesh>().Init(Color.magenta, 0.7f);
                if (!curSpineAnimTF.gameObject.GetComponent<LineRenderer>())
                {
                    curSpineAnimTF.gameObject.AddComponent<LineRenderer>();
                }

                ItemSlot itemSlot = curSpineAnimTF.gameObject.AddComponent<ItemSlot>();
                if (!itemSlot) itemSlot = curSpineAnimTF.gameObject.AddComponent<ItemSlot>();
                // Marks the model itself as a tap-area slot whose item is empty.
                itemSlot.SlotType = SlotType.TAPAREA;
                var item = curSpineAnimTF.gameObject.GetComponent<ItemBase>();
                if (item == null)
                {
                    item = curSpineAnimTF.gameObject.AddComponent<ItemBase>();
                }

                item.ItemInfo.ItemType = ItemType.EMPTY;
            }
        }

        if (partGos != null)
        {
            SpineCreateControl.Instance.DelayedClearChild();
        }
    }

    public virtual void LoadSpine()
    {
    }

    /// <summary>
    /// Stores the assets and parent, keeps the material's own shader in tmpShader, then clears
    /// loaded and runs the overridable LoadSpine; material must not be null.
    /// </summary>
    public void LoadSpine(TextAsset atlasText, Texture2D[] textures, TextAsset skeletonJson, byte[] bytes_Skel,
        Material material, Shader[] shaders, Transform transform)
    {
        this.atlasText = atlasText; //atlasText
        textures2 = textures; //textures
        this.skeletonJson = skeletonJson; //skeletonJson

        this.bytes_Skel = bytes_Skel; //bytes_Skel
        this.material = material; //material
        this.shaders = shaders; //Shader[] shaders
        parentTF = transform; //backDummy
        tmpShader = this.material.shader;

        loaded = false;
        LoadSpine();
    }

    public virtual void ResetAnim()
    {
    }

    public void SetAnimSkinNameFilter(List<string> skinFilter, List<string> animFilter)
    {
        // A null filter keeps the current one; both name lists are filtered again either way.
        if (skinFilter != null) skinNamefilter = skinFilter;
        if (animFilter != null) animNamefilter = animFilter;
        AnimSkinNameFilter();
    }

    public void AnimSkinNameFilter()
    {
        // Removes from skins2 and anims2 each name that contains any filter text as a substring,
        // e.g. filter "tmp" removes "idle_tmp" and "tmp2" but keeps "idle". Walking backwards
        // keeps indexes valid after RemoveAt, and break stops checking a name already removed. The
        // filter list must not be null while its name list is set.
        if (skins2 != null)
        {
            for (int i = skins2.Count - 1; i >= 0; i--)
            {
                foreach (var filterName in skinNamefilter)
                {
                    if (skins2[i].Contains(filterName))
                    {
                        skins2.RemoveAt(i);
                        break;
                    }
                }
            }
        }


        if (anims2 != null)
        {
            for (int i = anims2.Count - 1; i >= 0; i--)
            {
                foreach (var filterName in animNamefilter)
                {
                    if (anims2[i].Contains(filterName))
                    {
                        anims2.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    public void SetShadows(bool castShadows)
    {
        // Records the choice and applies it to the model's MeshRenderer; curSpineAnimTF must be
        // set.
        isCastShadows = castShadows;
        // 获取MeshRenderer组件
        MeshRenderer meshRenderer = curSpineAnimTF.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            // 根据Toggle状态设置MeshRenderer的cast shadows属性
            meshRenderer.shadowCastingMode = castShadows
                ? UnityEngine.Rendering.ShadowCastingMode.On
                : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        else
        {
            Debug.LogError("MeshRenderer component not found on the object.");
        }
    }

    public void FlipX()
    {
        // Negates only the x scale, so a second call restores it; FixScale with a positive size
        // sets all axes positive again, undoing both flips.
        var tf = curSpineAnimTF;
        curSpineAnimTF.localScale = new Vector3(tf.localScale.x * -1,
            tf.localScale.y, tf.localScale.z);
    }

    public void FlipY()
    {
        var tf = curSpineAnimTF;
        curSpineAnimTF.localScale = new Vector3(tf.localScale.x,
            tf.localScale.y * -1, tf.localScale.z);
    }

    public void SetRotation(float value)
    {
        // Replaces the whole local rotation with a turn of value degrees about z, dropping any x
        // or y rotation.
        curSpineAnimTF.localRotation = Quaternion.Euler(0, 0, value);
    }

    /// <summary>Writes the playing animation and skin, rotation, scale and position into modeCfg.options.</summary>
    public void SaveAnim_RotationScalePos()
    {
        // The selected name, or the first one that the load falls back to.
        string Current(string selected, List<string> names)
        {
            // Keeps the selection when there is no list or the list contains it; otherwise, also
            // for an empty selection, it returns the first name, e.g. "run" with [idle, walk]
            // gives "idle".
            if (names == null || names.Count == 0
                || (!string.IsNullOrEmpty(selected) && names.Contains(selected)))
                return selected;
            return names[0];
        }

        // A model without a config gets one naming its skeleton path, so the options have
        // somewhere to go.
        if (modeCfg == null)
        {
            modeCfg = new ModelCfg { model = mocFile };
        }

        if (modeCfg.options == null)
        {
            modeCfg.options = new ModelCfg.Options();
        }

        modeCfg.options.defaultAnim = Current(selectedAnim, anims2);
        modeCfg.options.defaultSkin = Current(selectedSkin, skins2);
        // Animation and skin are saved even without a model object; only the transform values need
        // it.
        if (curSpineAnimTF == null) return;

        // localEulerAngles.z runs from 0 to 360, so a turn set by SetRotation(-30) is saved as
        // 330.
        modeCfg.options.rotation = Mathf.RoundToInt(curSpineAnimTF.localEulerAngles.z);
        modeCfg.options.scale = curSpineAnimTF.localScale;
        modeCfg.options.position = curSpineAnimTF.localPosition;
    }


    public void SetSize(float radio = 0)
    {
        // Stores the size here and in the shared setting, then rescales at once; the default 0
        // makes FixScale fit the model to the view.
        sizeScale = radio;
        SpineCreateControl.Instance.sizeScale = radio;

        FixScale();
    }

    public virtual void FixAnimSpeed(float radio)
    {
    }

    public void SetSpeed(float radio)
    {
        animSpeedScal = radio;
        SpineCreateControl.Instance.animSpeedScal = radio;
        // Stores the speed here and in the shared setting, then hands it to the overridable
        // FixAnimSpeed.
        FixAnimSpeed(radio);
    }

    public void SetSingleLoop(bool loop)
    {
        loopSingleAnim = loop;
        SpineCreateControl.Instance.loopSingleAnim = loop;
        // Replays the selected animation with the new flag; when anims2 lacks the selection, the
        // marker "<setLoop>" goes to PlayAnim instead. anims2 must not be null.
        if (anims2.Contains(selectedAnim))
        {
            PlayAnim(selectedAnim);
        }
        else
        {
            PlayAnim("<setLoop>");
        }
    }

    public void FixScale()
    {
        // A positive sizeScale just sets that uniform scale.
        if (sizeScale > 0)
        {
            curSpineAnimTF.localScale = Vector3.one * sizeScale;
            return;
        }

        // Otherwise the model's height is fitted to the main camera: the renderer bounds' top and
        // bottom corners go to viewport space, and scale is 1 over the height they span. Example:
        // a model spanning 0.4 of the view with y scale 1 gives 2.5 × 1 × 0.95 = 2.375, filling
        // 95% of the view height.
        var meshRender = curSpineAnimTF.GetComponent<MeshRenderer>();
        var extents = meshRender.bounds.center + meshRender.bounds.extents;
        var extents_n = meshRender.bounds.center - meshRender.bounds.extents;
        var extentSS = Camera.main.WorldToViewportPoint(extents);
        var extentSS_n = Camera.main.WorldToViewportPoint(extents_n);

        var scale = 1 / Mathf.Abs(extentSS.y - extentSS_n.y); //缩放比
        var bScale = Mathf.Abs(curSpineAnimTF.transform.localScale.y);

        // A model under a tenth of the view height is not enlarged: it is set to scale 0.95.
        if (scale > 10)
        {
            scale = 1;
            bScale = 1;
        }

        // With sizeScale -1, when the fit before the 0.95 margin would be at least 0.95, the model
        // gets scale 1 and is not moved.
        if (sizeScale == -1 && scale * bScale >= 0.95f)
        {
            curSpineAnimTF.localScale = Vector3.one;
            return;
        }


        // Uses the absolute y scale and a uniform result, so any flip from FlipX or FlipY is lost
        // here.
        curSpineAnimTF.transform.localScale = scale * Vector3.one * bScale * 0.95f;

        // Shifts the model by the offset between its renderer's bounds centre and the parent
        // position, centring it on parentTF.
        curSpineAnimTF.transform.position -= meshRender.bounds.center - parentTF.position;
    }

    public virtual void SelectSkin(string name)
    {
    }

    public virtual void PlayAnim(string name, int trackIndex)
    {
    }

    public virtual void PlayAnim(string name)
    {

    }

    public virtual void LoopAnim(bool loop)
    {
        // The base only stores the flag; playback is left to an override.
        loopSingleAnim = loop;
    }

    public virtual void SelectShader(string name)
    {
    }

    // The shader of the model's materials before Hightlight; null while not highlighted.
    private Shader shaderBeforeHightlight;

    /// <summary>Shows the model as selected with spine-unity's fill shader.</summary>
    public void Hightlight()
    {
        // When the shader is not found, Shader.Find gives null and the overload below does
        // nothing.
        Hightlight(Shader.Find("Spine/Skeleton Fill"));
    }

    /// <summary>Shows the model as selected: its materials get the shader until DeHightlight.</summary>
    public void Hightlight(Shader shader)
    {
        var meshRenderer = curSpineAnimTF != null ? curSpineAnimTF.GetComponent<MeshRenderer>() : null;
        if (meshRenderer == null || shader == null) return;

        Material[] materials = meshRenderer.sharedMaterials;
        // Only the first highlight records a shader, taken from the first material, so a second
        // highlight with another shader still leaves DeHightlight restoring the original.
        if (shaderBeforeHightlight == null && materials.Length > 0 && materials[0] != null)
        {
            shaderBeforeHightlight = materials[0].shader;
        }

        SetShader(materials, shader);
    }

    public void DeHightlight()
    {
        // Does nothing unless a highlight recorded a shader; every material then gets that single
        // shader back.
        if (shaderBeforeHightlight == null) return;
        var meshRenderer = curSpineAnimTF != null ? curSpineAnimTF.GetComponent<MeshRenderer>() : null;
        if (meshRenderer != null)
        {
            SetShader(meshRenderer.sharedMaterials, shaderBeforeHightlight);
        }

        shaderBeforeHightlight = null;
    }

    // The atlas pages' own materials: the skeleton's renderer puts them back on every frame, so a
    // per-renderer copy would not last.
    static void SetShader(Material[] materials, Shader shader)
    {
        foreach (var material in materials)
        {
            if (material != null)
            {
                material.shader = shader;
            }
        }
    }

    public virtual void PlayAllAnims()
    {
    }

    public virtual float GetAnimDuration(string animName)
    {
        // -1 here means no duration is known.
        return -1;
    }

    public virtual Transform GetSpineAnimTransform()
    {
        return curSpineAnimTF;
    }

    public virtual void SetSlots(string name, float alpha)
    {
    }

    public Action<string, float> SetSlots()
    {
        // The delegate binds to the virtual SetSlots, so calling it runs any override.
        return SetSlots;
    }

    public virtual void CombineSkin(List<string> SkinNames)
    {
    }

    public virtual void CombineAnim(List<string> AnimNames, bool loop = true)
    {
    }

    public virtual void Add_SkeletonGrouph(GameObject obj, string skinName)
    {
    }

    // 将模型分解为各个部件（clothes、hair、head等），curSpineAnimTF相关接下来会用。
    public virtual void ModelToParts(List<string> pickedSlotNames = null)
    {
    }

    public void UnfoldingSlot(float v)
    {
        // Lines the parts up along x at spacing v around the model's x, at its y and z: num is
        // half the count rounded down, and index i goes to beginX + (i - num) × v. Example: 5
        // parts, v 2, beginX 0 puts indexes 0 and 1 at -4 and -2, 3 and 4 at 2 and 4, and leaves
        // index 2 where it is.
        if (partGos == null) return;

        var beginX = curSpineAnimTF.position.x;
        var num = Mathf.FloorToInt(partGos.Count * 1f / 2f);
        for (int i = 0; i < partGos.Count; i++)
        {
            if (i < num)
            {
                partGos[i].transform.position = new Vector3(
                    beginX - (num - i) * v,
                    curSpineAnimTF.position.y,
                    curSpineAnimTF.position.z);
            }

            if (i > num)
            {
                partGos[i].transform.position = new Vector3(
                    beginX - (num - i) * v,
                    curSpineAnimTF.position.y,
                    curSpineAnimTF.position.z);
            }
        }
    }

    public virtual void RemovePartRender()
    {
    }

    /// <summary>
    /// Records the skin chosen for a group, first dropping any entry with the same names, then
    /// passes every recorded skin except "&lt;Empty&gt;" to CombineSkin in dictionary order.
    /// </summary>
    public void OnSwitchMixedSkinItem(List<string> mixGroup, string curBarSelectedSkin)
    {
        // 更新当前选择的皮肤字典
        if (selectedMixSkinDict == null)
        {
            selectedMixSkinDict = new Dictionary<List<string>, string>();
        }

        // One entry per group of names, under the list of the bar that set it last (a restored
        // bar's list replaces the saved one), which OnDestroySwitchBar removes.
        var sameGroup = selectedMixSkinDict.Keys.FirstOrDefault(k => k.SequenceEqual(mixGroup));
        if (sameGroup != null) selectedMixSkinDict.Remove(sameGroup);
        selectedMixSkinDict[mixGroup] = curBarSelectedSkin;

        // 收集所有应该被应用的皮肤
        List<string> skinsToApply = new List<string>();
        foreach (var pair in selectedMixSkinDict)
        {
            if (pair.Value != "<Empty>")
            {
                skinsToApply.Add(pair.Value);
            }
        }

        // 调用combineSkin来应用最新的皮肤组合
        CombineSkin(skinsToApply);
    }

    /// <summary>
    /// Like OnSwitchMixedSkinItem, but the key matches by list reference only, so a different list
    /// holding the same names adds a second entry and both skins get combined.
    /// </summary>
    public void SwitchMixedSkinItem2(List<string> mixGroup, string curBarSelectedSkin)
    {
        // 更新当前选择的皮肤字典
        if (selectedMixSkinDict == null)
        {
            selectedMixSkinDict = new Dictionary<List<string>, string>();
        }

        selectedMixSkinDict[mixGroup] = curBarSelectedSkin;

        // 收集所有应该被应用的皮肤
        List<string> skinsToApply = new List<string>();
        foreach (var pair in selectedMixSkinDict)
        {
            if (pair.Value != "<Empty>")
            {
                skinsToApply.Add(pair.Value);
            }
        }

        // 调用combineSkin来应用最新的皮肤组合
        CombineSkin(skinsToApply);
    }

    /// <summary>
    /// Removes the bar's own entry (its list), so a bar cleared after another model's config was
    /// restored leaves that model's same-named group alone. The break is required because
    /// removing during foreach would throw on the next step.
    /// </summary>
    public void OnDestroySwitchBar(List<string> mixGroup)
    {
        if (selectedMixSkinDict == null) return;

        foreach (var groupInDict in selectedMixSkinDict.Keys)
        {
            // == compares list references, so a list holding equal names does not match.
            if (groupInDict == mixGroup)
            {
                selectedMixSkinDict.Remove(groupInDict);
                break;
            }
        }
    }


    /// <summary>
    /// Keeps one entry per name sequence, storing the newest list, then plays only this group
    /// through CombineAnim; the other stored groups are not replayed.
    /// </summary>
    public void OnPlayMixedAnim(List<string> mixGroup, bool loop = true)
    {
        if (mixedAnims == null)
        {
            mixedAnims = new List<List<string>>();
        }

        // 确保mixGroup是组内的唯一记录: one entry per group of names, the latest bar's list
        int same = mixedAnims.FindIndex(g => g.SequenceEqual(mixGroup));
        if (same < 0) mixedAnims.Add(mixGroup);
        else mixedAnims[same] = mixGroup;

        CombineAnim(mixGroup, loop); // 调用CombineAnim播放选定的混合动画
    }

    /// <summary>
    /// Removes the bar's own entry (its list), as OnDestroySwitchBar does.
    /// </summary>
    public void OnDestroyMixAnimBar(List<string> mixGroup)
    {
        if (mixedAnims == null) return;

        for (int i = 0; i < mixedAnims.Count; i++)
        {
            // Matches by reference as OnDestroySwitchBar does, so an entry that OnPlayMixedAnim
            // replaced is removed only through the list that replaced it.
            if (mixedAnims[i] == mixGroup)
            {
                mixedAnims.RemoveAt(i);
                break;
            }
        }
    }


    public bool IsEffective(List<string> info, string type)
    {
        // True when every name in info is in anims2 (a type containing "ANIM", checked first) or
        // in skins2 (a type containing "SKIN"); any other type gives false, and an empty info
        // gives true.
        if (type.Contains("ANIM"))
            return info.All(item => anims2.Contains(item));
        if (type.Contains("SKIN"))
            return info.All(item => skins2.Contains(item));

        return false;
    }
}
