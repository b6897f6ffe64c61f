/*
 * Contract for hotkeys, each answering two separate checks with a boolean result.
 */
namespace Live2D_5.Cubism.Viewer
{
    public interface ICubismViewerHotkey
    {
        bool Evaluate();
        bool EvaluateJust();
    }
}
