using UnityEngine;
using UnityEngine.UI;
using System.IO.Compression;
using static UnityEngine.UI.Image;


public class CreateThumbnail : MonoBehaviour
{
    private bool isDebug = true;
    public void Init(string model)
    {
        if (isDebug) Debug.Log("CreateThumbnail. Init_____");
        CreateThumbnail self = this;
        // The thumbnail is built only when the queued model load runs the callback, not during
        // Init.
        SpineCreateControl.Instance.EnterQueue(model, () =>
        {
            self.CreateAndSetThumbnail();
        }, true);
    }
    private void CreateAndSetThumbnail()
    {
        // Requires at least one child. The first Image under that child receives the sprite.
        var image = transform.GetChild(0).GetComponentInChildren<Image>();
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
        Texture2D renderedTexture = TextureControl.Instance.CreateThumbnail(mesh, materials, 100);
        // The temporary controller is removed after capture, so the mesh and materials must be
        // read before this call.
        SpineCreateControl.Instance.DelTmpController();
        return renderedTexture;
    }

    void OnDestroy()
    {

    }
}
