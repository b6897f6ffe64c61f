/*
 * Builds a scrollable list with one row per parameter of the viewer's current model, and saves and
 * restores the row values through the viewer's states callbacks. Awake finds the viewer on the
 * object named "GameObject", subscribes to its model-change event and registers OnStoreStates and
 * OnLoadStates. InitializeParameterList destroys the old rows and creates new ones. It runs from
 * OnEnable, from a model change while the panel is visible, and, through OnEnable, from the store
 * and load callbacks when the list is not yet built. The reset button returns rows to their
 * parameter defaults and part opacities to the viewer's stored defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.Parameters
{
    /// <summary>
    /// パラメータを操作する為のコントローラーコンポーネント。
    /// </summary>
    public class CubismViewerParameterController : MonoBehaviour
    {
        #region  Unity Event Handling
        /// <summary>
        /// Looked up by the object name "GameObject", in Awake and again on every OnEnable.
        /// </summary>
        CubismViewer _viewer;

        public CubismViewerAnimator ViewerAnimator;
        /// <summary>
        /// Rows in model parameter order. It is null before the first build and after a build that
        /// stops early; a build without a model keeps the old rows. Reset and load do nothing while
        /// it is null.
        /// </summary>
        CubismViewerParameterEntry[] _parameterEntries;
        public GameObject ViewerParameterEntryPrefab;

        /// <summary>
        /// OnStoreStates collects rows from here, while the build parents them under the "Scroll
        /// View/Viewport/Content" child. Both must be the same transform for saved states to
        /// contain anything.
        /// </summary>
        public Transform content;
        private bool isPopluate;

        /// <summary>
        /// コンポーネントの有効化処理。
        /// </summary>
        private void OnEnable()
        {
            _viewer = GameObject.Find("GameObject").GetComponent<CubismViewer>();

            // isPopluate keeps the list from being rebuilt on every enable; OnNewModel clears it
            // while the panel is hidden, so the next enable, or store or load of states, rebuilds
            // the list.
            if (_viewer != null && _viewer.Model != null && !isPopluate)
            {
                if (ViewerAnimator == null)
                {
                    ViewerAnimator = GameObject.Find("GameObject").GetComponent<CubismViewerAnimator>();
                }

                // viewerが何らかのモデルを参照しておれば、新規モデルの処理を実行する
                if (ViewerAnimator != null)
                {
                    InitializeParameterList();
                }
                // Set even when no animator was found and nothing was built, so later enables skip
                // the build until a model change clears the flag.
                isPopluate = true;
            }
        }

        /// <summary>
        /// モデルが更新された際に呼ばれる処理。
        /// </summary>
        /// <param name="sender">送信元</param>
        private void OnNewModel(CubismViewer sender, Core.CubismModel model)
        {
            if (this.gameObject.activeInHierarchy)
            {
                // モデルの変更を検知したらパラメータ制御のリストを生成し直す
                InitializeParameterList();
                // Unlike OnEnable, this path rebuilds without checking for an animator.
                isPopluate = true;
            }
            else
            {
                isPopluate = false;
            }
        }

        /// <summary>
        /// スクリプトインスタンスの初期化。
        /// </summary>
        private void Awake()
        {
            _viewer = GameObject.Find("GameObject").GetComponent<CubismViewer>();

            if (_viewer != null)
            {
                // viewerにモデル更新通知を登録
                _viewer.OnNewModel += OnNewModel;
                // OnLoadStates casts its input straight to SerializableStates, the type registered
                // here.
                _viewer.SetStatesHandler(OnStoreStates, OnLoadStates, typeof(SerializableStates));
            }
        }

        /// <summary>
        /// Saves one id/value pair for each entry under content, shown or not; with no content or no
        /// entries, the saved target is null. A list not built for the open model is built first, as
        /// when the panel is shown.
        /// </summary>
        void OnStoreStates(CubismViewer sender, out object target, bool isPackaging)
        {
            OnEnable();
            var contentTransform = content;
            if (contentTransform == null)
            {
                target = null;
                return;
            }

            var entries = contentTransform.GetComponentsInChildren<CubismViewerParameterEntry>(true);
            if (entries.Length < 1)
            {
                target = null;
                return;
            }

            var parameters = new List<SerializableValues>();

            // One pair per row in child order. For example, rows for ids A and B at 0.5 and -1
            // store [{A, 0.5}, {B, -1}].
            for (var i = 0; i < entries.Length; i++)
            {
                var parameter = new SerializableValues
                {
                    Id = entries[i].Parameter.Id,
                    Value = entries[i].Parameter.Value,
                };
                parameters.Add(parameter);
            }

            var states = new SerializableStates
            {
                Parameters = parameters.ToArray(),
            };

            target = states;
        }


        /// <summary>
        /// Restores values by matching ids; saved ids that the current model lacks are ignored.
        /// A list not built for the open model is built first, as when the panel is shown; without
        /// a model, nothing is restored.
        /// </summary>
        void OnLoadStates(CubismViewer sender, object states)
        {
            // Unboxing to a struct throws NullReferenceException for null input and
            // InvalidCastException for any other type.
            var serializableStates = (SerializableStates)states;
            OnEnable();
            if (_parameterEntries == null)
            {
                return;
            }
            // Display names come from the CDI file, matched by the id's position in ParameterIds.
            // Without a CDI or a match the name is empty, and the row shows the id instead.
            var parameterIds = sender.CdiJson == null ? null : sender.CdiJson.ParameterIds;
            var parameterNames = sender.CdiJson == null ? null : sender.CdiJson.ParameterNames;

            for (var i = 0; i < _parameterEntries.Length; ++i)
            {
                var parameter = _parameterEntries[i].Parameter;
                // Each row takes the first saved pair with its id and ignores later duplicates;
                // rows with no saved pair keep their current value.
                for (var j = 0; j < serializableStates.Parameters.Length; j++)
                {
                    if (serializableStates.Parameters[j].Id != parameter.Id)
                    {
                        continue;
                    }

                    var parameterName = "";
                    if (parameterIds != null && parameterNames != null)
                    {
                        var index = Array.IndexOf(parameterIds, parameter.Id);
                        parameterName = index >= 0 && index < parameterNames.Length ? parameterNames[index] : "";
                    }

                    // The model parameter itself is written here; InitializeParameter then copies
                    // it into the row's slider and text.
                    parameter.Value = serializableStates.Parameters[j].Value;

                    _parameterEntries[i].InitializeParameter(_viewer.Model, parameter, parameterName);
                    break;
                }
            }


        }


        // 保存用のデータ 
        [Serializable]
        struct SerializableStates
        {
            /// <summary>
            /// Load matches pairs by id, so their order in this array does not matter.
            /// </summary>
            [SerializeField]
            public SerializableValues[] Parameters;
        }
        [Serializable]
        struct SerializableValues
        {
            [SerializeField]
            public string Id;
            [SerializeField]
            public float Value;
        }
        /// <summary>
        /// パラメータリストの初期化。
        /// </summary>
        void InitializeParameterList()
        {
            // Returning before the destroy step leaves the previous rows in place when there is no
            // model.
            var model = _viewer.Model;
            if (model == null)
            {
                return;
            }

            #region Destroy
            // ここでparameterEntryPanel内を一旦破棄し、最新のモデルでEntryを生成しなおす
            if (_parameterEntries != null)
            {
                for (var i = 0; i < _parameterEntries.Length; i++)
                {
                    // DestroyImmediate removes the rows within this call, so a later search of
                    // content in the same frame, as OnStoreStates does, does not find them.
                    // Destroy would wait until the end of the frame.
                    DestroyImmediate(_parameterEntries[i].gameObject);
                }

                _parameterEntries = null;
            }

            // A direct child named ParameterReset is required. Without it, the old rows are
            // already gone and _parameterEntries stays null, so the list is empty.
            var button = transform.Find("ParameterReset");
            if (button == null)
            {
                return;
            }
            // A listener is added on every rebuild and only cleared in OnDestroy, so after several
            // rebuilds reset runs more than once per click.
            button.gameObject.GetComponent<Button>().onClick.AddListener(OnResetParameters);

            #endregion

            #region Create
            var prefab = ViewerParameterEntryPrefab;
            if (prefab == null)
            {
                // Fallback: a prefab named ViewerParameterEntry in a Resources folder.
                prefab = (GameObject)Resources.Load("ViewerParameterEntry");
            }
            if (prefab == null)
            {
                return;
            }
            var parameterEntryPanel = transform.Find("Scroll View/Viewport/Content");
            if (parameterEntryPanel == null)
            {
                return;
            }

            // The content height below is set to 40 per row, so 25 parameters give 1000, which
            // fits rows that are 40 units tall.
            var parameterCount = model.Parameters.Length;
            _parameterEntries = new CubismViewerParameterEntry[parameterCount];
            (parameterEntryPanel as RectTransform).sizeDelta = new Vector2((parameterEntryPanel as RectTransform).sizeDelta.x, 40 * _parameterEntries.Length);

            var viewer = GameObject.Find("GameObject").GetComponent<CubismViewer>();
            var parameterIds = viewer.CdiJson == null ? null : viewer.CdiJson.ParameterIds;
            var parameterNames = viewer.CdiJson == null ? null : viewer.CdiJson.ParameterNames;

            for (var i = 0; i < parameterCount; ++i)
            {
                var parameterEntryObject = Instantiate(prefab, parameterEntryPanel);
                // Each row is made active and given unit local scale, whatever the prefab's own
                // state.
                parameterEntryObject.SetActive(true);
                parameterEntryObject.transform.localScale = Vector3.one;

                var parameterName = "";
                if (parameterIds != null && parameterNames != null)
                {
                    var index = Array.IndexOf(parameterIds, model.Parameters[i].name);
                    parameterName = index >= 0 && index < parameterNames.Length ? parameterNames[index] : "";
                }

                _parameterEntries[i] = parameterEntryObject.GetComponent<CubismViewerParameterEntry>();
                _parameterEntries[i].InitializeParameter(model, model.Parameters[i], parameterName);
            }
            #endregion
        }


        /// <summary>
        /// コンポーネントの後更新処理。
        /// </summary>
        private void LateUpdate()
        {
        }

        /// <summary>
        /// コンポーネントの破棄処理。
        /// </summary>
        private void OnDestroy()
        {
            var button = transform.Find("ParameterReset");
            if (button != null)
            {
                button.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            }
        }

        #endregion
        #region Event Handling



        /// <summary>
        /// パラメータリセット時の処理。
        /// </summary>
        void OnResetParameters()
        {
            // Without rows or an animator the reset button does nothing, including the part reset.
            if (_parameterEntries == null || ViewerAnimator == null)
            {
                return;
            }
            // パラメータのリセット
            for (var i = 0; i < _parameterEntries.Length; ++i)
            {
                _parameterEntries[i].OnResetParameterValue();
            }

            // パーツのリセット
            if (_viewer.Model.Parts != null)
            {
                for (var i = 0; i < _viewer.Model.Parts.Length; ++i)
                {
                    // Parts are matched to DefaultPartOpacities by index, so that array needs at
                    // least as many entries as the model has parts.
                    _viewer.Model.Parts[i].Opacity = _viewer.DefaultPartOpacities[i];
                }
            }

            // Runs after both resets so the animator reads the default values; ForceUpdateNow then
            // pushes them to the model at once.
            ViewerAnimator.SaveCurrentValues();
            _viewer.Model.ForceUpdateNow();
        }
        #endregion

    }

}
