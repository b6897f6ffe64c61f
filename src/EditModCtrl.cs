using UnityEngine;

public class EditModCtrl : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Registers the panel before it is hidden, so ModelShow keeps the reference even when it
        // starts inactive.
        ModelShow.Instance.SetEditPanel(this.gameObject);
        if (!ModelShow.Instance.isEdit)
        {
            this.gameObject.SetActive(false);
        }
    }
}
