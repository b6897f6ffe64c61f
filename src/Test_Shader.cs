/*
 * Converts the assigned texture with TextureUtils.StraightAlpha when the component starts. It
 * writes the result as outTexture.png into outputFolder, creating that folder first if it is
 * missing.
 */
using System.Drawing;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Test_Shader : MonoBehaviour
{
    public Material material;
    public UnityEngine.UI.Image Image;
    public Icon Icon;
    public string outputFolder = @"D:\temp\__UnpakerLpk";
    public Texture2D text;
    // Start is called before the first frame update
    void Start()
    {
        var straightTexture = TextureUtils.StraightAlpha(text);
        var output = outputFolder + @"\" + @"outTexture.png";
        if (!Directory.Exists(Path.GetDirectoryName(output)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(output));
        }
        File.WriteAllBytes(output, straightTexture.EncodeToPNG());
    }
}
