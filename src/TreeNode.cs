/*
 * A named tree node carrying a path and a list of child nodes, which starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreeNode
{
    public string Name;
    public string Path;
    public List<TreeNode> Children;

    public TreeNode(string name, string path)
    {
        Name = name;
        Path = path;
        Children = new List<TreeNode>();
    }
}
