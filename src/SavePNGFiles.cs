/*
 * On Start, writes each assigned texture to saveDirectory as a PNG named "texture_" plus the
 * texture's name, creating the folder first. Textures are saved one after another, and null
 * entries are logged and skipped. Each write runs on its own thread, but SaveFileInBackground
 * waits for that thread before returning, so each file is finished before the next one starts.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Threading;

public class SavePNGFiles : MonoBehaviour
{
    public Texture2D[] texturesToSave;
    public string saveDirectory = "path/to/save/directory";

    void Start()
    {
        StartCoroutine(SaveTexturesAsPNGAsync());
    }

    IEnumerator SaveTexturesAsPNGAsync()
    {
        if (!Directory.Exists(saveDirectory))
        {
            Directory.CreateDirectory(saveDirectory);
        }

        foreach (Texture2D texture in texturesToSave)
        {
            if (texture != null)
            {
                yield return StartCoroutine(SaveTextureAsPNGAsync(texture));
            }
            else
            {
                Debug.LogError("Texture is null.");
            }
        }
    }

    IEnumerator SaveTextureAsPNGAsync(Texture2D texture)
    {
        byte[] pngData = texture.EncodeToPNG();

        // Textures with the same name map to the same file: two textures named "Hero" both write
        // texture_Hero.png, and the later one overwrites the earlier.
        string filePath = Path.Combine(saveDirectory, $"texture_{texture.name}.png");

        // SaveFileInBackground returns only after the write has ended, so this condition is
        // already true on its first check.
        yield return new WaitUntil(() => SaveFileInBackground(pngData, filePath));
    }

    bool SaveFileInBackground(byte[] data, string filePath)
    {
        bool isSaved = false;
        Thread thread = new Thread(() =>
        {
            // A write that fails (an unwritable folder, a full disk) is logged, and the wait
            // below still ends.
            try { File.WriteAllBytes(filePath, data); }
            catch (System.Exception e) { Debug.LogException(e); }
            isSaved = true;
        });
        thread.Start();
        // Volatile.Read lets the loop see the flag set by the worker thread. The calling thread
        // spins here until the write has ended.
        while (!Volatile.Read(ref isSaved)) 
        { 
        }
        return true;
    }
}
