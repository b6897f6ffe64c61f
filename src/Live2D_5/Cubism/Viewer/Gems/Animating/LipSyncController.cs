/*
 * Drives a Live2D model's mouth from a chosen microphone. Start finds the viewer, seeds the
 * sliders and subscribes OnNewModel, which gives each loaded model a mouth controller, an audio
 * mouth input reading the shared audioSource, and mouth parameters. Choosing a dropdown entry ends
 * the old recording and starts a coroutine that records the new device into that audio source.
 * Slider handlers push gain and smoothing into the most recently wired input, and a mixer toggle
 * makes the microphone audio audible or near-silent.
 */
using JetBrains.Annotations;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework;
using Live2D_5.Cubism.Framework.MouthMovement;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.Gems.Animating
{
    public sealed class LipSyncController : MonoBehaviour
    {
        /// <summary>
        /// Child transforms of a model whose name matches one of these get a CubismMouthParameter
        /// in OnNewModel.
        /// </summary>
        private string[] mouthParams = new string[] { "ParamMouthOpenY", "ParamMouthOpen", "PARAM_MOUTH_OPEN_Y" };

        /// <summary>
        /// The gain slider shows a tenth of this value; for example, 6.5 appears as 0.65, and
        /// LipsyncGainChanged multiplies by 10 to map it back.
        /// </summary>
        private float lipsyncGain = 6.5f;
        private float lipsyncSmoothing = 0.25f;
        /// <summary>
        /// "-" means no microphone. Lip sync is turned off for it, and Microphone.End is called
        /// with it before the first real device starts.
        /// </summary>
        private string activeMicrophoneName = "-";

        private bool audioOn;
        private const int AUDIO_ON_DB = -5;
        private const int AUDIO_OFF_DB = -80;

        public Dropdown lipSyncDropdown;
        private CubismMouthController mouthController;
        private CubismAudioMouthInput mouthInput;
        public AudioSource audioSource;
        public AudioMixer masterMixer;
        public Slider LipsyncGainSlider;
        public Slider LipsyncSmoothingSlider;
        [SerializeField]
        public CubismViewer Viewer;
        public Toggle micoPhoto;
        void Start()
        {
            Viewer = GameObject.Find("GameObject").GetComponent<CubismViewer>();


            if (Viewer == null)
            {
                Debug.LogWarning("Not attached to viewer!");
                return;
            }


            LipsyncGainSlider.value = lipsyncGain /10 ;
            LipsyncSmoothingSlider.value = lipsyncSmoothing;

            // Models loaded before this subscription are not wired for lip sync.
            Viewer.OnNewModel += OnNewModel;

        }
        void Update()
        {
        }
        void OnNewModel(CubismViewer sender, CubismModel model)
        {
            // An existing controller is reused; otherwise one is added.
            if (!model.gameObject.TryGetComponent<CubismMouthController>(out mouthController))
            {
                mouthController = model.gameObject.AddComponent<CubismMouthController>();
            }

            mouthController.BlendMode = CubismParameterBlendMode.Override;
            // A new input is added on every call, and only the latest is kept, so later slider
            // changes reach only the most recently loaded model.
            mouthInput = (CubismAudioMouthInput)model.gameObject.AddComponent(typeof(CubismAudioMouthInput));
            mouthInput.AudioInput = audioSource;
            mouthInput.Gain = GetLipsyncGain();
            mouthInput.Smoothing = GetLipsyncSmoothing();
            foreach (Transform t in model.GetComponentsInChildren<Transform>())
            {
                if (mouthParams.Contains(t.name))
                {
                    t.gameObject.AddComponent<CubismMouthParameter>();
                }
            }
          
            // The controller starts disabled unless the toggle is on.
            mouthController.enabled = micoPhoto.isOn;
        }

        public void MicrophoneSelectedInDropdown(Dropdown changedDropdown)
        {
            changeToMicrophone(changedDropdown.value);
        }

        public void LipsyncSmoothingChanged(Slider changedSlider)
        {
            lipsyncSmoothing =changedSlider.value ;

            // Before any model has loaded, only the stored value changes; OnNewModel applies it
            // later.
            if (mouthInput != null)
                {
                    mouthInput.Gain = GetLipsyncGain();
                    mouthInput.Smoothing = GetLipsyncSmoothing();
                }
        }
        public void LipsyncGainChanged(Slider changedSlider)
        {

            lipsyncGain = changedSlider.value * 10;


            if (mouthInput != null)
                {
                    mouthInput.Gain = GetLipsyncGain();
                    mouthInput.Smoothing = GetLipsyncSmoothing();
                }
        }

        public float GetLipsyncSmoothing()
        {
            return lipsyncSmoothing;
        }

        public float GetLipsyncGain()
        {
            return lipsyncGain;
        }

        public string GetMicrophoneName()
        {
            return activeMicrophoneName;
        }

        /// <summary>
        /// Flips the mixer's exposed "Volume" between -5 dB (audible) and -80 dB (near silent).
        /// </summary>
        public void ToggleAudioPreview()
        {
            audioOn = !audioOn;
            masterMixer.SetFloat("Volume", (audioOn) ? (float)AUDIO_ON_DB : (float)AUDIO_OFF_DB);
        }

        public void DisableAudioPreview()
        {
            // Acts only when the preview is on, so calling this always leaves it off.
            if (audioOn)
                ToggleAudioPreview();
        }

        public AudioSource GetMicrophoneAudioSource()
        {
            return audioSource;
        }

        private void changeToMicrophone(int newSource)
        {
            // With no devices, the dropdown choice is ignored and the current recording keeps
            // running.
            if (Microphone.devices.Length < 1)
                return;

            // The option's text is used directly as the device name.
            string microphoneName = lipSyncDropdown.options[newSource].text;

            audioSource.Stop(); // not sure if this is needed
            Microphone.End(activeMicrophoneName);

            activeMicrophoneName = microphoneName;

            //change the mouth sync
            if (mouthController != null) mouthController.enabled = !activeMicrophoneName.Equals("-");

            if (microphoneName != "-")
            {
                StartCoroutine(StartPlayback());
            }
        }

        private IEnumerator StartPlayback()
        {
           
            audioSource.Stop(); // not sure if this is needed

            int minfreq, maxfreq;
            Microphone.GetDeviceCaps(activeMicrophoneName, out minfreq, out maxfreq);

            // Records into a looping 100-second clip, so the buffer wraps instead of stopping. Zero
            // caps mean the device takes any rate.
            AudioClip microphoneClip = Microphone.Start(activeMicrophoneName, true, 100, maxfreq > 0 ? maxfreq : 44100);

            // Gives the device time to begin filling the clip before playback starts reading it.
            yield return new WaitForSeconds(0.135f);

            audioSource.clip = microphoneClip;
            audioSource.loop = true;
            audioSource.Play();


            yield return new WaitForEndOfFrame();
        }
    }

}
