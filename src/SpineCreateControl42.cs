/*
 * Drives a Spine skeleton built at runtime from atlas text, textures and a skeleton asset held by
 * the base class. LoadSpine must run first: it creates the atlas and skeleton data, the
 * SkeletonAnimation, and the name lists anims2, skins2 and slotNames that the other methods check
 * names against. ResetAnim rebuilds the same assets on the existing component and restores the
 * skin and the playing animation, and SelectShader calls it after changing the shader. Other
 * methods switch or merge skins, play animations on tracks or in sequence, and split the rendered
 * mesh into per-slot parts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;
using Spine42.Unity;
using Spine42.Unity.AttachmentTools;
using Spine42;
using System.Diagnostics.CodeAnalysis;


public class SpineCreateControl42 : SpineControlBase
{
    //Spine Animation Component 
    public ExposedList<Spine42.Animation> anims;
    public ExposedList<Spine42.Skin> skins;
    public SkeletonAnimation spineAnimation;
    private SpineAtlasAsset atlasAsset;
    private SkeletonDataAsset runtimeSDA;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    private Spine42.Skin characterSkin;

    public override void LoadSpine()
    {
        SkeletonDataAsset.pachedBytes = bytes_Skel;

        atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        // The skeleton data is loaded at a scale of 0.01.
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);
        runtimeSDA.name = skeletonJson.name + "_SkeletonData";
        // An existing SkeletonAnimation is reused, and only its data asset is replaced.
        if (spineAnimation == null)
        {
            spineAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }

        //Set Spine Tf
        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = skeletonJson.name;
        curSpineAnimTF = spineAnimation.transform;

        //Set Spine Datas
        spineAnimation.skeletonDataAsset = runtimeSDA;
        // Initialize(true) rebuilds the skeleton and state from the new data asset, so anything
        // read from the skeleton or state must come after it.
        spineAnimation.Initialize(true);
        Init();

        //Get Spine Set
        Spine42.AnimationState state = spineAnimation.AnimationState;
        Skeleton skeleton = spineAnimation.skeleton;

        spineAnimation.loop = loopSingleAnim;
        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;
        anims2 = new List<string>();
        skins2 = new List<string>();

        foreach (Spine42.Animation anim in anims)
        {
            anims2.Add(anim.Name);
        }
        foreach (Spine42.Skin skin in skins)
        {
            skins2.Add(skin.Name);
        }

        AnimSkinNameFilter();

        // A stored animation name is kept only if the loaded data has it. Otherwise the first
        // animation plays, or none at all when the list is empty.
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
        {
            PlayAnim(anims2.Count > 0 ? anims2[0] : null);
        }
        else
        {
            PlayAnim(selectedAnim);
        }

        // Skins use the same fallback, choosing the first skin name.
        if (string.IsNullOrEmpty(selectedSkin) || !skins2.Contains(selectedSkin))
        {
            SelectSkin(skins2[0]);
        }
        else
        {
            SelectSkin(selectedSkin);
        }

        FixScale();
        FixAnimSpeed(animSpeedScal);
        GetSlotNames();
        // loaded is set and onSkelAnimCreate is raised only after scale, speed and slot names are
        // in place.
        loaded = true;
        onSkelAnimCreate?.Invoke();
    }

    /// <summary>
    /// Rebuilds slotNames in the skeleton's slot order; ModelToParts depends on this order when it
    /// names parts.
    /// </summary>
    private void GetSlotNames()
    {
        slotNames = new List<string>();
        var slots = spineAnimation.skeleton.Slots;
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
        // Sets the alpha channel of the named slot's color.
        spineAnimation.skeleton.FindSlot(name).A = alpha;
    }

    public override void ResetAnim()
    {
        SkeletonDataAsset.pachedBytes = bytes_Skel;
        // The rebuilt state plays only AnimationName, so the animation on track 0 is played again.
        var playing = spineAnimation.AnimationState.GetCurrent(0)?.Animation.Name;
        // Builds the same way as LoadSpine, but sets atlasAssets explicitly and leaves the
        // component's parent, position and name as they are.
        atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.atlasAssets = new AtlasAssetBase[] { atlasAsset };
        runtimeSDA.GetSkeletonData(false);
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        Init();
        SelectSkin(selectedSkin);
        PlayAnim(playing);
    }

    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;
        spineAnimation.timeScale = radio;
        // Stores the ratio, which GetAnimDuration divides by and LoadSpine reapplies, sets it on
        // the component, and advances the state by 0.2 seconds.
        spineAnimation.AnimationState.Update(0.2f);
    }

    public override void SelectSkin(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (!skins2.Contains(name))
        {
            return;
        }
        // Empty or unknown names leave the current skin. SetSlotsToSetupPose makes the new skin's
        // attachments show, and Apply poses the skeleton with the current animations right away.
        spineAnimation.skeleton.SetSkin(name);
        spineAnimation.skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
    }

    public override void PlayAnim(string name, int trackIndex)
    {
        // The track is emptied first, so an unknown name leaves it with no animation; a known name
        // plays once, without looping.
        spineAnimation.state.SetEmptyAnimation(trackIndex, 0);
        if (anims2.Contains(name))
        {
            spineAnimation.state.SetAnimation(trackIndex, name, false);
        }
    }

    public override void PlayAnim(string name)
    {
        spineAnimation.state.SetEmptyAnimation(0, 0);
        // "<setLoop>" stands for the first animation. Null or unknown names leave track 0 empty,
        // and looping follows loopSingleAnim.
        if (name == "<setLoop>")
        {
            name = anims2.Count > 0 ? anims2[0] : null;
        }
        if (anims2.Contains(name))
        {
            spineAnimation.state.SetAnimation(0,name,loopSingleAnim);
        }
        
    }

    public override void SelectShader(string name)
    {
        shaderIndex = -1;
        // Finds the first shader whose name matches. With no match, shaderIndex stays -1 and
        // nothing changes.
        for (int i = 0; i < shaders.Length; i++)
        {
            if (shaders[i].name == name)
            {
                shaderIndex = i;
                break;
            }
        }
        if(shaderIndex < 0)
        {
            return;
        }
        
        material.shader = shaders[shaderIndex];

        // ResetAnim rebuilds the atlas from material, which now carries the new shader; the
        // renderer's materials are then updated as well.
        ResetAnim();
        var meshRenderer = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            // Reading materials gives per-renderer instances, so the shader is set on each one and
            // the array is assigned back.
            Material[] sharedMaterials = meshRenderer.materials;
            for (int i = 0; i < sharedMaterials.Length; i++)
            {
                if (sharedMaterials[i] != null)
                {
                    sharedMaterials[i].shader = shaders[shaderIndex];
                }
            }
            meshRenderer.materials = sharedMaterials;
        }
        spineAnimation.AnimationState.Update(0);

    }

    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        // Sets the component's loop flag; PlayAnim reads loopSingleAnim on later calls.
        spineAnimation.loop = loop;
    }

    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        // Cleared so that PlayNextAnimation does not skip the first name as already playing.
        // Removing the handler before adding it keeps it attached only once when this is called
        // again.
        spineAnimation.AnimationName = "";
        PlayNextAnimation();
        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    public override float GetAnimDuration(string animName)
    {
        foreach (Spine42.Animation anim in anims)
        {
            if (anim.Name == animName)
            {
                // Gives the duration in real seconds at the current speed: 2 seconds at ratio 0.5
                // gives 4 seconds. A ratio of zero or below, or an unknown name, gives -1.
                return animSpeedScal > 0 ? anim.Duration / animSpeedScal : -1;
            }
        }
        return -1;
    }

    private void PlayNextAnimation()
    {
        if (curAnimIndex < anims2.Count)
        {
            string animName = anims2[curAnimIndex];
            // A name equal to the one last set is skipped, so with names walk, walk, run, walk
            // plays once and then run.
            if (spineAnimation.AnimationName == animName)
            {
                curAnimIndex++;
                PlayNextAnimation();
                return;
            }
            // Setting AnimationName starts the animation through the component, and
            // OnAnimationComplete moves on to the next. Once past the last name, the handler is
            // removed and the sequence ends.
            spineAnimation.AnimationName = animName;
            spineAnimation.loop = false;
        }
        else
        {
            spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        }
    }

    //Play Next When Prev Complete
    void OnAnimationComplete(TrackEntry trackEntry)
    {
        // Runs for every completed entry on any track of the state, each time moving the sequence
        // forward by one.
        curAnimIndex++;
        PlayNextAnimation();
    }

    public override Transform GetSpineAnimTransform()
    {
        // Null until a SkeletonAnimation exists.
        return spineAnimation != null ? spineAnimation.transform : null;
    }

    public void OptimizeSkin() //Combine Skin
    {
        // 1 Get Current Skin
        Skin skin = spineAnimation.Skeleton.Skin;

        // 2 Clear Asset Texture
        if (runtimeMaterial) { UnityEngine.Object.Destroy(runtimeMaterial); }
        if (runtimeAtlas) { UnityEngine.Object.Destroy(runtimeAtlas); }
        // Repacks the current skin's regions into one texture at most 1024 pixels on a side, using
        // the first atlas's primary material. The new material and texture are stored in
        // runtimeMaterial and runtimeAtlas, which the next call destroys first.
        var repackedSkin = AtlasUtilities.GetRepackedSkin(skin, "Repacked skin", spineAnimation.SkeletonDataAsset.atlasAssets[0].PrimaryMaterial, out runtimeMaterial, out runtimeAtlas, maxAtlasSize: 1024, clearCache: false);


        // Cleared only after GetRepackedSkin has read it, and only when it is not a skin of the
        // skeleton data, which a later pick needs whole. The skeleton then uses the repacked skin.
        if (spineAnimation.Skeleton.Data.FindSkin(skin.Name) != skin) skin.Clear();
        spineAnimation.Skeleton.Skin = repackedSkin;

        // 3 Refresh
        spineAnimation.Skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.Skeleton);

        // Clears the repack cache once repacking is done, then unloads assets that nothing
        // references.
        AtlasUtilities.ClearCache();
        Resources.UnloadUnusedAssets();
    }

    public override void CombineSkin(List<string> SkinNames) // Combine Skins
    {
        var skeleton = spineAnimation.Skeleton;
        var skeletonData = skeleton.Data;
        // A fresh skin is made on each call, so earlier combinations are not carried over.
        // "<Empty>" entries are skipped, and the rest are added in list order.
        characterSkin = new Spine42.Skin("CombinedSkin");

        foreach (string name in SkinNames)
        {
            if (name != "<Empty>")
                characterSkin.AddSkin(skeletonData.FindSkin(name));
        }
        skeleton.SetSkin(characterSkin);
        // Unlike SelectSkin, this does not apply the animation state, so current animations are
        // not reapplied to the skeleton here.
        skeleton.SetSlotsToSetupPose();
    }

    public override void CombineAnim(List<string> AnimNames, bool loop = true)
    {
        var skeleton = spineAnimation.skeleton;
        var skeletonData = skeleton.Data;
        for (int i = 0; i < AnimNames.Count; i++)
        {
            // Entry i drives track i, and only tracks 0 to 7 are used. "<Empty>" entries empty their
            // tracks; anything past index 7 leaves its track as it was.
            if (AnimNames[i] != "<Empty>" && i < 8)
            {
                spineAnimation.state.SetEmptyAnimation(i,0);
                spineAnimation.state.SetAnimation(i, AnimNames[i], loop);
            }
            else if (i < 8)
                spineAnimation.state.SetEmptyAnimation(i, 0);
        }
    }


    public override void Add_SkeletonGrouph(GameObject obj, string skinName)
    {
        try
        {
            // "default" adds nothing. Otherwise a SkeletonGraphic on obj shares this skeleton data
            // asset, starts with the named skin and fits inside its parent. Errors reach the
            // caller unchanged.
            if(skinName == "default")
            {
                return;
            }
            var comp = obj.AddComponent<SkeletonGraphic>();
            comp.skeletonDataAsset = spineAnimation.skeletonDataAsset;
            comp.initialSkinName = skinName;
            comp.layoutScaleMode = SkeletonGraphic.LayoutMode.FitInParent;
        }
        catch (Exception)
        {

            throw;
        }
        
    }

    public override void ModelToParts(List<string> pickedSlotNames = null)
    {
        var s_slots = spineAnimation.skeleton.Slots;
        // A skeleton with fewer than two slots is left unsplit. Any separator from an earlier call
        // is removed and separatorSlots is cleared, so parts are built from scratch.
        if (s_slots.Count <= 1) return;

        var spineModelSeparator = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (spineModelSeparator)
        {
            GameObject.Destroy(spineModelSeparator);
        }
        spineAnimation.separatorSlots.Clear();

        if (pickedSlotNames == null)
        {
            foreach (var slot in s_slots)
            {
                spineAnimation.separatorSlots.Add(slot);
            }
            GetSlotNames();
            // Every slot is marked as a separator. Part 0 is not collected, and part i is named
            // after slot i - 1 and added to partGos.
            var parts_ = SkeletonRenderSeparator.AddToSkeletonRenderer(spineAnimation).partsRenderers;
            partGos = new List<GameObject>();
            for (int i = 1; i < parts_.Count; i++)
            {
                partGos.Add(parts_[i].gameObject);
                parts_[i].gameObject.name = slotNames[i - 1];
            }
        }
        else
        {
            GetSlotNames();
            var pickedRealSlots = new List<string>();
            //顺序保持与skeleton Slots一致
            for (int i= 0; i < slotNames.Count; i++)
            {
                // Each picked slot brings itself and the slot after it, without duplicates. With
                // slots a, b, c, d, picking b gives b, c, and picking b and c gives b, c, d.
                var pickName = slotNames[i];
                if (pickedSlotNames.IndexOf(pickName) >= 0)
                {
                    //添加自身
                    if (!pickedRealSlots.Contains(pickName))
                    {
                        pickedRealSlots.Add(pickName);
                    }
                    //添加下一个Index的Slot
                    if (i + 1 < slotNames.Count)
                    {
                        string nName = slotNames[i + 1];
                        if (!pickedRealSlots.Contains(nName))
                        {
                            pickedRealSlots.Add(nName);
                        }
                    }
                }
            }
            

            foreach (var name in pickedRealSlots)
            {
                // Each kept name becomes a separator slot, in skeleton slot order.
                var slot = spineAnimation.skeleton.FindSlot(name);
                spineAnimation.separatorSlots.Add(slot);
            }
            var parts_ = SkeletonRenderSeparator.AddToSkeletonRenderer(spineAnimation).partsRenderers;
            partGos = new List<GameObject>();
            for (int i = 1; i < parts_.Count; i++)
            {
                // Parts beyond the number of kept names are neither collected nor renamed; the
                // rest are named as in the branch above.
                if (i - 1 < pickedRealSlots.Count)
                {
                    partGos.Add(parts_[i].gameObject);
                    parts_[i].gameObject.name = pickedRealSlots[i - 1];
                }
               
            }
           
        }
    }

    public override void RemovePartRender()
    {
        // Destroy takes effect at the end of the frame; after that call, DelayedClearChild is
        // requested from the SpineCreateControl singleton.
        SkeletonRenderSeparator spineModelSeparator = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (spineModelSeparator)
        {
            UnityEngine.GameObject.Destroy(spineModelSeparator);
        }

        MonoSingleton<SpineCreateControl>.Instance.DelayedClearChild();
    }
}
