/*
 * Drives the motion blending panel. It lists every motion the scene's CubismViewerAnimator has
 * loaded as one entry row, keeps a weight and a blend mode per listed motion, and maintains named
 * lists of motion names. Weights and modes live in arrays kept parallel to Motion3JsonPathes, and
 * OnEnable rebuilds them each time the panel is shown, carrying values over by path. Awake
 * registers store and load handlers with CubismViewer, so these settings travel with the viewer
 * state. Selected rows under BlendingMotionsContentTF go to the animator in child order, and Play,
 * Stop and Update keep the play button sprite in step with the animator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Live2D_5.Cubism.Rendering;
using Live2D_5.Cubism.Viewer;
using Live2D_5.Cubism.Viewer.MotionBlending;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.MotionBlending
{
    public class CubismViewerBlendingController : MonoBehaviour
    {
        /// <summary>
        /// Saved form of the panel settings. Weights[i] and BlendModes[i] belong to
        /// Motion3JsonPathes[i]. The arrays start empty, so Length and Append work before anything
        /// is stored.
        /// </summary>
        [System.Serializable]
        private class SerializableStates
        {
            [SerializeField]
            public Entries[] SelectedMotionsList;

            [SerializeField]
            public float[] Weights;
    
            /// <summary>
            /// Holds Dropdown values; OnEnable gives 0 to a motion it has no saved value for.
            /// </summary>
            [SerializeField]
            public int[] BlendModes;

            public SerializableStates()
            {
                SelectedMotionsList = new Entries[0];
                Weights = new float[0];
                BlendModes = new int[0];
            }
        }

        /// <summary>
        /// A named list of motion names. OptionName is the text shown in the list selector, and its
        /// position in SelectedMotionsList matches the selector index.
        /// </summary>
        [System.Serializable]
        private class Entries
        {
            [SerializeField]
            public string OptionName;

            [SerializeField]
            public string[] MotionList;

            public Entries(string optionName)
            {
                OptionName = optionName;
                MotionList = new string[0];
            }
        }
    
        /// <summary>
        /// Prefab for one row per animator motion. OnEnable returns early when this or any other
        /// required UI reference here is unset.
        /// </summary>
        public GameObject MotionEntry;

        public GameObject SelectedMotionEntry;
    
        public Toggle IsLoop;

        public Button PlayButton;

        public Image PlayButtonImage;

        public Sprite PlayButtonStatePlay;
        
        public Sprite PlayButtonStateStop;

        public Button AllClearButton;

        public CubismViewerBlendingListController SelectedMotionListController;
    
        /// <summary>
        /// Set in OnEnable. Add, remove and playback handlers that check it do nothing before then;
        /// Play, Stop and ReorderSelectedBlendingMotions assume it is set.
        /// </summary>
        private CubismViewerAnimator _cubismViewerAnimator;
    
        /// <summary>
        /// The paths the weight and mode arrays were last aligned with. OnEnable compares the
        /// animator's list against it to carry values over, and it is not part of the saved states.
        /// </summary>
        [NonSerialized] public string[] Motion3JsonPathes;

        /// <summary>
        /// Created in Awake and replaced on load; OnEnable and the list methods read it without a
        /// null check.
        /// </summary>
        private SerializableStates _blendingMotionSettings;
    
        public Transform MotionsContentTF;
    
        public Transform BlendingMotionsContentTF;
    
        /// <summary>
        /// Called by CubismViewer when saving; it hands over the live settings object, or null when
        /// there is none.
        /// </summary>
        private void OnStoreStates(
            CubismViewer sender,
            out object target,
            bool isPackaging)
        {
            if (_blendingMotionSettings == null)
            {
                target = null;
                return;
            }

            target = _blendingMotionSettings;
        }
        
        private void OnLoadStates(
            CubismViewer sender,
            object states)
        {
            // The saved arrays go with the motion list that the animator's handler has just
            // loaded. Motions listed beyond the restored arrays (saved before they were listed)
            // start at full weight with Overwrite, as OnEnable starts a motion new to the list, so
            // the arrays stay as long as Motion3JsonPathes.
            _blendingMotionSettings = (SerializableStates)states;
            // Example: with 2 saved weights and 4 paths, the loop runs for i = 2 and 3, leaving 4
            // weights and 4 modes.
            Motion3JsonPathes = GameObject.Find("GameObject").GetComponent<CubismViewerAnimator>().Motion3JsonPathes.ToArray();
            for (int i = _blendingMotionSettings.Weights.Length; i < Motion3JsonPathes.Length; i++)
            {
                _blendingMotionSettings.Weights = _blendingMotionSettings.Weights.Append(1.0f).ToArray();
                _blendingMotionSettings.BlendModes = _blendingMotionSettings.BlendModes.Append(0).ToArray();
            }
            // Shown entries are rebuilt for the loaded list, as when the panel is shown.
            if (gameObject.activeInHierarchy)
            {
                OnEnable();
            }

            // The selector is rebuilt from the option names in saved order, so selector index i
            // keeps matching SelectedMotionsList[i].
            var uiList = new List<string>();

            foreach (var optionEntry in _blendingMotionSettings.SelectedMotionsList)
            {
                uiList.Add(optionEntry.OptionName);
            }

            SelectedMotionListController.InitializeSelectedMotionList(uiList.ToArray());
            SelectedMotionListController.RecreateSelectedMotionsList();
        }
        
        /// <summary>
        /// Registers the handlers and creates empty settings, which OnEnable reads without a null
        /// check.
        /// </summary>
        private void Awake()
        {
            var cubismViewer = GameObject.Find("GameObject").GetComponent<CubismViewer>();
            cubismViewer.SetStatesHandler(OnStoreStates, OnLoadStates, typeof(SerializableStates));

            ResetBlendingMotionSettings();
        }
        
        /// <summary>
        /// Rebuilds the motion rows each time the panel is shown. A missing reference, animator or
        /// animator path list makes it return before any row or setting changes. Each new row's
        /// SetIndex is its position in the animator list, which is also its index into the rebuilt
        /// weight and mode arrays.
        /// </summary>
        private void OnEnable()
        {
            if (SelectedMotionListController == null)
                return;
        
            SelectedMotionListController.SwitchMotionListNameInput(false);

            if (PlayButton == null ||
                PlayButtonImage == null ||
                PlayButtonStateStop == null ||
                PlayButtonStatePlay == null ||
                IsLoop == null ||
                AllClearButton == null ||
                MotionEntry == null ||
                SelectedMotionEntry == null)
                return;

            _cubismViewerAnimator = GameObject.Find("GameObject").GetComponent<CubismViewerAnimator>();
            if (_cubismViewerAnimator == null || _cubismViewerAnimator.Motion3JsonPathes == null)
                return;

            PlayButtonImage.sprite = _cubismViewerAnimator.IsPlaying ? PlayButtonStateStop : PlayButtonStatePlay;

            var motionsContentTF = MotionsContentTF;

            if (motionsContentTF == null)
                return;

            SelectedMotionListController.ClearSelectedMotionList();

            var motionEntries = motionsContentTF.GetComponentsInChildren<CubismViewerBlendingMotionEntry>();
            foreach (var entry in motionEntries)
            {
                // DestroyImmediate removes the old rows at once, before new rows are parented
                // under the same content.
                DestroyImmediate(entry.gameObject);
            }

            var oldMotion3JsonPathes = Motion3JsonPathes.ToList();
            var animatorMotionList = _cubismViewerAnimator.Motion3JsonPathes;
            var oldWeights = _blendingMotionSettings.Weights.ToList();
            var weights = new List<float>();
            var oldBlendModes = _blendingMotionSettings.BlendModes.ToList();
            var blendModes = new List<int>();
            for (int i = 0; i < animatorMotionList.Count; i++)
            {
                var newEntryObject = Instantiate(MotionEntry);
                newEntryObject.transform.parent = motionsContentTF;
                newEntryObject.transform.localScale = Vector3.one;

                var newEntry = newEntryObject.GetComponent<CubismViewerBlendingMotionEntry>();
                newEntry.BlendingController = this;
                newEntry.SetIndex(i);
                newEntry.Motion3JsonPath = animatorMotionList[i];
                var motionName = Path.GetFileName(animatorMotionList[i]).Replace(".motion3.json", "");
                newEntryObject.transform.Find("IsSelected/Label").GetComponent<Text>().text = motionName;

                // Matching by path keeps a motion's settings when the animator list is reordered
                // or grows. Example: old paths [a, b] and new [b, c] give b the weight and mode at
                // old index 1, and c starts at 1.0 and 0. Needs the old arrays to be at least as
                // long as the old paths, which this method and OnLoadStates keep.
                var index = oldMotion3JsonPathes.IndexOf(animatorMotionList[i]);
                if (index < 0)
                {
                    newEntryObject.GetComponentInChildren<Slider>().value = 1.0f;
                    newEntryObject.GetComponentInChildren<Dropdown>().value = 0;
                }
                else
                {
                    newEntryObject.GetComponentInChildren<Slider>().value = oldWeights[index];
                    newEntryObject.GetComponentInChildren<Dropdown>().value = oldBlendModes[index];
                }
                // Values are read back from the controls, so what is stored is what the slider and
                // dropdown hold.
                weights.Add(newEntryObject.GetComponentInChildren<Slider>().value);
                blendModes.Add(newEntryObject.GetComponentInChildren<Dropdown>().value);
            }

            // The rows are 40 units tall, so the content height becomes 40 × motion count.
            // Example: 5 motions give a height of 200.
            Motion3JsonPathes = animatorMotionList.ToArray();
            _blendingMotionSettings.Weights = weights.ToArray();
            _blendingMotionSettings.BlendModes = blendModes.ToArray();
            ((RectTransform)motionsContentTF).sizeDelta = new Vector2(((RectTransform)motionsContentTF).sizeDelta.x, 40.0f * animatorMotionList.Count);

            // Fills the selector in the same order as SelectedMotionsList.
            SelectedMotionListController.InitializeSelectedMotionList(_blendingMotionSettings.SelectedMotionsList.Select(entries => entries.OptionName).ToArray());
            SelectedMotionListController.RecreateSelectedMotionsList();
        }
        
        private void OnDisable()
        {

        }
        
        /// <summary>
        /// Empties both the path list and the settings, so the next OnEnable matches no old paths
        /// and every motion starts at weight 1 and mode 0.
        /// </summary>
        public void ResetBlendingMotionSettings()
        {
            Motion3JsonPathes = new string[0];
            _blendingMotionSettings = new SerializableStates();
        }

        /// <summary>
        /// Adds a blending row for the motion unless a row with the same path is already there. The
        /// row copies its name, weight text and mode from the source row, and the content grows by
        /// 30 units per row.
        /// </summary>
        public void AddSelectedMotion(CubismViewerBlendingMotionEntry blendingMotionEntry)
        {
            if (_cubismViewerAnimator == null)
                return;

            var blendingMotionsContentTF = BlendingMotionsContentTF;

            if (blendingMotionsContentTF == null)
                return;

            var selectedMotionEntries = blendingMotionsContentTF.GetComponentsInChildren<CubismViewerBlendingSelectedMotionEntry>();
            foreach (var entry in selectedMotionEntries)
            {
                if (entry.BlendingMotionEntry.Motion3JsonPath == blendingMotionEntry.Motion3JsonPath)
                    return;
            }
            
            var selectedEntryObject = Instantiate(SelectedMotionEntry);
            selectedEntryObject.transform.parent = blendingMotionsContentTF;
            selectedEntryObject.transform.localScale = Vector3.one;

            var selectedEntry = selectedEntryObject.GetComponent<CubismViewerBlendingSelectedMotionEntry>();
            selectedEntry.SetMotionEntry(blendingMotionEntry);

            var motionName = blendingMotionEntry.transform.Find("IsSelected/Label").GetComponent<Text>().text;
            selectedEntry.transform.Find("MotionName").GetComponent<Text>().text = motionName;
            selectedEntry.Weight.text = blendingMotionEntry.WeightValue.text;
            selectedEntry.BlendMode.value = blendingMotionEntry.BlendMode.value;

            // The new row is the last child, so it ends up last in SelectedBlendingMotions and
            // gets the highest play number.
            ReorderSelectedBlendingMotions();
            ((RectTransform)blendingMotionsContentTF).sizeDelta = new Vector2(((RectTransform)blendingMotionsContentTF).sizeDelta.x, ((RectTransform)blendingMotionsContentTF).sizeDelta.y + 30.0f);
        }
        
        /// <summary>
        /// Adds the name to the list chosen in the selector and skips a name already present. The
        /// selector value must be a valid index into SelectedMotionsList.
        /// </summary>
        public void AddSelectedMotion(string motionName)
        {
            if (string.IsNullOrEmpty(motionName))
                return;

            var selectedMotionsListIndex = SelectedMotionListController.MotionListSelector.value;
            var currentList = _blendingMotionSettings.SelectedMotionsList[selectedMotionsListIndex].MotionList;
            if (!currentList.Contains(motionName))
            {
                // Only the array is copied. The Entries objects are shared, so the new MotionList
                // lands on the object already held by the settings.
                var selectedListList = _blendingMotionSettings.SelectedMotionsList.ToList();
                var motionList = currentList.ToList();
                motionList.Add(motionName);
                selectedListList[selectedMotionsListIndex].MotionList = motionList.ToArray();
                _blendingMotionSettings.SelectedMotionsList = selectedListList.ToArray();
            }
        }

        /// <summary>
        /// Adds an empty list unless one with the same name already exists.
        /// </summary>
        public void AddSelectedMotionListEntry(string optionName)
        {
            var selectedListList = _blendingMotionSettings.SelectedMotionsList.ToList();
            var existed = selectedListList.Any(t => t.OptionName == optionName);
            if (!existed)
            {
                selectedListList.Add(new Entries(optionName));
                _blendingMotionSettings.SelectedMotionsList = selectedListList.ToArray();
            }
        }

        /// <summary>
        /// Removes the row whose source has the same path, then hands the rest to the animator and
        /// renumbers them. It does nothing when there is no such row, or before OnEnable has found
        /// the animator.
        /// </summary>
        public void RemoveSelectedMotion(CubismViewerBlendingMotionEntry blendingMotionEntry)
        {
            if (_cubismViewerAnimator == null)
                return;

            var blendingMotionsContentTF = BlendingMotionsContentTF;

            if (blendingMotionsContentTF == null)
                return;

            CubismViewerBlendingSelectedMotionEntry selectedEntry = null;
            var selectedEntries = blendingMotionsContentTF.GetComponentsInChildren<CubismViewerBlendingSelectedMotionEntry>();
            for (var i = 0; i < selectedEntries.Length; i++)
            {
                if(selectedEntries[i].BlendingMotionEntry.Motion3JsonPath != blendingMotionEntry.Motion3JsonPath)
                    continue;
                
                selectedEntry = selectedEntries[i];
                break;
            }

            if (selectedEntry == null)
                return;

            // DestroyImmediate is needed so that the GetComponentsInChildren call right after no
            // longer sees the removed row.
            DestroyImmediate(selectedEntry.gameObject);
            _cubismViewerAnimator.SelectedBlendingMotions = blendingMotionsContentTF
                .GetComponentsInChildren<CubismViewerBlendingSelectedMotionEntry>().ToList();
            // After renumbering, the content shrinks by the 30 units AddSelectedMotion added for
            // the row.
            ReorderSelectedBlendingMotions();

            ((RectTransform)blendingMotionsContentTF).sizeDelta = new Vector2(((RectTransform)blendingMotionsContentTF).sizeDelta.x, ((RectTransform)blendingMotionsContentTF).sizeDelta.y - 30.0f);
        }
        
        /// <summary>
        /// Removes the name from the list chosen in the selector, editing that Entries object in
        /// place. When the list becomes empty, Stop is called.
        /// </summary>
        public void RemoveSelectedMotion(string motionName)
        {
            if (string.IsNullOrEmpty(motionName))
                return;

            var selectedMotionsListIndex = SelectedMotionListController.MotionListSelector.value;
            var currentList = _blendingMotionSettings.SelectedMotionsList[selectedMotionsListIndex].MotionList.ToList();
            if (currentList.Contains(motionName))
            {
                currentList.Remove(motionName);
                _blendingMotionSettings.SelectedMotionsList[selectedMotionsListIndex].MotionList =
                    currentList.ToArray();

                if (currentList.Count < 1)
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// Only the first list with a matching name is removed.
        /// </summary>
        public void RemoveSelectedMotionListEntry(string optionName)
        {
            var selectedListList = _blendingMotionSettings.SelectedMotionsList.ToList();
            for (var i = 0; i < selectedListList.Count; i++)
            {
                if(selectedListList[i].OptionName != optionName)
                    continue;

                selectedListList.RemoveAt(i);
                _blendingMotionSettings.SelectedMotionsList = selectedListList.ToArray();
                break;
            }
        }

        /// <summary>
        /// The index must match the selector position; an index out of range makes RemoveAt throw.
        /// </summary>
        public void RemoveSelectedMotionListEntry(int index)
        {
            var selectedListList = _blendingMotionSettings.SelectedMotionsList.ToList();
            selectedListList.RemoveAt(index);
            _blendingMotionSettings.SelectedMotionsList = selectedListList.ToArray();
        }
        
        /// <summary>
        /// Returns null when no lists exist, and otherwise returns the stored array itself, so
        /// currentList must be in range.
        /// </summary>
        public string[] GetSelectedMotionsList(int currentList)
        {
            if (_blendingMotionSettings.SelectedMotionsList == null ||
                _blendingMotionSettings.SelectedMotionsList.Length < 1)
                return null;

            return _blendingMotionSettings.SelectedMotionsList[currentList].MotionList;
        }
        
        /// <summary>
        /// Returns the first list with that name, or null when none matches.
        /// </summary>
        public string[] GetSelectedMotionsList(string currentOptionName)
        {
            for (int i = 0; i < _blendingMotionSettings.SelectedMotionsList.Length; i++)
            {
                if(_blendingMotionSettings.SelectedMotionsList[i].OptionName != currentOptionName)
                    continue;
                return _blendingMotionSettings.SelectedMotionsList[i].MotionList;
            }

            return null;
        }
        
        /// <summary>
        /// Stores the row's mode and mirrors it onto the selected row with the same path, if that
        /// motion is in the blending list.
        /// </summary>
        public void OnBlendModeValueChanged(CubismViewerBlendingMotionEntry blendingMotionEntry)
        {
            // Entry.Index indexes the settings arrays, which were sized in OnEnable.
            _blendingMotionSettings.BlendModes[blendingMotionEntry.Index] = blendingMotionEntry.BlendMode.value;

            var blendingMotionsContentTF = BlendingMotionsContentTF;

            if (blendingMotionsContentTF == null)
                return;

            var selectedEntries = blendingMotionsContentTF.GetComponentsInChildren<CubismViewerBlendingSelectedMotionEntry>();
            for (var i = 0; i < selectedEntries.Length; i++)
            {
                if(selectedEntries[i].BlendingMotionEntry.Motion3JsonPath != blendingMotionEntry.Motion3JsonPath)
                    continue;
                
                selectedEntries[i].BlendMode.value = blendingMotionEntry.BlendMode.value;
                break;
            }
        }

        public void OnWeightValueChanged(CubismViewerBlendingMotionEntry blendingMotionEntry)
        {
            // float.Parse uses the current culture and throws on text it can't read, so the weight
            // label must hold a number in that format.
            _blendingMotionSettings.Weights[blendingMotionEntry.Index] = float.Parse(blendingMotionEntry.WeightValue.text);

            var blendingMotionsContentTF = BlendingMotionsContentTF;

            if (blendingMotionsContentTF == null)
                return;

            var selectedEntries = blendingMotionsContentTF.GetComponentsInChildren<CubismViewerBlendingSelectedMotionEntry>();
            for (var i = 0; i < selectedEntries.Length; i++)
            {
                if(selectedEntries[i].BlendingMotionEntry.Motion3JsonPath != blendingMotionEntry.Motion3JsonPath)
                    continue;
                
                selectedEntries[i].Weight.text = blendingMotionEntry.WeightValue.text;
                break;
            }
        }

        /// <summary>
        /// Reads the selected rows in child order, hands that list to the animator and writes
        /// 1-based numbers into each PlayOrder label. Example: three rows get 1, 2 and 3.
        /// </summary>
        public void ReorderSelectedBlendingMotions()
        {
            _cubismViewerAnimator.SelectedBlendingMotions =
                BlendingMotionsContentTF.GetComponentsInChildren<CubismViewerBlendingSelectedMotionEntry>().ToList();

            for (int i = 0; i < _cubismViewerAnimator.SelectedBlendingMotions.Count; i++)
            {
                _cubismViewerAnimator.SelectedBlendingMotions[i].transform.Find("PlayOrder").GetComponent<Text>()
                    .text = (i + 1).ToString();
            }
        }
        
        /// <summary>
        /// Play button handler: it toggles on the animator's IsPlaying state and does nothing
        /// before OnEnable has found the animator.
        /// </summary>
        public void OnClick()
        {
            if (_cubismViewerAnimator == null)
                return;
            
            if (_cubismViewerAnimator.IsPlaying)
            {
                Stop();
            }
            else
            {
                Play();
            }
        }
        
        /// <summary>
        /// Switches to the stop sprite only when the animator reports that playback started.
        /// </summary>
        public void Play()
        {
            var isStartPlaying = _cubismViewerAnimator.PlayAllPlayableGraphes();

            if(PlayButtonImage != null && isStartPlaying)
                PlayButtonImage.sprite = PlayButtonStateStop;
        }
        
        /// <summary>
        /// Shows the play sprite after asking the animator to stop, whatever it reports.
        /// </summary>
        public void Stop()
        {
            _cubismViewerAnimator.StopAllPlayableGraphes();
        
            if (PlayButtonImage != null)
                PlayButtonImage.sprite = PlayButtonStatePlay;
        }
        
        /// <summary>
        /// Removes every blending row and unticks the IsSelected toggle on the row it came from.
        /// The rows are gathered once, before the loop, so removals inside the loop do not change
        /// what is walked.
        /// </summary>
        public void AllClear()
        {
            var blendingMotionsContentTF = BlendingMotionsContentTF;
            var selectedEntries = blendingMotionsContentTF.GetComponentsInChildren<CubismViewerBlendingSelectedMotionEntry>();
            if (selectedEntries != null)
            {
                foreach (var entry in selectedEntries)
                {
                    RemoveSelectedMotion(entry.BlendingMotionEntry);
                    entry.BlendingMotionEntry.IsSelected.isOn = false;
                }
            }
        }

        /// <summary>
        /// Copies the loop toggle to the animator; it does nothing before OnEnable has found the
        /// animator.
        /// </summary>
        public void OnIsLoopValueChanged()
        {
            if (_cubismViewerAnimator == null)
                return;
            _cubismViewerAnimator.IsLoop = IsLoop.isOn;
        }

        /// <summary>
        /// Each frame, puts the play sprite back once the animator reports it is not playing,
        /// whatever stopped it. Play sets the stop sprite, so only this direction is handled here.
        /// </summary>
        private void Update()
        {
            if (_cubismViewerAnimator == null)
                return;
            if (!_cubismViewerAnimator.IsPlaying && PlayButtonImage != null)
            {
                if (PlayButtonImage.sprite != PlayButtonStatePlay)
                    PlayButtonImage.sprite = PlayButtonStatePlay;
            }
        }
    }
}
