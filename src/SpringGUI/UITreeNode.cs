using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SpringGUI
{
    /// <summary>
    /// One row of a UITree, made from the tree's row template. Clicking a group row opens or closes
    /// it; clicking any other row selects it.
    /// </summary>
    public class UITreeNode : MonoBehaviour, IPointerClickHandler
    {
        public Text text;
        // Shows a group's open state (turned down when open); callers may reuse it as an icon.
        public Image togImg;
        public Image icon1;
        public Image icon2;
        public Sprite missIcon, animIcon, soundIcon, textIcon;
        public UITreeData treeData;

        internal UITree tree;
        internal UITreeNode parentNode;
        internal bool isExpanded;

        internal bool IsGroup => treeData != null && treeData.ChildNodes.Count > 0;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (tree != null)
                tree.OnNodeClicked(this);
        }
    }
}
