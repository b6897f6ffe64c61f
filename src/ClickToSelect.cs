/*
 * Lets the player toggle the selection of 2D objects by left-clicking them. A click that is not
 * over a UI-layer element casts a 2D ray against the "Tap" layer. If the hit object is already
 * selected, it is removed and its material is restored; otherwise it is added to selectedGOs and
 * given highlightMaterial. originalMatDict keeps each object's previous material for
 * RemovePickedGo, and OnPickedItem fires after every add or remove.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine.Windows;
using File = UnityEngine.Windows.File;
using System.Linq;
using System.IO.Compression;

public class ClickToSelect : MonoBehaviour
{
    public List<GameObject> selectedGOs = new List<GameObject>();
    /// <summary>
    /// Holds the material each object had before it was highlighted; Update adds an entry on
    /// selection and RemovePickedGo deletes it on restore.
    /// </summary>
    public Dictionary<GameObject, Material> originalMatDict = new Dictionary<GameObject, Material>();
    public Material highlightMaterial;
    public Action OnPickedItem;
    /// <summary>
    /// Asks the EventSystem for every raycast result under the mouse and returns true as soon as
    /// one sits on the layer named UI; hits on other layers don't block the click.
    /// </summary>
    private bool IsPointerOverUI()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        foreach (var result in results)
        {
            if (result.gameObject.layer == LayerMask.NameToLayer("UI"))
            {
                return true;
            }
        }
        return false;
    }
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (IsPointerOverUI())
            {
                Debug.Log("Clicked on UI element, ignoring Physics.Raycast");
                return;
            }
            // NameToLayer gives a layer index, e.g. 8, and shifting 1 by it gives the bit mask
            // 256, so the raycast tests that single layer only.
            int layer = LayerMask.NameToLayer("Tap");
            int layerMask = (1 << layer);
            // The ray starts at the camera's point under the mouse, and only the first 100 units
            // along its direction are tested.
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 100, layerMask);

            if (hit.collider == null)
            {
                return;
            }
            var selectedObject = hit.collider.gameObject;
            // A second click on a selected object deselects it instead of highlighting it again.
            if (selectedGOs.Contains(selectedObject))
            {
                RemovePickedGo(selectedObject);
                if (OnPickedItem != null)
                {
                    OnPickedItem();
                }
                return;
            }
            selectedGOs.Add(selectedObject);

            // Saved before the swap so the object can be restored later; the highlight takes over
            // the object's texture so the same image still shows.
            originalMatDict[selectedObject] = selectedObject.GetComponent<Renderer>().material;
            var texture = originalMatDict[selectedObject].mainTexture;
            highlightMaterial.mainTexture = texture;
            selectedObject.GetComponent<Renderer>().material = highlightMaterial;

            if (OnPickedItem != null)
            {
                OnPickedItem();
            }
        }
    }

    /// <summary>
    /// Drops the object from selectedGOs and restores its material only when one was saved, so
    /// calling it for an object that was never picked changes nothing.
    /// </summary>
    public void RemovePickedGo(GameObject selectedObject)
    {
        selectedGOs.Remove(selectedObject);
        if (originalMatDict.ContainsKey(selectedObject))
        {
            selectedObject.GetComponent<Renderer>().material = originalMatDict[selectedObject];
            originalMatDict.Remove(selectedObject);
        }
    }

}
