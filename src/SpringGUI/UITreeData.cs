using System.Collections.Generic;

namespace SpringGUI
{
    /// <summary>
    /// One node of a tree's data: a name, a state string for the callback, and child nodes. A
    /// group node made with a child list has the state "{}".
    /// </summary>
    public class UITreeData
    {
        public string Name;
        public string state;
        public List<UITreeData> ChildNodes;

        public UITreeData(string name, List<UITreeData> children)
        {
            Name = name;
            state = "{}";
            ChildNodes = children ?? new List<UITreeData>();
        }

        public UITreeData(string name, string state)
        {
            Name = name;
            this.state = state;
            ChildNodes = new List<UITreeData>();
        }

        public void AddChild(UITreeData child)
        {
            ChildNodes.Add(child);
        }
    }
}
