/*
 * Rebuilds each attachment of the current Spine skeleton (2.1 or 3.8 runtime) as its own Unity
 * mesh object and, when auto-save is on, exports every part and a combined image as PNG files.
 * OnSplitTexture clears the previous parts, reads the runtime version and skeleton path from
 * SpineCreateControl, and picks a hook. The hook builds a setup-pose skeleton with the "default"
 * skin and walks its draw order, turning region and mesh attachments into meshes through
 * HookRegionAttachment or HookMeshAttachment and CreateGameObjectAddMesh. OutputChangedMapsAsync
 * then shows the parts and may slice them, either by camera screenshots or by copying texels
 * triangle by triangle. The state shared across these steps is meshsObj, meshNames,
 * outputTextures, curDictionary and curModeName, so the slicing methods depend on a prior
 * OnSplitTexture. The other public methods premultiply or unpremultiply the first texture, rescale
 * textures to the atlas page sizes, preview a texture on a RawImage and take screenshots.
 */
using Newtonsoft.Json;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 纹理操作调用 截取 uv坐标网格图
/// </summary>
public class TextureControl : MonoSingleton<TextureControl>
{
    /// <summary>
    /// Slices from the last export, one per part, in part order. OutputChangedMapsAsync destroys
    /// their textures and replaces the list at the start of each export.
    /// </summary>
    public List<OutputTexture> outputTextures;

    /// <summary>
    /// When true, SliceMapsByVertices swaps each part mesh for a rectangle the size of the texture
    /// and spawns one debug mesh and one gizmo record per triangle.
    /// </summary>
    private bool isDemonstrate = false;

    /// <summary>
    /// Default export folder. Start replaces it with GlobalManager's folder when that singleton
    /// exists.
    /// </summary>
    public string outputFolder = "D:\\temp\\__UnpakerLpk\\";

    Camera captureCamera;
    /// <summary>
    /// Set by OnSplitTexture: true slices parts by camera screenshot, false copies texels by
    /// vertices and UVs.
    /// </summary>
    private bool isSliceByScreenShotOrVertices = false;
    /// <summary>
    /// Attachment names already made into objects during the current split. CreateGameObjectAddMesh
    /// drops any later mesh with the same name, so a name used by two slots gives one object.
    /// </summary>
    private List<string> meshNames = new List<string>();
    /// <summary>
    /// When false, a split only shows the parts and exports nothing. It also decides whether
    /// OnToPMA, OnToStraightAlpha and OnResizeSpineTexture write their textures back to disk.
    /// </summary>
    public bool isAutoSaveToFile;
    public SpineControlBase curControl;

    /// <summary>
    /// File name of the current skeleton without extension. The export folders are built from it
    /// and curDictionary.
    /// </summary>
    string curModeName;
    /// <summary>
    /// Directory of the current skeleton file.
    /// </summary>
    string curDictionary;
    /// <summary>
    /// GlobalManager may be absent, in which case the default outputFolder stays.
    /// </summary>
    void Start()
    {
        if (GlobalManager.Instance != null)
        {
            outputFolder = GlobalManager.Instance.outputFolder;
        }
    }

    void OnEnable()
    {
    }

    /// <summary>
    /// Part objects in creation order, which follows draw order minus skipped duplicate names. They
    /// are shown, sliced and composited in this order.
    /// </summary>
    List<GameObject> meshsObj = new List<GameObject>();
    /// <summary>
    /// World position of the parent of all part objects. The main camera is moved to its x/y while
    /// parts are shown, and thumbnails are placed here.
    /// </summary>
    public Vector3 SliceMeshToObjPos = new Vector3(-80, 0, 0);
    /// <summary>
    /// byScreenShot picks the slicing method used later by OutputChangedMapsAsync.
    /// </summary>
    public void OnSplitTexture(bool byScreenShot)
    {
        isSliceByScreenShotOrVertices = byScreenShot;

        // Destroys every child holding a MeshFilter from the previous split. The parent object
        // itself is kept and reused by CreateGameObjectAddMesh.
        if (spinePartMeshObj != null)
        {
            MeshFilter[] meshFilters = spinePartMeshObj.transform.GetComponentsInChildren<MeshFilter>(true);
            foreach (MeshFilter item in meshFilters)
            {
                Destroy(item.gameObject);
            }
        }
        // New lists are needed so names from the last split do not block the new parts, and so
        // destroyed objects are not shown again. outputTextures is not reset here.
        meshNames = new List<string>();
        meshsObj = new List<GameObject>();
        // Only version strings starting with "2.1" or "3.8" are handled; any other version leaves
        // the scene with no parts after the clearing above.
        string spineRuntimeVersion = SpineCreateControl.Instance.version;

        // http://zh.esotericsoftware.com/forum/d/5969-spineatlasregion-38/6
        //spine38  spine2.1 等其它版本    

        curControl = SpineCreateControl.Instance.curControl;
        // For a skeleton path "dir/hero.skel" this gives curModeName "hero" and curDictionary
        // "dir".
        curModeName = Path.GetFileNameWithoutExtension(SpineCreateControl.Instance.curSkelPath);
        curDictionary = Path.GetDirectoryName(SpineCreateControl.Instance.curSkelPath);
        if (spineRuntimeVersion.StartsWith("2.1"))
        {
            HookSkeletonAndGetMesh();
        }
        else if (spineRuntimeVersion.StartsWith("3.8"))
        {
            HookSkeletonAndGetMesh38();
        }
    }
    Transform skelAnimTF;
    /// <summary>
    /// Spine 2.1 path: builds one mesh object per region, mesh or skinned-mesh attachment and picks
    /// a material per slot.
    /// </summary>
    private void HookSkeletonAndGetMesh()
    {
        skelAnimTF = curControl.GetSpineAnimTransform();
        // Falls back to the first SkeletonAnimation among this component's own children, not the
        // spine transform's.
        var skeletonAnim = skelAnimTF.GetComponent<Spine21.SkeletonAnimation>();
        if (skeletonAnim == null)
        {
            skeletonAnim = GetComponentInChildren<Spine21.SkeletonAnimation>();
        }

        // A new Skeleton is built from the skeleton data instead of reusing the animated one, so
        // parts come from the setup pose and default skin whatever frame the animation is on.
        Spine21.Skeleton skeleton = new Spine21.Skeleton(skeletonAnim.skeletonDataAsset.GetSkeletonData(false));
        skeleton.SetSkin("default");
        // Update(0) and UpdateWorldTransform compute the bone world transforms that
        // ComputeWorldVertices reads below.
        skeleton.Update(0);
        skeleton.UpdateWorldTransform();

        List<Spine21.Slot> drawOrder = skeleton.DrawOrder;
        int drawSlotCount = drawOrder.Count;
        // Eight floats hold a region quad's four x/y corners. The array grows for larger meshes
        // and is never shrunk, so later slots may reuse a longer buffer.
        float[] worldVertices = new float[8];
        int vertexIndex = 0;

        // At 0 every part lies at z 0. A positive value would push each part back by its draw
        // index times this factor.
        float zDistanceFactor = 0f;
        var skelRenderer = skelAnimTF.GetComponent<MeshRenderer>();
        if (skelRenderer == null)
        {
            skelRenderer = GetComponentInChildren<MeshRenderer>();
        }
        // All materials of the skeleton renderer; the slot loops below pick one by index.
        var ms = skelRenderer.materials;
        //遍历组件
        for (int i = 0; i < drawSlotCount; ++i)
        {
            Spine21.Slot slot = drawOrder[i];
            Spine21.Attachment attachment = slot.attachment;
            if (attachment is Spine21.RegionAttachment)
            {
                Spine21.RegionAttachment regionAttachment = (Spine21.RegionAttachment)attachment;

                // Fills the first eight floats with the corners' x/y pairs at the X1..Y4 offsets.
                regionAttachment.ComputeWorldVertices(slot.bone, worldVertices);
                vertexIndex = 0;

                Vector3[] objVertices = new Vector3[4];
                Vector2[] objUVs = new Vector2[4];
                float zOffset = i * zDistanceFactor;
                // always 2+2+2+2?
                objVertices[vertexIndex] = new Vector3(worldVertices[Spine21.RegionAttachment.X1], worldVertices[Spine21.RegionAttachment.Y1], zOffset);
                // Corners are stored in the order 1, 4, 2, 3. HookRegionAttachment's fixed
                // triangles {0,1,2} and {2,1,3} index this order, and the UVs below use the same
                // order so every vertex keeps its own UV.
                objVertices[vertexIndex + 1] = new Vector3(worldVertices[Spine21.RegionAttachment.X4], worldVertices[Spine21.RegionAttachment.Y4], zOffset);
                objVertices[vertexIndex + 2] = new Vector3(worldVertices[Spine21.RegionAttachment.X2], worldVertices[Spine21.RegionAttachment.Y2], zOffset);
                objVertices[vertexIndex + 3] = new Vector3(worldVertices[Spine21.RegionAttachment.X3], worldVertices[Spine21.RegionAttachment.Y3], zOffset);

                float[] regionUVs = regionAttachment.uvs;
                objUVs[vertexIndex] = new Vector2(regionUVs[Spine21.RegionAttachment.X1], regionUVs[Spine21.RegionAttachment.Y1]);
                objUVs[vertexIndex + 1] = new Vector2(regionUVs[Spine21.RegionAttachment.X4], regionUVs[Spine21.RegionAttachment.Y4]);
                objUVs[vertexIndex + 2] = new Vector2(regionUVs[Spine21.RegionAttachment.X2], regionUVs[Spine21.RegionAttachment.Y2]);
                objUVs[vertexIndex + 3] = new Vector2(regionUVs[Spine21.RegionAttachment.X3], regionUVs[Spine21.RegionAttachment.Y3]);
                // HookRegionAttachment subtracts 4 from this, so it reads the quad from index 0.
                vertexIndex += 4;
                int matIndex = 0;
                // Counts the slots up to and including this one whose data name starts with '*'.
                // Example: names "a", "*b", "c" with i = 2 give matIndex 1, so ms[1] is used.
                for (int j = 0; j < drawSlotCount; ++j)
                {
                    if (j < i + 1)
                    {
                        if (drawOrder[j].Data.name[0] == '*')//summary只能作为顺序的物体
                        {
                            ++matIndex;
                        }
                    }
                }
                HookRegionAttachment(objVertices, objUVs, vertexIndex, attachment.Name, ms[matIndex]);
            }
            else if (attachment is Spine21.MeshAttachment)
            {
                var m = (Spine21.MeshAttachment)attachment;
                // vertices holds x/y pairs, so a length of 8 means four points.
                int vertexCount = m.vertices.Length;
                if (worldVertices.Length < vertexCount)
                {
                    worldVertices = new float[vertexCount];
                }
                // Writes x/y pairs into the first vertexCount entries of worldVertices.
                m.ComputeWorldVertices(slot, worldVertices);
                vertexIndex = 0;

                Vector3[] objVertices = new Vector3[vertexCount / 2];
                Vector3[] objUVs = new Vector3[vertexCount / 2];

                float[] meshUVs = m.uvs;
                float zOffset = i * zDistanceFactor;
                for (int ii = 0; ii < vertexCount; ii += 2)//8个  
                {
                    objVertices[vertexIndex] = new Vector3(worldVertices[ii], worldVertices[ii + 1], zOffset);
                    objUVs[vertexIndex] = new Vector2(meshUVs[ii], meshUVs[ii + 1]);
                    vertexIndex++;
                }
                // The material is counted as for the other attachments: one more per '*' slot up
                // to this one.
                HookMeshAttachment(worldVertices, attachment.Name, m.triangles, vertexCount, m.uvs, zOffset, ms[drawOrder.Take(i + 1).Count(s => s.Data.name[0] == '*')]);
            }
            else if (attachment is Spine21.SkinnedMeshAttachment)
            {
                var m = (Spine21.SkinnedMeshAttachment)attachment;
                // The count is taken from the UVs: two floats per vertex, so world positions and
                // UVs pair up index by index.
                int vertexCount = m.uvs.Length;
                if (worldVertices.Length < vertexCount)
                {
                    worldVertices = new float[vertexCount];
                }
                m.ComputeWorldVertices(slot, worldVertices);
                vertexIndex = 0;

                Vector3[] objVertices = new Vector3[vertexCount / 2];
                Vector3[] objUVs = new Vector3[vertexCount / 2];

                float[] meshUVs = m.uvs;
                float zOffset = i * zDistanceFactor;
                for (int ii = 0; ii < vertexCount; ii += 2)//8个  
                {
                    objVertices[vertexIndex] = new Vector3(worldVertices[ii], worldVertices[ii + 1], zOffset);
                    objUVs[vertexIndex] = new Vector2(meshUVs[ii], meshUVs[ii + 1]);
                    vertexIndex++;
                }
                int matIndex = 0;
                for (int j = 0; j < drawSlotCount; ++j)
                {
                    if (j < i + 1)
                    {
                        if (drawOrder[j].Data.name[0] == '*')//summary只能作为顺序的物体
                        {
                            ++matIndex;
                        }
                    }
                }

                // The length passed is a float count; HookMeshAttachment steps it by two.
                HookMeshAttachment(worldVertices, attachment.Name, m.triangles, m.uvs.Length, m.uvs, zOffset, ms[matIndex]);
            }
        }
        // Runs once every slot has been turned into a part.
        OutputChangedMapsAsync();
    }

    /// <summary>
    /// Spine 3.8 path. Unlike the 2.1 path it returns without any parts when the spine transform
    /// has no SkeletonAnimation.
    /// </summary>
    private void HookSkeletonAndGetMesh38()
    {
        skelAnimTF = curControl.GetSpineAnimTransform();
        var skeletonAnim = skelAnimTF.GetComponent<SkeletonAnimation>();
        if (skeletonAnim == null)
        {
            return;
        }

        Spine.Skeleton skeleton = new Spine.Skeleton(skeletonAnim.skeletonDataAsset.GetSkeletonData(false));
        skeleton.SetSkin("default");
        skeleton.Update(0);
        skeleton.UpdateWorldTransform();

        Spine.ExposedList<Spine.Slot> drawOrder = skeleton.DrawOrder;
        int drawSlotCount = drawOrder.Count;
        float[] worldVertices = new float[8];
        int vertexIndex = 0;

        float zDistanceFactor = 0f;//minZ 为0
        var skelRenderer = skelAnimTF.GetComponent<MeshRenderer>();
        if (skelRenderer == null)
        {
            skelRenderer = GetComponentInChildren<MeshRenderer>();
        }

        // Every part in this path gets ms[0], the renderer's first material.
        var ms = skelRenderer.materials;
        //遍历组件
        int i = 0;
        // i counts every slot, including slots without an attachment, and only feeds zOffset.
        foreach (var slot in drawOrder)
        {
            Spine.Attachment attachment = slot.attachment;
            if (attachment is Spine.RegionAttachment)
            {
                Spine.RegionAttachment regionAttachment = (Spine.RegionAttachment)attachment;

                // Offset 0 and stride 2 write the four corners as packed x/y pairs into eight
                // floats.
                regionAttachment.ComputeWorldVertices(slot.bone, worldVertices, 0, 2);
                vertexIndex = 0;
                Vector3[] objVertices = new Vector3[4];
                Vector2[] objUVs = new Vector2[4];
                float zOffset = i * zDistanceFactor;
                // always 2+2+2+2?
                // https://zh.esotericsoftware.com/forum/d/13309-spine-38-metadata-changes
                objVertices[vertexIndex] = new Vector3(worldVertices[0], worldVertices[1], zOffset);
                // Indices 0, 6, 2, 4 are the same corner order 1, 4, 2, 3 as in the 2.1 path,
                // matching HookRegionAttachment's triangles.
                objVertices[vertexIndex + 1] = new Vector3(worldVertices[6], worldVertices[7], zOffset);
                objVertices[vertexIndex + 2] = new Vector3(worldVertices[2], worldVertices[3], zOffset);
                objVertices[vertexIndex + 3] = new Vector3(worldVertices[4], worldVertices[5], zOffset);

                float[] regionUVs = regionAttachment.uvs;
                objUVs[vertexIndex] = new Vector2(regionUVs[0], regionUVs[1]);
                objUVs[vertexIndex + 1] = new Vector2(regionUVs[6], regionUVs[7]);
                objUVs[vertexIndex + 2] = new Vector2(regionUVs[2], regionUVs[3]);
                objUVs[vertexIndex + 3] = new Vector2(regionUVs[4], regionUVs[5]);
                vertexIndex += 4;
                HookRegionAttachment(objVertices, objUVs, vertexIndex, attachment.Name, ms[0]);
            }
            else if (attachment is Spine.MeshAttachment)
            {
                // HookMeshAttachment builds its vertices from m.uvs.Length floats, so world
                // vertices and UVs pair up by index.
                Spine.MeshAttachment m = (Spine.MeshAttachment)attachment;
                int vertexCount = m.vertices.Length;
                if (worldVertices.Length < vertexCount)
                {
                    worldVertices = new float[vertexCount];
                }
                m.ComputeWorldVertices(slot, worldVertices);
                vertexIndex = 0;

                Vector3[] objVertices = new Vector3[vertexCount / 2];
                Vector3[] objUVs = new Vector3[vertexCount / 2];

                float[] meshUVs = m.uvs;
                float zOffset = i * zDistanceFactor;
                for (int ii = 0; ii < meshUVs.Length; ii += 2)//8个  
                {
                    objVertices[vertexIndex] = new Vector3(worldVertices[ii], worldVertices[ii + 1], zOffset);
                    objUVs[vertexIndex] = new Vector2(meshUVs[ii], meshUVs[ii + 1]);
                    vertexIndex++;
                }

                HookMeshAttachment(worldVertices, attachment.Name, m.triangles, m.uvs.Length, m.uvs, zOffset, ms[0]);
            }
            i++;
        }
        OutputChangedMapsAsync();
    }


    // The reveal running, and where it found the camera.
    Coroutine showParts;
    /// <summary>
    /// Camera position saved when the current reveal began, so a stopped reveal can put the camera
    /// back.
    /// </summary>
    Vector3 showPartsCameraPos;
    /// <summary>
    /// 导出 源 图片
    /// </summary>
    private void OutputChangedMapsAsync()
    {
        // Moves the main camera to the parts' x/y (keeping its z), waits for the end of the frame,
        // enables parts 0.05 s apart, then restores the camera. With 20 parts this takes about one
        // second.
        IEnumerator ShowPartsOneByOne()
        {
            Vector3 cameraPos = showPartsCameraPos = (Camera.main).transform.position;
            Camera.main.transform.position = new Vector3(SliceMeshToObjPos.x, SliceMeshToObjPos.y, cameraPos.z);
            yield return new WaitForEndOfFrame();
            foreach (var item in meshsObj)
            {
                yield return new WaitForSeconds(0.05f);
                item.gameObject.SetActive(true);
            }
            Camera.main.transform.position = cameraPos;
            showParts = null;
        }
        // Enables every part at once. The camera is moved and put back in the same frame.
        void ShowAllParts()
        {
            Vector3 cameraPos = (Camera.main).transform.position;
            Camera.main.transform.position = new Vector3(SliceMeshToObjPos.x, SliceMeshToObjPos.y, cameraPos.z);
            foreach (var item in meshsObj)
            {
                item.gameObject.SetActive(true);
            }
            Camera.main.transform.position = cameraPos;
        }
        //先取消激活所有物体
        foreach (var item in meshsObj)
        {
            item.gameObject.SetActive(false);
        }
        // A reveal still going (over the parts just destroyed) is stopped, and the camera put
        // back where that reveal found it.
        if (showParts != null)
        {
            StopCoroutine(showParts);
            Camera.main.transform.position = showPartsCameraPos;
        }
        if (!isAutoSaveToFile)
        {
            // StartCoroutine runs the reveal up to its first yield, so the camera is already moved
            // when ShowAllParts runs next; ShowAllParts then enables every part at once.
            showParts = StartCoroutine(ShowPartsOneByOne());
        }
        //激活物体
        ShowAllParts();

        // Without auto-save the parts are only shown.
        if (!isAutoSaveToFile)
        {
            return;
        }

        //再一个一个截取出来
        if (outputTextures != null)//之前执行过就清空销毁删除
        {
            // Frees the textures of the previous export before the list is replaced.
            foreach (var t in outputTextures)
            {
                if (t.tex != null)
                {
                    GameObject.Destroy(t.tex);
                }
            }
        }
        outputTextures = new List<OutputTexture>();
        if (isSliceByScreenShotOrVertices)
        {
            // Both slicing methods are called without await: each runs synchronously up to its
            // first file write, and the rest continues after each write completes.
            SliceMeshByScreenShotAsync();
        }
        else
        {
            SliceMapsByVerticesAsync();
        }
    }

    /// <summary>
    /// 可以使用贴图重复特性 网格完全覆盖区域  RegionAttachment 不支持网格变形
    /// </summary>
    public void HookRegionAttachment(Vector3[] vertices, Vector2[] uvs, int vertexIndex, string attachmentName, Material sharedMaterial)
    {
        // The caller passes 4 after filling a quad, so i is 0.
        int i = vertexIndex - 4;
        var uvlist = new List<Vector2>();
        uvlist.Add(uvs[i]);
        uvlist.Add(uvs[i + 1]);
        uvlist.Add(uvs[i + 2]);
        uvlist.Add(uvs[i + 3]);
        Vector3[] endvertices = new Vector3[] { vertices[i], vertices[i + 1], vertices[i + 2], vertices[i + 3] };
        int[] triangles = new int[]{
            0,1,2,
            2,1,3 };
        Mesh mesh = new Mesh();
        mesh.SetVertices(endvertices);
        mesh.SetTriangles(triangles, 0);
        mesh.SetUVs(0, uvlist);
        CreateGameObjectAddMesh(mesh, sharedMaterial, attachmentName);
    }
    private GameObject spinePartMeshObj = null;
    /// <summary>
    /// meshVertexCount counts floats, so 8 gives four vertices. Each x/y pair of tempVertices
    /// becomes a vertex at depth z with the UV at the same index, and triangles index these
    /// vertices.
    /// </summary>
    public void HookMeshAttachment(float[] tempVertices, string attachmentName, int[] triangles, int meshVertexCount, float[] meshUVs, float z, Material sharedMaterial)
    {
        var uvlist = new List<Vector2>();
        var vlist = new List<Vector3>();
        for (int i = 0; i < meshVertexCount; i += 2)
        {
            vlist.Add(new Vector3(tempVertices[i], tempVertices[i + 1], z));
            uvlist.Add(new Vector2(meshUVs[i], meshUVs[i + 1]));
        }
        Mesh mesh = new Mesh();
        mesh.SetVertices(vlist);
        mesh.SetTriangles(triangles, 0);
        mesh.SetUVs(0, uvlist);
        CreateGameObjectAddMesh(mesh, sharedMaterial, attachmentName);
    }

    /// <summary>
    /// The first mesh for a name wins; later meshes with that name are dropped unused. The shared
    /// parent is created once, at SliceMeshToObjPos.
    /// </summary>
    public void CreateGameObjectAddMesh(Mesh mesh, Material material, string name)
    {
        void CreatePartsObj(Mesh partMesh, Material partMaterial, string partName)
        {
            //生成物体 添加网格 

            var meshPartObj = new GameObject();
            meshPartObj.name = partName;
            // Placed at the parent's position before parenting, so its local position is zero and
            // mesh coordinates are relative to the parent.
            Vector3 spinePartMeshObjPos = spinePartMeshObj.transform.position;
            meshPartObj.transform.position = new Vector3(spinePartMeshObjPos.x, spinePartMeshObjPos.y, spinePartMeshObjPos.z);
            meshPartObj.transform.parent = spinePartMeshObj.transform;
            var meshRenderer = meshPartObj.AddComponent<MeshRenderer>();
            meshRenderer.material = partMaterial;
            var meshFilter = meshPartObj.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = partMesh;
            // This name becomes the PNG file name in both slicing methods.
            meshFilter.mesh.name = partName;

            // Order of adding here is the order used for showing and slicing.
            meshsObj.Add(meshPartObj);
        }
        if (meshNames.Contains(name))
        {
            return;
        }
        else
        {
            meshNames.Add(name);
        }
        if (spinePartMeshObj == null)
        {
            spinePartMeshObj = new GameObject();
            spinePartMeshObj.name = "spinePartMeshObj";
            spinePartMeshObj.transform.position = SliceMeshToObjPos;
        }
        CreatePartsObj(mesh, material, name);
    }

    /// <summary>
    /// 屏幕截图 导出图片-- 算法利用摄像机截取屏幕拼图
    /// </summary>
    /// <returns></returns>
    private async Task SliceMeshByScreenShotAsync()
    {
        // Output goes to <skeleton dir>/<model name>/to-psd.
        string outputDictinary = Path.Combine(curDictionary, curModeName ?? "", "to-psd");
        //测量区域
        float boundMinX = float.MaxValue;
        float boundMaxX = float.MinValue;
        float boundMinY = float.MaxValue;
        float boundMaxY = float.MinValue;

        foreach (GameObject item in meshsObj)
        {
            MeshFilter meshFilter = item.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                continue;
            }
            Bounds bounds = meshFilter.mesh.bounds;
            Vector3 size = bounds.size;
            Vector3 bcenter = bounds.center;
            float minX = bcenter.x - size.x / 2;
            float maxX = bcenter.x + size.x / 2;

            float minY = bcenter.y - size.y / 2;
            float maxY = bcenter.y + size.y / 2;
            boundMinX = Mathf.Min(boundMinX, minX);
            boundMaxX = Mathf.Max(boundMaxX, maxX);
            boundMinY = Mathf.Min(boundMinY, minY);
            boundMaxY = Mathf.Max(boundMaxY, maxY);
        }
        //的物体是摄像头有偏的 不能正确显示
        float centerX = (boundMinX + boundMaxX) / 2;
        float centerY = (boundMinY + boundMaxY) / 2;
        //单位米

        if (captureCamera == null)
        {
            captureCamera = new GameObject("CaptureCamera").AddComponent<Camera>();
        }
        // The camera sits 5 units in front of the union's center, seen from the first part's
        // position, and looks straight at the z = 0 plane.
        captureCamera.transform.position = meshsObj[0].transform.position + new Vector3(centerX, centerY, -5);
        captureCamera.transform.LookAt(meshsObj[0].transform.position + new Vector3(centerX, centerY, 0));
        captureCamera.orthographic = true;
        // Half the union's height, so the whole vertical extent fits the frame.
        captureCamera.orthographicSize = (boundMaxY - boundMinY) * 0.5f;
        //截取分片图片 
        foreach (GameObject item in meshsObj)
        {
            //取消显示其它物体

            Texture2D output = TextureUtils.TakeTransparentScreenshot(captureCamera, (int)((boundMaxX - boundMinX) * 100), (int)((boundMaxY - boundMinY) * 100), item);
            var outputTexture = new OutputTexture();
            outputTexture.tex = output;
            outputTextures.Add(outputTexture);
            // Each part is written as <mesh name>.png.
            await _SaveFileAsync(output, Path.Combine(outputDictinary, item.GetComponent<MeshFilter>().mesh.name + ".png"));
        }

        //计算偏至的范围画布
        Texture2D outTexture = new Texture2D((int)((boundMaxX - boundMinX) * 100), (int)((boundMaxY - boundMinY) * 100));
        outTexture = TextureUtils.TextureClear((outTexture).width, (outTexture).height);
        foreach (var uvMap in outputTextures)
        {
            // Captures share the camera framing, so all of them blend at 0, 0.
            TextureUtils.BlendTexture(uvMap.tex, outTexture, 0, 0);
        }
        await _SaveFileAsync(outTexture, Path.Combine(outputDictinary, "outTexture.png"));

        // Opens the output folder in Windows Explorer.
        System.Diagnostics.Process.Start("explorer.exe", outputDictinary);
    }

    /// <summary>
    /// 存储分片 算法 根据物体顶点设置uv坐标系 再截取
    /// </summary>
    private async Task SliceMapsByVerticesAsync()
    {
        // Output goes to <skeleton dir>/<model name>/imge.
        string outputDictinary = Path.Combine(curDictionary, curModeName ?? "", "imge");
        //保存每个部分 
        foreach (GameObject item in meshsObj)
        {
            // SliceMapsByVertices also appends the part's slice and vertex extents to
            // outputTextures, which the composite below reads.
            Texture2D output = SliceMapsByVertices(item);
            await _SaveFileAsync(output, Path.Combine(outputDictinary, item.GetComponent<MeshFilter>().mesh.name + ".png"));
        }
        //计算偏至的范围画布
        int minOffsetX = Mathf.Min(outputTextures.Select(uv => uv.minX).ToArray());
        int maxOffsetX = Mathf.Max(outputTextures.Select(uv => uv.maxX).ToArray());
        int minOffsetY = Mathf.Min(outputTextures.Select(uv => uv.minY).ToArray());
        int maxOffsetY = Mathf.Max(outputTextures.Select(uv => uv.maxY).ToArray());
        Texture2D outTexture = new Texture2D(maxOffsetX - minOffsetX + 2, maxOffsetY - minOffsetY + 2);
        outTexture = TextureUtils.TextureClear((outTexture).width, (outTexture).height);
        foreach (OutputTexture uvMap in outputTextures)
        {
            // Each part is drawn at its own minimum minus the overall minimum, so the part with
            // minX -120 lands at x 0.
            TextureUtils.BlendTexture(uvMap.tex, outTexture, uvMap.minX - minOffsetX, uvMap.minY - minOffsetY);
        }
        await _SaveFileAsync(outTexture, Path.Combine(outputDictinary, "outTexture.png"));
        System.Diagnostics.Process.Start("explorer.exe", outputDictinary);
    }

    /// <summary>
    /// 根据网格的三角形和uv从源纹理中截取单个部件的图片
    /// </summary>
    private Texture2D SliceMapsByVertices(GameObject obj)
    {
        // Copies the texels inside each triangle's UV footprint from the material's main texture
        // into a texture the size of the whole mesh's UV box. It then rotates the result and
        // records the part's vertex extents in pixels.
        MeshRenderer meshRenderer = obj.transform.GetComponent<MeshRenderer>();
        MeshFilter meshFilter = obj.transform.GetComponent<MeshFilter>();
        // GetPixel below needs this to be a readable Texture2D.
        Texture2D sourceTexture = meshRenderer.material.mainTexture as Texture2D;
        int texWidth = sourceTexture.width;
        int texHeight = sourceTexture.height;
        Vector3[] vertices = meshFilter.mesh.vertices;
        int[] triangles = meshFilter.mesh.triangles;
        Vector2[] uvs = meshFilter.mesh.uv;
        // UV bounds in texels, truncated. Example: u 0.25..0.5 on a 1024-wide texture gives
        // 256..512, a width of 256.
        int uvMinX = (int)(Mathf.Min(uvs.Select(uv => uv.x).ToArray()) * texWidth);
        int uvMaxX = (int)(Mathf.Max(uvs.Select(uv => uv.x).ToArray()) * texWidth);
        int uvMinY = (int)(Mathf.Min(uvs.Select(uv => uv.y).ToArray()) * texHeight);
        int uvMaxY = (int)(Mathf.Max(uvs.Select(uv => uv.y).ToArray()) * texHeight);
        Texture2D output = new Texture2D(uvMaxX - uvMinX, uvMaxY - uvMinY);
        output = TextureUtils.TextureClear(output.width, output.height);
        if (isDemonstrate)
        {
            meshFilter.sharedMesh = TextureUtils.CreatRectangeMesh(texWidth / 100f, texHeight / 100f, 1);
        }
        Matrix4x4 matrix = default(Matrix4x4);
        float angle = 0f;
        Vector2 texSize = new Vector2(texWidth, texHeight);
        for (int t = 0; t < triangles.Length; t += 3)
        {
            // Multiplying by 100 converts world units to pixels, as elsewhere in this class.
            Vector3 v0 = vertices[triangles[t]] * 100f;
            Vector3 v1 = vertices[triangles[t + 1]] * 100f;
            Vector3 v2 = vertices[triangles[t + 2]] * 100f;
            Vector2 uv0 = uvs[triangles[t]];
            Vector2 uv1 = uvs[triangles[t + 1]];
            Vector2 uv2 = uvs[triangles[t + 2]];
            int minX = (int)(Mathf.Min(uv0.x, uv1.x, uv2.x) * texWidth);
            int maxX = (int)(Mathf.Max(uv0.x, uv1.x, uv2.x) * texWidth);
            int minY = (int)(Mathf.Min(uv0.y, uv1.y, uv2.y) * texHeight);
            int maxY = (int)(Mathf.Max(uv0.y, uv1.y, uv2.y) * texHeight);
            if (isDemonstrate)
            {
                Vector3 p0 = uv0 * texSize / 100f;
                Vector3 p1 = uv1 * texSize / 100f;
                Vector3 p2 = uv2 * texSize / 100f;
                TextureUtils.CreateTriangleMesh(p0, p1, p2, name + "part_" + (t / 3).ToString(), transform);
                RecordGizmoTriangle(p0, p1, p2, obj.transform);
            }
            // The rotation is taken from the first triangle only and applied to the whole slice.
            if (t == 0)
            {
                matrix = TextureUtils.GetTransformationMatrix(uv0 * texSize, uv1 * texSize, uv2 * texSize, v0, v1, v2);
                // The angle is the first edge's direction in texture space minus its direction in
                // world space, in degrees. Example: UV edge along +x and world edge along +y give
                // 0 − 90 = −90.
                angle = Mathf.Rad2Deg * (Mathf.Atan2(uv1.y * texHeight - uv0.y * texHeight, uv1.x * texWidth - uv0.x * texWidth) - Mathf.Atan2(v1.y - v0.y, v1.x - v0.x));
            }
            // Scans the triangle's texel box, with the max exclusive. A texel is copied when its
            // position divided by texture size lies inside the UV triangle, and it is shifted by
            // the UV box minimum. Triangles that share texels copy the same source pixels.
            for (int x = minX; x < maxX; x++)
            {
                for (int y = minY; y < maxY; y++)
                {
                    TextureUtils.TransformPoint(new Vector2(x, y), matrix);
                    if (TextureUtils.IsPointInTriangle(uv0, uv1, uv2, new Vector2(x, y) / texSize))
                    {
                        Color color = sourceTexture.GetPixel(x, y);
                        output.SetPixel(x - uvMinX, y - uvMinY, color);
                    }
                }
            }
        }
        // The bilinear rotation returns the texture kept from here on.
        output = TextureUtils.RotateTextureBilinear(output, angle);
        output.Apply();
        // Vertex extents in pixels, truncated, used by the caller to place this slice on the
        // composite.
        int vertexMinX = (int)(Mathf.Min(vertices.Select(vertex => vertex.x).ToArray()) * 100f);
        int vertexMaxX = (int)(Mathf.Max(vertices.Select(vertex => vertex.x).ToArray()) * 100f);
        int vertexMinY = (int)(Mathf.Min(vertices.Select(vertex => vertex.y).ToArray()) * 100f);
        int vertexMaxY = (int)(Mathf.Max(vertices.Select(vertex => vertex.y).ToArray()) * 100f);
        var outputTexture = new OutputTexture();
        outputTexture.tex = output;
        outputTexture.minX = vertexMinX;
        outputTexture.maxX = vertexMaxX;
        outputTexture.minY = vertexMinY;
        outputTexture.maxY = vertexMaxY;
        outputTextures.Add(outputTexture);
        output.Apply();
        return output;
    }

    /// <summary>
    /// A slice texture plus its part's vertex extents in pixels. Only the vertex slicing sets the
    /// extents; screenshot slices keep them at 0.
    /// </summary>
    public struct OutputTexture
    {
        public Texture2D tex;
        public int minX;
        public int maxX;
        public int minY;
        public int maxY;
    }

    /// <summary>
    /// 显示出截取法得到的网格区域
    /// </summary>
    Vector3 pointA, pointB, pointC;
    /// <summary>
    /// Stores one triangle offset by the object's position. Each call overwrites the last.
    /// </summary>
    private void RecordGizmoTriangle(Vector3 pointA, Vector3 pointB, Vector3 pointC, Transform transform)
    {
        this.pointA = pointA + transform.position;
        this.pointB = pointB + transform.position;
        this.pointC = pointC + transform.position;
    }

    /// <summary>
    /// Both gizmo methods draw the last triangle recorded by RecordGizmoTriangle. Until one is recorded,
    /// all three points are the origin.
    /// </summary>
    void OnDrawGizmos() //deselected
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(pointA, pointB);
        Gizmos.DrawLine(pointB, pointC);
        Gizmos.DrawLine(pointC, pointA);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawLine(pointA, pointB);
        Gizmos.DrawLine(pointB, pointC);
        Gizmos.DrawLine(pointC, pointA);
    }

    //显示区域
    GameObject demonstrateObj;
    /// <summary>
    /// Shows the current control's first texture on a quad at (-50, 0, 0). texCamera renders the
    /// quad into a RenderTexture shown on the RawImage, whose height is set to keep the texture's
    /// aspect ratio.
    /// </summary>
    public void OnShowTexture(GameObject imageObject)
    {

        Texture2D[] sourceImages = SpineCreateControl.Instance.curControl.textures2;
        Material material = SpineCreateControl.Instance.curControl.material;
        Texture2D combinedImage = sourceImages[0];

        //创建mesh 并且匹配尺寸
        var rectangleMesh = TextureUtils.CreatRectangeMesh(combinedImage.width / 100f, combinedImage.height / 100f, -1);

        MeshRenderer meshRenderer = new MeshRenderer();
        var dilatedMeshFilter = new MeshFilter();

        //投影
        if (demonstrateObj == null)
        {
            // The preview object is created once; later calls reuse it and replace its mesh,
            // material and texture.
            demonstrateObj = new GameObject();
            demonstrateObj.name = "demostate";
            demonstrateObj.transform.position = new Vector3(-50, 0, 0);
            meshRenderer = demonstrateObj.AddComponent<MeshRenderer>();
            dilatedMeshFilter = demonstrateObj.AddComponent<MeshFilter>();
        }
        meshRenderer = demonstrateObj.GetComponent<MeshRenderer>();
        var objOutMash = demonstrateObj.GetComponent<MeshFilter>();
        objOutMash.sharedMesh = rectangleMesh;
        objOutMash.mesh.name = "demostate";
        meshRenderer.material = material;
        meshRenderer.material.mainTexture = combinedImage;//


        Bounds bounds = objOutMash.mesh.bounds;
        Vector3 size = bounds.size;
        Vector3 bcenter = bounds.center;

        if (texCamera == null)
        {
            texCamera = new GameObject("texCamera").AddComponent<Camera>();
        }
        //调整摄像机截取尺寸  应该是以物体中心为摄像机中心点
        texCamera.transform.position = demonstrateObj.transform.position + new Vector3(bcenter.x, bcenter.y, -5);
        texCamera.transform.LookAt(demonstrateObj.transform.position + new Vector3(bcenter.x, bcenter.y, 0));
        texCamera.orthographic = true;
        // Half the quad's height, so the full height fits the frame.
        texCamera.orthographicSize = bounds.size.y * 0.5f;


        // https://zhuanlan.zhihu.com/p/31124478 创建一张Render Texture
        RenderTexture targetTexture = new RenderTexture(combinedImage.width, combinedImage.height, 24);
        // 相机的渲染目标设置为这张贴图
        texCamera.targetTexture = targetTexture;


        // 获取RawImage组件
        RawImage rawImage = imageObject.GetComponent<RawImage>();
        if (rawImage != null)
        {
            // 设置RawImage的贴图为截图
            rawImage.texture = targetTexture;


            // 获取贴图的原始尺寸
            int textureWidth = targetTexture.width;
            int textureHeight = targetTexture.height;


            // 计算贴图的宽高比例
            float textureAspectRatio = (float)textureWidth / textureHeight;


            // 计算图像的新高度
            float newHeight = rawImage.rectTransform.rect.width / textureAspectRatio;


            // 设置图像的新高度，同时保持原始的宽度
            rawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }
        else
        {
            // 如果没有找到RawImage组件，则打印错误信息
            Debug.LogError("Image component not found on the object");
        }
    }


    Camera texCamera;
    public GameObject imageObject;

    /// <summary>
    /// 纹理预乘
    /// </summary>
    public void OnToPMA()
    {

        var sourceImages = SpineCreateControl.Instance.curControl.textures2;
        string name = sourceImages[0].name;
        // The name is copied across because SaveTextureToFile builds the file name from it.
        sourceImages[0] = TextureUtils.PremultiplyAlpha(sourceImages[0]);
        sourceImages[0].name = name;

        if (imageObject != null)//纹理和区域图片同步
        {
            OnShowTexture(imageObject);
        }
        SpineCreateControl.Instance.curControl.ResetAnim();
        if (isAutoSaveToFile)
        {
            SaveTextureToFile(sourceImages[0]);
        }
    }
    /// <summary>
    /// 纹理去预乘 应该会有误差。。。
    /// </summary>
    public void OnToStraightAlpha()
    {

        var sourceImages = SpineCreateControl.Instance.curControl.textures2;
        string name = sourceImages[0].name;
        sourceImages[0] = TextureUtils.StraightAlpha(sourceImages[0]);
        sourceImages[0].name = name;
        if (imageObject != null)//纹理和区域图片同步
        {
            OnShowTexture(imageObject);
        }
        SpineCreateControl.Instance.curControl.ResetAnim();
        if (isAutoSaveToFile)
        {
            SaveTextureToFile(sourceImages[0]);
        }
    }

    /// <summary>
    /// ResizeSpineTexture changes the array it is given and returns it, so sourceImages and
    /// textures2 are the same array and the saves write the rescaled textures.
    /// </summary>
    public void OnResizeSpineTexture()
    {
        //根据纹理和atlas
        var sourceImages = SpineCreateControl.Instance.curControl.textures2;
        SpineCreateControl.Instance.curControl.textures2 = ResizeSpineTexture(SpineCreateControl.Instance.curControl.atlasText, sourceImages);
        SpineCreateControl.Instance.curControl.ResetAnim();
        if (isAutoSaveToFile)
        {
            for (int i = 0; i < sourceImages.Length; i++)
            {
                SaveTextureToFile(sourceImages[i]);
            }
        }
    }

    /// <summary>
    /// Reads the atlas: a line ending in ".png" names a page, and the next line must match "size:
    /// w,h". Example: "hero.png" then "size: 1024,512" scales the texture named "hero" to 1024 ×
    /// 512. A page whose next line does not match makes int.Parse throw.
    /// </summary>
    public Texture2D[] ResizeSpineTexture(TextAsset atlas, Texture2D[] _textures)
    {
        Texture2D[] textures = _textures;

        string currentImage = null;
        // 正则表达式匹配size
        Regex sizeRegex = new Regex(@"size:\s*(\d+),\s*(\d+)", RegexOptions.IgnoreCase);

        // 分割并处理数据
        string[] lines = atlas.text.Replace("\r", "").Split('\n');
        List<string> imageFiles = new List<string>();
        List<string> nextLines = new List<string>();

        // 遍历数据，提取每个pictures对应的size参数
        for (int i = 0; i < lines.Length - 1; i++)
        {
            string line = lines[i].Trim();

            if (line.EndsWith(".png"))
            {
                imageFiles.Add(line);
                nextLines.Add(lines[i + 1].Trim());
            }
        }
        for (int i = 0; i < imageFiles.Count; i++)
        {
            currentImage = imageFiles[i];
            Match match = sizeRegex.Match(nextLines[i]);
            int width = int.Parse(match.Groups[1].Value);
            int height = int.Parse(match.Groups[2].Value);


            Debug.Log($"当前名称 currentImage:{currentImage} width:{width} height:{height}   ");
            // Reads textures[0], so at least one texture is needed.
            Debug.Log($"当前名称 textures[0]:{textures[0]} width:{textures[0].width} height:{textures[0].height}   ");

            if (currentImage != null)
            {
                for (int j = 0; j < textures.Length; j++)
                {
                    // Textures are matched by name without ".png". Every match is scaled, and
                    // pages with no matching texture are skipped.
                    if (textures[j].name == currentImage.Replace(".png", ""))
                    {
                        textures[j] = TextureUtils.ScaleTexture(textures[j], width, height);
                        textures[j].name = currentImage.Replace(".png", "");
                    }

                }
            }
        }
        return textures;
    }

    /// <summary>
    /// 将贴图文件夹替换
    /// </summary>
    private void SaveTextureToFile(Texture2D tex)
    {
        curDictionary = Path.GetDirectoryName(SpineCreateControl.Instance.curSkelPath);
        string outPutPath = Path.Combine(curDictionary, tex.name + ".png");
        _SaveFileAsync(tex, outPutPath);
    }

    /// <summary>
    /// 替换的时候
    /// </summary>
    /// <param name="t"></param>
    public void IsAutoSaveToFile(Toggle t)
    {
        // Bound to a UI Toggle so the toggle state drives auto-save.
        isAutoSaveToFile = t.isOn;
    }
    //外部输出
    private async Task _SaveFileAsync(Texture2D _outTexture, string filePath)
    {
        string directory = Path.GetDirectoryName(filePath);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        await SaveTextureAsync(_outTexture, filePath);
    }
    //外部输出
    private void SaveFile(Texture2D _outTexture, string filePath)
    {
        string directory = Path.GetDirectoryName(filePath);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        File.WriteAllBytes(filePath, _outTexture.EncodeToPNG());
    }
    internal static async Task SaveTextureAsync(Texture2D texture, string filePath)
    {
        // File.Create truncates an existing file, so an older PNG at the path is replaced.
        byte[] bytes = texture.EncodeToPNG();
        using (FileStream stream = File.Create(filePath))
        {
            await stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
    /// <summary>
    /// One GameObject is reused for every thumbnail, so each call retargets the same object.
    /// </summary>
    public Texture2D CreateThumbnail(Mesh mesh, Material[] materials, int height = 100)
    {
        if (goForThumbnail == null)
        {
            goForThumbnail = new GameObject();
        }
        GameObject go = CopyMeshToNewGameObject(goForThumbnail, mesh, materials);
        return CreateThumbnailForGameObject(go, height, height);
    }
    /// <summary>
    /// Centers an orthographic camera on the renderer's world bounds with half the bounds' height
    /// as its size, then captures width × height pixels.
    /// </summary>
    public Texture2D CreateThumbnailForGameObject(GameObject go, int width, int height)
    {
        MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
        float x = meshRenderer.bounds.center.x;
        float y = meshRenderer.bounds.center.y;
        if (captureCamera == null)
        {
            captureCamera = new GameObject("CaptureCamera").AddComponent<Camera>();
        }
        captureCamera.transform.position = new Vector3(x, y, -5);
        captureCamera.transform.LookAt(new Vector3(x, y, 0));
        captureCamera.orthographic = true;
        captureCamera.orthographicSize = meshRenderer.bounds.extents.y;
        return TextureUtils.TakeTransparentScreenshot(captureCamera, width, height, go);
    }
    private GameObject goForThumbnail;
    /// <summary>
    /// Reuses obj when given, adds a renderer or filter only when missing, names it after the mesh
    /// and places it at SliceMeshToObjPos.
    /// </summary>
    public GameObject CopyMeshToNewGameObject(GameObject obj, Mesh mesh, Material[] materials, string name = "tmpGo")
    {
        if (obj == null)
        {
            obj = new GameObject();
        }
        obj.name = mesh.name;
        Vector3 spinePartMeshObjPos = SliceMeshToObjPos;
        obj.transform.position = new Vector3(spinePartMeshObjPos.x, spinePartMeshObjPos.y, spinePartMeshObjPos.z);
        MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = obj.AddComponent<MeshRenderer>();
        }
        MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = obj.AddComponent<MeshFilter>();
        }
        meshRenderer.materials = materials;
        meshFilter.sharedMesh = mesh;
        meshFilter.mesh.name = mesh.name;
        return obj;
    }

    /// <summary>
    /// Saves "&lt;model&gt;_capture_&lt;time&gt;.png" beside the skeleton. The height keeps the
    /// bounds' aspect: width 800 with extents 2 × 3 gives 1200. It returns early when there is no
    /// skeleton path or the bounds have zero width.
    /// </summary>
    public void OnCreateScreenShot(int width = 800)
    {
        if (SpineCreateControl.Instance.curSkelPath == null)
        {
            return;
        }
        string time = string.Format("_capture_{0}.png", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff"));
        string path = Path.Combine(
            Path.GetDirectoryName(SpineCreateControl.Instance.curSkelPath),
            Path.GetFileNameWithoutExtension(SpineCreateControl.Instance.curSkelPath) + time
            );
        GameObject obj = SpineCreateControl.Instance.curControl?.curSpineAnimTF.gameObject;
        MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();
        float bounds_x = meshRenderer.bounds.center.x;
        float bounds_y = meshRenderer.bounds.center.y;
        if (meshRenderer.bounds.extents.x == 0) return;
        int height = (int)(width / meshRenderer.bounds.extents.x * meshRenderer.bounds.extents.y);
        AudioManager.Instance.PlaySE("se/AutomaticDoor_1");
        CreateScreenShot(obj, obj.GetComponent<MeshFilter>().mesh, width, height, path);
    }
    /// <summary>
    /// Has no await, so it runs synchronously: capture, save, then a log entry.
    /// </summary>
    async void CreateScreenShot(GameObject go, Mesh mesh, int width, int height, string path)
    {
        Texture2D tex = CreateThumbnailForGameObject(go, width, height);

        SaveFile(tex, path);
        LogMgr.Instance.CreateLogListUI("Screenshots generated:" + path);
    }
}
