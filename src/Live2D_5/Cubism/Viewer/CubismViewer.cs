using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using B83.Win32;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework.Json;
using Live2D_5.Cubism.Viewer.Gems;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// The viewer, on the scene object named "GameObject" (which every panel finds by that name), with
    /// CubismViewerAnimator beside it. A dropped *.model3.json is loaded (CubismModel3Json, files read
    /// through CubismViewerIo.LoadAsset): the old model is destroyed, the new one set as Model and
    /// OnNewModel raised; a file that fails to load shows an error dialog. Any other dropped file goes
    /// to OnFileDrop. The window size is kept with CubismViewerIo.LoadConfig/SaveConfig of
    /// CubismViewerConfig. The panels' states are saved and loaded through the handlers given to
    /// SetStatesHandler.
    /// </summary>
    public class CubismViewer : MonoBehaviour
    {
        /// <summary>Raised after a model is loaded and set as Model.</summary>
        public delegate void NewModelHandler(CubismViewer sender, CubismModel model);

        /// <summary>Raised for a dropped file that is not a model3.json.</summary>
        public delegate void FileDropHandler(CubismViewer sender, String absolutePath);

        /// <summary>Gives the state to save, or null for none; isPackaging stores file names rather than paths.</summary>
        public delegate void StoreStatesHandler(CubismViewer sender, out object target, Boolean isPackaging);

        /// <summary>Takes back a saved state, as an object of the type given to SetStatesHandler.</summary>
        public delegate void LoadStatesHandler(CubismViewer sender, object states);

        /// <summary>
        /// The ids and names of the model's cdi3.json, in its order: ParameterNames[i] names
        /// ParameterIds[i].
        /// </summary>
        public sealed class DisplayInfo
        {
            public String[] ParameterIds;
            public String[] ParameterNames;
        }

        /// <summary>
        /// The look panel, whose EnableToggle CubismViewerAnimator:431 reads.
        /// </summary>
        [SerializeField]
        public CubismGemLookController ViewerLookController;

        /// <summary>
        /// The auto effect panel, whose EyeBlink toggle CubismViewerAnimator:432 reads.
        /// </summary>
        [SerializeField]
        public CubismGemAutoEffectController EffectController;

        /// <summary>
        /// The error dialog's template (inactive, with DialogCloser and a "Message" text): a failed load
        /// shows a copy of it beside it.
        /// </summary>
        [SerializeField]
        public GameObject ErrorDialog;

        /// <summary>
        /// After a model is loaded (LipSyncController:52, CubismGemAutoEffectController:217,
        /// CubismGemLookController:504, _MotionSyncController:169, CubismViewerParameterController:81).
        /// </summary>
        public event NewModelHandler OnNewModel;

        /// <summary>A dropped file other than a model3.json; CubismViewerAnimator:248,325 takes *motion3.json.</summary>
        public event FileDropHandler OnFileDrop;

        /// <summary>The loaded model, or null before one is loaded.</summary>
        public CubismModel Model { get; private set; }

        /// <summary>
        /// The folder of the states file last saved or loaded; CubismViewerAnimator:135 joins a motion's
        /// file name to it when the saved path does not exist.
        /// </summary>
        public String Viewer3JsonPath { get; private set; }

        /// <summary>
        /// The model's cdi3.json (the model3's FileReferences.DisplayInfo), or null without one
        /// (CubismViewerParameterController:137-138,245-246; CubismGemLookController:418-419).
        /// </summary>
        public DisplayInfo CdiJson { get; private set; }

        /// <summary>
        /// Each part's opacity as the model was loaded, by the order of Model.Parts; Reset puts them
        /// back (CubismViewerParameterController:318).
        /// </summary>
        public float[] DefaultPartOpacities { get; private set; }

        private readonly List<(StoreStatesHandler Store, LoadStatesHandler Load, Type Type)> _statesHandlers = new List<(StoreStatesHandler, LoadStatesHandler, Type)>();

        private UnityDragAndDropHook _hook;

        private GameObject _errorDialog;

        private CubismViewerConfig _config;

        /// <summary>
        /// Registers a panel's states (CubismViewerAnimator:152, CubismGemAutoEffectController:218,
        /// CubismGemLookController:505, CubismViewerBlendingController:134,
        /// CubismViewerParameterController:84). Saving stores each non-null target as JSON under its
        /// type; loading reads it back as statesType and calls loadStates only when a state of that
        /// type was saved.
        /// </summary>
        public void SetStatesHandler(StoreStatesHandler storeStates, LoadStatesHandler loadStates, Type statesType)
        {
            _statesHandlers.Add((storeStates, loadStates, statesType));
        }

        /// <summary>The save dialog's result: the panels' states into the file at path.</summary>
        public void SaveStates(nfd.NfdResult r, string path, string[] paths)
        {
            if (r == nfd.NfdResult.NFD_OKAY)
            {
                StoreStates(path, false);
            }
        }

        /// <summary>
        /// The save dialog's result when packaging: as SaveStates, but the states name files by their
        /// names alone, which a load looks up beside the states file.
        /// </summary>
        public void SavePackagedStates(nfd.NfdResult r, string path, string[] paths)
        {
            if (r == nfd.NfdResult.NFD_OKAY)
            {
                StoreStates(path, true);
            }
        }

        /// <summary>The open dialog's result: each panel whose state the file holds takes it back.</summary>
        public void LoadStates(nfd.NfdResult r, string path, string[] paths)
        {
            if (r != nfd.NfdResult.NFD_OKAY)
            {
                return;
            }
            var states = JObject.Parse(CubismViewerIo.LoadAsset<String>(path));
            Viewer3JsonPath = CubismViewerIo.GetDirectoryName(path);
            foreach (var handler in _statesHandlers.ToArray())
            {
                if (states.TryGetValue(handler.Type.FullName, out var state))
                {
                    handler.Load(this, JsonUtility.FromJson(state.ToString(), handler.Type));
                }
            }
        }

        /// <summary>Removes the error dialog that a failed load showed (DialogCloser:23).</summary>
        public void RemoveErrorDialog()
        {
            if (_errorDialog != null)
            {
                Destroy(_errorDialog);
                _errorDialog = null;
            }
        }

        private void StoreStates(String path, Boolean isPackaging)
        {
            var states = new JObject();
            foreach (var handler in _statesHandlers)
            {
                handler.Store(this, out var target, isPackaging);
                if (target != null)
                {
                    states[handler.Type.FullName] = JToken.Parse(JsonUtility.ToJson(target));
                }
            }
            File.WriteAllText(path, states.ToString());
            Viewer3JsonPath = CubismViewerIo.GetDirectoryName(path);
        }

        /// <summary>Files dropped on the window: each is opened in turn.</summary>
        private void OnDroppedFiles(List<String> absolutePaths, POINT dropPoint)
        {
            foreach (var absolutePath in absolutePaths)
            {
                if (absolutePath.EndsWith(".model3.json"))
                {
                    LoadModel(absolutePath);
                }
                else
                {
                    OnFileDrop?.Invoke(this, absolutePath);
                }
            }
        }

        private void LoadModel(String absolutePath)
        {
            CubismModel model = null;
            DisplayInfo displayInfo = null;
            String error = null;
            try
            {
                var json = CubismModel3Json.LoadAtPath(absolutePath, CubismViewerIo.LoadAsset);
                if (json != null)
                {
                    var cdiPath = json.FileReferences?.DisplayInfo;
                    if (!String.IsNullOrEmpty(cdiPath))
                    {
                        var cdi = CubismDisplayInfo3Json.LoadFrom(CubismViewerIo.LoadAsset<String>(Path.Combine(CubismViewerIo.GetDirectoryName(absolutePath), cdiPath)));
                        displayInfo = new DisplayInfo
                        {
                            ParameterIds = cdi.Parameters.Select(p => p.Id).ToArray(),
                            ParameterNames = cdi.Parameters.Select(p => p.Name).ToArray(),
                        };
                    }
                    model = json.ToModel();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (model == null)
            {
                ShowErrorDialog(CubismViewerIo.GetFileName(absolutePath) + " could not be loaded." + (error == null ? "" : "\n" + error));
                return;
            }

            if (Model != null)
            {
                Destroy(Model.gameObject);
            }
            Model = model;
            CdiJson = displayInfo;
            DefaultPartOpacities = model.Parts.Select(p => p.Opacity).ToArray();
            OnNewModel?.Invoke(this, model);
        }

        private void ShowErrorDialog(String message)
        {
            RemoveErrorDialog();
            _errorDialog = Instantiate(ErrorDialog, ErrorDialog.transform.parent);
            _errorDialog.SetActive(true);
            _errorDialog.transform.Find("Message").GetComponent<Text>().text = message;
        }

        private void OnEnable()
        {
            _hook = new UnityDragAndDropHook();
            _hook.InstallHook();
            _hook.OnDroppedFiles += OnDroppedFiles;
        }

        private void OnDisable()
        {
            _hook?.UninstallHook();
        }

        /// <summary>The window takes the size saved last.</summary>
        private void Start()
        {
            _config = CubismViewerIo.LoadConfig<CubismViewerConfig>();
            Screen.SetResolution(_config.ScreenWidth, _config.ScreenHeight, false);
        }

        /// <summary>A resized window's size is saved for the next start.</summary>
        private void Update()
        {
            if (Screen.width != _config.ScreenWidth || Screen.height != _config.ScreenHeight)
            {
                _config.ScreenWidth = Screen.width;
                _config.ScreenHeight = Screen.height;
                CubismViewerIo.SaveConfig(_config);
            }
        }
    }
}
