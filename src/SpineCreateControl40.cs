#define ToParts_MD

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Spine40;
using Spine40.Unity;

public class SpineCreateControl40 :SpineControlBase
{
	/// <summary>
	/// Animation
	/// </summary>
	public ExposedList<Spine40.Animation> anims;

	/// <summary>
	/// Skin
	/// </summary>
	public ExposedList<Skin> skins;

	public SkeletonAnimation spineAnimation;

	private SpineAtlasAsset atlasAsset;
	private SkeletonDataAsset runtimeSDA;

	public Material runtimeMaterial;

	public Texture2D runtimeAtlas;

	private Skin characterSkin;

	#region API Spine

	public override void LoadSpine()
	{
		// 因AOT Code，强制赋值预存的skel临时替代SkeletonDataAsset.skelFileAsset
		SkeletonDataAsset.pachedBytes = bytes_Skel;


		atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);  // Create runtime atlas asset.
		runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);  // Create runtime SkeletonDataAsset.

		SkeletonData sd = runtimeSDA.GetSkeletonData(false);  // Create runtime SkeletonData.
		runtimeSDA.name = skeletonJson.name + "_SkeletonData";

		if (spineAnimation == null)
		{
			spineAnimation = SkeletonAnimation.NewSkeletonAnimationGameObject(runtimeSDA, false);
		}

		spineAnimation.transform.localPosition = parentTF.position;
		spineAnimation.transform.SetParent(parentTF);
		spineAnimation.transform.gameObject.name = skeletonJson.name;

		curSpineAnimTF = spineAnimation.transform;

		spineAnimation.skeletonDataAsset = runtimeSDA;
		spineAnimation.Initialize(true, false);
		Init();

		Spine40.AnimationState animationState = spineAnimation.AnimationState;
		Skeleton skeleton = spineAnimation.Skeleton;
		spineAnimation.loop = loopSingleAnim;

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

		AnimSkinNameFilter();

		if (string.IsNullOrEmpty(selectedAnim) || !anims2.Contains(selectedAnim))
		{
			PlayAnim(anims2.Count > 0 ? anims2[0] : null);
		}
		else
		{
			PlayAnim(selectedAnim);
		}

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
		loaded = true;
		if (onSkelAnimCreate != null) onSkelAnimCreate();
	}

	void GetSlotNames()
	{
		slotNames = new List<string>();
		ExposedList<Slot> slots = spineAnimation.skeleton.Slots;
		if (slots.Count > 0)
		{
			foreach (var item in slots)
			{
				slotNames.Add(item.Data.Name);
			}
		}
	}

	public override void SetSlots(string name, float alpha)
	{
		spineAnimation.skeleton.FindSlot(name).A = alpha;
	}

	public override void ResetAnim()
	{
		SkeletonDataAsset.pachedBytes = bytes_Skel;
		// The rebuilt state plays only AnimationName, so the animation on track 0 is played again.
		var playing = spineAnimation.AnimationState.GetCurrent(0)?.Animation.Name;
		atlasAsset = SpineAtlasAsset.CreateRuntimeInstance(atlasText, textures2, material, true);  // Create runtime atlas asset.
		runtimeSDA = SkeletonDataAsset.CreateRuntimeInstance(skeletonJson, atlasAsset, true, 0.01f);  // Create runtime SkeletonDataAsset.
		runtimeSDA.atlasAssets = new SpineAtlasAsset[] { atlasAsset };
		runtimeSDA.GetSkeletonData(false);  // Create runtime SkeletonData.

		spineAnimation.skeletonDataAsset = runtimeSDA;
		spineAnimation.Initialize(true, false);
		Init();
		SelectSkin(selectedSkin);
		PlayAnim(playing);
	}

	/// <param name="radio"></param>
	public override void FixAnimSpeed(float radio)
	{
		animSpeedScal = radio;
		spineAnimation.timeScale = radio;
		spineAnimation.AnimationState.Update(0.2f);
	}

	/// <param name="name"></param>
	public override void SelectSkin(string name)
	{
		if (string.IsNullOrEmpty(name)) { return; }
		if (!skins2.Contains(name)) { return; }
		spineAnimation.skeleton.SetSkin(name);
		spineAnimation.skeleton.SetSlotsToSetupPose();
		spineAnimation.AnimationState.Apply(spineAnimation.skeleton);
	}

	public override void PlayAnim(string name, int trackIndex)
	{
		spineAnimation.state.SetEmptyAnimation(trackIndex, 0);
		if (anims2.Contains(name))
		{
			spineAnimation.state.SetAnimation(trackIndex, name, false);
		}
	}

	/// <param name="name"></param>
	public override void PlayAnim(string name)
	{
		spineAnimation.state.SetEmptyAnimation(0, 0);
		if (name == "<setLoop>")
		{
			name = anims2.Count > 0 ? anims2[0] : null;
		}
		if (anims2.Contains(name))
		{
			spineAnimation.state.SetAnimation(0, name, loopSingleAnim);
		}
	}

	/// <param name="name"></param>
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
		{
			return;
		}
		material.shader = shaders[shaderIndex];
		ResetAnim();
		//遍历材质球,渲染用
		MeshRenderer mesh = spineAnimation.transform.GetComponent<MeshRenderer>();
		if (mesh != null)
		{
			Material[] mats = mesh.materials;
			for (int i = 0; i < mats.Length; i++)
			{
				if (mats[i] != null)
				{
					mats[i].shader = shaders[shaderIndex];
				}
			}
			mesh.materials = mats;
		}
		spineAnimation.AnimationState.Update(0);
	}

	public Shader tmpShader = Shader.Find("Spine40/Skeleton");

	/// <param name="loop"></param>
	public override void LoopAnim(bool loop)
	{
		loopSingleAnim = loop;
		spineAnimation.loop = loop;
	}

	public override void PlayAllAnims()
	{
		curAnimIndex = 0;
		spineAnimation.AnimationName = "";
		PlayNextAnimation();

		spineAnimation.AnimationState.Complete -= OnAnimationComplete;
		spineAnimation.AnimationState.Complete += OnAnimationComplete;
	}

	/// <param name="animName"></param>
	/// <returns></returns>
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

	void PlayNextAnimation()
	{
		if (curAnimIndex < anims2.Count)
		{
			string animName = anims2[curAnimIndex];
			if (spineAnimation.AnimationName == animName)
			{
				curAnimIndex++;
				PlayNextAnimation();
			}
			else
			{
				spineAnimation.AnimationName = animName;
				spineAnimation.loop = false;
			}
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
		if (spineAnimation == null) { return null; }
		return spineAnimation.transform;
	}

	#endregion

	#region 组合应用

	public override void CombineSkin(List<string> SkinNames)
	{
		Skeleton skeleton = spineAnimation.Skeleton;
		SkeletonData skeletonData = skeleton.Data;
		characterSkin = new Skin("CombinedSkin");
		foreach (string name in SkinNames)
		{
			if (name != "<Empty>")
			{
				characterSkin.AddSkin(skeletonData.FindSkin(name));
			}
		}

		skeleton.SetSkin(characterSkin);

		// 玩家如果修改了多轨动作的面板，那么立即进行SetSlotsToSetupPous()会导致一直维持bind pose的问题
		// 所以玩家修改面板动作的逻辑不应该执行SetSlotsToSetupPous()
		skeleton.SetSlotsToSetupPose();
	}

	public override void CombineAnim(List<string> AnimNames, bool loop = true)
	{
		SkeletonData skeletonData = spineAnimation.Skeleton.Data;
		for (int i = 0; i < AnimNames.Count; i++)
		{
			if (i >= 8) { break; }  // spine限制8轨叠加
			if (AnimNames[i] == "<Empty>") { spineAnimation.state.SetEmptyAnimation(i, 0); continue; }  //19116 <Empty> 预留的方位，轨道置空
			spineAnimation.state.SetEmptyAnimation(i, 0);
			spineAnimation.state.SetAnimation(i, AnimNames[i], loop);
		}
	}

	#endregion

#if ToParts_MD
	/// <summary>
	/// 角色模型拆分部件(!!!每次调用都会拆分部件，只有Slots Change才能获得不同的部件)
	/// </summary>
	public override void ModelToParts(List<string> pickedSlotNames = null)
	{
		//11.12测试发现需要至少两张Slot图卡才能拆分
		ExposedList<Slot> slots = spineAnimation.skeleton.Slots;
		if (slots.Count <= 1)
		{
			return;
		}

		// 上次拆分的清除
		SkeletonRenderSeparator srs = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
		if (srs)
		{
			UnityEngine.Object.Destroy(srs);
		}

		spineAnimation.separatorSlots.Clear();

		// 下面所有skeletonPartsList的索引都会+1.因为separatorSlots里第一个slot会交给PartBaseRenderer(意义不大，但确实需要注意)
		if (pickedSlotNames == null)
		{
			foreach (var item in slots)
			{
				spineAnimation.separatorSlots.Add(item);
			}
			GetSlotNames();

			SkeletonRenderSeparator skeletonRenderSeparator = SkeletonRenderSeparator.AddToSkeletonRenderer(spineAnimation);
			List<SkeletonPartsRenderer> skeletonPartsList = skeletonRenderSeparator.partsRenderers;

			partGos = new List<GameObject>();
			for (int i = 1; i < skeletonPartsList.Count; i++)
			{
				partGos.Add(skeletonPartsList[i].gameObject);
				skeletonPartsList[i].gameObject.name = slotNames[i - 1];
			}
		}
		else
		{
			GetSlotNames();

			List<string> separatorSlotNames = new List<string>();
			for (int i = 0; i < slotNames.Count; i++)
			{
				string slotName = slotNames[i];
				if (pickedSlotNames.IndexOf(slotName) >= 0)
				{
					if (!separatorSlotNames.Contains(slotName))
					{
						separatorSlotNames.Add(slotName);
					}
					if (i + 1 < slotNames.Count)
					{
						string nextSlotName = slotNames[i + 1];
						if (!separatorSlotNames.Contains(nextSlotName))
						{
							separatorSlotNames.Add(nextSlotName);
						}
					}
				}
			}

			foreach (var slotName in separatorSlotNames)
			{
				Slot attachSlot = spineAnimation.skeleton.FindSlot(slotName);
				spineAnimation.separatorSlots.Add(attachSlot);
			}

			SkeletonRenderSeparator skeletonRenderSeparator = SkeletonRenderSeparator.AddToSkeletonRenderer(spineAnimation);
			List<SkeletonPartsRenderer> skeletonPartsList = skeletonRenderSeparator.partsRenderers;

			partGos = new List<GameObject>();
			for (int i = 1; i < skeletonPartsList.Count; i++)
			{
				if (i - 1 >= separatorSlotNames.Count) { break; }

				partGos.Add(skeletonPartsList[i].gameObject);
				skeletonPartsList[i].gameObject.name = separatorSlotNames[i - 1];
			}
		}
	}

	public override void RemovePartRender()
	{
		SkeletonRenderSeparator srs = spineAnimation.gameObject.GetComponent<SkeletonRenderSeparator>();
		if (srs)
		{
			UnityEngine.Object.Destroy(srs);
		}

		MonoSingleton<SpineCreateControl>.Instance.DelayedClearChild();
	}
#endif

}
