/*
 * Builds a Spine skeleton at runtime with the Spine37 runtime from skel bytes, atlas text,
 * textures and a material held by the base class, and parents it under parentTF. The same
 * SkeletonAnimation then serves the base class's playback, skin, shader and part-splitting
 * requests. LoadSpine must run first, because it creates spineAnimation and fills anims2, skins2
 * and slotNames, which the other methods read. ResetAnim, and SelectShader through it, rebuild the
 * skeleton data in place and keep the current skin and track 0 animation. PlayAllAnims chains
 * animations through the Complete event, with curAnimIndex as the shared cursor.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;
using UnityEngine;
using Spine37;
using Spine37.Unity;
using Spine37.Unity.Modules;
using Spine37.Unity.Modules.AttachmentTools;

public class SpineCreateControl37 : SpineControlBase
{
    /// <summary>
    /// Holds the full animation list from the skeleton data without filtering. GetAnimDuration
    /// searches this list rather than anims2, so a name removed by the filter still reports a
    /// duration.
    /// </summary>
    public ExposedList<Spine37.Animation> anims;
    public ExposedList<Spine37.Skin> skins;

    public SkeletonAnimation spineAnimation;

    private SpineAtlasAsset atlasAsset;
    private SkeletonDataAsset runtimeSDA;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    /// <summary>
    /// Holds the skin built by the most recent CombineSkin call; each call replaces it with a new
    /// one.
    /// </summary>
    private Spine37.Skin characterSkin;
    public Shader tmpShader = Shader.Find("Spine37/Skeleton");


    public override void LoadSpine()
    {
        // The skel bytes go into the static SkeletonDataAsset.pachedBytes before the runtime
        // assets are created, so this assignment must stay ahead of CreateRuntimeInstance.
        SkeletonDataAsset.pachedBytes = bytes_Skel;
                
        atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        // The 0.01 scale converts skeleton units to scene units. The following GetSkeletonData
        // call loads the data right away.
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);

        runtimeSDA.name = skeletonJson.name + "_SkeletonData";

        // A skeleton object left by an earlier load is reused; only its data asset is swapped
        // below.
        if (spineAnimation == null)
        {
            spineAnimation =
                SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA);
        }

        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = skeletonJson.name;

        curSpineAnimTF = spineAnimation.transform;


        // Reassigning the data asset and calling Initialize(true) rebuilds the skeleton and
        // animation state, which matters when an older GameObject was reused.
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        Init();

        var animState = spineAnimation.AnimationState;
        Spine37.Skeleton skeleton = spineAnimation.Skeleton;

        spineAnimation.loop = loopSingleAnim;

        // Both name lists are rebuilt from the data on every load; skins2[0] below throws if the
        // filter leaves it empty (an empty anims2 plays no animation).
        anims = spineAnimation.skeletonDataAsset.GetSkeletonData(true).Animations;
        skins = spineAnimation.skeleton.Data.Skins;

        anims2 = new List<string>();
        skins2 = new List<string>();

        foreach (var animation in anims)
        {
            anims2.Add(animation.Name);
        }

        foreach (var skin in skins)
        {
            skins2.Add(skin.Name);
        }

        // The filter may drop names from either list, so the fallbacks below check Contains
        // instead of trusting the stored selections.
        AnimSkinNameFilter();

        // A stored selection survives a reload only while it is still listed. For example, if
        // selectedAnim is "run" and "run" was filtered out, anims2[0] plays instead.
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
            PlayAnim(anims2.Count > 0 ? anims2[0] : null);
        else
            PlayAnim(selectedAnim);

        // The skin is chosen after the animation because SelectSkin applies the current animation
        // state, so the new skin shows already posed.
        if (string.IsNullOrEmpty(selectedSkin) || !skins2.Contains(selectedSkin))
            SelectSkin(skins2[0]);
        else
            SelectSkin(selectedSkin);

        // Scale and speed are reapplied from the stored base-class values, so a reload keeps them.
        FixScale();
        FixAnimSpeed(animSpeedScal);

        GetSlotNames();

        // The flag is set and the callback raised only after the skin, animation, scale, speed and
        // slot names are all in place.
        loaded = true;

        if (onSkelAnimCreate != null)
            onSkelAnimCreate();
    }

    /// <summary>
    /// Refills slotNames with every slot name in the skeleton's slot order; ModelToParts depends on
    /// this order to name part renderers.
    /// </summary>
    void GetSlotNames()
    {
        slotNames = new List<string>();
        ExposedList<Slot> mySlots = spineAnimation.skeleton.Slots;

        if (mySlots.Count > 0)
        {
            foreach (Slot slot in mySlots)
            {
                slotNames.Add(slot.Data.Name);
            }
        }
    }

    /// <summary>
    /// Sets the alpha of the named slot's color, which fades whatever attachment that slot shows.
    /// </summary>
    public override void SetSlots(string name, float alpha)
    {
        var slot = spineAnimation.skeleton.FindSlot(name);
        slot.A = alpha;
    }

    /// <summary>
    /// Rebuilds the atlas and skeleton data from the same base-class inputs, for example after
    /// SelectShader has changed the material's shader.
    /// </summary>
    public override void ResetAnim()
    {
        SkeletonDataAsset.pachedBytes = bytes_Skel;
        // The rebuilt state plays only AnimationName, so the animation on track 0 is played again.
        var playing = spineAnimation.AnimationState.GetCurrent(0)?.Animation.Name;
        atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.atlasAssets = new SpineAtlasAsset[] {atlasAsset};
        runtimeSDA.GetSkeletonData(false);

        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        Init();
        SelectSkin(selectedSkin);
        PlayAnim(playing);
    }

    /// <summary>
    /// Stores radio for GetAnimDuration and later reloads and sets it as timeScale. It then
    /// advances the animation state by 0.2 seconds.
    /// </summary>
    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;

        spineAnimation.timeScale = radio;
        spineAnimation.AnimationState.Update(0.2f);
    }

    /// <summary>
    /// Empty or unlisted names are ignored and the current skin stays. The setup pose resets
    /// attachments to the new skin's defaults, and Apply lays the current animations back on top so
    /// the pose does not snap to setup.
    /// </summary>
    public override void SelectSkin(string name)
    {
        if (string.IsNullOrEmpty(name)) return;

        if (!skins2.Contains(name)) return;

        spineAnimation.skeleton.SetSkin(name);
        spineAnimation.skeleton.SetSlotsToSetupPose();
        spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
    }


    /// <summary>
    /// The track is emptied first, so a name missing from anims2 leaves the track empty; the
    /// animation plays once and does not loop.
    /// </summary>
    public override void PlayAnim(string name, int trackIndex)
    {
        spineAnimation.state.SetEmptyAnimation(trackIndex, 0);

        if (anims2.Contains(name)) spineAnimation.state.SetAnimation(trackIndex, name, false);
    }

    /// <summary>
    /// "&lt;setLoop&gt;" stands for the first listed animation. For example, with anims2
    /// ["idle","walk"] it plays "idle"; with an empty anims2 the name becomes null, Contains fails
    /// and track 0 stays empty.
    /// </summary>
    public override void PlayAnim(string name)
    {
        spineAnimation.state.SetEmptyAnimation(0, 0);

        if (name == "<setLoop>") name = anims2.Count > 0 ? anims2[0] : null;

        if (anims2.Contains(name)) spineAnimation.state.SetAnimation(0, name, loopSingleAnim);
    }

    /// <summary>
    /// Looks for a shader with exactly this name. With no match, nothing changes and shaderIndex
    /// stays -1.
    /// </summary>
    public override void SelectShader(string name)
    {
        shaderIndex = -1;
        for (int i = 0; i < shaders.Length; ++i)
        {
            if (shaders[i].name == name)
            {
                shaderIndex = i;
                break;
            }
        }

        if (shaderIndex < 0)
            return;

        // The base material gets the shader before ResetAnim rebuilds the atlas from it. The
        // renderer's current materials are then switched too, and the array is assigned back
        // because Renderer.materials returns an array copy.
        material.shader = shaders[shaderIndex];
        ResetAnim();

        var spineMeshRenderer = spineAnimation.transform.GetComponent<MeshRenderer>();
        if (spineMeshRenderer != null)
        {
            var mats = spineMeshRenderer.materials;
            for (int i = 0; i < mats.Length; ++i)
            {
                if (mats[i] != null)
                    mats[i].shader = shaders[shaderIndex];
            }
            spineMeshRenderer.materials = mats;
        }
        spineAnimation.AnimationState.Update(0);
    }

    /// <summary>
    /// loopSingleAnim is read by later PlayAnim(string) calls, and spineAnimation.loop is the
    /// component's own flag.
    /// </summary>
    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }
    
    /// <summary>
    /// Plays each entry of anims2 once, in order. AnimationName is cleared so the first entry is
    /// not taken for the one already playing. Removing the handler before adding it keeps a single
    /// subscription across repeated calls.
    /// </summary>
    public override void PlayAllAnims()
    {
        curAnimIndex = 0;
        spineAnimation.AnimationName = "";
        PlayNextAnimation();

        spineAnimation.AnimationState.Complete -= OnAnimationComplete;
        spineAnimation.AnimationState.Complete += OnAnimationComplete;
       
    }

    /// <summary>
    /// Returns the real-time length, which is the duration divided by the speed: 3 s at speed 1.5
    /// gives 2 s. A speed of zero or below, or an unknown name, gives -1.
    /// </summary>
    public override float GetAnimDuration(string animName)
    {
        foreach (var item in anims)
        {
            if (item.Name == animName)
            {
                return (animSpeedScal > 0) ? item.Duration / animSpeedScal : -1;
            }
        }

        return -1;
    }

    /// <summary>
    /// Starts anims2[curAnimIndex] through AnimationName without looping, so its end raises
    /// Complete and the handler advances the index. An entry equal to the name already set is
    /// skipped by recursion; with ["a","a","b"], "b" follows the first "a". Past the end, the
    /// handler unsubscribes itself.
    /// </summary>
    void PlayNextAnimation()
    {
        if (curAnimIndex < anims2.Count)
        {
            var curAnim = anims2[curAnimIndex];
            if (spineAnimation.AnimationName == curAnim)
            {
                curAnimIndex++;

                PlayNextAnimation();
                return;
            }

            spineAnimation.AnimationName = curAnim;
            spineAnimation.loop = false;
        }
        else
        {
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
        if (spineAnimation != null)
            return spineAnimation.transform;
        return null;
    }

    /// <summary>
    /// Merges the listed skins, in list order, into a fresh "CombinedSkin" and skips
    /// "&lt;Empty&gt;" placeholders. The setup pose then makes the merged attachments visible.
    /// </summary>
    public override void CombineSkin(List<string> SkinNames)
    {
        var skeleton = spineAnimation.Skeleton;
        var skeletonData = skeleton.Data;
        var newSkin = new Skin("CombinedSkin");

        characterSkin = newSkin;

        foreach (var item in SkinNames)
        {
            if (item != "<Empty>")
            {
                SkinUtilities.Append(characterSkin, skeletonData.FindSkin(item));
            }
        }

        skeleton.SetSkin(characterSkin);
        skeleton.SetSlotsToSetupPose();
    }

    /// <summary>
    /// Names are passed straight to SetAnimation, without the anims2 check that PlayAnim makes.
    /// Tracks at or above the list length keep whatever they were playing.
    /// </summary>
    public override void CombineAnim(List<string> AnimNames, bool loop = true)
    {
        var skeleton = spineAnimation.Skeleton;
        var skeletonData = skeleton.Data;

        // Layers at most eight animations, one per track by list position; "<Empty>" empties that
        // track.
        for (int i = 0; i < AnimNames.Count && i < 8; ++i)
        {
            if (AnimNames[i] != "<Empty>")
            {
                // Each listed animation starts from an empty track.
                spineAnimation.state.SetEmptyAnimation(i, 0);
                spineAnimation.state.SetAnimation(i, AnimNames[i], loop);
            }
            else
                spineAnimation.state.SetEmptyAnimation(i, 0);
        }
    }


    /// <summary>
    /// Splits the skeleton into separate part renderers through SkeletonRenderSeparator. A skeleton
    /// with fewer than two slots is left as it is.
    /// </summary>
    public override void ModelToParts(List<string> pickedSlotNames = null)
    {
        ExposedList<Slot> mySlots = spineAnimation.skeleton.Slots;
        if (mySlots.Count <= 1)
            return;

        // Any earlier separator is destroyed and separatorSlots is cleared, so the split is built
        // from scratch.
        var skeletonSeparator = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (skeletonSeparator)
            UnityEngine.Object.Destroy(skeletonSeparator);

        spineAnimation.separatorSlots.Clear();

        if (pickedSlotNames == null)
        {
            // With no list, every slot becomes a separator. Renderer i, counting from 1, is named
            // after slot i-1, and renderer 0 is not added to partGos.
            foreach (Slot slot in mySlots)
            {
                spineAnimation.separatorSlots.Add(slot);
            }

            GetSlotNames();
            var partRenders = SkeletonRenderSeparator.AddToSkeletonRenderer(spineAnimation).partsRenderers;

            partGos = new List<GameObject>();

            for (int i = 1; i < partRenders.Count; ++i)
            {
                partGos.Add(partRenders[i].gameObject);
                partRenders[i].gameObject.name = slotNames[i - 1];
            }
        }
        else
        {
            // Each picked slot and the slot after it in slot order become separators, without
            // duplicates. For example, with slots [body, arm, hand, hat], picking [arm] gives
            // [arm, hand] and picking [hand, hat] gives [hand, hat].
            GetSlotNames();
            var newSlotNames = new List<string>();

            for (int i = 0; i < slotNames.Count; ++i)
            {
                string name = slotNames[i];
                if (pickedSlotNames.IndexOf(name) >= 0)
                {
                    if (!newSlotNames.Contains(name))
                    {
                        newSlotNames.Add(name);
                    }

                    if (i + 1 < slotNames.Count)
                    {
                        string nextName = slotNames[i + 1];
                        if (!newSlotNames.Contains(nextName))
                        {
                            newSlotNames.Add(nextName);
                        }
                    }
                }
            }

            foreach (var name in newSlotNames)
            {
                Slot slot = spineAnimation.skeleton.FindSlot(name);
                spineAnimation.separatorSlots.Add(slot);
            }

            {
                var partRenders = SkeletonRenderSeparator.AddToSkeletonRenderer(spineAnimation).partsRenderers;

                partGos = new List<GameObject>();

                // Renderers beyond the number of chosen names are left unnamed and are not added
                // to partGos.
                for (int i = 1; i < partRenders.Count ; ++i)
                {
                    if (i - 1 < newSlotNames.Count)
                    {
                        partGos.Add(partRenders[i].gameObject);
                        partRenders[i].gameObject.name = newSlotNames[i - 1];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys the separator and leaves clearing the children to
    /// SpineCreateControl.Instance.DelayedClearChild.
    /// </summary>
    public override void RemovePartRender()
    {
        var skeletonSeparator = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (skeletonSeparator)
            UnityEngine.Object.Destroy(skeletonSeparator);

        SpineCreateControl.Instance.DelayedClearChild();
    }

}
