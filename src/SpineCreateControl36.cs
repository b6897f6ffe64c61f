/*
 * Builds a runtime Spine skeleton with the Spine36 runtime from the inherited atlas text,
 * textures, material and skeleton file, places it under parentTF, and drives animations, skins,
 * speed, shaders and slot alpha through the base-class overrides. LoadSpine builds the atlas and
 * data asset, creates or reuses the SkeletonAnimation, and fills the filtered name lists anims2
 * and skins2, which later calls check names against. ResetAnim rebuilds on the same component
 * after a shader change. CombineSkin merges several skins into one. ModelToParts uses
 * SkeletonRenderSeparator to split rendering into part GameObjects named after slots, and
 * RemovePartRender removes that split again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using Spine36;
using Spine36.Unity;
using Spine36.Unity.Modules;
using Spine36.Unity.Modules.AttachmentTools;

public class SpineCreateControl36 : SpineControlBase
{
    /// <summary>
    /// Every animation of the loaded skeleton data, unfiltered; GetAnimDuration reads this list,
    /// while playback checks names against anims2.
    /// </summary>
    public ExposedList<Spine36.Animation> anims;

    public ExposedList<Skin> skins;

    public SkeletonAnimation spineAnimation;

    private AtlasAsset atlasAsset;

    private SkeletonDataAsset runtimeSDA;

    public Material runtimeMaterial;

    public Texture2D runtimeAtlas;

    private Skin characterSkin;

    /// <summary>
    /// 创建Spine动画
    /// </summary>
    public override void LoadSpine()
    {
        // This static field is shared by every instance, so it is set again before each build,
        // here and in ResetAnim.
        SkeletonDataAsset.pachedBytes = bytes_Skel;

        // The atlas is built with the inherited material, so SelectShader changes material.shader
        // before it calls ResetAnim to rebuild the atlas.
        atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);

        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";

        // An assigned SkeletonAnimation is reused and only receives the new data asset below; a
        // new GameObject is created only when none is assigned.
        if (spineAnimation == null)
        {
            spineAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }

        spineAnimation.transform.localPosition = parentTF.position;

        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = skeletonJson.name;

        curSpineAnimTF = spineAnimation.transform;

        spineAnimation.skeletonDataAsset = runtimeSDA;

        // Initialize(true) rebuilds the skeleton and state from runtimeSDA, so it must come before
        // every skeleton or state access below.
        spineAnimation.Initialize(true);

        Init();

        //设置单动画循环
        spineAnimation.loop = this.loopSingleAnim;

        var skAnim = spineAnimation.AnimationState;

        var skeleton = spineAnimation.Skeleton;

        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;

        skins = spineAnimation.skeleton.Data.Skins;

        anims2 = new List<string>();

        skins2 = new List<string>();

        foreach (var item in anims)
        {
            anims2.Add(item.Name);
        }

        foreach (var item in skins)
        {
            skins2.Add(item.Name);
        }

        // Runs before the fallback choices below, so the stored selection is checked against the
        // filtered names.
        AnimSkinNameFilter();

        if (string.IsNullOrEmpty(this.selectedAnim) || !anims2.Contains(this.selectedAnim))
        {
            PlayAnim(anims2.Count > 0 ? anims2[0] : null);
        }
        else
        {
            PlayAnim(this.selectedAnim);
        }


        if (string.IsNullOrEmpty(this.selectedSkin) || !skins2.Contains(this.selectedSkin))
        {
            SelectSkin(skins2[0]);
        }
        else
        {
            SelectSkin(this.selectedSkin);
        }

        // Scale and stored speed are applied last; onSkelAnimCreate fires only after loaded is
        // set.
        FixScale();

        FixAnimSpeed(animSpeedScal);

        GetSlotNames();

        loaded = true;

        onSkelAnimCreate?.Invoke();
    }

    /// <summary>
    /// slotNames keeps the skeleton.Slots order, which ModelToParts relies on when it pairs slots
    /// with part renderers.
    /// </summary>
    private void GetSlotNames()
    {
        slotNames = new List<string>();
        var skeleton = spineAnimation.skeleton;

        var slots = skeleton.Slots;

        if (slots.Count > 0)
        {
            foreach (var slot in slots)
            {
                slotNames.Add(slot.Data.Name);
            }
        }
    }

    public override void SetSlots(string name, float alpha)
    {
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }

    /// <summary>
    /// 重置SkeletonAnimation状态 以便修改属性
    /// </summary>
    public override void ResetAnim()
    {

        SkeletonDataAsset.pachedBytes = bytes_Skel;
        // The rebuilt state plays only AnimationName, so the animation on track 0 is played again.
        var playing = spineAnimation.AnimationState.GetCurrent(0)?.Animation.Name;
        atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);

        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.atlasAssets = new AtlasAsset[] { atlasAsset };
        runtimeSDA.GetSkeletonData(false);

        spineAnimation.skeletonDataAsset = runtimeSDA;

        spineAnimation.Initialize(true);
        Init();
        SelectSkin(selectedSkin);
        PlayAnim(playing);
    }

    /// <summary>
    /// 改变动画的速度
    /// </summary>
    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        // Stores the speed for LoadSpine to reapply and sets timeScale, so 0.5 plays at half
        // speed; Update(0.2f) then steps the state at once.
        spineAnimation.AnimationState.Update(0.2f);
    }

    /// <summary>
    /// 选择皮肤
    /// </summary>
    public override void SelectSkin(string name)
    {
        // Empty names, and names not in skins2, are ignored, and the current skin stays.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (!skins2.Contains(name))
        {
            return;
        }
        spineAnimation.skeleton.SetSkin(name);
        spineAnimation.skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
    }

    /// <summary>
    /// 播放单个动画
    /// </summary>
    public override void PlayAnim(string name, int trackIndex)
    {
        // The track is cleared first, so an unknown name leaves it empty; a valid name plays once.
        spineAnimation.state.SetEmptyAnimation(trackIndex, 0);
        if (anims2.Contains(name))
            spineAnimation.state.SetAnimation(trackIndex, name, false);
    }

    public override void PlayAnim(string name)
    {
        //动画切换过渡设为0
        spineAnimation.state.SetEmptyAnimation(0, 0);
        // "<setLoop>" stands for the first filtered animation; an unknown or null name leaves
        // track 0 empty.
        if (name == "<setLoop>")
        {
            name = anims2.Count > 0 ? anims2[0] : null;
        }
        if (anims2.Contains(name))
            spineAnimation.state.SetAnimation(0, name, loopSingleAnim);
    }

    /// <summary>
    /// 选择Shader
    /// </summary>
    public override void SelectShader(string name)
    {

        // Takes the first shader whose name matches; with no match nothing changes.
        shaderIndex = -1;

        for (var i = 0; i < shaders.Length; i++)
        {
            if (shaders[i].name == name)
            {
                shaderIndex = i;
                break;
            }
        }

        if (shaderIndex < 0)
        {
            return;
        }

        material.shader = shaders[shaderIndex];


        // Rebuilds the atlas from material, whose shader was just changed, and then restores skin
        // and animation.
        ResetAnim();

        var meshRenderer = spineAnimation.transform.GetComponent<MeshRenderer>();

        if (meshRenderer != null)
        {
            // The materials array is edited as a whole and assigned back, so every non-null
            // material gets the shader.
            var mats = meshRenderer.materials;

            for (var j = 0; j < mats.Length; j++)
            {
                if (mats[j] != null)
                {
                    mats[j].shader = shaders[shaderIndex];
                }
            }
            meshRenderer.materials = mats;
        }


        spineAnimation.AnimationState.Update(0);
    }

    /// <summary>
    /// 循环单个动画
    /// </summary>
    public override void LoopAnim(bool loop)
    {
        this.loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }

    /// <summary>
    /// 播放所有动画
    /// </summary>
    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        spineAnimation.AnimationName = "";
        PlayNextAnimation();

        // 连接到AnimationState的Complete事件
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    public override float GetAnimDuration(string animName)
    {
        foreach (var item in anims)
        {
            if (item.Name == animName)
            {
                // 3 seconds at animSpeedScal 1.5 gives 2; a speed of zero or less, or an unknown
                // name, gives -1.
                return animSpeedScal > 0 ? item.Duration / animSpeedScal : -1;
            }
        }
        return -1;
    }
    // 用于播放下一个动画的方法
    void PlayNextAnimation()
    {
        // An entry equal to the current AnimationName is skipped; when curAnimIndex runs past the
        // list, the Complete handler is removed.
        if (curAnimIndex < anims2.Count)
        {
            var newAnim = anims2[curAnimIndex];
            if (this.spineAnimation.AnimationName == newAnim)
            {
                curAnimIndex++;
                PlayNextAnimation();
                return;
            }
            this.spineAnimation.AnimationName = newAnim;
            spineAnimation.loop = false;
        }
        else
        {
            // 播放完毕，取消事件注册
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        }
    }

    void OnAnimationComplete(TrackEntry trackEntry)
    {
        curAnimIndex++;
        PlayNextAnimation();
    }

    public override Transform GetSpineAnimTransform()
    {
        if (this.spineAnimation == null)
        {
            return null;
        }
        return this.spineAnimation.transform;
    }

    /// <summary>
    /// Each call builds a fresh skin named CombinedSkin from the listed skins in list order,
    /// skipping "&lt;Empty&gt;", and replaces characterSkin and the skeleton's current skin.
    /// </summary>
    public override void CombineSkin(List<string> SkinNames)
    {
        var skeleton = this.spineAnimation.Skeleton;
        var skeletonData = skeleton.Data;

        //定义角色皮肤
        characterSkin = new Skin("CombinedSkin");
        foreach (string skinName in SkinNames)
        {
            if (skinName == "<Empty>")
            {
                continue;
            }
            //碰撞冲突时，后加入的优先，会覆盖来自前面的
            characterSkin.Append(skeletonData.FindSkin(skinName));
        }

        //设置角色皮肤
        skeleton.SetSkin(characterSkin);
        // Resetting the slots to the setup pose makes the combined skin's attachments show.
        skeleton.SetSlotsToSetupPose();
    }

    public override void CombineAnim(List<string> AnimNames, bool loop = true)
    {
        var skeletonData = this.spineAnimation.Skeleton.Data;

        //最大支持8条轨道
        for (var i = 0; i < AnimNames.Count && i < 8; i++)
        {
            // The list position is the track index, up to eight tracks; "<Empty>" only clears its
            // track, and other names are cleared and then set with the loop flag.
            if (AnimNames[i] == "<Empty>")
            {
                spineAnimation.state.SetEmptyAnimation(i, 0);
                continue;
            }
            //动画切换过渡设为0
            spineAnimation.state.SetEmptyAnimation(i, 0);
            spineAnimation.state.SetAnimation(i, AnimNames[i], loop);
        }
    }

    /// <summary>
    /// A skeleton with one slot or none is left as it is. Otherwise any earlier separator component
    /// is destroyed and separatorSlots is emptied, so a new split never builds on an earlier one.
    /// </summary>
    public override void ModelToParts(List<string> pickedSlotNames = null)
    {
        var slots = this.spineAnimation.skeleton.Slots;
        if (slots.Count <= 1)
        {
            return;
        }

        var old = this.spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (old)
        {
            GameObject.Destroy(old);
        }

        this.spineAnimation.separatorSlots.Clear();
        // With no pick list every slot becomes a separator. Part renderer 0 is not kept, and part
        // i is named slotNames[i - 1], so with slots body, arm and head, parts 1, 2 and 3 become
        // body, arm and head.
        if (pickedSlotNames == null)
        {
            foreach (var slot in slots)
            {
                this.spineAnimation.separatorSlots.Add(slot);
            }
            GetSlotNames();
            var renderSeparator = SkeletonRenderSeparator.AddToSkeletonRenderer(this.spineAnimation, 0, 0, 5, 0, true);
            var partRenders = renderSeparator.partsRenderers;
            // partGos is replaced on every split and holds only the named part GameObjects.
            this.partGos = new List<GameObject>();
            for (int i = 1; i < partRenders.Count; ++i)
            {
                this.partGos.Add(partRenders[i].gameObject);
                partRenders[i].gameObject.name = slotNames[i - 1];
            }
        }
        else
        {
            GetSlotNames();
            //确保选中的Slot及其后一块被分离
            var slotList = new List<string>();

            // Walks the skeleton's slot order and keeps each picked slot plus the one after it,
            // without duplicates. Picked names not on the skeleton are ignored. With slots a, b,
            // c, d, picking b and c gives b, c, d, and picking only d gives d.
            for (int i = 0; i < slotNames.Count; i++)
            {
                var name = slotNames[i];
                if (pickedSlotNames.IndexOf(name) >= 0)
                {
                    if (!slotList.Contains(name))
                    {
                        slotList.Add(name);
                    }
                    if (i + 1 < slotNames.Count)
                    {
                        var nextSlotName = slotNames[i + 1];
                        if (!slotList.Contains(nextSlotName))
                        {
                            slotList.Add(nextSlotName);
                        }
                    }
                }
            }

            foreach (var slot in slotList)
            {
                // FindSlot turns each collected name into the skeleton's slot object, which
                // separatorSlots holds.
                var slotObj = spineAnimation.skeleton.FindSlot(slot);
                this.spineAnimation.separatorSlots.Add(slotObj);
            }
            {
                var renderSeparator = SkeletonRenderSeparator.AddToSkeletonRenderer(this.spineAnimation, 0, 0, 5, 0, true);
                var partRenders = renderSeparator.partsRenderers;
                this.partGos = new List<GameObject>();
                for (int i = 1; i < partRenders.Count; ++i)
                {
                    // Parts past the picked slots are skipped, and slotList[i - 1] names each part
                    // after the separator before it.
                    if(i - 1 < slotList.Count)
                    {
                        this.partGos.Add(partRenders[i].gameObject);
                        partRenders[i].gameObject.name = slotList[i - 1];
                    }                   
                }
            }

        }
    }

    /// <summary>
    /// Destroys the separator component if there is one, then calls DelayedClearChild on the shared
    /// SpineCreateControl instance.
    /// </summary>
    public override void RemovePartRender()
    {
        var old = this.spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (old)
        {
            GameObject.Destroy(old);
        }
        MonoSingleton<SpineCreateControl>.Instance.DelayedClearChild();
    }
}
