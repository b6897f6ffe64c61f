using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SpringGUI
{
    /// <summary>
    /// A tree view: one row (UITreeNode) per node, cloned from an inactive row template under the
    /// tree, in depth-first order beside the template. The callback gets (node, true) when a row is
    /// made and (node, false) when a row without children is selected, by click or by the keys.
    /// </summary>
    public class UITree : MonoBehaviour
    {
        // The inactive row to clone; when not set, the first UITreeNode under the tree.
        public UITreeNode template;
        public Slider process;
        // Horizontal offset per level.
        public float indent = 20f;

        private KeyCode prevKey = KeyCode.None, nextKey = KeyCode.None;
        private readonly List<UITreeNode> rows = new List<UITreeNode>();
        private readonly List<UITreeNode> leaves = new List<UITreeNode>();
        private Action<UITreeNode, bool> callback;
        private int selectedLeaf = -1;

        public void SetKey(KeyCode prev, KeyCode next)
        {
            prevKey = prev;
            nextKey = next;
        }

        void Update()
        {
            if (leaves.Count == 0) return;
            if (prevKey != KeyCode.None && Input.GetKeyDown(prevKey))
            {
                Select(selectedLeaf < 0 ? leaves.Count - 1 : Mathf.Max(selectedLeaf - 1, 0));
            }
            else if (nextKey != KeyCode.None && Input.GetKeyDown(nextKey))
            {
                Select(Mathf.Min(selectedLeaf + 1, leaves.Count - 1));
            }
        }

        /// <summary>
        /// Shows the paths as a folder tree relative to root (root "" lists them flat). A leaf's
        /// state is its index in paths as text.
        /// </summary>
        public void PopulateList(List<string> paths, Action<UITreeNode, bool> cb, string root)
        {
            UITreeData rootData = new UITreeData(root ?? "", new List<UITreeData>());
            Dictionary<string, UITreeData> folders = new Dictionary<string, UITreeData>();
            for (int i = 0; i < (paths?.Count ?? 0); i++)
            {
                string path = paths[i] ?? "";
                string relative = RelativePath(path, root);
                UITreeData parent = rootData;
                string[] parts = relative == null ? new[] { path } : relative.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) parts = new[] { path };
                string key = "";
                for (int p = 0; p < parts.Length - 1; p++)
                {
                    key += "/" + parts[p];
                    if (!folders.TryGetValue(key, out UITreeData folder))
                    {
                        folder = new UITreeData(parts[p], new List<UITreeData>());
                        folders[key] = folder;
                        parent.AddChild(folder);
                    }
                    parent = folder;
                }
                parent.AddChild(new UITreeData(parts[parts.Length - 1], i.ToString()));
            }
            Inject(rootData, int.MaxValue, cb);
        }

        /// <summary>
        /// Shows the children of root as the top rows; rows less than n levels deep start open.
        /// </summary>
        public void Inject(UITreeData root, int n, Action<UITreeNode, bool> cb)
        {
            Clear();
            callback = cb;
            if (template == null)
                template = GetComponentInChildren<UITreeNode>(true);
            if (template == null)
            {
                Debug.LogError(name + ": the tree has no row template.");
                return;
            }
            template.gameObject.SetActive(false);
            if (root != null)
            {
                foreach (UITreeData child in root.ChildNodes)
                    AddRows(child, null, 0, n);
            }
            RefreshVisibility();
            foreach (UITreeNode row in rows)
            {
                callback?.Invoke(row, true);
            }
        }

        void AddRows(UITreeData data, UITreeNode parent, int depth, int n)
        {
            GameObject go = Instantiate(template.gameObject, template.transform.parent);
            // Named after its node, path separators aside, so a row can be found by name.
            go.name = (data.Name ?? "").Replace('/', '_').Replace('\\', '_');
            UITreeNode row = go.GetComponent<UITreeNode>();
            row.tree = this;
            row.parentNode = parent;
            row.treeData = data;
            row.isExpanded = depth < n;
            if (row.text != null) row.text.text = data.Name;
            if (row.icon1 != null) row.icon1.gameObject.SetActive(false);
            if (row.icon2 != null) row.icon2.gameObject.SetActive(false);
            if (row.togImg != null) row.togImg.gameObject.SetActive(row.IsGroup);
            ShowExpanded(row);
            foreach (Transform child in go.transform)
            {
                if (child is RectTransform rt)
                    rt.anchoredPosition += new Vector2(depth * indent, 0);
            }
            rows.Add(row);
            if (row.IsGroup)
            {
                foreach (UITreeData child in data.ChildNodes)
                    AddRows(child, row, depth + 1, n);
            }
            else
            {
                leaves.Add(row);
            }
        }

        internal void OnNodeClicked(UITreeNode node)
        {
            if (node.IsGroup)
            {
                node.isExpanded = !node.isExpanded;
                ShowExpanded(node);
                RefreshVisibility();
            }
            else
            {
                Select(leaves.IndexOf(node));
            }
        }

        void Select(int leafIndex)
        {
            if (leafIndex < 0 || leafIndex >= leaves.Count) return;
            selectedLeaf = leafIndex;
            UITreeNode node = leaves[leafIndex];
            // A row selected by key inside a closed group opens the groups above it.
            bool opened = false;
            for (UITreeNode p = node.parentNode; p != null; p = p.parentNode)
            {
                if (!p.isExpanded)
                {
                    p.isExpanded = true;
                    ShowExpanded(p);
                    opened = true;
                }
            }
            if (opened) RefreshVisibility();
            callback?.Invoke(node, false);
        }

        static void ShowExpanded(UITreeNode row)
        {
            if (row.togImg != null && row.IsGroup)
                row.togImg.transform.localEulerAngles = new Vector3(0, 0, row.isExpanded ? -90f : 0f);
        }

        // Rows are in depth-first order, so each parent is settled before its children.
        void RefreshVisibility()
        {
            foreach (UITreeNode row in rows)
            {
                UITreeNode p = row.parentNode;
                row.gameObject.SetActive(p == null || (p.gameObject.activeSelf && p.isExpanded));
            }
        }

        void Clear()
        {
            foreach (UITreeNode row in rows)
            {
                if (row != null)
                {
                    row.gameObject.SetActive(false);
                    Destroy(row.gameObject);
                }
            }
            rows.Clear();
            leaves.Clear();
            selectedLeaf = -1;
        }

        // The path relative to root, or null when root is empty or the path is not under it.
        static string RelativePath(string path, string root)
        {
            if (string.IsNullOrEmpty(root)) return null;
            string r = root.TrimEnd('/', '\\');
            if (path.Length <= r.Length || !path.StartsWith(r, StringComparison.OrdinalIgnoreCase)) return null;
            char c = path[r.Length];
            if (c != '/' && c != '\\') return null;
            return path.Substring(r.Length + 1);
        }
    }
}
