// Stand-in of the Live2D Cubism 2 framework (live2d.framework): the model matrix, from canvas
// coordinates (pixels, y down) to model space (y up): x' = scale * x + tx, y' = -scale * y + ty.
using System.Collections.Generic;

namespace live2d.framework
{
    public class L2DModelMatrix
    {
        readonly float width;
        readonly float height;
        float scale = 1f;
        float tx;
        float ty;

        public L2DModelMatrix(float width, float height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Scales the canvas so that its width becomes w, keeping the aspect.</summary>
        public void setWidth(float w)
        {
            scale = w / width;
        }

        /// <summary>Scales the canvas so that its height becomes h, keeping the aspect.</summary>
        public void setHeight(float h)
        {
            scale = h / height;
        }

        public void setCenterPosition(float x, float y)
        {
            tx = x - scale * width / 2f;
            ty = y + scale * height / 2f;
        }

        /// <summary>Applies a settings "layout": width/height first, then position keys
        /// (center_x, center_y, x or left, right, y or top, bottom).</summary>
        public void setupLayout(Dictionary<string, float> layout)
        {
            if (layout.TryGetValue("width", out float w)) setWidth(w);
            if (layout.TryGetValue("height", out float h)) setHeight(h);
            foreach (KeyValuePair<string, float> item in layout)
            {
                switch (item.Key)
                {
                    case "center_x": tx = item.Value - scale * width / 2f; break;
                    case "center_y": ty = item.Value + scale * height / 2f; break;
                    case "x":
                    case "left": tx = item.Value; break;
                    case "right": tx = item.Value - scale * width; break;
                    case "y":
                    case "top": ty = item.Value; break;
                    case "bottom": ty = item.Value + scale * height; break;
                }
            }
        }

        /// <summary>The 4x4 matrix as 16 floats in column-major order.</summary>
        public float[] getArray()
        {
            return new float[]
            {
                scale, 0f, 0f, 0f,
                0f, -scale, 0f, 0f,
                0f, 0f, 1f, 0f,
                tx, ty, 0f, 1f,
            };
        }
    }
}
