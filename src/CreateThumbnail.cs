using UnityEngine;
using UnityEngine.UI;
using System.IO.Compression;
using static UnityEngine.UI.Image;


public class CreateThumbnail : MonoBehaviour
{
    private bool isDebug = true;
    // Size of the thumbnail texture; Init alone makes a 100 x 100 one.
    private int width = 100;
    private int height = 100;
    public void Init(string model)
    {
        if (isDebug) Debug.Log("CreateThumbnail. Init_____");
        // The thumbnail is built only when the queued model load runs the callback, not during
        // Init.
        SpineCreateControl.Instance.EnterQueue(model, () =>
        {
            CreateAndSetThumbnail();
        }, true);
    }
    /// <summary>
    /// Init at the given size. b is the callers' flag; nothing here depends on it.
    /// </summary>
    public void UpdataData(string path, int w, int h, bool b = false)
    {
        width = w;
        height = h;
        Init(path);
    }

    /// <summary>
    /// Hides the given title text; null leaves the title as it is.
    /// </summary>
    public void HideTitleText(Text t)
    {
        if (t != null)
        {
            t.gameObject.SetActive(false);
        }
    }

    private void CreateAndSetThumbnail()
    {
        // Requires at least one child. The first Image under that child, shown or hidden,
        // receives the sprite.
        var image = transform.GetChild(0).GetComponentInChildren<Image>(true);
        if (image != null)
        {
            image.gameObject.SetActive(true);

            Texture2D thumbnailTextrue = CreateThumbnaiTextrue();
            image.sprite = Sprite.Create(thumbnailTextrue, new Rect(0, 0, thumbnailTextrue.width, thumbnailTextrue.height), new Vector2(0.5f, 0.5f));
        }
    }

    private Texture2D CreateThumbnaiTextrue()
    {

        var tmpGo = SpineCreateControl.Instance.tmpController.curSpineAnimTF.gameObject;
        tmpGo.transform.position = new Vector3(80, 0, 0);
        Mesh mesh = tmpGo.GetComponent<MeshFilter>().mesh;
        Material[] materials = tmpGo.GetComponent<MeshRenderer>().materials;
        GameObject copy = TextureControl.Instance.CopyMeshToNewGameObject(null, mesh, materials);
        Texture2D renderedTexture = TextureControl.Instance.CreateThumbnailForGameObject(copy, width, height);
        Destroy(copy);
        // The temporary controller is removed after capture, so the mesh and materials must be
        // read before this call.
        SpineCreateControl.Instance.DelTmpController();
        return renderedTexture;
    }

    void OnDestroy()
    {

    }
}
