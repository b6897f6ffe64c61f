// Stand-in of the B83.Win32 drag-and-drop plug-in: no window hook; the host raises the drop.
using System.Collections.Generic;

namespace B83.Win32
{
    public struct POINT
    {
        public int x, y;
        public POINT(int aX, int aY) { x = aX; y = aY; }
    }

    public delegate void DroppedFilesEvent(List<string> aPathNames, POINT aDropPoint);

    public class UnityDragAndDropHook
    {
        static readonly List<UnityDragAndDropHook> installed = new List<UnityDragAndDropHook>();
        public event DroppedFilesEvent OnDroppedFiles;

        public void InstallHook() { if (!installed.Contains(this)) installed.Add(this); }
        public void UninstallHook() => installed.Remove(this);

        /// <summary>Not the plug-in's: the host drops files on the window, as the user would.
        /// Returns how many installed hooks got them.</summary>
        public static int DropFiles(List<string> files, POINT point)
        {
            var hooks = installed.ToArray();
            foreach (var hook in hooks) hook.OnDroppedFiles?.Invoke(files, point);
            return hooks.Length;
        }
    }
}
