// Live2D Cubism 2 models: LAppModelProxy5 (made with the managers) plays the model's voices on
// its own AudioSource, as the model looks it up.
using UnityEngine;

namespace Player
{
    public static partial class Scene
    {
        static partial void BuildLive2D()
        {
            GameObject.Find("LAppModelProxy5").AddComponent<AudioSource>();
        }
    }
}
