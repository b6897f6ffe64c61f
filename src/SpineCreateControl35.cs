/*
 * Builds a runtime Spine skeleton with the Spine35 runtime from the inherited atlas text,
 * textures, shader and skeleton file, places it under parentTF, and drives animations, skins,
 * speed, shaders and slot alpha through the base-class overrides. LoadSpine builds the atlas and
 * data asset, creates or reuses the SkeletonAnimation, and fills anims2 and skins2, the name lists
 * that later calls check names against. It then applies the stored animation, skin, scale and
 * speed. ResetAnim repeats the build on the same component, so a shader change takes effect.
 * PlayAllAnims chains animations through the AnimationState Complete event, using curAnimIndex as
 * a shared cursor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Spine35;
using Spine35.Unity;

public class SpineCreateControl35 : SpineControlBase
{
    /// <summary>
    /// Every animation of the loaded skeleton data, unfiltered; GetAnimDuration searches this list,
    /// while playback checks names against the filtered anims2.
    /// </summary>
    public ExposedList<Spine35.Animation> anims;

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
        // This static field on SkeletonDataAsset is shared by every instance, so it is set again
        // before each build, here and in ResetAnim.
        SkeletonDataAsset.pachedBytes = bytes_Skel;

        atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);

        // Creates the data asset at scale 0.01, and GetSkeletonData(false) loads the skeleton
        // before any component uses it.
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

        // Initialize(true) rebuilds the skeleton and AnimationState from runtimeSDA, so it must
        // follow the assignment above and come before every skeleton or state access below.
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

        // Runs after both name lists are filled and before the fallback choices below, so the
        // stored selection is checked against the filtered names.
        AnimSkinNameFilter();

        // anims2 and skins2 are indexed at 0 as the fallback (no animation is played when anims2 is
        // empty), so a skeleton with no skins, or a filter that empties them, throws here.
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

        // Scale and the stored animSpeedScal are applied once animation and skin are set; loaded
        // and onSkelAnimCreate come last, so listeners see a finished skeleton.
        FixScale();

        FixAnimSpeed(animSpeedScal);

        GetSlotNames();

        loaded = true;

        onSkelAnimCreate?.Invoke();
    }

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
        atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);
        
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.atlasAssets = new AtlasAsset[] { atlasAsset };
        runtimeSDA.GetSkeletonData(false);
        
        spineAnimation.skeletonDataAsset = runtimeSDA;
        
        // Reinitializing the same component keeps its GameObject, parent and transform, and
        // selectedSkin is applied again afterwards.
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
        // Stores the speed for LoadSpine to reapply and sets timeScale, so radio 2 plays at double
        // speed; Update(0.2f) then steps the state at once.
        spineAnimation.AnimationState.Update(0.2f);
    }

    /// <summary>
    /// 选择皮肤
    /// </summary>
    public override void SelectSkin(string name)
    {
        // Empty names, and names not in the filtered skins2, are ignored, and the current skin
        // stays.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (!skins2.Contains(name))
        {
            return;
        }

        spineAnimation.skeleton.SetSkin(name);
        // Resetting the slots to the setup pose lets the new skin's attachments show, and Apply
        // poses the skeleton again with the animations already on the tracks.
        spineAnimation.skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
    }

    /// <summary>
    /// 播放单个动画
    /// </summary>
    public override void PlayAnim(string name, int trackIndex)
    {
        // The track is cleared with zero mix first, so a name outside anims2 leaves it empty; a
        // valid name plays once without looping.
        spineAnimation.state.SetEmptyAnimation(trackIndex, 0);
        if (anims2.Contains(name))
          spineAnimation.state.SetAnimation(trackIndex, name, false);
    }

    public override void PlayAnim(string name)
    {
        //动画切换过渡设为0
        spineAnimation.state.SetEmptyAnimation(0, 0);
        // "<setLoop>" stands for the first filtered animation; null or any name not in anims2
        // leaves track 0 empty after the clear above.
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

        // LoadSpine and ResetAnim pass tmpShader to AtlasAsset.CreateRuntimeInstance, so it must
        // be set before ResetAnim rebuilds the atlas below.
        this.tmpShader = shaders[shaderIndex];

        ResetAnim();

        var meshRenderer = spineAnimation.transform.GetComponent<MeshRenderer>();

        if (meshRenderer != null)
        {
            // The materials array is edited as a whole and assigned back, giving every non-null
            // material the chosen shader.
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
                // The duration is divided by the speed, so 3 seconds at animSpeedScal 1.5 gives 2;
                // a speed of zero or less, or an unknown name, gives -1.
                return animSpeedScal > 0 ? item.Duration / animSpeedScal : -1;
            }
        }
        return -1;
    }
    // 用于播放下一个动画的方法
    void PlayNextAnimation()
    {
        // An entry equal to the current AnimationName is skipped by recursion. Once curAnimIndex
        // passes the end of the list, the Complete handler is removed.
        if (curAnimIndex < anims2.Count)
        {
            var newAnim = anims2[curAnimIndex];
            if (this.spineAnimation.AnimationName == newAnim) {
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
        if(this.spineAnimation == null)
        {
           return null;
        }
        return this.spineAnimation.transform;
    }

    public override void CombineSkin(List<string> SkinNames)
    {

    }

    public override void CombineAnim(List<string> AnimNames,bool loop=true)
    {
        var skeletonData = this.spineAnimation.Skeleton.Data;

        //最大支持8条轨道
        for (var i=0; i<AnimNames.Count && i < 8; i++)
        {
            // The list position is the track index, capped at eight tracks; "<Empty>" only clears
            // its track, and any other name is cleared and then set with the given loop flag.
            if(AnimNames[i] == "<Empty>")
            {
                spineAnimation.state.SetEmptyAnimation(i, 0);
                continue;
            }
            //动画切换过渡设为0
            spineAnimation.state.SetEmptyAnimation(i, 0);
            spineAnimation.state.SetAnimation(i, AnimNames[i], loop);
        }
    }
}
