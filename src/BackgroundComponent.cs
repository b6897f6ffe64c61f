using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The background picture of the role show: a RawImage or an Image on this object. LoadFromFile
/// shows an image file; "" or a file that is missing or not an image brings back the picture it
/// had at start.
/// </summary>
public class BackgroundComponent : MonoSingleton<BackgroundComponent>
{
    private RawImage rawImage;
    private Image image;
    private bool defaultSaved;
    private Texture defaultTexture;
    private Sprite defaultSprite;

    private void Start()
    {
        SaveDefault();
    }

    private void SaveDefault()
    {
        if (defaultSaved) return;
        rawImage = GetComponent<RawImage>();
        image = GetComponent<Image>();
        if (rawImage != null) defaultTexture = rawImage.texture;
        if (image != null) defaultSprite = image.sprite;
        defaultSaved = true;
    }

    public void LoadFromFile(string path)
    {
        SaveDefault();

        Texture2D texture = null;
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            texture = new Texture2D(2, 2);
            if (texture.LoadImage(File.ReadAllBytes(path)))
            {
                texture.name = Path.GetFileNameWithoutExtension(path);
            }
            else
            {
                Debug.LogWarning("Background is not an image: " + path);
                texture = null;
            }
        }

        if (rawImage != null)
        {
            rawImage.texture = texture != null ? texture : defaultTexture;
        }
        if (image != null)
        {
            image.sprite = texture != null
                ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f))
                : defaultSprite;
        }
    }
}
