/*
 * Serializable data classes for one skin: its slots by key, each slot holding a single attachment
 * with mesh data. ProcessUVs may replace vertices with part of the uvs list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class Skin1
{
    public string name;
    public Dictionary<string, Slot> slots;

    [Serializable]
    public class Slot
    {
        public string name;
        public Attachment attachment;

        [Serializable]
        public class Attachment
        {
            public string type;
            public string name;
            public string path;
            public List<int> bones;
            public List<float> weights;
            public List<int> triangles;
            public List<float> uvs;
            public int hull;
            public string color;
            public int width;
            public int height;
            public List<float> vertices;

            /// <summary>
            /// Takes the vertex count as the highest triangle index plus one. A highest index of 2
            /// means 3 vertices, so 12 uv values match and vertices becomes uvs[6] to uvs[11]. Any
            /// other count leaves vertices unchanged, and empty lists log an error and return.
            /// </summary>
            public void ProcessUVs()
            {
                if (triangles.Count == 0 || uvs.Count == 0)
                {
                    Debug.LogError("Triangles or UVs are empty.");
                    return;
                }

                int maxTriangleIndex = 0;
                foreach (int index in triangles)
                {
                    if (index > maxTriangleIndex)
                        maxTriangleIndex = index;
                }

                if (uvs.Count == (maxTriangleIndex + 1) * 4)
                {
                    var newUVs = new List<float>();
                    for (int i = uvs.Count / 2; i < uvs.Count; i += 2)
                    {
                        newUVs.Add(uvs[i]);
                        newUVs.Add(uvs[i + 1]);
                    }
                    vertices = newUVs;
                }
            }
        }
    }

}
