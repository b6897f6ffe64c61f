using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.MotionBlending
{
    /// <summary>
    /// One row of the blending panel's motion list, made by CubismViewerBlendingController.OnEnable
    /// (CubismViewerBlendingController:194-220) with the child "IsSelected/Label" showing the motion's
    /// name. Ticking IsSelected queues the motion (BlendingController.AddSelectedMotion(this)),
    /// unticking removes it (RemoveSelectedMotion(this)); moving WeightSlider writes its value into
    /// WeightValue and calls BlendingController.OnWeightValueChanged(this); changing BlendMode calls
    /// OnBlendModeValueChanged(this).
    /// </summary>
    public class CubismViewerBlendingMotionEntry : MonoBehaviour
    {
        /// <summary>The controller of the panel (CubismViewerBlendingController:199).</summary>
        public CubismViewerBlendingController BlendingController;

        /// <summary>The motion3.json path; identifies the motion (CubismViewerBlendingController:201,266,337).</summary>
        public string Motion3JsonPath;

        /// <summary>Queues the motion when on (CubismViewerBlendingController:523).</summary>
        public Toggle IsSelected;

        /// <summary>The motion's weight 0..1 (CubismViewerAnimator:213).</summary>
        public Slider WeightSlider;

        /// <summary>The weight as text (CubismViewerBlendingController:279,455,458).</summary>
        public Text WeightValue;

        /// <summary>0 Overwrite, 1 Additive (CubismViewerAnimator:212; CubismViewerBlendingController:280,434,437).</summary>
        public Dropdown BlendMode;

        /// <summary>
        /// The row's index into the controller's Weights and BlendModes (CubismViewerBlendingController:437,458).
        /// </summary>
        public int Index { get; private set; }

        /// <summary>Sets Index (CubismViewerBlendingController:200).</summary>
        public void SetIndex(int index) => Index = index;

        private void Awake()
        {
            IsSelected.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    BlendingController.AddSelectedMotion(this);
                }
                else
                {
                    BlendingController.RemoveSelectedMotion(this);
                }
            });
            WeightSlider.onValueChanged.AddListener(value =>
            {
                WeightValue.text = value.ToString("0.00");
                BlendingController.OnWeightValueChanged(this);
            });
            BlendMode.onValueChanged.AddListener(value => BlendingController.OnBlendModeValueChanged(this));
        }
    }
}
