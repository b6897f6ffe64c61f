/*
 * Plays motions on the viewer's loaded model and keeps user-edited parameter and part values
 * applied to it. A dropped motion3.json adds every motion file in its folder to Motion3JsonPathes,
 * and the dropped file itself becomes a looping legacy clip on the model. The handlers registered
 * with the viewer store and restore that path list. PlayAllPlayableGraphes snapshots the current
 * values and starts a playback clock, and each LateUpdate then blends the selected clips at that
 * time. Every Update first rebuilds the value lists when they no longer match the model, then
 * writes the stored opacities and parameter values back to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework.Json;
using Live2D_5.Cubism.Framework.LookAt;
using Live2D_5.Cubism.Framework;
using Live2D_5.Cubism.Viewer.MotionBlending;
using Live2D_5.Cubism.Viewer.Parameters;
using Live2D_5.Cubism.Viewer.Part;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// モーションの読み込みと再生を行うコンポーネント。
    /// </summary>
    public class CubismViewerAnimator : MonoBehaviour
    {
        /// <summary>
        /// CubismViewerコンポーネントの参照。
        /// </summary>
        private CubismViewer _viewer;
        /// <summary>
        /// 保存および読込の対象とするモーションのパス一覧。
        /// </summary>
        public List<String> Motion3JsonPathes { get; private set; }
        /// <summary>
        /// モーションブレンディングの選択モーションエントリ一覧。
        /// </summary>
        public List<CubismViewerBlendingSelectedMotionEntry> SelectedBlendingMotions;
        /// <summary>
        /// モーションの再生時間の上限。
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public float LoopTime;
        /// <summary>
        /// モーションの再生時間。
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public float PlayTime;
        /// <summary>
        /// モーションをループ再生するかどうか。
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public bool IsLoop = true;
        /// <summary>
        /// モーションの再生中かどうか。
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public bool IsPlaying = false;

        /// <summary>
        /// モデルのパラメータ値一覧。
        /// </summary>
        public List<CubismViewerParameter> ViewerParameters;

        /// <summary>
        /// モデルのパーツ不透明度値一覧。
        /// </summary>
        public List<CubismViewerPart> ViewerParts;

        /// <summary>
        /// 保存と読込の対象とするデータ。
        /// </summary>
        [Serializable]
        private struct SerializableData
        {
            /// <summary>
            /// 保存および読込の対象とするモーションのパス一覧。
            /// </summary>
            [SerializeField]
            public string[] Motion3JsonPathes;
        }

        /// <summary>
        /// 状態を保存する。
        /// </summary>
        /// <param name="sender">ビューア。</param>
        /// <param name="target">保存対象のデータ。</param>
        /// <param name="isPackaging">保存時にモデルをパッケージかするかどうか。</param>
        private void OnStoreStates(CubismViewer sender, out System.Object target, Boolean isPackaging)
        {
            // Packaging stores file names only, so the saved state does not depend on the original
            // folder; for example, motions/idle.motion3.json becomes idle.motion3.json.
            // OnLoadStates resolves such names again.
            var data = new SerializableData();
            if (isPackaging)
            {
                // パッケージ化する場合は、モーションのファイル名一覧を保存する。
                String[] fileNames = null;
                if (Motion3JsonPathes != null && Motion3JsonPathes.Count >= 1)
                {
                    fileNames = new String[Motion3JsonPathes.Count];
                    for (var i = 0; i < fileNames.Length; ++i)
                    {
                        fileNames[i] = Path.GetFileName(Motion3JsonPathes[i]);
                    }
                }
                // An empty or missing list is stored as null rather than as an empty array, and
                // OnLoadStates turns that null back into an empty list.
                data.Motion3JsonPathes = (fileNames == null || fileNames.Length < 1) ? null : fileNames.ToArray();
            }
            else
            {
                // パッケージ化しない場合はモーションのパス一覧を保存する。
                data.Motion3JsonPathes = (Motion3JsonPathes == null || Motion3JsonPathes.Count < 1) ? null : Motion3JsonPathes.ToArray();
            }
            target = data;
        }

        /// <summary>
        /// 状態を復元する。
        /// </summary>
        /// <param name="sender">ビューア。</param>
        /// <param name="states">復元元のデータ。</param>
        private void OnLoadStates(CubismViewer sender, System.Object states)
        {
            // Unboxing needs states to be a SerializableData, the type registered in Awake. Any
            // other type throws InvalidCastException, and null throws NullReferenceException.
            var data = (SerializableData)states;

            // 読み込んだパス一覧をコンポーネントに適用する。
            if (data.Motion3JsonPathes != null)
            {
                for (var i = 0; i < data.Motion3JsonPathes.Length; ++i)
                {
                    var path = data.Motion3JsonPathes[i];
                    // Paths that exist are kept as stored. Any other path keeps only its file name
                    // and is rebased onto the viewer's Viewer3JsonPath; for example,
                    // old/idle.motion3.json becomes Viewer3JsonPath joined with idle.motion3.json.
                    // The rebased path is not checked again.
                    if (!File.Exists(path))
                    {
                        // 存在しないファイルである場合、ビューアのパスを基準にしたパスに差し替える。
                        path = Path.Combine(GameObject.Find("GameObject").GetComponent<CubismViewer>().Viewer3JsonPath, Path.GetFileName(path));
                        data.Motion3JsonPathes[i] = path;
                    }
                }
            }
            // The list is replaced, not merged, so motions recorded before loading are dropped.
            Motion3JsonPathes = (data.Motion3JsonPathes == null) ? new List<String>() : data.Motion3JsonPathes.ToList();
        }
        /// <summary>
        /// 初期化処理。
        /// </summary>
        private void Awake()
        {
            // A CubismViewer must sit on the same GameObject, because the result is used without a
            // null check on the next line.
            _viewer = gameObject.GetComponent<CubismViewer>();

            // 状態の保存ハンドラを追加する。
            _viewer.SetStatesHandler(OnStoreStates, OnLoadStates, typeof(SerializableData));
        }

        /// <summary>
        /// すべての再生グラフの再生を開始する。<br/>
        /// 再生開始に成功した場合は<see langword="true"/>。<br/>
        /// 再生開始に失敗した場合は<see langword="false"/>。
        /// </summary>
        public bool PlayAllPlayableGraphes()
        {
            // With no selected motions there is nothing to evaluate, and IsPlaying stays false, so
            // LateUpdate keeps returning early.
            if (SelectedBlendingMotions == null || SelectedBlendingMotions.Count <= 0)
            {
                return false;
            }

            PlayTime = 0.0f;
            IsPlaying = true;
            // Snapshots the current values as LastValue and LastOpacity so that LoadLastValues can
            // restore the values from before playback.
            SaveCurrentValues();

            return true;
        }

        /// <summary>
        /// すべての再生グラフの再生を停止する。
        /// </summary>
        public void StopAllPlayableGraphes()
        {
            if (IsPlaying)
            {
                // PlayAllPlayableGraphes also resets PlayTime, so a restarted playback begins from
                // 0.
                PlayTime = 0.0f;
                IsPlaying = false;
            }
        }

        public void ReleaseAllPlayableGraphes()
        {
        }

        /// <summary>
        /// <see cref="MonoBehaviour.LateUpdate"/> で呼び出されるハンドラ。
        /// </summary>
        private void LateUpdate()
        {
            // Unity calls LateUpdate after every Update of the frame, so the clips here are
            // evaluated on top of the values Update has just written.
            if (!IsPlaying)
            {
                return;
            }

            var isMotionPlaying = false;

            // Every value any clip animates goes back to its base first (weight 0 keeps the base),
            // so a later clip on a value the first does not animate blends over the base, not over
            // its own result of the last frame.
            for (var i = 0; i < SelectedBlendingMotions.Count; ++i)
            {
                SelectedBlendingMotions[i].AnimationClip.Evaluate(PlayTime, CubismViewerBlendingAnimationClip.BlendMode.Overwrite, 0.0f, true, _viewer.Model);
            }

            for (var i = 0; i < SelectedBlendingMotions.Count; ++i)
            {
                var entry = SelectedBlendingMotions[i];
                var blendMode = (CubismViewerBlendingAnimationClip.BlendMode)entry.BlendingMotionEntry.BlendMode.value;
                var weight = entry.BlendingMotionEntry.WeightSlider.value;
                // Only the first selected clip is evaluated with overrideMode true; later clips
                // pass false, so the order of SelectedBlendingMotions matters.
                var overrideMode = (i == 0);
                // isMotionPlaying becomes true if any clip reports that it is still playing at
                // PlayTime.
                isMotionPlaying |= entry.AnimationClip.Evaluate(PlayTime, blendMode, weight, overrideMode, _viewer.Model);
            }

            // Reached only when every clip has ended: without looping, playback stops; with
            // looping, PlayTime is reset.
            if (!isMotionPlaying)
            {
                if (!IsLoop)
                {
                    StopAllPlayableGraphes();
                }
                else
                {
                    PlayTime = 0.0f;
                }
            }
            // The frame time is added after the reset, so a looped playback restarts at deltaTime
            // (about 0.0167 at 60 fps), not at exactly 0. After a stop, PlayTime is likewise left
            // at deltaTime.
            PlayTime += Time.deltaTime;
        }

        /// <summary>
        /// <see cref="MonoBehaviour.OnEnable"/> のハンドラ。
        /// </summary>
        private void OnEnable()
        {
            _viewer = gameObject.GetComponent<CubismViewer>();
            if (_viewer != null)
            {
                // Subscribing here and unsubscribing in OnDisable keeps one OnFileDrop
                // subscription for as long as the component is enabled.
                _viewer.OnFileDrop += OnFileDrop;
            }
        }

        /// <summary>
        /// モーションをドロップして追加する。
        /// </summary>
        public void OnFileDrop(CubismViewer sender, String absolutePath)
        {
            // Only files whose name ends in motion3.json are handled.
            if (!absolutePath.EndsWith("motion3.json"))
            {
                return;
            }
            // Drops made before a model is loaded are ignored, and nothing is recorded for them.
            if (_viewer.Model == null)
            {
                return;
            }
            var model = _viewer.Model;

            // Animator機能が無い場合は追加しておく。
            var animator = model.GetComponent<Animator>();
            if (animator == null)
            {
                // The Animator is added but not otherwise used here; the clip plays through the
                // legacy Animation component that MakeAnimationClips adds.
                model.gameObject.AddComponent<Animator>();
            }

            // モーションの一覧に追加する。
            if (Motion3JsonPathes == null)
            {
                Motion3JsonPathes = new List<String>();
            }
            // Every motion3.json under the dropped file's folder is recorded, subfolders included,
            // not just the dropped file. For example, dropping a/idle.motion3.json next to
            // a/sub/walk.motion3.json records both.
            var paths = Directory.GetFiles(Path.GetDirectoryName(absolutePath), "*.motion3.json", SearchOption.AllDirectories).ToList();
            for (var i = 0; i < paths.Count; ++i)
            {
                // Contains compares exact strings, so dropping again does not record a path twice.
                if (!Motion3JsonPathes.Contains(paths[i]))
                {
                    Motion3JsonPathes.Add(paths[i]);
                }
            }
            // Only the dropped file is turned into a clip; the other recorded paths are not loaded
            // here.
            MakeAnimationClips(absolutePath, model);
        }

        /// <summary>
        /// モーションの読み込み。
        /// </summary>
        /// <param name="absolutePath">読み込み元パス。</param>
        /// <param name="model">読み込んだモーションの適用先になるモデル。</param>
        private void MakeAnimationClips(String absolutePath, CubismModel model)
        {
            // Reuses an Animation component already on the model, and adds one on the first drop.
            var animation = model.GetComponent<Animation>();
            if (animation == null)
            {
                animation = model.gameObject.AddComponent<Animation>();
            }
            var json = CubismMotion3Json.LoadFrom(CubismViewerIo.LoadAsset<String>(absolutePath));
            var name = CubismViewerIo.GetFileName(absolutePath);
            var clip = json.ToAnimationClip(false, false, false, null);
            clip.wrapMode = WrapMode.Loop;
            // The legacy Animation component only plays clips that are marked legacy.
            clip.legacy = true;
            animation.AddClip(clip, name);
            // The clip is registered under its file name, such as idle.motion3.json. Play starts
            // it at once and stops other clips playing on the same layer of that component.
            animation.Play(name);
        }

        /// <summary>
        /// <see cref="MonoBehaviour.OnDisable"/> のハンドラ。
        /// </summary>
        private void OnDisable()
        {
            if (_viewer != null)
            {
                // Undoes the OnEnable subscription, so a disabled component stops receiving drops.
                _viewer.OnFileDrop -= OnFileDrop;
            }
        }

        /// <summary>
        /// 読込済みのモデルの各パラメータ値とパーツ不透明度値を保存の対象リストに登録する。
        /// </summary>
        public void SaveCurrentValues()
        {
            // パラメータ値を保存する。
            ViewerParameters = new List<CubismViewerParameter>();
            // Needs a loaded model, because _viewer.Model is used without a null check.
            var parameters = _viewer.Model.Parameters;
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // Reusing the component on each parameter's GameObject keeps one per parameter
                    // across rebuilds; its values are overwritten on the next line either way.
                    var viewerParameter = parameter.gameObject.GetComponent<CubismViewerParameter>()
                        ?? parameter.gameObject.AddComponent<CubismViewerParameter>();
                    // Value and LastValue both start at the model's current value. The list is
                    // filled in model order, so index i matches Parameters[i], which Update and
                    // LoadLastValues rely on.
                    viewerParameter.Value = viewerParameter.LastValue = parameter.Value;
                    ViewerParameters.Add(viewerParameter);
                }
            }

            // パーツ不透明度値を保存する。
            ViewerParts = new List<CubismViewerPart>();
            var parts = _viewer.Model.Parts;
            if (parts != null)
            {
                foreach (var part in parts)
                {
                    var viewerPart = part.gameObject.GetComponent<CubismViewerPart>()
                        ?? part.gameObject.AddComponent<CubismViewerPart>();
                    // The same as for parameters: both opacities start at the part's current
                    // opacity, and the list follows the model's Parts order.
                    viewerPart.Opacity = viewerPart.LastOpacity = part.Opacity;
                    ViewerParts.Add(viewerPart);
                }
            }
        }

        /// <summary>
        /// 保存時にモデルの各パラメータ値とパーツ不透明度値を最終保存値に戻す。
        /// </summary>
        public void LoadLastValues()
        {
            // Both lists must come from SaveCurrentValues for the current model, because each
            // index is read in step with the model's arrays.
            if (ViewerParameters != null && ViewerParts != null)
            {
                var parameters = _viewer.Model.Parameters;
                for (var i = 0; i < parameters.Length; ++i)
                {
                    // The saved value goes into the viewer component as well as onto the model, so
                    // the next Update keeps applying it.
                    ViewerParameters[i].Value = parameters[i].Value = ViewerParameters[i].LastValue;
                }
                var parts = _viewer.Model.Parts;
                for (var i = 0; i < parts.Length; ++i)
                {
                    ViewerParts[i].Opacity = parts[i].Opacity = ViewerParts[i].LastOpacity;
                }
            }
        }

        /// <summary>
        /// モデル上のすべてのパラメータ値とパーツ不透明度値を保存の対象リストに基づいて再生成する。
        /// </summary>
        private void Update()
        {
            // Nothing is applied until a model is loaded.
            if (_viewer.Model == null)
            {
                return;
            }
            var parts = _viewer.Model.Parts;
            var parameters = _viewer.Model.Parameters;
            // The lists are rebuilt when missing or when they are not this model's, e.g. after a
            // different model (or the same one again) is loaded.
            if (ViewerParameters == null || ViewerParts == null || parts.Length != ViewerParts.Count || parameters.Length != ViewerParameters.Count
                || (parameters.Length > 0 && ViewerParameters[0].gameObject != parameters[0].gameObject))
            {
                // Worked case: the newly loaded model has 40 parameters but the list holds 32, so
                // the counts differ and both lists are rebuilt from the model's current values.
                // Lists with the same counts but belonging to a different model are caught by
                // comparing the first parameter's GameObject.
                SaveCurrentValues();
            }

            // パーツ不透明度値の更新。
            if (parts != null)
            {
                // Each frame the model's opacity is taken from the viewer part component, so an
                // opacity set on the model elsewhere is replaced unless it goes through
                // ViewerParts.
                for (var i = 0; i < parts.Length; ++i)
                {
                    // 不透明度を変更する。
                    parts[i].Opacity = ViewerParts[i].Opacity;
                }
            }

            // パラメータ値の更新。
            if (parameters == null)
            {
                return;
            }
            for (var i = 0; i < parameters.Length; ++i)
            {
                if (
                    (parameters[i].gameObject.GetComponent<CubismLookParameter>() == null) || (!_viewer.ViewerLookController.EnableToggle.isOn) ||
                    (parameters[i].gameObject.GetComponent<CubismEyeBlinkParameter>() == null) || (!_viewer.EffectController.EyeBlink.isOn)
                    )
                {
                    // Override blending writes the stored viewer value onto this parameter, so
                    // edits to ViewerParameters[i].Value reach the model here.
                    parameters[i].BlendToValue(CubismParameterBlendMode.Override, ViewerParameters[i].Value);
                }
            }
        }
    }
}
