// The Cubism 5 viewer's own scene (src/Live2D_5), started by `--cubism`. A placeholder that builds
// nothing yet; the viewer's objects ("GameObject", "Canvas" and its panels) come in its place.
using UnityEngine;

namespace Player
{
    public static partial class Scene
    {
        public static void BuildCubism()
        {
            Engine.BuildScene(() => { });
        }
    }
}
