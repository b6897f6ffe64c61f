using UnityEngine;

/// <summary>
/// Settings shared by the whole program. Instance stays null while no scene object carries it.
/// </summary>
public class GlobalManager : MonoBehaviour
{
    public static GlobalManager Instance;
    public string outputFolder;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
