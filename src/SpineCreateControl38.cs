/*
 * Loads a Spine skeleton at runtime with the Spine namespace runtime from base-class skel bytes,
 * atlas text, textures and material, and attaches it under parentTF. The loaded SkeletonAnimation
 * then handles the base class's animation, skin, shader and part-splitting calls. LoadSpine has to
 * come first, since it creates spineAnimation and fills anims2, skins2 and slotNames for the other
 * methods. ResetAnim, which SelectShader also calls, rebuilds the data while keeping the skin and
 * the track 0 animation. PlayAllAnims walks anims2 through the Complete event, using curAnimIndex
 * as the shared position.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;
using UnityEngine;
using Spine;
using Spine.Unity;

public class SpineCreateControl38 : SpineControlBase
{
    /// <summary>
    /// Keeps the unfiltered animation list; GetAnimDuration looks names up here, not in anims2.
    /// </summary>
    public ExposedList<Spine.Animation> anims;
    public ExposedList<Skin> skins;

    public SkeletonAnimation spineAnimation;

    private SpineAtlasAsset atlasAsset;
    private SkeletonDataAsset runtimeSDA;
    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    /// <summary>
    /// Holds the skin produced by the latest CombineSkin call, replaced by a new one each time.
    /// </summary>
    private Skin characterSkin;
    public Shader tmpShader = Shader.Find("Spine/Skeleton");

    public override void LoadSpine()
    {
        // The static SkeletonDataAsset.pachedBytes receives the skel bytes before the runtime
        // assets are created, so this line must precede CreateRuntimeInstance.
        SkeletonDataAsset.pachedBytes = bytes_Skel;

        atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);
        // The skeleton is scaled by 0.01 into scene units, and GetSkeletonData loads the data
        // immediately.
        runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);
        runtimeSDA.GetSkeletonData(false);

        runtimeSDA.name = skeletonJson.name + "_SkeletonData";

        // A skeleton object from a previous load is kept, and only its data is replaced.
        if (spineAnimation == null)
        {
            spineAnimation =
                SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA, false);
        }

        spineAnimation.transform.localPosition = parentTF.position;
        spineAnimation.transform.SetParent(parentTF);
        spineAnimation.transform.gameObject.name = skeletonJson.name;

        curSpineAnimTF = spineAnimation.transform;


        // Setting the data asset and calling Initialize(true) rebuilds the skeleton and its state
        // for a reused object.
        spineAnimation.skeletonDataAsset = runtimeSDA;
        spineAnimation.Initialize(true);
        Init();

        spineAnimation.loop = loopSingleAnim;

        var animState = spineAnimation.AnimationState;
        Spine.Skeleton skeleton = spineAnimation.Skeleton;
        // Name lists are rebuilt per load; skins2[0] below throws if it ends up empty (an empty
        // anims2 plays no animation).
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


        // The filter can remove names, so the selections below are checked against the filtered
        // lists.
        AnimSkinNameFilter();
        AnimSkinNameFilter();

        // If the stored animation is missing after filtering, the first remaining one plays. For
        // example, a stored "attack" absent from ["idle","walk"] plays "idle".
        if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
            PlayAnim(anims2.Count > 0 ? anims2[0] : null);
        else
            PlayAnim(selectedAnim);

        // The skin is set after the animation so that SelectSkin's Apply poses the new skin with
        // that animation.
        if (string.IsNullOrEmpty(selectedSkin) || !skins2.Contains(selectedSkin))
            SelectSkin(skins2[0]);
        else
            SelectSkin(selectedSkin);

        // Stored scale and speed are reapplied, so a reload does not reset them.
        FixScale();
        FixAnimSpeed(animSpeedScal);

        GetSlotNames();

        // loaded and onSkelAnimCreate come last, once everything else is set up.
        loaded = true;

        if (onSkelAnimCreate != null)
            onSkelAnimCreate();
    }

    /// <summary>
    /// Rebuilds slotNames from the skeleton's slots, in slot order, which ModelToParts uses to name
    /// renderers.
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
    /// Changes the alpha of the named slot's color, fading that slot's attachment.
    /// </summary>
    public override void SetSlots(string name, float alpha)
    {
        var slot = spineAnimation.skeleton.FindSlot(name);
        slot.A = alpha;
    }

    /// <summary>
    /// Recreates the atlas and skeleton data from the base-class inputs, used by SelectShader after
    /// a shader change.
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
    /// Records the speed used by GetAnimDuration and by reloads, applies it as timeScale, then
    /// steps the state forward by 0.2 seconds.
    /// </summary>
    public override void FixAnimSpeed(float radio)
    {
        animSpeedScal = radio;

        spineAnimation.timeScale = radio;
        spineAnimation.AnimationState.Update(0.2f);
    }

    /// <summary>
    /// Ignores empty or unknown names. Resetting to the setup pose swaps in the new skin's
    /// attachments, and Apply restores the current animation pose over it.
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
    /// The emptied track stays empty for a name not in anims2; the animation plays once.
    /// </summary>
    public override void PlayAnim(string name, int trackIndex)
    {
        spineAnimation.state.SetEmptyAnimation(trackIndex, 0);

        if (anims2.Contains(name)) spineAnimation.state.SetAnimation(trackIndex, name, false);
    }

    /// <summary>
    /// "&lt;setLoop&gt;" maps to the first listed animation, or to null when anims2 is empty, in
    /// which case track 0 is left empty; looping follows loopSingleAnim.
    /// </summary>
    public override void PlayAnim(string name)
    {
        spineAnimation.state.SetEmptyAnimation(0, 0);

        if (name == "<setLoop>") name = anims2.Count > 0 ? anims2[0] : null;

        if (anims2.Contains(name)) spineAnimation.state.SetAnimation(0, name, loopSingleAnim);
    }

    /// <summary>
    /// Matches the shader by exact name. When nothing matches, the method returns with shaderIndex
    /// at -1 and nothing changed.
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

        // The material's shader changes before ResetAnim so the rebuilt atlas uses it. The
        // renderer's live materials are then updated too, and the array is written back because
        // Renderer.materials hands out a copy.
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
    /// Stores the flag for later PlayAnim(string) calls and also sets it on the component.
    /// </summary>
    public override void LoopAnim(bool loop)
    {
        loopSingleAnim = loop;
        spineAnimation.loop = loop;
    }

    /// <summary>
    /// Runs every entry of anims2 once, in sequence. Clearing AnimationName keeps the first entry
    /// from being skipped, and unsubscribing before subscribing prevents a doubled handler.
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
    /// Divides the duration by the speed, so 4 s at speed 2 gives 2 s. A speed of zero or less, or
    /// a name not found, returns -1.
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
    /// Plays anims2[curAnimIndex] once through AnimationName, and its Complete event moves the
    /// index on. A name equal to the one already playing is skipped recursively. Once the index
    /// passes the end, the handler is removed.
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
    /// Combines the named skins in order into a new "CombinedSkin" using Skin.AddSkin, skipping
    /// "&lt;Empty&gt;". Setting the setup pose shows the combined attachments.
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
                characterSkin.AddSkin(skeletonData.FindSkin(item));
            }
        }

        skeleton.SetSkin(characterSkin);
        skeleton.SetSlotsToSetupPose();
    }

    /// <summary>
    /// Each list position drives one track, up to eight, and "&lt;Empty&gt;" clears its track.
    /// Names are not checked against anims2, and tracks past the list keep playing.
    /// </summary>
    public override void CombineAnim(List<string> AnimNames, bool loop = true)
    {
        var skeleton = spineAnimation.Skeleton;
        var skeletonData = skeleton.Data;

        for (int i = 0; i < AnimNames.Count && i < 8; ++i)
        {
            if (AnimNames[i] != "<Empty>")
            {
                // The track is emptied so each animation starts from an empty track.
                spineAnimation.state.SetEmptyAnimation(i, 0);
                spineAnimation.state.SetAnimation(i, AnimNames[i], loop);
            }
            else
                spineAnimation.state.SetEmptyAnimation(i, 0);
        }
    }

    /// <summary>
    /// Splits the skeleton into part renderers with SkeletonRenderSeparator; skeletons with at most
    /// one slot are skipped.
    /// </summary>
    public override void ModelToParts(List<string> pickedSlotNames = null)
    {
        ExposedList<Spine.Slot> mySlots = spineAnimation.skeleton.Slots;
        if (mySlots.Count <= 1)
            return;

        // The old separator is destroyed and separatorSlots emptied so the new split starts clean.
        var skeletonSeparator = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (skeletonSeparator)
            UnityEngine.Object.Destroy(skeletonSeparator);

        spineAnimation.separatorSlots.Clear();

        if (pickedSlotNames == null)
        {
            // Without a pick list, all slots become separators. Renderer i, counting from 1, takes
            // the name of slot i-1, and renderer 0 stays out of partGos.
            foreach (Spine.Slot slot in mySlots)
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
            // Every picked slot is taken together with the slot after it, with no repeats. For
            // example, slots [a, b, c] with picked [a] gives [a, b], and picked [c] gives [c].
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
                Spine.Slot slot = spineAnimation.skeleton.FindSlot(name);
                spineAnimation.separatorSlots.Add(slot);
            }

            {
                var partRenders = SkeletonRenderSeparator.AddToSkeletonRenderer(spineAnimation).partsRenderers;

                partGos = new List<GameObject>();

                // Only as many renderers as chosen names are named and added to partGos.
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
    /// Removes the separator, and SpineCreateControl.Instance.DelayedClearChild handles clearing
    /// the children.
    /// </summary>
    public override void RemovePartRender()
    {
        var skeletonSeparator = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
        if (skeletonSeparator)
            UnityEngine.Object.Destroy(skeletonSeparator);

        SpineCreateControl.Instance.DelayedClearChild();
    }

}
