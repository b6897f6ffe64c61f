// Stand-in of the Unity engine (UnityEngine.SceneManagement, UnityEngine.Windows): the types of these
// namespaces that the program's files name; no built file calls a member of them.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.Windows
{
    public static class File { }
}
