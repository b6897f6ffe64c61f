/*
 * Fills a scrolling list with toggle items or slider items cloned from prefabs, and lets two keys
 * cycle the toggle selection. Both fills find the container as the child "Content" of the prefab's
 * parent. Each clears it, waits for the frame end, clones one item per string and then forces a
 * layout rebuild. A newer fill stops an unfinished one. Choosing a toggle item, by click or by key
 * through SelectItem_i, reports its string to the caller's callback and moves the highlight from
 * the previous item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.IO;
using Image = UnityEngine.UI.Image;
using Newtonsoft.Json;
using Environment = System.Environment;
using System.Runtime.ExceptionServices;
using Spine.Unity;
public class ListType2 : MonoBehaviour
{
    public GameObject itemPrefab;//预制体
    public GameObject sliderPrefab;//预制体

    private GameObject curSelectedObj;
    private KeyCode nextKey;
    private KeyCode preKey;
    /// <summary>
    /// Index the keys last selected. It can become -1 after a back press on an empty list.
    /// </summary>
    public int curSelectedSibling;
    private Transform m_container;
    private Coroutine fill;
    private Coroutine sliderFill;
    /// <summary>
    /// Both keys stay KeyCode.None until set here. Activating the object lets Update run and lets
    /// fills start.
    /// </summary>
    public void SetKey( KeyCode nextKey, KeyCode preKey)
    {
        this.nextKey = nextKey;
        this.preKey = preKey;
        this.gameObject.SetActive(true);
    }
    private void GetContent(GameObject prefab)
    {
        m_container = prefab.transform.parent.Find("Content");
    }
    private void Update()
    {
            // The container is looked up lazily from itemPrefab. Keys are handled only after that,
            // and only while GameManager's input object exists.
            if (m_container == null && itemPrefab !=null ) {
                GetContent(itemPrefab);
            }

            if (m_container != null && GameManager.Game_Input != null)
            {
                // Keys are ignored while isInputFiledOcuppy is set, so typing does not move the
                // selection.
                if (GameManager.Game_Input.isInputFiledOcuppy)
                {
                    return;
                }
                if (Input.GetKeyDown(nextKey))
                {
                    // Wraps around: with 3 items, next from 2 goes to 0, and back from 0 goes to
                    // 2. On an empty list the index becomes 0 or -1, and SelectItem_i ignores it.
                    curSelectedSibling += 1;
                    if (curSelectedSibling >= m_container.childCount)
                    {
                        curSelectedSibling = 0;
                    }
                    SelectItem_i(curSelectedSibling);
                }
                if (Input.GetKeyDown(preKey))
                {
                    curSelectedSibling -= 1;
                    if (curSelectedSibling < 0 )
                    {
                        curSelectedSibling = m_container.childCount -1 ;
                    }
                    SelectItem_i(curSelectedSibling);
                }
            }
        
    }
    
    public void SelectItem_i(int index)
    {
        // Out-of-range indexes are ignored. Switching a toggle on runs the listener added in
        // ShownList, which calls that fill's callback.
        if (index < 0 || index >= m_container.childCount)
        {
            return;
        }
        if (m_container.GetChild(index) != null)
        {
            m_container.GetChild(index).GetComponent<Toggle>().isOn = true;
        }
    }
    //填充数据
    public void PopulateData(List<string> slotNames, Action<string> callback)
    {
        // StartCoroutine does not run on an inactive object, so a fill requested while hidden is
        // dropped, not queued.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        // An earlier fill still in progress is stopped, so only this one fills the container.
        if (fill != null) this.StopCoroutine(fill);

        fill = this.StartCoroutine(ShownList(itemPrefab, slotNames, curSelectedObj, callback));
    }
    
    private IEnumerator ShownList(GameObject prefab,  List<string> fileNames, GameObject curSelectedObj , Action<string> callback) 
    {
        Transform container = prefab.transform.parent.Find("Content");

        // Old children are hidden at once but destroyed only at the end of the frame. The wait
        // lets them go before new items are added.
        RemoveAllChildren(container.gameObject);

        yield return new WaitForEndOfFrame();

        if (fileNames.Count > 0  )
        {
            foreach (var item in fileNames)
            {
                GameObject slotObj = Instantiate(prefab, container);
                slotObj.SetActive(true);
                // Shows the name without path or extension, so "saves/slot1.json" shows "slot1";
                // the callback still gets the full string.
                slotObj.GetComponentInChildren<Text>().text = System.IO.Path.GetFileNameWithoutExtension(item);
                // Only the item switched on is selected; the one its group switches off is not.
                slotObj.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool isOn) {
                    if (!isOn) return;
                    callback(item);
                    slotObj.transform.GetChild(0)?.GetComponent<Image>().gameObject.SetActive(true);
                    // curSelectedObj is this coroutine's parameter, shared by every listener of
                    // this fill. The highlight moves only among this fill's items, and the field
                    // of the same name is left unchanged.
                    if (curSelectedObj != null)
                    {
                        curSelectedObj.transform.GetChild(0)?.GetComponent<Image>().gameObject.SetActive(false);
                    }
                    curSelectedObj = slotObj;
                });
            }
        }

        yield return new WaitForEndOfFrame();

        RectTransform parent = container.parent.GetComponent<RectTransform>();
        if (parent != null) 
        {
            // Rebuilds the container's parent so its size matches the new items.
            LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
        }
    }
    public void PopulateSliderData(List<string> slotNames, Action<string, float> callback)
    {
        // Checks activeSelf, unlike PopulateData. Each slider reports its own string together with
        // the new value.
        if (!this.gameObject.activeSelf)
        {
            return;
        }
        if (sliderFill != null) this.StopCoroutine(sliderFill);
        sliderFill = this.StartCoroutine(ShownSliderList(sliderPrefab, slotNames, curSelectedObj, callback));
    }
    private IEnumerator ShownSliderList(GameObject prefab, List<string> fileNames, GameObject curSelectedObj, Action<string,float> callback)
    {
        Transform container = prefab.transform.parent.Find("Content");

        RemoveAllChildren(container.gameObject);

        yield return new WaitForEndOfFrame();

        if (fileNames.Count > 0)
        {
            foreach (var item in fileNames)
            {
                GameObject slotObj = Instantiate(prefab, container);
                slotObj.SetActive(true);
                slotObj.GetComponentInChildren<Text>().text = item;
                slotObj.GetComponentInChildren<Slider>().onValueChanged.AddListener(delegate (float value) {
                    callback(item, value);
                });
            }
        }

        yield return new WaitForEndOfFrame();

        RectTransform parent = container.parent.GetComponent<RectTransform>();
        if (parent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
        }
    }

    public void SetSliderListItem(int k,float v )
    {
        // k must be a valid child index. Setting value fires the slider's onValueChanged, so the
        // populate callback runs with that item and v whenever v differs from the current value.
        Transform slotObj = sliderPrefab.transform.parent.Find("Content").GetChild(k);
        if (slotObj != null )
        {
            slotObj.GetComponentInChildren<Slider>().value = v;
        }
    }

    public void RemoveAllChildren(GameObject parent)
    {
        // childCount is read once. Destroy is deferred, so children keep their indexes for the
        // whole loop.
        int childCount = parent.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform tf = parent.transform.GetChild(i);
            if (tf.gameObject != parent)
            {
                tf.gameObject.SetActive(false);
                Destroy(tf.gameObject);
            }
        }
    }
}
