/*
 * Static helpers for pixel work on Unity textures and for simple geometry. The alpha and rotation
 * methods read every pixel with GetPixels32, so their inputs must be readable, and they return a
 * new texture on which Apply has already been called; BlendTexture instead writes into its
 * destination in place. Other members capture a camera view with a transparent background, convert
 * a texture to a System.Drawing Bitmap, scale textures, map points between two triangles, list
 * integer points inside a triangle and build small triangle or quad meshes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using UnityEngine.Networking;
using Color = UnityEngine.Color;

public class TextureUtils
{
    /// <summary>
    /// Alpha 255 pixels are kept, alpha 0 pixels become transparent black, and others have r, g and
    /// b scaled by alpha/255 with the fraction dropped: red 200 at alpha 128 becomes 200·128/255 ≈
    /// 100.4, stored as 100.
    /// </summary>
    public static Texture2D PremultiplyAlpha(Texture2D img)
    {
        Color32[] pixels = img.GetPixels32();

        for (int i = 0; i < pixels.Length; i++)
        {
            Color32 pixelColor = pixels[i];

            if (pixelColor.a != 255)
            {
                if (pixelColor.a == 0)
                {
                    // Fully transparent pixels should be fully black (premultiply alpha effect)
                    // The chained assignments set r, g and b to 0; alpha is already 0.
                    pixelColor.r = pixelColor.g = pixelColor.b = 0;
                }
                else
                {
                    // Semi-transparent pixels should have their color weighted by alpha
                    pixelColor.r = (byte)((float)pixelColor.r * pixelColor.a / 255f);
                    pixelColor.g = (byte)((float)pixelColor.g * pixelColor.a / 255f);
                    pixelColor.b = (byte)((float)pixelColor.b * pixelColor.a / 255f);
                }

                // Set the modified pixel color back to the array
                pixels[i] = pixelColor;
            }
        }

        // Create a new texture and apply the modified pixels
        Texture2D modifiedTexture = new Texture2D(img.width, img.height);
        modifiedTexture.SetPixels32(pixels);
        modifiedTexture.Apply();

        return modifiedTexture;
    }

    /// <summary>
    /// Undoes premultiplication by dividing colour by alpha; fully transparent and fully opaque
    /// pixels are copied unchanged.
    /// </summary>
    public static Texture2D StraightAlpha(Texture2D img)
    {
        Color32[] pixels = img.GetPixels32();

        Color32[] modifiedPixels = new Color32[pixels.Length];

        for (int i = 0; i < pixels.Length; i++)
        {
            Color32 originalPixel = pixels[i];

            byte r = originalPixel.r;
            byte g = originalPixel.g;
            byte b = originalPixel.b;
            byte a = originalPixel.a;

            switch (a)
            {
                case 0:
                case 255:
                    modifiedPixels[i] = originalPixel;

                    continue;
            }

            // A channel above alpha cannot come from premultiplied data, so the colour is instead
            // stretched until its largest channel is 255: r 200, g 100 at alpha 100 become 255 and
            // 127. Otherwise each channel is divided by alpha, so r 100 at alpha 128 gives
            // 100·255/128 ≈ 199. The byte operands are promoted to int, so r*255 cannot overflow.
            byte maxComponent = Math.Max(r, Math.Max(g, b));
            if (maxComponent > a)
            {
                r = (byte)((r * 255) / maxComponent);
                g = (byte)((g * 255) / maxComponent);
                b = (byte)((b * 255) / maxComponent);
            }
            else
            {
                r = (byte)((r * 255) / a);
                g = (byte)((g * 255) / a);
                b = (byte)((b * 255) / a);
            }

            modifiedPixels[i] = new Color32(r, g, b, a);
        }

        Texture2D modifiedTexture = new Texture2D(img.width, img.height);
        modifiedTexture.SetPixels32(modifiedPixels);
        modifiedTexture.Apply();

        return modifiedTexture;
    }

    /// <summary>
    /// Premultiplies like PremultiplyAlpha but computes every visible pixel, including opaque ones
    /// whose result is unchanged, clamps each channel to 0–255, and writes into a new RGBA32
    /// texture without mipmaps.
    /// </summary>
    public static Texture2D PremultiplyAlphaTexture(Texture2D originalTexture)
    {
        // 获取纹理的每个像素颜色值
        Color32[] pixels = originalTexture.GetPixels32();
        // 遍历每个像素，计算预乘后的颜色值
        Color32[] returnpixels = new Color32[pixels.Length];
        for (int i = 0; i < pixels.Length; i++)
        {
            if (pixels[i].a > 0)
            {
                int r = (int)(pixels[i].r * pixels[i].a / 255.0f);
                int g = (int)(pixels[i].g * pixels[i].a / 255.0f);
                int b = (int)(pixels[i].b * pixels[i].a / 255.0f);
                r = Mathf.Clamp(r, 0, 255);
                g = Mathf.Clamp(g, 0, 255);
                b = Mathf.Clamp(b, 0, 255);
                returnpixels[i] = new Color32((byte)r, (byte)g, (byte)b, pixels[i].a);
            }
            else
            {
                returnpixels[i] = new Color32(0, 0, 0, 0);
            }
        }
        Texture2D modifiedTexture = new Texture2D(originalTexture.width, originalTexture.height, TextureFormat.RGBA32, false);
        modifiedTexture.SetPixels32(returnpixels);
        modifiedTexture.Apply();
        return modifiedTexture;
    }

    /// <summary>
    /// Alpha-blends source over destination with source's bottom-left corner at (x, y), since
    /// GetPixels32 rows run upward from the bottom. Colour uses straight-alpha weights a·src +
    /// (1−a)·dst, so red 255 at alpha 128 over red 0 gives 255·0.502 ≈ 128. Parts of source that
    /// fall outside destination are skipped.
    /// </summary>
    public static void BlendTexture(Texture2D source, Texture2D destination, int x, int y)
    {
        if (!source.isReadable || !destination.isReadable)
        {
            Debug.LogError("Textures must be readable.");
            return;
        }

        Color32[] sourcePixels = source.GetPixels32();
        Color32[] destinationPixels = destination.GetPixels32();

        int width = source.width;
        int height = source.height;

        for (int j = 0; j < width; j++)
        {
            for (int i = 0; i < height; i++)
            {
                // Source is walked column by column; both indices are row-major, each using its
                // own texture's width as the row length.
                int sourceIndex = i * width + j;
                int destX = x + j;
                int destY = y + i;
                int destIndex = destY * destination.width + destX;

                if (destX >= 0 && destX < destination.width && destY >= 0 && destY < destination.height)
                {
                    Color32 sourcePixel = sourcePixels[sourceIndex];
                    Color32 destinationPixel = destinationPixels[destIndex];

                    float alpha = sourcePixel.a / 255.0f;
                    float oneMinusAlpha = 1 - alpha;

                    Color32 blendedPixel = new Color32(
                        (byte)(sourcePixel.r * alpha + destinationPixel.r * oneMinusAlpha),
                        (byte)(sourcePixel.g * alpha + destinationPixel.g * oneMinusAlpha),
                        (byte)(sourcePixel.b * alpha + destinationPixel.b * oneMinusAlpha),
                        (byte)(sourcePixel.a + destinationPixel.a * oneMinusAlpha)
                    );

                    destinationPixels[destIndex] = blendedPixel;
                }
            }
        }

        destination.SetPixels32(destinationPixels);
        destination.Apply();
    }

    /// <summary>
    /// Rotates by angle degrees about the centre into a texture large enough to hold the rotated
    /// rectangle, sampling the source bilinearly.
    /// </summary>
    public static Texture2D RotateTextureBilinear(Texture2D originalTexture, float angle)
    {

        // c01 is the right neighbour and c10 the upper one, so each weight is the area opposite
        // its corner and the four weights sum to 1.
        Color32 BilinearInterpolate(Color32 c00, Color32 c01, Color32 c10, Color32 c11, float u, float v)
        {
            float t1 = (1 - u) * (1 - v);
            float t2 = u * (1 - v);
            float t3 = (1 - u) * v;
            float t4 = u * v;

            return new Color32((byte)(c00.r * t1 + c01.r * t2 + c10.r * t3 + c11.r * t4),
                                (byte)(c00.g * t1 + c01.g * t2 + c10.g * t3 + c11.g * t4),
                                (byte)(c00.b * t1 + c01.b * t2 + c10.b * t3 + c11.b * t4),
                                (byte)(c00.a * t1 + c01.a * t2 + c10.a * t3 + c11.a * t4));
        }

        int width = originalTexture.width;
        int height = originalTexture.height;

        Color32[] pixels = originalTexture.GetPixels32();

        float radians = Mathf.Deg2Rad * angle;
        float cos = Mathf.Cos(radians);
        float sin = Mathf.Sin(radians);

        // Bounding box of the rotated rectangle, plus one before truncation: 100×50 at 0° gives
        // 101×51, and at 90° roughly 51×101.
        float newWidth = Mathf.Abs(cos) * width + Mathf.Abs(sin) * height;
        float newHeight = Mathf.Abs(sin) * width + Mathf.Abs(cos) * height;

        int newWidthInt = (int)(newWidth + 1);
        int newHeightInt = (int)(newHeight + 1);

        Texture2D rotatedTexture = new Texture2D(newWidthInt, newHeightInt);

        float originalCenterX = width * 0.5f;
        float originalCenterY = height * 0.5f;

        for (int y = 0; y < newHeightInt; y++)
        {
            for (int x = 0; x < newWidthInt; x++)
            {
                // Each destination pixel, taken relative to the new centre, is rotated back into
                // source space around the old centre; pixels that land outside the source stay
                // transparent.
                float cx = x - newWidthInt * 0.5f;
                float cy = y - newHeightInt * 0.5f;

                float srcX = cx * cos - cy * sin;
                float srcY = cx * sin + cy * cos;

                srcX += originalCenterX;
                srcY += originalCenterY;

                if (srcX >= 0 && srcX < width && srcY >= 0 && srcY < height)
                {
                    int x0 = Mathf.FloorToInt(srcX);
                    int y0 = Mathf.FloorToInt(srcY);
                    // When srcX is whole, x0 and x1 match and the weight u is 0; the Min calls
                    // keep the right and upper neighbours inside the last column and row.
                    int x1 = Mathf.CeilToInt(srcX);
                    int y1 = Mathf.CeilToInt(srcY);

                    x1 = Mathf.Min(x1, width - 1);
                    y1 = Mathf.Min(y1, height - 1);

                    Color32 c00 = pixels[y0 * width + x0];
                    Color32 c01 = pixels[y0 * width + x1];
                    Color32 c10 = pixels[y1 * width + x0];
                    Color32 c11 = pixels[y1 * width + x1];

                    Color32 interpolatedColor = BilinearInterpolate(c00, c01, c10, c11, srcX - x0, srcY - y0);

                    rotatedTexture.SetPixel(x, y, interpolatedColor);
                }
                else
                {
                    rotatedTexture.SetPixel(x, y, new Color32(0, 0, 0, 0));
                }
            }
        }

        rotatedTexture.Apply();

        return rotatedTexture;
    }

    /// <summary>
    /// Builds a w×h texture with every pixel set to transparent black, one SetPixel call at a time.
    /// </summary>
    public static Texture2D TextureClear(int w, int h)
    {
        Texture2D texture = new Texture2D(w, h);

        Color transparentColor = new Color(0f, 0f, 0f, 0f);

        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                texture.SetPixel(i, j, transparentColor);
            }
        }
        texture.Apply();

        return texture;
    }

    /// <summary>
    /// Renders with cam into a temporary width×height target cleared to transparent and copies the
    /// result into a new ARGB32 texture. A missing ScreenShot layer makes it return null.
    /// </summary>
    public static Texture2D TakeTransparentScreenshot(Camera cam, int width, int height, GameObject obj)
    {
        cam.gameObject.SetActive(true);
        int layer = LayerMask.NameToLayer("ScreenShot");
        if (layer == -1)
        {
            Debug.LogError("Layer not found, adding it.");
            return null;
        }

        obj.layer = layer;
        // Only the layer of obj itself is set, so the camera draws obj and anything else already
        // on that layer.
        cam.cullingMask = 1 << layer;

        RenderTexture renderTexture = cam.targetTexture;
        CameraClearFlags originalClearFlags = cam.clearFlags;
        RenderTexture originalActiveTexture = RenderTexture.active;

        Texture2D screenShot = new Texture2D(width, height, TextureFormat.ARGB32, false);
        RenderTexture tempRenderTexture = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32);

        Rect rect = new Rect(0, 0, width, height);
        // ReadPixels copies from RenderTexture.active, so the temporary target must be active
        // before reading.
        RenderTexture.active = tempRenderTexture;
        cam.targetTexture = tempRenderTexture;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.clear; // 使用透明背景

        cam.Render();

        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();

        // 恢复原始相机设置
        cam.clearFlags = originalClearFlags;
        cam.targetTexture = renderTexture;
        RenderTexture.active = originalActiveTexture;
        RenderTexture.ReleaseTemporary(tempRenderTexture);

        cam.gameObject.SetActive(false);
        obj.layer = 0;

        return screenShot;
    }

    /// <summary>
    /// Builds an affine map from a rotation about the origin, with scale fixed at 1, followed by a
    /// shift of E − A.
    /// </summary>
    public static Matrix4x4 GetTransformationMatrix(Vector2 A, Vector2 B, Vector2 C, Vector2 E, Vector2 F, Vector2 G)
    {
        // 计算AB向量和AC向量
        Vector2 AB = B - A;
        Vector2 AC = C - A;
        // 计算EF向量和EG向量
        Vector2 EF = F - E;
        Vector2 EG = G - E;


        // 计算缩放比例
        float scale = Vector2.Dot(AB, EF) / Vector2.Dot(AB, AB);
        float scaleX = EF.magnitude / AB.magnitude;
        float scaleY = EG.magnitude / AC.magnitude;
        scale = 1f;
        // Angles are in radians: AB along +x and EF along +y give 0 − π/2, a turn of −90°.
        float rotationAngle = Mathf.Atan2(AB.y, AB.x) - Mathf.Atan2(EF.y, EF.x);

        // 创建缩放和旋转矩阵
        Matrix4x4 scalingAndRotation = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(rotationAngle * Mathf.Rad2Deg, Vector3.forward), Vector3.one * scale);
        // 根据得到的矩阵来创建变换矩阵
        Matrix4x4 translationMatrix = Matrix4x4.TRS(E - A, Quaternion.identity, Vector3.one);

        // 变换矩阵为平移后的缩放旋转矩阵
        return translationMatrix * scalingAndRotation;
    }

    /// <summary>
    /// MultiplyPoint3x4 applies the matrix as an affine map without a perspective divide; the
    /// result passes through a Vector4 and back, keeping x, y and z.
    /// </summary>
    public static Vector3 TransformPoint(Vector3 P, Matrix4x4 transformationMatrix)
    {
        // 将P点坐标应用变换矩阵
        Vector4 transformedPoint = transformationMatrix.MultiplyPoint3x4(P);

        // 将变换后的坐标返回为Vector3
        return new Vector3(transformedPoint.x, transformedPoint.y, transformedPoint.z);
    }

    /// <summary>
    /// Scans the triangle's bounding box at the given step and returns each integer point that
    /// IsPointInTriangle accepts. Corner coordinates are cut to int toward zero, the box includes
    /// its max row and column, and step must be positive for the loops to advance.
    /// </summary>
    public static List<(int x, int y)> GetPointsInTriangle(Vector2 A, Vector2 B, Vector2 C, int step = 1)
    {
        List<(int, int)> pointsInTriangle = new List<(int, int)>();

        // 寻找三角形的边界 
        int minX = Mathf.Min((int)A.x, (int)B.x, (int)C.x);
        int maxX = Mathf.Max((int)A.x, (int)B.x, (int)C.x);
        int minY = Mathf.Min((int)A.y, (int)B.y, (int)C.y);
        int maxY = Mathf.Max((int)A.y, (int)B.y, (int)C.y);

        // 在边界范围内迭代，找到三角形内的所有点
        for (int x = minX; x <= maxX; x += step)
        {
            for (int y = minY; y <= maxY; y += step)
            {
                if (IsPointInTriangle(A, B, C, new Vector2(x, y))) // 检查点是否位于三角形内
                {
                    pointsInTriangle.Add((x, y));
                }
            }
        }

        return pointsInTriangle;
    }

    /// <summary>
    /// A point counts as inside when it passes the angle test at both A and B; points on an edge
    /// count as inside.
    /// </summary>
    public static bool IsPointInTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        // 定义一个用于判断点是否在三角形内的内联函数
        bool CheckPointInAngle(Vector2 P1, Vector2 P2, Vector2 P3, Vector2 Point)
        {
            Vector2 v0 = P2 - P1, v1 = P3 - P1, v2 = Point - P1;
            float dot00 = v0.x * v2.y - v0.y * v2.x;
            float dot01 = v1.x * v2.y - v1.y * v2.x;

            // 如果两个叉积的符号相反，则点在该角内
            return (dot00 >= 0 && dot01 <= 0) || (dot00 <= 0 && dot01 >= 0);
        }

        // 通过检查每对边和点的组合来判断是否在三角形内
        bool a = CheckPointInAngle(A, B, C, P) && CheckPointInAngle(A, C, B, P);
        bool b = CheckPointInAngle(B, C, A, P) && CheckPointInAngle(B, A, C, P);

        return a && b;
    }


    /// <summary>
    /// Creates a child GameObject named name, 8 units along x from the parent's world position,
    /// using the material loaded from Resources as New1, and gives it a one-triangle mesh whose UVs
    /// map p1, p2 and p3 to (0,0), (1,0) and (1,1).
    /// </summary>
    public static Mesh CreateTriangleMesh(Vector3 p1, Vector3 p2, Vector3 p3, string name, Transform parent)
    {
        // 创建一个新的GameObject来附加Mesh
        GameObject obj = new GameObject();
        obj.name = name;

        // 设置GameObject的位置到父节点位置的右侧
        var parentPosition = parent.position;
        obj.transform.position = new Vector3(parentPosition.x + 8, parentPosition.y, parentPosition.z);
        // Setting transform.parent keeps the world position just set, so the offset is preserved.
        obj.transform.parent = parent;

        // 添加MeshRenderer以渲染可视化
        MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
        renderer.material = Resources.Load<Material>("New1");

        // 添加MeshFilter以处理Mesh
        MeshFilter filter = obj.AddComponent<MeshFilter>();

        // 设置Mesh的顶点位置
        Vector3[] vertices = new Vector3[] {
            p1,
            p2,
            p3
        };

        // 设置Mesh的纹理坐标
        Vector2[] uv = new Vector2[] {
            new Vector2(0, 0), // 左下角
            new Vector2(1, 0), // 右下角
            new Vector2(1, 1) // 右上角
        };

        // 设置Mesh的三角形顺序
        int[] triangles = new int[] { 0, 1, 2 }; // 定义了Mesh的三角形顺序

        // 创建Mesh对象
        Mesh mesh = new Mesh();

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;

        // 将Mesh分配给MeshFilter
        filter.sharedMesh = mesh;

        return mesh;
    }

    /// <summary>
    /// Returns a quad not attached to any object, lying in the XY plane from (0,0) to
    /// (width,height) with UVs covering 0–1.
    /// </summary>
    public static Mesh CreatRectangeMesh(float width, float height, int direction = 1)
    {
        Vector3[] vertices = new Vector3[]
        {
            new Vector3(0, 0, 0),
            new Vector3(width, 0, 0),
            new Vector3(width, height, 0),
            new Vector3(0, height, 0)
        };

        Vector2[] uvs = new Vector2[]
        {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(1, 1),
            new Vector2(0, 1)
        };

        int[] triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        // -1 reverses both triangles' winding so the quad faces the opposite side; any other value
        // keeps the default order.
        if (direction == -1)
            triangles = new int[] { 0, 2, 1, 0, 3, 2 };

        return new Mesh
        {
            vertices = vertices,
            uv = uvs,
            triangles = triangles
        };
    }

    /// <summary>
    /// Copies raw texture bytes into a 32-bit ARGB Bitmap, flips it vertically and swaps red and
    /// blue, assuming 4 bytes per pixel in RGBA order.
    /// </summary>
    public static Bitmap ConvertTextureToBitmap(Texture2D texture)
    {
        if (texture == null)
        {
            throw new ArgumentNullException(nameof(texture));
        }

        // 获取纹理的宽度和高度
        int texWidth = texture.width;
        int texHeight = texture.height;
        byte[] pixels = texture.GetRawTextureData();
        // 创建一个Bitmap对象
        Bitmap bitmap = new Bitmap(texWidth, texHeight, PixelFormat.Format32bppArgb);

        // 将纹理的像素数据复制到Bitmap
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, texWidth, texHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

        // 每个像素4个字节(RGBA)
        int bytesPerPixel = 4;
        int expectedLength = texture.width * texture.height * bytesPerPixel;

        // 检查并修正pixelData的长度
        if (pixels.Length != expectedLength)
        {
            Debug.Log("-----Pixel byte length does not match the expected length.");
            // 创建新的正确大小的数组，并复制数据
            int originalLength = pixels.Length;
            if (originalLength < expectedLength)
            {
                byte[] newData = new byte[expectedLength];
                System.Array.Copy(pixels, newData, originalLength);
                pixels = newData;
            }
            else if (originalLength > expectedLength) // 如果原数组更大，则截取
            {
                byte[] newData = new byte[expectedLength];
                System.Array.Copy(pixels, newData, expectedLength);
                pixels = newData;
            }

        }


        Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);

        bitmap.UnlockBits(data);
        // Texture rows run from the bottom up, bitmap rows from the top down.
        bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);

        // 调整颜色通道顺序
        for (int y = 0; y < bitmap.Height; y++)
        {
            for (int x = 0; x < bitmap.Width; x++)
            {
                System.Drawing.Color pixel = bitmap.GetPixel(x, y);
                System.Drawing.Color correctedPixel = System.Drawing.Color.FromArgb(pixel.A, pixel.B, pixel.G, pixel.R);
                bitmap.SetPixel(x, y, correctedPixel);
            }
        }

        return bitmap;
    }

    /// <summary>
    /// Resamples source to the truncated target size with GetPixelBilinear at normalized
    /// coordinates dx/width and dy/height, so scaling 100 wide to 50 samples column 25 at u = 0.5.
    /// The result keeps source's format, has no mipmaps, and source must be readable.
    /// </summary>
    public static Texture2D ScaleTexture(Texture2D source, float targetWidth, float targetHeight)
    {
        Texture2D result = new Texture2D((int)targetWidth, (int)targetHeight, source.format, false);

        float texelX = 1f / targetWidth;
        float texelY = 1f / targetHeight;

        for (int dy = 0; dy < result.height; dy++)
        {
            for (int dx = 0; dx < result.width; dx++)
            {
                Color newColor = source.GetPixelBilinear((float)dx / (float)result.width, (float)dy / (float)result.height);
                result.SetPixel(dx, dy, newColor);
            }
        }
        result.Apply();
        return result;
    }




}
