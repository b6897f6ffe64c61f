// Stand-in of the Live2D Cubism 2 core (live2d): the model as plain state. The .moc is not parsed:
// any non-empty bytes are accepted as a model (the format's layout is not publicly described), the
// canvas is a fixed 1024 x 1024, and parameters and part opacities exist once set. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace live2d
{
    public class Live2DModelUnity
    {
        const float DEFAULT_CANVAS_SIZE = 1024f;

        readonly Dictionary<string, float> paramValues = new Dictionary<string, float>();
        Dictionary<string, float> savedParams;
        readonly Dictionary<string, float> partsOpacity = new Dictionary<string, float>();
        readonly List<Texture2D> textures = new List<Texture2D>();
        Matrix4x4 matrix = Matrix4x4.identity;

        /// <summary>Makes a model from the bytes of a .moc file; throws on empty data.</summary>
        public static Live2DModelUnity loadModel(byte[] buf)
        {
            if (buf == null || buf.Length == 0)
                throw new ArgumentException("live2d: empty moc data");
            return new Live2DModelUnity();
        }

        public void setTexture(int no, Texture2D texture)
        {
            while (textures.Count <= no) textures.Add(null);
            textures[no] = texture;
        }

        public void setMatrix(Matrix4x4 m)
        {
            matrix = m;
        }

        public float getCanvasWidth() => DEFAULT_CANVAS_SIZE;

        public float getCanvasHeight() => DEFAULT_CANVAS_SIZE;

        /// <summary>0: the model is drawn at once (OnRenderObject); 1: drawn through a mesh in Update.</summary>
        public int getRenderMode() => 0;

        /// <summary>Commits the parameters; the plain model has no mesh to deform.</summary>
        public void update()
        {
        }

        /// <summary>No drawing.</summary>
        public void draw()
        {
        }

        /// <summary>The parameter's value; 0 for a parameter never set.</summary>
        public float getParamFloat(string id)
        {
            return paramValues.TryGetValue(id, out float v) ? v : 0f;
        }

        /// <summary>Blends the parameter toward value by weight (1 = replace).</summary>
        public void setParamFloat(string id, float value, float weight = 1f)
        {
            float cur = getParamFloat(id);
            paramValues[id] = cur + (value - cur) * weight;
        }

        /// <summary>Keeps a copy of all parameter values for loadParam.</summary>
        public void saveParam()
        {
            savedParams = new Dictionary<string, float>(paramValues);
        }

        /// <summary>Restores the values of the last saveParam (nothing before the first).</summary>
        public void loadParam()
        {
            if (savedParams == null) return;
            foreach (KeyValuePair<string, float> p in savedParams)
                paramValues[p.Key] = p.Value;
        }

        /// <summary>The part's opacity; 1 (shown) for a part never set.</summary>
        public float getPartsOpacity(string id)
        {
            return partsOpacity.TryGetValue(id, out float v) ? v : 1f;
        }

        public void setPartsOpacity(string id, float opacity)
        {
            partsOpacity[id] = Mathf.Clamp01(opacity);
        }

        /// <summary>Drops the model's textures and values.</summary>
        public void releaseModel()
        {
            textures.Clear();
            paramValues.Clear();
            savedParams = null;
            partsOpacity.Clear();
        }
    }
}
