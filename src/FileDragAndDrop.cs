using B83.Win32;
using UnityEngine;

public class FileDragAndDrop : MonoBehaviour
{
    UnityDragAndDropHook hook;
    bool isAdministrator;
    void Awake()
    {

    }
    // Installed on enable, as OnDisable removes it, so the hook is back when the object is shown again.
    void OnEnable()
    {
        hook = new UnityDragAndDropHook();
        hook.InstallHook();
        hook.OnDroppedFiles += OnFiles;
    }

    void OnDisable()
    {
        // The hook is removed on disable as well as on destroy, so it is never left installed on
        // an inactive object.
        if (hook != null)
        {
            hook.UninstallHook();
        }
    }

    void OnDestroy()
    {
        if (hook != null)
        {
            hook.UninstallHook();
            System.GC.Collect();
        }
    }

    void OnFiles(System.Collections.Generic.List<string> aFiles, POINT aPos)
    {
        // Only the first dropped file is opened.
        string fileName = aFiles[0];
        ConfigController.Instance.OnDragFile(fileName);
    }
}
