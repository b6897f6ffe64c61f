using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.MotionBlending
{
    /// <summary>
    /// The named motion lists of the blending panel: a dropdown of the list names, a name input for a
    /// new list, and buttons that call CubismViewerBlendingController's list methods
    /// (AddSelectedMotionListEntry, RemoveSelectedMotionListEntry, AddSelectedMotion(string),
    /// RemoveSelectedMotion(string), GetSelectedMotionsList). Choosing a list queues its motions.
    /// </summary>
    public class CubismViewerBlendingListController : MonoBehaviour
    {
        /// <summary>The panel whose lists these are.</summary>
        public CubismViewerBlendingController BlendingController;

        /// <summary>The list names; value is the chosen list's index (CubismViewerBlendingController:297,360).</summary>
        public Dropdown MotionListSelector;

        /// <summary>The name of a new list, shown by SwitchMotionListNameInput(true); ending the edit adds the list.</summary>
        public InputField MotionListNameInput;

        private void Awake()
        {
            MotionListSelector.onValueChanged.AddListener(value => RecreateSelectedMotionsList());
            MotionListNameInput.onEndEdit.AddListener(AddMotionList);
        }

        /// <summary>
        /// Fills MotionListSelector with the list names (CubismViewerBlendingController:125,230).
        /// </summary>
        public void InitializeSelectedMotionList(string[] optionNames)
        {
            MotionListSelector.options.Clear();
            MotionListSelector.AddOptions(optionNames.ToList());
            MotionListSelector.value = Mathf.Min(MotionListSelector.value, optionNames.Length - 1);
        }

        /// <summary>
        /// Queues the motions of the chosen list: ticks the motion entries whose names it holds and
        /// unticks the others (CubismViewerBlendingController:126,231). Without lists, or with an empty
        /// one (a new list before Save), the queue stays.
        /// </summary>
        public void RecreateSelectedMotionsList()
        {
            var motionList = BlendingController.GetSelectedMotionsList(MotionListSelector.value);
            if (motionList == null || motionList.Length < 1)
            {
                return;
            }
            foreach (var entry in MotionEntries())
            {
                entry.IsSelected.isOn = motionList.Contains(MotionName(entry));
            }
        }

        /// <summary>Shows or hides the input for a new list's name (CubismViewerBlendingController:148).</summary>
        public void SwitchMotionListNameInput(bool isActive)
        {
            MotionListNameInput.gameObject.SetActive(isActive);
        }

        /// <summary>Empties the play queue before the motion list is rebuilt (CubismViewerBlendingController:174).</summary>
        public void ClearSelectedMotionList()
        {
            BlendingController.AllClear();
        }

        /// <summary>A new, empty list of that name (a name already there is ignored), chosen.</summary>
        public void AddMotionList(string optionName)
        {
            SwitchMotionListNameInput(false);
            if (string.IsNullOrEmpty(optionName) || MotionListSelector.options.Any(option => option.text == optionName))
            {
                return;
            }
            BlendingController.AddSelectedMotionListEntry(optionName);
            MotionListSelector.AddOptions(new List<string> { optionName });
            MotionListSelector.value = MotionListSelector.options.Count - 1;
        }

        /// <summary>The chosen list now holds the queued motions.</summary>
        public void SaveMotionList()
        {
            if (MotionListSelector.options.Count < 1)
            {
                return;
            }
            foreach (var entry in MotionEntries())
            {
                if (entry.IsSelected.isOn)
                {
                    BlendingController.AddSelectedMotion(MotionName(entry));
                }
                else
                {
                    BlendingController.RemoveSelectedMotion(MotionName(entry));
                }
            }
        }

        /// <summary>Removes the chosen list; the one chosen after it is queued.</summary>
        public void RemoveMotionList()
        {
            if (MotionListSelector.options.Count < 1)
            {
                return;
            }
            BlendingController.RemoveSelectedMotionListEntry(MotionListSelector.value);
            MotionListSelector.options.RemoveAt(MotionListSelector.value);
            InitializeSelectedMotionList(MotionListSelector.options.Select(option => option.text).ToArray());
            RecreateSelectedMotionsList();
        }

        private CubismViewerBlendingMotionEntry[] MotionEntries()
        {
            return BlendingController.MotionsContentTF.GetComponentsInChildren<CubismViewerBlendingMotionEntry>();
        }

        /// <summary>The name the motion's row shows (CubismViewerBlendingController:203,277).</summary>
        private static string MotionName(CubismViewerBlendingMotionEntry entry)
        {
            return entry.transform.Find("IsSelected/Label").GetComponent<Text>().text;
        }
    }
}
