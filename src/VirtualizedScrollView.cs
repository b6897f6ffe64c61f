/*
 * The pool is filled up to totalItemCount when the component is enabled, and later enables only
 * add to it. visibleItemCount is computed at enable time from the content panel's own width, and
 * each frame the panel's horizontal offset picks which pooled items show.
 */
using UnityEngine;

/// <summary>
/// Creates totalItemCount items when first enabled. On each frame, only items inside the scrolled
/// window are active, and each is placed at index × itemWidth.
/// </summary>
public class VirtualizedScrollView : MonoBehaviour
{
    public RectTransform contentPanel;
    public GameObject itemPrefab;
    public int totalItemCount;
    public float itemWidth;

    private int visibleItemCount;
    private System.Collections.Generic.List<GameObject> itemPool = new System.Collections.Generic.List<GameObject>();

    void OnEnable()
    {
        // Starting at the current pool size stops a re-enable from creating duplicates. Items left
        // over from a larger earlier count stay in the pool but are never touched by
        // UpdateVisibleItems.
        for (int i = itemPool.Count; i < totalItemCount; i++)
        {
            GameObject item = Instantiate(itemPrefab, contentPanel);
            item.SetActive(false);
            itemPool.Add(item);
        }

        RectTransform viewportRect = contentPanel.GetComponent<RectTransform>();
        // Rounds up so a partly visible item still counts: a width of 500 with itemWidth 100 gives
        // 5, and a width of 450 also gives 5.
        visibleItemCount = Mathf.CeilToInt(Mathf.Abs(viewportRect.rect.width) / itemWidth);
        UpdateVisibleItems();
    }

    void Update()
    {
        UpdateVisibleItems();
    }

    void UpdateVisibleItems()
    {
        // The absolute x offset, whichever way the panel is scrolled, picks the first index. With
        // x = -250, itemWidth 100 and 5 visible, first is 2 and last is 7, so items 2 to 6 are
        // active.
        int firstVisibleIndex = Mathf.FloorToInt(Mathf.Abs(contentPanel.localPosition.x) / itemWidth);
        int lastVisibleIndex = firstVisibleIndex + visibleItemCount;

        for (int i = 0; i < totalItemCount; i++)
        {
            GameObject item = itemPool[i];
            if (i >= firstVisibleIndex && i < lastVisibleIndex)
            {
                item.SetActive(true);
                item.transform.localPosition = new Vector3(i * itemWidth, 0, 0);
            }
            else
            {
                item.SetActive(false);
            }
        }
    }
}
