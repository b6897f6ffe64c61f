/*
 * Holds a pending scene load and, when asked, waits for it to finish loading before letting it
 * activate.
 */
using System.Collections;
using UnityEngine;

public class SceneController : MonoBehaviour
{
    private AsyncOperation operation;
    public static void LoadScen()
    {


    }

    public IEnumerator ActiveNextScene() {
        if (operation != null) {
            // A load held back from activation stops at 0.9 progress, so this waits for 0.9 rather
            // than 1.
            yield return new WaitUntil(() => operation.progress >= 0.9f);
            // 激活场景
            operation.allowSceneActivation = true;
            operation = null;
        }
    }
}
