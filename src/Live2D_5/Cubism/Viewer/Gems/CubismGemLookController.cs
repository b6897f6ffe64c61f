/*
 * Builds a scrollable list with one row per parameter of the loaded model. Each row can attach a
 * look parameter to its model parameter, with a chosen source axis, weight and reversed sign. A
 * look controller added to the model drives these look parameters toward one shared target object.
 * Rows are built when a model arrives while the panel is active, or else later by OnEnable,
 * OnStoreStates or OnLoadStates. Each row's UI references and its stored values live together in
 * _serializableStates.Items, and the row handlers keep the stored values in step with the
 * components they change.
 */
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework.LookAt;
using Live2D_5.Cubism.Framework;
using Live2D_5.Cubism.Viewer.Look;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.Gems
{
    public class CubismGemLookController : MonoBehaviour
    {
        #region Serializable Field

        [SerializeField]
        public GameObject ViewerObject;

        [SerializeField]
        public GameObject ItemRootObject;

        [SerializeField]
        public GameObject ItemPrefab;

        [SerializeField]
        public GameObject LookTargetPrefab;

        [SerializeField]
        public Button ResetButton;

        [SerializeField]
        public Toggle EnableToggle;

        #endregion

        #region Serializable Type

        /// <summary>
        /// Live references, which are not stored, sit beside their stored copies. The stored
        /// parameter name is the key that matches rows when states are loaded.
        /// </summary>
        [Serializable]
        private struct ItemData
        {
            [NonSerialized]
            public CubismParameter Parameter;

            [NonSerialized]
            public Toggle LookAt;

            [NonSerialized]
            public Toggle ParameterReverse;

            [NonSerialized]
            public Text ParameterName;

            [NonSerialized]
            public Dropdown SourceAxis;

            [NonSerialized]
            public InputField Weight;

            [SerializeField]
            public string SerializableParameterName;

            [SerializeField]
            public bool SerializableLookAt;

            [SerializeField]
            public bool SerializableParameterReverse;

            [SerializeField]
            public int SerializableSourceAxis;

            [SerializeField]
            public float SerializableWeight;
        }

        [Serializable]
        private struct SerializableStates
        {
            [SerializeField]
            public ItemData[] Items;

            [SerializeField]
            public Boolean Enabled;
        }

        #endregion

        #region Private Field

        /// <summary>
        /// Handed to the viewer as the stored state, so it carries the rows' stored values and the
        /// enabled flag.
        /// </summary>
        [SerializeField]
        private SerializableStates _serializableStates;

        #endregion

        #region Private Property

        /// <summary>CubismViewer的參照</summary>
        private CubismViewer Viewer
        {
            get;
            set;
        }

        /// <summary>視線目標的實體</summary>
        private GameObject LookTarget
        {
            get;
            set;
        }

        private CubismLookController Controller
        {
            get;
            set;
        }

        #region _serializableStates

        private ItemData[] Items
        {
            get { return _serializableStates.Items; }
            set { _serializableStates.Items = value; }
        }

        /// <summary>
        /// Reads the controller when one exists, otherwise the stored flag. The setter writes both,
        /// so before the first model only the stored flag changes.
        /// </summary>
        private Boolean Enabled
        {
            get
            {
                return Controller == null ? _serializableStates.Enabled : Controller.enabled;
            }
            set
            {
                if (Controller != null)
                {
                    Controller.enabled = value;
                }
                _serializableStates.Enabled = value;
            }
        }

        #endregion

        #endregion
        #region Private Field

        /// <summary>
        /// True once rows exist for the current model; OnNewModel clears it when the panel is
        /// inactive so that OnEnable, or a store or load of states, builds them later.
        /// </summary>
        private bool isPopluate = false;
        #endregion
        #region Event handandling 


        public Toggle simpleLookAround;

        #endregion
        #region UI event handle 
        /// <summary>
        /// Turning on adds a look parameter and replays axis, weight and reverse onto it. Turning off
        /// uses DestroyImmediate so that Refresh no longer sees the component in this frame.
        /// </summary>
        private void LookAtToggleChanged(Int32 index, Boolean value)
        {
            var lookParameter = Items[index].Parameter.gameObject.GetComponent<CubismLookParameter>();

            if (value)
            {
                if (lookParameter == null)
                {
                    Items[index].Parameter.gameObject.AddComponent<CubismLookParameter>();
                }
                // The three handlers only act once a look parameter exists, so they run after it
                // is added and apply the row's current axis, weight and sign.
                SourceAxisDropdownChanged(index, Items[index].SourceAxis.value);
                WeightInputFieldChanged(index, Items[index].Weight.text);
                ParameterReverseToggleChanged(index, Items[index].ParameterReverse.isOn);
            }
            else
            {
                DestroyImmediate(lookParameter);
            }
            Controller.Refresh();
            // The stored look-at flag follows the toggle whether or not a component was added or
            // removed.
            Items[index].SerializableLookAt = value;
        }

        /// <summary>
        /// Flips only the sign of Factor and keeps its size: a factor of 30 becomes -30 when
        /// reversed and 30 again when cleared. A row without a look parameter changes nothing, not
        /// even its stored flag.
        /// </summary>
        private void ParameterReverseToggleChanged(Int32 index, Boolean value)
        {
            var lookParameter = Items[index].Parameter.gameObject.GetComponent<CubismLookParameter>();

            if (lookParameter != null)
            {
                var weight = Mathf.Abs(lookParameter.Factor);

                if (value)
                {
                    lookParameter.Factor = weight * -1.0f;
                }
                else
                {
                    lookParameter.Factor = weight;
                }
                Items[index].SerializableParameterReverse = value;
            }
        }

        /// <summary>
        /// The dropdown index is cast straight to CubismLookAxis, so the dropdown options must
        /// follow the enum's order.
        /// </summary>
        private void SourceAxisDropdownChanged(Int32 index, Int32 value)
        {
            var lookParameter = Items[index].Parameter.gameObject.GetComponent<CubismLookParameter>();

            if (lookParameter != null)
            {
                lookParameter.Axis = (CubismLookAxis)value;
                Items[index].SerializableSourceAxis = value;
            }
        }


        /// <summary>
        /// Runs when editing ends, and the text must parse as a float. Example: typing -30 with
        /// reverse off gives Factor 30 and stores -30.
        /// </summary>
        private void WeightInputFieldChanged(Int32 index, String value)
        {
            var lookParameter = Items[index].Parameter.gameObject.GetComponent<CubismLookParameter>();

            if (lookParameter != null)
            {
                // The factor takes the magnitude and the row's reverse sign, while the saved weight
                // keeps the typed sign; a typed negative weight is not a reversal.
                lookParameter.Factor = Mathf.Abs(Single.Parse(value)) * (Items[index].ParameterReverse.isOn ? -1.0f : 1.0f);
                Items[index].SerializableWeight = Single.Parse(value);
            }
        }


        /// <summary>
        /// Reapplies the default row choices without rebuilding the rows.
        /// </summary>
        private void ResetButtonClicked()
        {
            InitializeParameters();
        }

        private void EnableToggleChanged(Boolean value)
        {
            Enabled = value;
        }

        #endregion

        #region Private Method
        /// <summary>
        /// Builds the rows skipped while the panel was hidden. When no controller exists yet but
        /// the viewer has a model, a controller is added first; with no model nothing is built.
        /// </summary>
        private void OnEnable()
        {
            simpleLookAround.isOn = false;
            if (Controller != null && !isPopluate)
            {
                PopluateData();
                isPopluate = true;
            }

            if (!isPopluate)
            {
                if (Viewer.Model != null)
                {
                    Controller = Viewer.Model.gameObject.AddComponent<CubismLookController>();
                    PopluateData();
                    isPopluate = true;
                }
            }
        }

        /// <summary>
        /// Each model gets its own look controller, enabled to match the enable toggle as it
        /// stands.
        /// </summary>
        private void OnNewModel(CubismViewer sender, CubismModel model)
        {
            Controller = Viewer.Model.gameObject.AddComponent<CubismLookController>();
            Controller.enabled = EnableToggle.isOn;
            if (this.gameObject.activeInHierarchy)
            {
                PopluateData();
                isPopluate = true;
            }
            else
            {
                isPopluate = false;
            }
        }

        /// <summary>
        /// Rows must exist before InitializeParameters, which indexes them by parameter position.
        /// Every model's controller is aimed at the same target object made in Awake.
        /// </summary>
        private void PopluateData()
        {
            if (Controller != null)
            {
                Controller.BlendMode = CubismParameterBlendMode.Additive;
                Controller.Target = LookTarget;
                InitializeItems();
                InitializeParameters();
            }
        }


        /// <summary>
        /// Rows not built for the open model are built first, as when the panel is shown.
        /// </summary>
        private void OnStoreStates(CubismViewer sender, out object target, Boolean isPackaging)
        {
            if (Controller != null && !isPopluate)
            {
                PopluateData();
                isPopluate = true;
            }
            target = _serializableStates;
        }

        /// <summary>
        /// Saved rows are matched to current rows by parameter name. Saved rows with no match are
        /// ignored, and unmatched current rows keep their values. Setting the UI values fires the
        /// handlers that apply them. Rows not built for the open model are built first, as when the
        /// panel is shown; without a model only Enabled is loaded.
        /// </summary>
        private void OnLoadStates(CubismViewer sender, object states)
        {
            var myStates = (SerializableStates)states;
            EnableToggle.isOn = myStates.Enabled;
            if (Controller != null && !isPopluate)
            {
                PopluateData();
                isPopluate = true;
            }
            if (Items == null)
            {
                return;
            }

            for (int i = 0; i < Items.Length; ++i)
            {
                // The first saved row with the same name wins. Look-at is restored first, so the
                // look parameter exists when the axis and reverse handlers fire.
                for (int j = 0; j < myStates.Items.Length; ++j)
                {
                    if (Items[i].SerializableParameterName == myStates.Items[j].SerializableParameterName)
                    {
                        Items[i].LookAt.isOn = myStates.Items[j].SerializableLookAt;
                        Items[i].SourceAxis.value = myStates.Items[j].SerializableSourceAxis;
                        Items[i].Weight.text = myStates.Items[j].SerializableWeight.ToString();
                        Items[i].ParameterReverse.isOn = myStates.Items[j].SerializableParameterReverse;

                        // Setting the input text does not raise onEndEdit, so the saved weight
                        // reaches the factor through a direct call.
                        WeightInputFieldChanged(i, myStates.Items[j].SerializableWeight.ToString());//更新
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Indexes rows by model parameter position, as InitializeItems lays them out. The listed
        /// horizontal ids get axis X and the vertical ones axis Y. Both groups take the parameter's
        /// maximum as weight and are switched on, so LookAtToggleChanged adds the look parameter
        /// and applies those values. Example: ParamAngleX with maximum 30 gets axis X, weight 30
        /// and look-at on. Every other parameter gets axis X and its maximum but stays off.
        /// </summary>
        void InitializeParameters()
        {
            var parameters = Viewer.Model.Parameters;

            for (int i = 0; i < parameters.Length; ++i)
            {
                var parameter = parameters[i];
                // Off first, so that a row turned on again takes its axis, weight and sign afresh.
                Items[i].ParameterReverse.isOn = false;
                Items[i].LookAt.isOn = false;

                if (parameter.Id == "ParamAngleX" || parameter.Id == "PARAM_ANGLE_X" ||
                    parameter.Id == "ParamEyeBallX" || parameter.Id == "PARAM_EYE_BALL_X" ||
                    parameter.Id == "ParamBodyAngleX" || parameter.Id == "PARAM_BODY_ANGLE_X")
                {
                    Items[i].SourceAxis.value = (Int32)CubismLookAxis.X;
                    Items[i].Weight.text = Items[i].Parameter.MaximumValue.ToString();
                    Items[i].LookAt.isOn = true;
                }
                else if (parameter.Id == "ParamAngleY" || parameter.Id == "PARAM_ANGLE_Y" ||
                         parameter.Id == "ParamEyeBallY" || parameter.Id == "PARAM_EYE_BALL_Y" ||
                         parameter.Id == "ParamBodyAngleY" || parameter.Id == "PARAM_BODY_ANGLE_Y")
                {
                    Items[i].SourceAxis.value = (Int32)CubismLookAxis.Y;
                    Items[i].Weight.text = Items[i].Parameter.MaximumValue.ToString();
                    Items[i].LookAt.isOn = true;
                }
                else
                {
                    Items[i].SourceAxis.value = (Int32)CubismLookAxis.X;
                    Items[i].Weight.text = Items[i].Parameter.MaximumValue.ToString();
                    Items[i].LookAt.isOn = false;
                }
            }
        }

        /// <summary>
        /// Rows are recognized by their CubismViewerLookParameter component.
        /// </summary>
        private void ClearAllItems()
        {
            // The rows of a hidden panel (states stored or loaded meanwhile) are found too; an
            // inactive row template under the root is kept.
            var viewerLookParameters = ItemRootObject.gameObject.GetComponentsInChildren<CubismViewerLookParameter>(true);

            foreach (var parameter in viewerLookParameters)
            {
                if (parameter.gameObject.activeSelf)
                {
                    UnityEngine.Object.DestroyImmediate(parameter.gameObject);
                }
            }
        }

        /// <summary>
        /// Rebuilds one row per model parameter from the prefab, each placed one row height below
        /// the last: with a 40-unit-high prefab, row 3 sits 120 below the prefab's position. The
        /// shown name is looked up in Viewer.CdiJson: if the parameter's name is among its ids, the
        /// entry at the same index of its names is used, otherwise the parameter's name. Listeners
        /// are added last, so setting the initial UI values fires no handler.
        /// </summary>
        private void InitializeItems()
        {
            var parameters = Viewer.Model.Parameters;
            ClearAllItems();
            Items = new ItemData[parameters.Length];

            var itemSize = ItemPrefab.GetComponent<RectTransform>().sizeDelta;
            // Items must be allocated first, as the height comes from its length.
            AdjustPanelAndViewSize(itemSize);

            var cdiParameterIds = Viewer.CdiJson == null ? null : Viewer.CdiJson.ParameterIds;
            var cdiParameterNames = Viewer.CdiJson == null ? null : Viewer.CdiJson.ParameterNames;

            for (int i = 0; i < Items.Length; ++i)
            {
                var item = Instantiate(ItemPrefab, ItemRootObject.transform);
                item.SetActive(true);
                var itemPos = item.transform.localPosition;
                itemPos.y = item.transform.localPosition.y - (itemSize.y * i);
                item.transform.localPosition = itemPos;

                var viewerLookParameter = item.GetComponent<CubismViewerLookParameter>();

                Items[i].Parameter = parameters[i];
                Items[i].LookAt = item.transform.Find("LookAt").GetComponent<Toggle>();
                Items[i].ParameterReverse = item.transform.Find("ParameterReverse").GetComponent<Toggle>();
                Items[i].ParameterName = item.transform.Find("ParameterName").GetComponent<UnityEngine.UI.Text>();
                Items[i].SourceAxis = item.transform.Find("SourceAxis").GetComponent<UnityEngine.UI.Dropdown>();
                Items[i].Weight = item.transform.Find("Weight").GetComponent<InputField>();
                Items[i].LookAt.isOn = false;
                Items[i].ParameterReverse.isOn = false;
                var cdiParameterName = "";
                if (cdiParameterIds != null && cdiParameterNames != null)
                {
                    int index = Array.IndexOf(cdiParameterIds, parameters[i].name);
                    if (index >= 0)
                    {
                        cdiParameterName = cdiParameterNames[index];
                        if (viewerLookParameter != null)
                        {
                            viewerLookParameter.ParameterId = cdiParameterIds[index];
                            viewerLookParameter.ParameterName = cdiParameterName;
                        }
                    }
                }
                Items[i].ParameterName.text = String.IsNullOrEmpty(cdiParameterName) ? parameters[i].name : cdiParameterName;
                Items[i].SourceAxis.value = (Int32)CubismLookAxis.X;
                Items[i].Weight.text = "1.0";
                Items[i].SerializableLookAt = false;
                Items[i].SerializableParameterReverse = false;
                Items[i].SerializableParameterName = parameters[i].name;
                Items[i].SerializableSourceAxis = (Int32)CubismLookAxis.X;
                Items[i].SerializableWeight = Single.Parse("1.0");

                var closureIndex = i;

                // closureIndex gives each listener its own copy of the row index, since the for
                // loop variable is shared by all iterations.
                Items[i].LookAt.onValueChanged.AddListener((arg0) => LookAtToggleChanged(closureIndex, arg0));
                Items[i].ParameterReverse.onValueChanged.AddListener((arg0) => ParameterReverseToggleChanged(closureIndex, arg0));
                Items[i].SourceAxis.onValueChanged.AddListener((arg0) => SourceAxisDropdownChanged(closureIndex, arg0));
                Items[i].Weight.onEndEdit.AddListener((arg0) => WeightInputFieldChanged(closureIndex, arg0));
            }
        }

        /// <summary>
        /// Sets the row root and its parent to the rows' total height and keeps their widths.
        /// Example: 50 rows of 40 units give 2000.
        /// </summary>
        private void AdjustPanelAndViewSize(Vector2 itemSize)
        {
            var totalHeight = itemSize.y * Items.Length;

            var ItemRootRect = ItemRootObject.GetComponent<RectTransform>();
            var ViewRect = ItemRootObject.transform.parent.GetComponent<RectTransform>();

            ItemRootRect.sizeDelta = new Vector2(ItemRootRect.sizeDelta.x, totalHeight);
            ViewRect.sizeDelta = new Vector2(ViewRect.sizeDelta.x, totalHeight);
        }

        #endregion

        #region Unity Event Handling

        /// <summary>
        /// Controller is still null here, so EnableToggleChanged(true) only sets the stored flag
        /// and leaves the toggle unchanged. The look target is instantiated once and reused for
        /// every model.
        /// </summary>
        private void Awake()
        {
            if (ViewerObject == null)
            {
                ViewerObject = GameObject.Find("GameObject");
            }


            Viewer = ViewerObject.GetComponent<CubismViewer>();
            Viewer.OnNewModel += OnNewModel;
            Viewer.SetStatesHandler(OnStoreStates, OnLoadStates, typeof(SerializableStates));


            ResetButton.onClick.AddListener(ResetButtonClicked);
            EnableToggle.onValueChanged.AddListener(EnableToggleChanged);
            EnableToggleChanged(true);


            LookTarget = Instantiate(LookTargetPrefab);
        }

        #endregion
    }
}
