/*
 * Adds optional breathing and automatic eye blinking to each model the viewer loads, switched by
 * two UI toggles, and stores or restores the toggle states through the viewer. On each new model
 * both toggles are first made off and non-interactive. Each is then made interactive and switched
 * on only when the model supports its effect. Switching a toggle fires its handler, which enables
 * or disables the component it drives. Restored states reach only toggles that are interactive for
 * the current model.
 */
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework;
using Live2D_5.Cubism.Framework.HarmonicMotion;
using Live2D_5.Cubism.Viewer.Gems.Animating;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.Gems
{
    public class CubismGemAutoEffectController : MonoBehaviour
    {
        #region Serializable Field

        [SerializeField]
        public GameObject ViewerObject;

        [SerializeField]
        public Toggle EyeBlink;

        [SerializeField]
        public Toggle Breath;

        public GameObject ControlUI;

        #endregion

        #region Serializable Type
        [Serializable]
        private struct SerializableStates
        {
            #region Serializable Field

            [SerializeField]
            public bool EnabledHarmonicMotionController;

            [SerializeField]
            public bool EnabledEyeBlinkController;

            #endregion
        }

        #endregion

        #region Private Property

        private CubismViewer Viewer { get; set; }

        private CubismHarmonicMotionController HarmonicMotionController { get; set; }

        private CubismEyeBlinkController EyeBlinkController { get; set; }

        private CubismAutoEyeBlinkInput AutoBlinkInput { get; set; }

        #endregion

        #region Private Method

        /// <summary>
        /// Does nothing before a model with an eye blink controller has been set up, since only
        /// that setup assigns AutoBlinkInput.
        /// </summary>
        private void EyeBlinkToggleChanged(Boolean value)
        {
            if (AutoBlinkInput != null)
            {
                AutoBlinkInput.enabled = value;
                // Open, as the input stopped mid-blink would leave the eyes where it was.
                EyeBlinkController.EyeOpening = 1.0f;
            }
        }

        private void BreathToggleChanged(Boolean value)
        {
            if (HarmonicMotionController != null)
            {
                HarmonicMotionController.enabled = value;
            }
        }

        /// <summary>
        /// Looks for ParamBreath, then PARAM_BREATH. When one is found, that parameter gets a
        /// centric harmonic motion parameter, and the model gets an overriding harmonic motion
        /// controller with one channel at timescale 1. Switching the toggle on from off fires
        /// BreathToggleChanged, which enables that controller.
        /// </summary>
        private void TryInitializeBreath()
        {
            Breath.interactable = false;
            Breath.isOn = false;

            var breathParameter = Viewer.Model.Parameters.FindById("ParamBreath");
            if (breathParameter == null)
            {
                breathParameter = Viewer.Model.Parameters.FindById("PARAM_BREATH");
            }

            if (breathParameter != null)
            {
                var harmonicMotionParameter = breathParameter.gameObject.AddComponent<CubismHarmonicMotionParameter>();
                HarmonicMotionController = Viewer.Model.gameObject.AddComponent<CubismHarmonicMotionController>();

                harmonicMotionParameter.Direction = CubismHarmonicMotionDirection.Centric;
                HarmonicMotionController.BlendMode = CubismParameterBlendMode.Override;
                HarmonicMotionController.ChannelTimescales = new float[] { 1.0f };

                Breath.interactable = true;
                Breath.isOn = true;
            }
        }

        /// <summary>
        /// Uses an eye blink controller the model already has and adds none of its own. It adds
        /// only the automatic blink input beside it and sets the controller to multiply.
        /// </summary>
        private void TryInitializeEyeBlink()
        {
            EyeBlink.interactable = false;
            EyeBlink.isOn = false;

            EyeBlinkController = Viewer.Model.gameObject.GetComponent<CubismEyeBlinkController>();

            if (EyeBlinkController != null)
            {
                AutoBlinkInput = Viewer.Model.gameObject.AddComponent<CubismAutoEyeBlinkInput>();
                if (AutoBlinkInput != null)
                {
                    EyeBlinkController.BlendMode = CubismParameterBlendMode.Multiply;

                    EyeBlink.interactable = true;
                    EyeBlink.isOn = true;
                }
            }
        }

        /// <summary>
        /// Both setups reset their toggles first, so a model lacking an effect shows it off even if
        /// the previous model had it.
        /// </summary>
        private void OnNewModel(CubismViewer sender, CubismModel model)
        {
            TryInitializeBreath();
            TryInitializeEyeBlink();

            model.gameObject.AddComponent<BoxCollider2D>();
            var rightClickModel = model.gameObject.AddComponent<RightClickModel>();
            rightClickModel.ControlUI = ControlUI;
        }

        /// <summary>
        /// Returns null only when both toggles are missing, and a toggle that is not interactive
        /// leaves its flag false. Example: breath on and blink unavailable stores true for the
        /// harmonic motion flag and false for eye blink.
        /// </summary>
        private void OnStoreStates(CubismViewer sender, out object target, Boolean isPackaging)
        {
            if (EyeBlink == null && Breath == null)
            {
                target = null;
            }
            else
            {
                var states = new SerializableStates();
                if (EyeBlink != null && EyeBlink.interactable)
                {
                    states.EnabledEyeBlinkController = EyeBlink.isOn;
                }

                if (Breath != null && Breath.interactable)
                {
                    states.EnabledHarmonicMotionController = Breath.isOn;
                }

                target = states;
            }
        }

        /// <summary>
        /// The isOn changes fire the toggle handlers, so restored flags switch the components
        /// themselves.
        /// </summary>
        private void OnLoadStates(CubismViewer sender, object states)
        {
            if (states != null)
            {
                var myStates = (SerializableStates)states;
                EyeBlink.isOn = EyeBlink.interactable && myStates.EnabledEyeBlinkController;
                Breath.isOn = Breath.interactable && myStates.EnabledHarmonicMotionController;
            }
        }

        #endregion

        #region Unity Event Handling

        /// <summary>
        /// Listeners are added before any model arrives, so the toggle changes made during model
        /// setup already reach the handlers.
        /// </summary>
        private void Awake()
        {
            EyeBlink.onValueChanged.AddListener(EyeBlinkToggleChanged);
            Breath.onValueChanged.AddListener(BreathToggleChanged);

            if (ViewerObject == null)
            {
                ViewerObject = GameObject.Find("GameObject");
            }

            Viewer = ViewerObject.GetComponent<CubismViewer>();
            Viewer.OnNewModel += OnNewModel;
            Viewer.SetStatesHandler(OnStoreStates, OnLoadStates, typeof(SerializableStates));
        }

        #endregion

    }
}
