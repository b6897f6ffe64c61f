// The scene's part for textures and thumbnails: the texture panel that TextureControl works from
// (the auto-save toggle bound to IsAutoSaveToFile, the RawImage that shows the current page).
// TextureControl makes its own capture cameras; it uses the main camera and the "ScreenShot" layer.
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        static partial void BuildTextures()
        {
            var control = Object.FindObjectOfType<TextureControl>();
            var panel = Node("TexturePanel", Canvas.transform).transform;
            var autoSave = Toggle("AutoSave", panel, "Save to file");
            autoSave.onValueChanged.AddListener(_ => control.IsAutoSaveToFile(autoSave));
            control.imageObject = Node("TexturePreview", panel, typeof(RawImage));

            // Saves the textures given to it when switched on.
            var save = new GameObject("SavePNGFiles");
            save.SetActive(false);
            save.AddComponent<SavePNGFiles>().saveDirectory = Path.Combine(Application.persistentDataPath, "Textures");
        }
    }
}
