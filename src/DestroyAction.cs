using UnityEngine;

public class DestroyAction : MonoBehaviour
{
    public GameObject target;
    // Start is called before the first frame update
    void Start()
    {
        // A null target falls back to this object only once Start has run.
        if (target == null)
		{
            target = this.gameObject;
		}
    }

    public void Perform()
    {
            Destroy(target);
    }
}
