/*
 * Sets up motion or lip syncing for whichever model the viewer has loaded. Awake finds the viewer
 * and subscribes to its new-model event. Setup then runs from that event when this object is
 * active, or from OnEnable the next time it becomes active, and isPopluate keeps OnEnable from
 * repeating it for the same model. InitializeMotionSync reads the model3.json
 * FileReferences.MotionSync entry. Without that entry it shows lipGo and starts microphone input
 * with no audio source. With the entry it adds CRI processor, audio input and motion sync
 * controller components to the model, loads the motion sync data, and hands the model's
 * AudioSource to the entry in use and to the microphone input.
 */
using System;
using System.IO;
using Live2D_5.CubismMotionSyncPlugin.Framework;
using Live2D_5.CubismMotionSyncPlugin.Framework.Processor;
using Live2D_5.CubismMotionSyncPlugin.Framework.Processor.CRI;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Viewer;
using Newtonsoft.Json;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer.MotionSync
{
    /// <summary>
    /// モーションシンク設定画面を生成、破棄するコンポーネント。
    /// </summary>
    public class _MotionSyncController : MonoBehaviour
    {
        [SerializeField]
        public CubismViewer Viewer;

        /// <summary>
        /// コンテントをSerializeFieldで追加
        /// </summary>
        [SerializeField]
        public GameObject ViewContent;

        /// <summary>
        /// エントリーをSerializeFieldで追加
        /// </summary>
        [SerializeField]
        public GameObject MotionSyncEntry;

        /// <summary>
        /// MotionSync適用対象AudioListenerをインスペクターから追加してください。
        /// </summary>
        [SerializeField]
        public GameObject MotionSyncAudioListener;

        private CubismModel _model;
        private CubismMotionSyncController _motionSyncController;
        private SerializableStates _motionSyncSettings;
        public _MotionSyncEntry[] _motionSyncEntries;
        /// <summary>
        /// The entry in use; InitializeMotionSync gives it the new controller and the audio source,
        /// so it must be assigned before a model with a motion sync file is loaded.
        /// </summary>
        public _MotionSyncEntry _motionSyncEntrie;      //使用中
        private MotionSyncContext[] _motionSyncContexts;

        /// <summary>
        /// Re-initialized on every setup, with the model's AudioSource or with null when the model
        /// has no motion sync file.
        /// </summary>
        public MotionSyncMicInput micInput;
        /// <summary>
        /// True once setup has run for the current model; OnNewModel clears it when the model
        /// arrives while this object is inactive.
        /// </summary>
        private bool isPopluate;
        public GameObject motionSyncGo;
        public GameObject lipGo;
        private AudioSource[] AudioSources
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Set in InitializeMotionSync from the model's GameObject; null if the model carries no
        /// AudioSource.
        /// </summary>
        public AudioSource AudioSource;//使用中
        public AudioClip Clip;

        /// <summary>
        /// MotionSyncを適用させるための情報
        /// </summary>
        public struct MotionSyncContext
        {
            /// <summary>
            /// Groups an audio source with the CRI input and the processor that work on it.
            /// </summary>
            public AudioSource AudioSource;
            public CubismMotionSyncCriAudioInput CubismMotionSyncAudioInput;
            public ICubismMotionSyncProcessor CubismMotionSyncProcessor;
        }

        #region Serializable

        /// <summary>
        /// ファイル参照情報
        /// </summary>
        public struct SerializableFileReferences
        {
            [SerializeField]
            public String MotionSync;
        }

        /// <summary>
        /// モーションシンクの使用を判定するためのシリアライズ可能な構造体
        /// </summary>
        private struct SerializableMotionSync
        {
            /// <summary>
            /// Mirrors only FileReferences.MotionSync from model3.json; Json.NET skips every other
            /// property of the file by default.
            /// </summary>
            [SerializeField]
            public SerializableFileReferences FileReferences;
        }

        /// <summary>
        /// 設定パラメータ
        /// </summary>
        [Serializable]
        private struct SerializableStates
        {
            [SerializeField]
            public SerializableValues[] MotionSyncs;
        }

        /// <summary>
        /// 設定パラメータのセット
        /// </summary>
        [Serializable]
        private struct SerializableValues
        {
            [SerializeField]
            public Boolean SelectedSetting;

            [SerializeField]
            public Single BlendRatio;

            [SerializeField]
            public Single SampleRate;

            [SerializeField]
            public Int32 Smoothing;

            [SerializeField]
            public Single Emphasis;
        }

        #endregion

        private void OnEnable()
        {
            // Setup needs a loaded model; with none loaded, it waits for OnNewModel.
            if (this.Viewer != null && this.Viewer.Model != null)
            {
                if (!isPopluate)
                {
                    InitializeMotionSync();                                             //モーションシンクの読み込みと適用
                    isPopluate = true;
                }
            }
        }

        /// <summary>
        /// モデルのロードが完了したら呼ばれる
        /// </summary>
        /// <param name="sender">モデルビューア。</param>
        /// <param name="model">モデル。</param>
        private void OnNewModel(CubismViewer sender, CubismModel model)
        {
            // When inactive, setup is deferred: clearing isPopluate makes the next OnEnable run it
            // for this model.
            if (this.gameObject.activeInHierarchy)
            {
                InitializeMotionSync();
                isPopluate = true;
            }
            else
            {
                isPopluate = false;
            }
        }

        /// <summary>
        /// ユニティライフスタイルのAwake
        /// </summary>
        private void Awake()
        {
            // The viewer is looked up by scene object name, which replaces any reference set in
            // the inspector.
            this.Viewer = GameObject.Find("GameObject").GetComponent<CubismViewer>();

            if (this.Viewer != null)
            {
                // Subscribed in Awake, so new-model events arrive even while this object is
                // inactive, and OnNewModel checks activeInHierarchy itself.
                this.Viewer.OnNewModel += OnNewModel;
            }

        }

        /// <summary>
        /// モーションシンクの初期化
        /// </summary>
        private void InitializeMotionSync()
        {
            string filePath = FindMotionSyncFile();                                                                 //まず、motionSyncのファイルが存在するかを確認
            if (String.IsNullOrEmpty(filePath))                                                                     //なければ、マイク入力に切り替えて終了
            {
                motionSyncGo.SetActive(false);
                lipGo.SetActive(true);
                micInput.AudioSource = null;
                micInput.Init();
                return;
            }
            
            // Exactly one of the two panels is shown: motionSyncGo when a motion sync file is
            // named, lipGo otherwise.
            motionSyncGo.SetActive(true);
            lipGo.SetActive(false);
            
            CubismMotionSyncCriProcessor processor = this.Viewer.Model.gameObject.AddComponent<CubismMotionSyncCriProcessor>();
            CubismMotionSyncCriAudioInput input = this.Viewer.Model.gameObject.AddComponent<CubismMotionSyncCriAudioInput>();
            CubismMotionSyncController motionSyncController = this.Viewer.Model.gameObject.AddComponent<CubismMotionSyncController>();

            // Links the processor to the audio input added next to it on the model.
            processor.MotionSyncAudioInput = input;
            // The MotionSync entry is resolved against the folder of the model3.json; for example,
            // models/a.model3.json with the entry sync/a.json reads models/sync/a.json.
            // Path.Combine keeps an absolute entry unchanged.
            motionSyncController.MotionSyncData = CubismMotionSyncData.LoadFrom(File.ReadAllText(Path.Combine(Path.GetDirectoryName(this.Viewer.Model.jsonPath), filePath)));

            // GetComponent returns null when the model has no AudioSource, and that null is passed
            // on below.
            AudioSource = this.Viewer.Model.gameObject.GetComponent<AudioSource>();

            _motionSyncEntrie.MotionSyncController = motionSyncController;
            _motionSyncEntrie.Init(AudioSource);

            micInput.AudioSource = AudioSource;
            micInput.Init();
        }

        /// <summary>
        /// モーションシンク設定ファイルの確認、パスの取得
        /// </summary>
        /// <returns>パス</returns>
        private string FindMotionSyncFile()
        {
            string model3JsonPath = this.Viewer.Model.jsonPath;
            // The whole model3.json is read again from jsonPath; a missing file or malformed JSON
            // throws out of setup.
            SerializableMotionSync serializable = JsonConvert.DeserializeObject<SerializableMotionSync>(File.ReadAllText(model3JsonPath));
            String targetPath = serializable.FileReferences.MotionSync;

            // A model3.json without FileReferences leaves that struct at its default, so
            // targetPath is null and null is returned, as for a missing entry.
            if (String.IsNullOrEmpty(targetPath))
            {
                UnityEngine.Debug.Log("MotionSyncData file not found--------------------: " + targetPath);
                return null;
            }
            return targetPath;
        }

        private void InitializeMotionSyncSettingList()
        {
        }

        private void OnLoadStates(CubismViewer sender, object states)
        {
        }

        private void InitializeEntriesFromLoad(SerializableStates newStates)
        {
        }

        private void OnStoreStates(CubismViewer sender, out System.Object target, Boolean isPackaging)
        {
            target = null;
        }
    }
}
