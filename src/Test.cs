using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Implementing these EventSystem interfaces makes this object receive drop, click, enter and exit
/// pointer events; every handler here is empty.
/// </summary>
public class Test : MonoBehaviour, IDropHandler, IPointerClickHandler,
    IPointerEnterHandler, IPointerExitHandler
{
    public AudioSource AudioSource;
    void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
    public void OnClick()
    {

    }

    public void OnDrop(PointerEventData eventData)
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
