/*
 * Holds Inspector-set references to two text labels and two objects, with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogViewModel : MonoBehaviour
{
    public Text titleText;
    public Text closeButtonText;
    public GameObject content;
    public GameObject DialogButtonItem;
}
