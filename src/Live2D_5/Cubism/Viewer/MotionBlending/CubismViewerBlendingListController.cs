using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.MotionBlending
{
    /// <summary>
    /// The named motion lists of the blending panel: a dropdown of the list names, a name input for a
    /// new list, and buttons that call CubismViewerBlendingController's list methods
    /// (AddSelectedMotionListEntry, RemoveSelectedMotionListEntry, AddSelectedMotion(string),
    /// RemoveSelectedMotion(string), GetSelectedMotionsList).
    /// </summary>
    public class CubismViewerBlendingListController : MonoBehaviour
    {
        /// <summary>The list names; value is the chosen list's index (CubismViewerBlendingController:297,360).</summary>
        public Dropdown MotionListSelector;

        /// <summary>
        /// Fills MotionListSelector with the list names (CubismViewerBlendingController:125,230).
        /// </summary>
        public void InitializeSelectedMotionList(string[] optionNames)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Queues the motions of the chosen list: ticks the motion entries whose names it holds
        /// (CubismViewerBlendingController:126,231).
        /// </summary>
        public void RecreateSelectedMotionsList()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>Shows or hides the input for a new list's name (CubismViewerBlendingController:148).</summary>
        public void SwitchMotionListNameInput(bool isActive)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>Empties the play queue before the motion list is rebuilt (CubismViewerBlendingController:174).</summary>
        public void ClearSelectedMotionList()
        {
            throw new System.NotImplementedException();
        }
    }
}
