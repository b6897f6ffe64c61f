// Stand-in of the Unity engine (UnityEngine): the asset classes, declared here and given their
// members in the files of their areas (Rendering, Audio).
namespace UnityEngine
{
    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class RenderTexture : Texture { }
    public partial class Sprite : Object { }
    public partial class Material : Object { }
    public partial class Shader : Object { }
    public partial class Mesh : Object { }
    public partial class Font : Object { }
    public partial class TextAsset : Object { }
    public partial class AudioClip : Object { }
    public partial class Camera : Behaviour { }
}
