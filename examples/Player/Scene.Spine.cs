// The scene's part for Spine models: the import wizard (LoadModel) with its panels, fields and file
// list, the loaded-model list (ListController) with its row template, the slider that unfolds a model
// split into parts, and ConfigFileMgr. SpineCreateControl and ModelManager are made in Scene.cs.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        static partial void BuildSpine()
        {
            new GameObject("ConfigFileMgr").AddComponent<ConfigFileMgr>();

            var wizard = Node<LoadModel>("ImportWizard", Canvas.transform);
            var root = wizard.transform;
            wizard.modelPathInput = Input("ModelPath", root);
            wizard.modelAvaliable = Label("ModelAvailable", root);
            wizard.atlasPanel = Node("AtlasPanel", root);
            wizard.atlasPathInput = Input("AtlasPath", wizard.atlasPanel.transform);
            wizard.atlasAvalible = Label("AtlasAvailable", wizard.atlasPanel.transform);
            wizard.atlasMatch = Label("AtlasMatch", wizard.atlasPanel.transform);
            wizard.requiredTexture = Label("RequiredTexture", wizard.atlasPanel.transform);
            wizard.texturePanel = Node("TexturePanel", root);
            wizard.texturePathInput = Input("TexturePath", wizard.texturePanel.transform);
            wizard.texturesMatch = Label("TexturesMatch", wizard.texturePanel.transform);
            wizard.selectedTextures = Label("SelectedTextures", wizard.texturePanel.transform);
            wizard.archivingPanel = Node("ArchivingPanel", root);
            wizard.outputInput = Input("OutputPath", wizard.archivingPanel.transform);
            wizard.archivingfiles = Label("ArchivingFiles", wizard.archivingPanel.transform);
            // The found atlases or textures: rows cloned into "Content" beside the template; the
            // wizard shows the list when it fills it.
            var files = Node("FileList", root);
            Node("Content", files.transform);
            wizard.atlasListPreb = Template(Button("FileItem", files.transform, "").gameObject);
            files.SetActive(false);
            foreach (var panel in new[] { wizard.atlasPanel, wizard.texturePanel, wizard.archivingPanel }) panel.SetActive(false);

            // Rows of the loaded models; the leader icon shows on the leading role's row only.
            var list = Node<ListController>("ModelList", Canvas.transform);
            Node("Content", list.transform);
            var row = Button("ModelItem", list.transform, "");
            Node<Image>("LeaderIcon", row.transform).sprite = Icon("start");
            row.transform.Find("LeaderIcon").gameObject.SetActive(false);
            list.prefab = Template(row.gameObject);

            // Spreads the parts of a model split into parts (SpineCreateControl.UnfoldingSlot reads it).
            var unfold = Slider("Unfold", Canvas.transform, 0, 5, 0);
            unfold.onValueChanged.AddListener(_ => SpineCreateControl.Instance.UnfoldingSlot(unfold));
        }
    }
}
