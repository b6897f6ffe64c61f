/*
 * Virtualizes a scrolling grid: Start builds a fixed pool of inactive copies of itemPrefab under
 * the content, and every frame UpdateData works out the visible index range from the content's
 * scroll offset. ClearHide then frees shown items outside that range, and AddShow gives each newly
 * visible index a free pool object. showPoolItem maps an item index to the pool object showing it,
 * and a pool object counts as free while it is inactive. Start must size the content and fill the
 * pool before the first UpdateData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BagPanel : MonoBehaviour
{
	private RectTransform bgContent;

	private RectTransform scrollRect;

	public GameObject itemPrefab;

	private float itemWidth = 20f;

	private int downOffset = 25;

	private int leftOffset = 25;

	private int rowCount = 4;

	private int startRow;

	private int endRow;

	private float contentHeight;

	public Dictionary<int, GameObject> showPoolItem = new Dictionary<int, GameObject>();

	public int count = 20;

	public int StartIndex;

	public int EndIndex;

	private int MaxPoolCount;

	public List<GameObject> itemPool;

	private void Awake()
	{
		this.bgContent = base.transform.Find("Viewport/Content").GetComponent<RectTransform>();
		this.scrollRect = base.transform.GetComponent<RectTransform>();
	}

	private void Start()
	{
		// Pool size is two screens of rows by columns, e.g. 4 * 4 * 2 = 32 objects.
		this.MaxPoolCount = this.rowCount * this.rowCount * 2;
		this.scrollRect.sizeDelta = new Vector2(this.scrollRect.rect.width, (this.itemPrefab.GetComponent<RectTransform>().rect.height + this.downOffset) * this.rowCount);
		// Content height is whole rows times row pitch, e.g. ceil(20 / 4) = 5 rows * (20 + 25) =
		// 225.
		this.bgContent.sizeDelta = new Vector2(this.bgContent.sizeDelta.x, Mathf.Ceil((float)this.count / this.rowCount) * (this.itemWidth + this.downOffset));
		this.contentHeight = this.scrollRect.rect.height;
		this.itemPool = new List<GameObject>(this.MaxPoolCount);
		this.InitPool();
		this.UpdateData();
	}

	private void Update()
	{
		this.UpdateData();
	}

	private void UpdateData()
	{
		// The row is truncated from the scroll offset over the row pitch, e.g. y = 100 gives 100 /
		// 45 = row 2 and StartIndex 8.
		this.startRow = (int)(this.bgContent.anchoredPosition.y / (this.itemWidth + this.downOffset));
		this.endRow = (int)((this.bgContent.anchoredPosition.y + this.contentHeight) / (this.itemWidth + this.downOffset));
		this.StartIndex = Mathf.Clamp(this.startRow * this.rowCount, 0, this.count);
		// EndIndex is the last column of endRow clamped to the last item, e.g. endRow 4 gives 4 *
		// 4 + 3 = 19, kept at 19 when count is 20.
		this.EndIndex = Mathf.Clamp(this.endRow * this.rowCount + this.rowCount - 1, 0, this.count - 1);
		this.ClearHide();
		this.AddShow();
	}

	public void InitPool()
	{
		for (int i = 0; i < this.MaxPoolCount; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.itemPrefab, this.bgContent);
			gameObject.SetActive(false);
			this.itemPool.Add(gameObject);
		}
	}

	public void ClearHide()
	{
		// Keys are collected first because removing from a Dictionary while enumerating it throws.
		List<int> list = new List<int>();
		foreach (KeyValuePair<int, GameObject> keyValuePair in this.showPoolItem)
		{
			if (keyValuePair.Key < this.StartIndex || keyValuePair.Key > this.EndIndex)
			{
				list.Add(keyValuePair.Key);
				keyValuePair.Value.SetActive(false);
			}
		}
		foreach (int num in list)
		{
			this.showPoolItem.Remove(num);
		}
	}

	public void AddShow()
	{
		for (int i = this.StartIndex; i <= this.EndIndex; i++)
		{
			if (!this.showPoolItem.ContainsKey(i))
			{
				GameObject gameObject = this.GetItemInPool();
				// All pool objects are already active here, so this index is skipped and tried
				// again next frame.
				if (gameObject != null)
				{
					gameObject.SetActive(true);
					this.showPoolItem.Add(i, gameObject);
				}
			}
		}
	}

	public GameObject GetItemInPool()
	{
		foreach (GameObject gameObject in this.itemPool)
		{
			if (!gameObject.activeInHierarchy)
			{
				return gameObject;
			}
		}
		return null;
	}
}
