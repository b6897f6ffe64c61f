/*
 * Builds textured quads and meshes for display. On enable, it makes one quad of characterWidth by
 * characterHeight on this object's MeshFilter, and it sets the quad's UVs to one cell of a
 * two-column grid over the image, chosen by region_i. The public Hook methods take Spine region or
 * mesh attachment data and rebuild it as a standalone Mesh. They pass that Mesh to hook, which
 * adds it as a child object drawn with the given material. hook remembers each name it has shown,
 * so repeated calls for the same attachment add nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine42;
using Spine42.Unity;
using Spine42.Unity.AttachmentTools;

using System.Collections.Concurrent;

public class HookLateUpdata : MonoBehaviour
{
    /// <summary>
    /// The quad built in CreateMesh; a new Mesh replaces it each time the component is enabled.
    /// </summary>
    public Mesh mesh;
    public MeshFilter meshFilter;
    /// <summary>
    /// Cell index into the image grid. It is read only in CreateMesh, so a change after enabling
    /// shows only on the next enable.
    /// </summary>
    public int region_i = 0;
    public float defaultImgWidth = 40f;
    public float defaultImgHeight = 40f;
    public float characterWidth = 20f;
    public float characterHeight = 20f;

    private void OnEnable()
    {
        CreateMesh();
    }

    void CreateMesh()
    {
        meshFilter = gameObject.GetComponent<MeshFilter>();
        mesh = new Mesh();
        meshFilter.mesh = mesh;
        //左下，左上，又上，右下
        Vector3[] vertices = {
            new Vector3(0, 0, 0),
            new Vector3(0, characterHeight, 0),
            new Vector3(characterWidth, characterHeight, 0),
            new Vector3(characterWidth, 0, 0)
        };
        //左下，左上，又上，右下
        int[] triangles = {
            0,1,2,0,2,3
        };

        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);

        ShowImageByIndex(region_i);


    }

    void ShowImageByIndex(int index)
    {
        //计算出来当前index下图片切片的行列位置
        int colum = index % 2;
        // Each row holds two cells. Index 3 gives colum 1 and row 1, and with the default sizes
        // its corners run from (0.5, 0.5) to (1.0, 1.0). With those sizes, indices 0 to 3 keep
        // every UV within 0 to 1.
        int row = index / 2;

        //左下角坐标
        Vector2 leftBottomPoint = new Vector2(colum * characterWidth / defaultImgWidth, row * characterHeight / defaultImgHeight);
        //左上角坐标
        Vector2 leftTopPoint = new Vector2(leftBottomPoint.x, (row + 1) * characterHeight / defaultImgHeight);
        //右上角坐标
        Vector2 rightTopPoint = new Vector2((colum + 1) * characterWidth / defaultImgWidth, leftTopPoint.y);
        //右下角坐标
        Vector2 rightBottomPoint = new Vector2(rightTopPoint.x, leftBottomPoint.y);

        Debug.Log(string.Format("leftBottomPoint:{0}", leftBottomPoint));
        Debug.Log(string.Format("leftTopPoint:{0}", leftTopPoint));
        Debug.Log(string.Format("rightTopPoint:{0}", rightTopPoint));
        Debug.Log(string.Format("rightBottomPoint:{0}", rightBottomPoint));

        List<Vector2> uvs = new List<Vector2>();
        uvs.Add(leftBottomPoint);
        uvs.Add(leftTopPoint);//左上lefttop
        uvs.Add(rightTopPoint);//右上
        uvs.Add(rightBottomPoint);//右下

        mesh.SetUVs(0, uvs);
    }


    /// <summary>
    /// Names already passed to hook. Entries are never removed, so each name is shown at most once
    /// per component.
    /// </summary>
    private List<string> meshs = new List<string>(); 
    public void hook(Mesh mesh, Material mat, string name)
    {
        if (meshs.Contains(name))
        {
            return;
        }
        meshs.Add(name);
        GameObject go_mesh = new GameObject();
        go_mesh.name = "TestMesh";
        var pos = this.transform.position;
        // Placed 8 units to the right of this object before parenting; SetParent with its default
        // keeps that world position.
        go_mesh.transform.position = new Vector3(pos.x + 8f,pos.y,pos.z);
        go_mesh.transform.parent = this.transform;
        MeshRenderer go_renderer = go_mesh.AddComponent<MeshRenderer>();
        go_renderer.material = mat;
        MeshFilter meshFilter = go_mesh.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = mesh;
    }
    public void HookRegionAttachment(Vector3[] vertices, Vector2[] uvs, int vertexIndex, string attachmentName, Material sharedMaterial)
    {
        // vertexIndex is taken as one past the quad's last vertex, so the four entries before it
        // form the region; for example, 8 reads entries 4 to 7.
        int index = vertexIndex - 4;
        List<Vector2> meshUv = new List<Vector2>();
        meshUv.Add(uvs[index]);
        meshUv.Add(uvs[index + 1]);
        meshUv.Add(uvs[index + 2]);
        meshUv.Add(uvs[index + 3]);
        Vector3[] meshVertices = {
            vertices[index],vertices[index+1],vertices[index+2],vertices[index+3]
        };
        int[] meshTriangles = {
            0,1,2,
            2,1,3
        };

        Mesh mesh = new Mesh();
        mesh.SetVertices(meshVertices);
        mesh.SetTriangles(meshTriangles, 0);
        mesh.SetUVs(0, meshUv);

        hook(mesh, sharedMaterial, attachmentName);
    }

    public void HookMeshAttachment(float[] tempVertices, string attachmentName, int[] triangles, int meshVertexCount, float[] meshUVs, float z, Material sharedMaterial)
    {
        List<Vector2> meshUv = new List<Vector2>();
        List<Vector3> meshVertices = new List<Vector3>();
        // meshVertexCount counts floats, two per vertex: a value of 8 yields four vertices, read
        // from tempVertices and meshUVs at positions 0 to 7.
        for (int i = 0; i < meshVertexCount; i += 2)
        {
            meshVertices.Add(new Vector3(tempVertices[i], tempVertices[i + 1], z));
            meshUv.Add(new Vector2(meshUVs[i], meshUVs[i + 1]));
        }
        Mesh mesh = new Mesh();
        mesh.SetVertices(meshVertices);
        // The triangles index the vertex list built above, which counts vertices rather than
        // floats.
        mesh.SetTriangles(triangles, 0);
        mesh.SetUVs(0, meshUv);

        hook(mesh, sharedMaterial, attachmentName);
    }
}
