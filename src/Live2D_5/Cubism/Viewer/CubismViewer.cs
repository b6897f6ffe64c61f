using System;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Viewer.Gems;
using UnityEngine;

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

        /// <summary>
        /// Registers a panel's states (CubismViewerAnimator:152, CubismGemAutoEffectController:218,
        /// CubismGemLookController:505, CubismViewerBlendingController:134,
        /// CubismViewerParameterController:84). Saving stores each non-null target as JSON under its
        /// type; loading reads it back as statesType and calls loadStates only when a state of that
        /// type was saved.
        /// </summary>
        public void SetStatesHandler(StoreStatesHandler storeStates, LoadStatesHandler loadStates, Type statesType)
        {
            throw new NotImplementedException();
        }

        /// <summary>Removes the error dialog that a failed load showed (DialogCloser:23).</summary>
        public void RemoveErrorDialog()
        {
            throw new NotImplementedException();
        }
    }
}
