/*
 * Binds one motion-sync settings panel to a CubismMotionSyncController and plays a voice clip.
 * Init receives the audio source, links each slider with its text field both ways, makes every
 * edit write into the controller's first setting, then pushes the stored settings into the
 * sliders. Audio arrives through the MusicLoader singleton. LoadAudioFile asks it to load a file,
 * and each enabled entry, subscribed in OnEnable, takes the loaded clip when the loader's event
 * fires. OnPlay needs both that clip and the source from Init, and shows the stop sprite on the
 * play button until playback ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Live2D_5.CubismMotionSyncPlugin.Framework;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace Live2D_5.Cubism.Viewer.MotionSync
{
    public class _MotionSyncEntry : MonoBehaviour
    {
        [SerializeField] public Text SettingName;   // 名子

        // 混合
        [SerializeField] public Slider BlendRatioSlider;
        [SerializeField] public InputField BlendRatioInputField;

        [SerializeField] public Slider SampleRateSlider;
        [SerializeField] public InputField SampleRateInputField;

        // 平滑處理
        [SerializeField] public Slider SmoothingSlider;
        [SerializeField] public InputField SmoothingInputField;

        // 強調等級
        [SerializeField] public GameObject EmphasisObject;
        [SerializeField] public Slider EmphasisSlider;
        [SerializeField] public InputField EmphasisInputField;

        /// <summary>
        /// Holds the settings that Init shows and that every slider and text handler writes. All of
        /// them use Settings[0], so the data must hold at least one setting before Init runs.
        /// </summary>
        [SerializeField] public CubismMotionSyncController MotionSyncController;


        [SerializeField] public int SettingIndex;

        [SerializeField] public _MotionSyncController.MotionSyncContext MotionSyncContext;

        // 音源
        [SerializeField] public Text AudioFileName;
        [SerializeField, HideInInspector] public string AudioFilePath;
        [SerializeField] public Button LoadAudioButton;

        // 播放
        [SerializeField] public Button PlayButton;          // 側放按鈕
        [SerializeField] public Image PlayButtonImage;      // 資料體
        [SerializeField] public Sprite PlayButtonStatePlay;
        [SerializeField] public Sprite PlayButtonStateStop;

        // 資料
        [SerializeField, HideInInspector]
        public _MotionSyncEntry[] BelongArray;
        /// <summary>
        /// Assigned by Init; while it is null OnPlay returns at once.
        /// </summary>
        public AudioSource _AudioSource;
        /// <summary>
        /// Filled only from the loader's event, so it stays null until a load finishes while this
        /// entry is enabled.
        /// </summary>
        public AudioClip clip;
        #region Load Music
        private void OnEnable()
        {
            // Subscribing on enable and leaving on disable means a hidden entry misses loads made
            // while it is hidden. Every enabled entry takes the clip of any load the loader
            // finishes, whichever entry started it.
            MonoSingleton<MusicLoader>.Instance.OnMusicFileLoaded += OnMusicLoaded;
        }
        private void OnDisable()
        {
            MonoSingleton<MusicLoader>.Instance.OnMusicFileLoaded -= OnMusicLoaded;
        }
        private void OnMusicLoaded()
        {
            clip = MonoSingleton<MusicLoader>.Instance.loadedAudioClip;
        }
        #endregion
        // 由檔案窗口選擇檔案用
        private IEnumerator SelectFile(string[] paths)
        {
            yield return null;

            if (paths != null && paths.Length > 0)
            {
                string absoluteFilePath = paths[0];
                using (UnityWebRequest www = UnityWebRequest.Get(absoluteFilePath))
                {
                    // 等待檔案讀取完成
                    yield return www.SendWebRequest();

                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        // 取得檔案內容
                        byte[] fileBytes = www.downloadHandler.data;

                        // 將檔案內容轉換為字串
                        string fileContent = System.Text.Encoding.UTF8.GetString(fileBytes);

                        if (fileContent != null)
                        {
                            yield return null;

                        }
                    }
                }
            }
        }

        #region 音源
        // Load audio
        public void LoadAudioFile(nfd.NfdResult r, string ClipPath, string[] paths)
        {
            // Loading is handed to the loader, and the clip comes back later through
            // OnMusicLoaded. For a path ending in song.wav, the clip is named "song_Voice" and the
            // label reads "AudioFile:song". Any other result, such as a cancelled dialog, changes
            // nothing.
            if (r == nfd.NfdResult.NFD_OKAY)
            {
                MonoSingleton<MusicLoader>.Instance.LoadMusic(ClipPath,  Path.GetFileNameWithoutExtension(ClipPath) + "_Voice", 0);
                AudioFileName.text = "AudioFile:" + Path.GetFileNameWithoutExtension(ClipPath);
            }


        }
        #endregion
        public void OnPlay()
        {
            // Without a finished load or a prior Init there is nothing to play, and the button
            // sprite is left as it is.
            if (clip == null) return;
            if (_AudioSource == null) return;

            _AudioSource.clip = clip;


            _AudioSource.Play();

            StopCoroutine(ChangePlayerBtnImg());
            StartCoroutine(ChangePlayerBtnImg());
        }

        /// <summary>
        /// Shows the stop sprite for as long as the source is playing, and the play sprite once it
        /// stops.
        /// </summary>
        IEnumerator ChangePlayerBtnImg()
        {
            PlayButtonImage.sprite = PlayButtonStateStop;

            // Checked once per frame. The sprite returns to play as soon as the source stops
            // playing, whether the clip ended or the source was stopped.
            while (_AudioSource.isPlaying)
            {
                yield return null;
            }

            PlayButtonImage.sprite = PlayButtonStatePlay;
        }


        void Start()
        {
        }

        public void Init(AudioSource _AudioSource)
        {
            // Must run once before the panel is used, and after MotionSyncController is set. It
            // stores the source for OnPlay and attaches every listener.
            this._AudioSource = _AudioSource;

            #region 監聽監聽滑鼠輸入滾輪值
            // BlendRatio
            BlendRatioSlider.onValueChanged.AddListener((v) =>
            {
                SliderValueChanged(BlendRatioSlider, BlendRatioInputField, v);
                MotionSyncController.MotionSyncData.Settings[0].PostProcessing.BlendRatio = v;
            });

            BlendRatioInputField.onValueChanged.AddListener(delegate (string value)
            {
                if (float.TryParse(value, out var currentValue))
                {
                    // The float overload clamps to the slider's range and moves the slider, which
                    // then runs the slider listener above. For example, typing 1.7 with a 0..1
                    // slider stores 1.
                    currentValue = InputFieldValueChanged(BlendRatioSlider, BlendRatioInputField, currentValue, BlendRatioSlider.minValue, BlendRatioSlider.maxValue);
                    MotionSyncController.MotionSyncData.Settings[0].PostProcessing.BlendRatio = currentValue;
                }
            });
            // SampleRate
            SampleRateSlider.onValueChanged.AddListener((v) =>
            {
                // The int cast picks the int overload, which always rewrites the text. A slider at
                // 22050.6 shows "22050", while the setting receives v itself.
                SliderValueChanged(SampleRateSlider, SampleRateInputField, (int)v);
                MotionSyncController.MotionSyncData.Settings[0].PostProcessing.SampleRate = v;
            });

            SampleRateInputField.onValueChanged.AddListener(delegate (string value)
            {
                if (int.TryParse(value, out var currentValue))
                {
                    // The float maximum makes this call use the float overload, so the clamp works
                    // in floats and the result is cast back to int. For example, 99999 with a
                    // maximum of 48000 stores 48000.
                    currentValue = (int)InputFieldValueChanged(SampleRateSlider, SampleRateInputField, currentValue, (int)SampleRateSlider.minValue, SampleRateSlider.maxValue);
                    MotionSyncController.MotionSyncData.Settings[0].PostProcessing.SampleRate = currentValue;
                }
            });
            // Smoothing
            SmoothingSlider.onValueChanged.AddListener((v) =>
            {
                SliderValueChanged(SmoothingSlider, SmoothingInputField, (int)v);
                // Stored truncated, so a slider at 3.9 gives a smoothing of 3.
                MotionSyncController.MotionSyncData.Settings[0].PostProcessing.Smoothing = (int)v;
            });

            SmoothingInputField.onValueChanged.AddListener(delegate (string value)
            {
                if (int.TryParse(value, out var currentValue))
                {
                    currentValue = (int)InputFieldValueChanged(SmoothingSlider, SmoothingInputField, currentValue, (int)SmoothingSlider.minValue, SmoothingSlider.maxValue);
                    MotionSyncController.MotionSyncData.Settings[0].PostProcessing.Smoothing = currentValue;
                }
            });
            // EmphasisLevel
            EmphasisSlider.onValueChanged.AddListener((v) =>
            {
                SliderValueChanged(EmphasisSlider, EmphasisInputField, v);
                MotionSyncController.MotionSyncData.Settings[0].EmphasisLevel = v;
            });

            EmphasisInputField.onValueChanged.AddListener(delegate (string value)
            {
                if (int.TryParse(value, out var currentValue))
                {
                    currentValue = InputFieldValueChanged(EmphasisSlider, EmphasisInputField, currentValue, 0, 1);
                    MotionSyncController.MotionSyncData.Settings[0].EmphasisLevel = currentValue;
                }
            });
            #endregion
            // 設定一開始預設值
            BlendRatioSlider.value = MotionSyncController.MotionSyncData.Settings[0].PostProcessing.BlendRatio;
            // The listeners are already attached, so each of these assignments, the blend ratio
            // one above included, fills its text field and writes back to the setting, but only
            // when it changes the slider value. The slider clamps to its range, so a stored value
            // outside it is replaced in the setting by the nearest bound.
            SampleRateSlider.value = MotionSyncController.MotionSyncData.Settings[0].PostProcessing.SampleRate;
            SmoothingSlider.value = MotionSyncController.MotionSyncData.Settings[0].PostProcessing.Smoothing;
            EmphasisSlider.value = MotionSyncController.MotionSyncData.Settings[0].EmphasisLevel;
        }
        #region BlendRatio
        /// <summary>
        /// Shows two decimals unless useInt is set, for example 0.5 is shown as "0.50"; text that
        /// already reads the value (being typed, e.g. "0.125") stays as it is.
        /// </summary>
        private float SliderValueChanged(Slider slider, InputField inputField, float currentValue, bool useInt = false)
        {
            if (useInt) inputField.text = Mathf.RoundToInt(currentValue).ToString();
            else if (!float.TryParse(inputField.text, out var shown) || shown != currentValue) inputField.text = currentValue.ToString("F2");

            return currentValue;
        }
        /// <summary>
        /// Chosen when the caller passes an int, as the sample rate and smoothing listeners do; it
        /// writes the text unconditionally.
        /// </summary>
        private int SliderValueChanged(Slider slider, InputField inputField, int currentValue)
        {
            inputField.text = currentValue.ToString();

            return currentValue;
        }

        /// <summary>
        /// The text is rewritten only when clamping changed the value, so partly typed text such as
        /// "0." stays as typed. Rewriting it raises onValueChanged again; the value is already
        /// clamped, so the repeat call leaves the text.
        /// </summary>
        private float InputFieldValueChanged(Slider slider, InputField inputField, float currentValue, float clampMinValue, float clampMaxValue)
        {
            // Example with a 0..1 range: "2" becomes 1 and the text is rewritten to "1", while
            // "0.4" stays as typed.
            currentValue = Mathf.Clamp(currentValue, clampMinValue, clampMaxValue);

            if (!float.TryParse(inputField.text, out var typed) || typed != currentValue) inputField.text = currentValue.ToString();




            // If this changes the slider, the slider's listener runs too and writes the same value
            // into the setting.
            slider.value = currentValue;

            return currentValue;
        }
        /// <summary>
        /// Used only when the value and both bounds are int; it rewrites the text even when nothing
        /// was clamped.
        /// </summary>
        private int InputFieldValueChanged(Slider slider, InputField inputField, int currentValue, int clampMinValue, int clampMaxValue)
        {
            currentValue = Mathf.Clamp(currentValue, clampMinValue, clampMaxValue);

            inputField.text = currentValue.ToString();

            slider.value = currentValue;

            return currentValue;
        }
        #endregion


        #region Event程
        void OnBlendRatioSliderValueChanged()
        {

        }
        // 輸入框數值改變的方法
        void OnBlendRatioFieldValueChanged()
        {

        }
        void OnSampleRateSliderValueChanged()
        {

        }
        // 輸入框數值改變的方法
        void OnSampleRateFieldValueChanged()
        {

        }

        void OnSmoothingSliderValueChanged()
        {

        }
        // 輸入框數值改變的方法
        void OnSmoothingFieldValueChanged()
        {

        }
        void OnEmphasisSliderValueChanged()
        {

        }
        // 輸入框數值改變的方法
        void OnEmphasisFieldValueChanged()
        {

        }

        #endregion
    }
}
