/*
 * Loads a Spine skeleton at runtime through the Spine34 runtime from the inherited skeleton bytes,
 * atlas text, textures and shader, places it under parentTF, and serves the SpineControlBase
 * overrides for skins, animations, slots and shaders. LoadSpine runs synchronously: it builds the
 * atlas and skeleton data, initializes the SkeletonAnimation, and copies animation and skin names
 * into anims2 and skins2. It then plays the saved animation and applies the saved skin, each with
 * a fallback to the first entry, before scaling, setting speed, collecting slot names and raising
 * onSkelAnimCreate. ResetAnim rebuilds the assets with the current tmpShader, which SelectShader
 * relies on. PlayAllAnims walks anims2 using curAnimIndex as a cursor that the Complete event
 * advances.
 */
using Spine34;
using System.Collections.Generic;
using UnityEngine;
using Spine34.Unity;

public class SpineCreateControl34 : SpineControlBase
{
	/// <summary>
	/// The skeleton data's full animation and skin lists; GetAnimDuration searches anims rather
	/// than the name list anims2.
	/// </summary>
	public ExposedList<Spine34.Animation> anims;
	public ExposedList<Skin> skins;

	/// <summary>
	/// Used as is when already assigned; otherwise LoadSpine creates a new GameObject that carries
	/// one.
	/// </summary>
	public SkeletonAnimation spineAnimation;

    /// <summary>
    /// Replaced by fresh instances on every load and ResetAnim, so these always hold the latest
    /// build.
    /// </summary>
    private AtlasAsset atlasAsset = null;
    private SkeletonDataAsset runtimeSDA = null;

    public override void LoadSpine()
    {
        // The static pachedBytes is assigned before the atlas and skeleton data are built; being
        // static, it is shared by everything that uses SkeletonDataAsset.
        SkeletonDataAsset.pachedBytes = bytes_Skel;

        atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";

        if (spineAnimation == null)
        {
            spineAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }
        // Setting localPosition to the parent's world position and then parenting with the world
        // position kept puts an unparented object at the parent's origin.
        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = skeletonJson.name;
        curSpineAnimTF = spineAnimation.transform;

        spineAnimation.skeletonDataAsset = runtimeSDA;
        // Initialize(true) rebuilds the skeleton and animation state from the newly assigned data
        // asset.
        spineAnimation.Initialize(true);
        Init();

        spineAnimation.loop = loopSingleAnim;
        var animState = spineAnimation.AnimationState;
        var skelState = spineAnimation.Skeleton;

        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;

        // anims2 and skins2 are rebuilt as fresh name lists in skeleton data order on each load.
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

        // Runs on the complete name lists, before the saved animation and skin are checked against
        // them.
        AnimSkinNameFilter();

        // Falls back to the first animation when none is chosen or the saved one is absent; with
        // no animations, none is played.
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
        {
            PlayAnim(anims2.Count > 0 ? anims2[0] : null);
        }
        else
        {
            PlayAnim(selectedAnim);
        }

        // An empty or unknown selectedSkin falls back to the first skin, e.g. "red" with skins2 =
        // [default, blue] selects "default"; the skin is applied after the animation, so Apply
        // poses the skeleton with it.
        if (string.IsNullOrEmpty(selectedSkin) || !skins2.Contains(selectedSkin))
        {
            SelectSkin(skins2[0]);
        }
        else
        {
            SelectSkin(selectedSkin);
        }

        // Scaling, speed and slot names are applied only after the skin and animation are set.
        FixScale();
        FixAnimSpeed(animSpeedScal);

        GetSlotNames();

        // Set only after every step above; the callback runs once per load when it is assigned.
        loaded = true;
        if (onSkelAnimCreate != null)
            onSkelAnimCreate();
    }

    /// <summary>
    /// Rebuilds slotNames from scratch in the skeleton's slot order; a skeleton with no slots gives
    /// an empty list.
    /// </summary>
    private void GetSlotNames()
    {
        slotNames = new List<string>();
        var slots = spineAnimation.skeleton.Slots;
        if (slots.Count > 0)
        {
            foreach (var item in slots)
            {
                slotNames.Add(item.Data.Name);
            }
        }
    }

    /// <summary>
    /// Looks the slot up by name on the live skeleton on each call and stores alpha on it.
    /// </summary>
    public override void SetSlots(string name, float alpha)
    {
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }

    /// <summary>
    /// Rebuilds the atlas and skeleton data from the stored inputs and the current tmpShader, then
    /// reinitializes the component onto them.
    /// </summary>
    public override void ResetAnim()
    {
        SkeletonDataAsset.pachedBytes = bytes_Skel;
        atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures2, tmpShader, true);
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        // Unlike the load path, the new data asset is also given the atlas through atlasAssets.
        runtimeSDA.atlasAssets = new AtlasAsset[] { atlasAsset };
        runtimeSDA.GetSkeletonData(false);

        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);

        Init();
        // Only the skin is reapplied; SelectSkin ignores selectedSkin when it is empty or absent
        // from skins2.
        SelectSkin(selectedSkin);
    }

    /// <summary>
    /// Stores the factor for GetAnimDuration, applies it as the component's timeScale, then steps
    /// the state by 0.2.
    /// </summary>
    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        spineAnimation.AnimationState.Update(0.2f);
    }

    public override void CombineAnim(List<string> AnimNames, bool loop = true)
    {
        // The track index equals the list position, up to 8 tracks. An "<Empty>" entry clears that
        // track.
        for (int i = 0; i < AnimNames.Count && i < 8; i++)
        {
            // Tracks at or beyond the list length keep what they were playing, e.g. a two-name
            // list leaves track 2 untouched.
            if (AnimNames[i] != "<Empty>")
            {
                spineAnimation.state.ClearTrack(i);
                spineAnimation.state.SetAnimation(i, AnimNames[i], loop);
            }
            else
            {
                spineAnimation.state.ClearTrack(i);
                continue;
            }
        }
    }

    /// <summary>
    /// Null, empty and unknown names are ignored and leave the current skin in place.
    /// </summary>
    public override void SelectSkin(string name)
    {
        if (string.IsNullOrEmpty(name))
            return;

        if (!skins2.Contains(name))
            return;

        spineAnimation.skeleton.SetSkin(name);
        // Resets slots to their setup pose so attachments come from the new skin; Apply then poses
        // the skeleton with the current animation state at once.
        spineAnimation.skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
    }

    /// <summary>
    /// Plays the animation once, without looping, on the given track; names missing from anims2 are
    /// ignored.
    /// </summary>
    public override void PlayAnim(string name, int trackIndex)
    {
        if (anims2.Contains(name))
        {
            spineAnimation.state.SetAnimation(trackIndex, name, false);
        }
    }

    /// <summary>
    /// Reapplies loopSingleAnim each time, so a LoopAnim choice carries over to every later single
    /// play.
    /// </summary>
    public override void PlayAnim(string name)
    {
        if (string.IsNullOrEmpty(name))
            return;

        spineAnimation.loop = loopSingleAnim;

        if (anims2.Contains(name))
        {
            spineAnimation.AnimationName = "";    //先设为空，再设为需要的动画名字，为了解决播放同名动作（如果不希望播放同名动作，则删除这两行代码）
            spineAnimation.AnimationName = name;
        }


        // "<setLoop>" is not an animation name: it restarts the first entry of anims2, or sets
        // null when the list is empty.
        if (name == "<setLoop>")
        {
            spineAnimation.AnimationName = "";    //先设为空，再设为需要的动画名字，为了解决播放同名动作（如果不希望播放同名动作，则删除这两行代码）
            spineAnimation.AnimationName = anims2.Count > 0 ? anims2[0] : null;
        }
    }

    /// <summary>
    /// Finds the first shader whose name matches; with no match shaderIndex stays -1 and nothing
    /// else changes.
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
            return;

        // tmpShader is set before ResetAnim because ResetAnim builds the atlas with it.
        material.shader = shaders[shaderIndex];
        tmpShader = shaders[shaderIndex];
        ResetAnim();

        var renderer = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            // renderer.materials hands back a copy of the array, so the edited array is assigned
            // back to take effect.
            var materials = renderer.materials;
            for (var i = 0; i < materials.Length; i++)
            {
                if (materials[i] != null)
                    materials[i].shader = shaders[shaderIndex];
            }
            renderer.materials = materials;
        }

        spineAnimation.AnimationState.Update(0);
    }

    /// <summary>
    /// loopSingleAnim is the value PlayAnim(string) reapplies; the component's loop flag changes
    /// the current playback as well.
    /// </summary>
    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        //如果接下去循环播放，则当前动作也要播放
        spineAnimation.loop = loop;
    }


    /// <summary>
    /// With anims2 = [idle, run, jump], idle plays once, and each Complete moves on to run, then
    /// jump, then index 3 ends the chain.
    /// </summary>
    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        spineAnimation.AnimationName = "";
        PlayNextAnimation();
        // Removing before adding keeps at most one subscription when PlayAllAnims is called again.
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    /// <summary>
    /// 获取动画时长
    /// </summary>
    /// <param name="animName">动画名称</param>
    /// <returns>返回动画时长，单位为秒，如果动画未找到，返回 -1</returns>
    public override float GetAnimDuration(string animName)
    {
        // Divides by the stored speed, e.g. a 2-second animation at speed 0.5 gives 4; a speed of
        // 0 or less gives -1, the same as an unknown name.
        foreach (var animation in anims)
        {
            if (animation.Name == animName)
            {
                return animSpeedScal > 0 ? animation.Duration / animSpeedScal : -1f ;
            }
        }
        return -1f;
    }

    /// <summary>
    /// Skips an entry whose name matches the one already set, advancing recursively; otherwise it
    /// starts that entry without looping.
    /// </summary>
    private void PlayNextAnimation()
    {
        if (curAnimIndex < anims2.Count)
        {
            string animationName = anims2[curAnimIndex];
            if (spineAnimation.AnimationName == animationName)
            {
                curAnimIndex++;
                PlayNextAnimation();
            }
            else
            {
                spineAnimation.AnimationName = animationName;
                spineAnimation.loop = false;
            }
        }
        else
        {
            // Past the end of anims2 the handler is removed, so later completions no longer
            // advance the cursor.
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        }
    }

    /// <summary>
    /// Fires on a completion on any track; trackIndex and loopCount are not checked before
    /// advancing.
    /// </summary>
    private void OnAnimationComplete(Spine34.AnimationState state, int trackIndex, int loopCount)
    {
        curAnimIndex++;
        PlayNextAnimation();
    }

    /// <summary>
    /// Returns null until a SkeletonAnimation has been assigned or created.
    /// </summary>
    public override Transform GetSpineAnimTransform()
    {
        if (spineAnimation == null)
            return null;
        return spineAnimation.transform;
    }
}
