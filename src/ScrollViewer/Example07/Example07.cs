/*
 * Lays out one cell per item in a grid of n columns: item i goes to column i % n and row i / n,
 * offset by the prefab's rect size. InitData reuses the cells it already holds and creates only
 * the extra ones it needs. It hides any leftover cells and sets the content height to the number
 * of rows. A click reaches OnSelect with that cell's current index, which redraws every visible
 * cell with only the chosen one flagged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScrollViewer.Example07
{
    /// <summary>
    /// Grid list: one cell per item, copied from cellPrefab (a CellCtrl object) into content,
    /// laid out row by row. Cells are kept and reused by the next InitData; the clicked cell is
    /// highlighted.
    /// </summary>
    public class Example07 : MonoBehaviour
    {
        public GameObject cellPrefab;
        public RectTransform content;

        private readonly List<CellController> cells = new List<CellController>();
        private List<string> items = new List<string>();
        private int selectedIndex = -1;

        public void InitData(List<string> items, int n)
        {
            this.items = items ?? new List<string>();
            selectedIndex = -1;
            // A column count below 1 is raised to 1 so the % and / below never divide by zero.
            if (n < 1) n = 1;

            Vector2 size = cellPrefab.GetComponent<RectTransform>().rect.size;
            for (int i = 0; i < this.items.Count; i++)
            {
                CellController cell = i < cells.Count ? cells[i] : CreateCell();
                cell.gameObject.SetActive(true);
                // With n = 3 and a 100×50 cell, i = 4 lands at column 1, row 1, so its position is
                // (100, -50).
                cell.GetComponent<RectTransform>().anchoredPosition = new Vector2(i % n * size.x, -(i / n) * size.y);
                cell.UpdateCell(i, this.items[i], false);
            }
            for (int i = this.items.Count; i < cells.Count; i++)
            {
                cells[i].gameObject.SetActive(false);
            }
            // This is ceiling division: 7 items with n = 3 give (7 + 2) / 3 = 3 rows.
            int rows = (this.items.Count + n - 1) / n;
            content.sizeDelta = new Vector2(content.sizeDelta.x, rows * size.y);
        }

        private CellController CreateCell()
        {
            GameObject go = Instantiate(cellPrefab, content);
            go.name = cellPrefab.name + cells.Count;
            CellController cell = go.GetComponent<CellController>();
            if (cell == null)
            {
                cell = go.AddComponent<CellController>();
            }
            CellCtrl cellCtrl = go.GetComponent<CellCtrl>();
            cellCtrl.cellCtroller = cell;
            // cell.index is read when the click happens, so a reused cell reports the index it was
            // last given by UpdateCell.
            cellCtrl.onSelectedItem.AddListener(_ => OnSelect(cell.index));
            cells.Add(cell);
            return cell;
        }

        private void OnSelect(int index)
        {
            selectedIndex = index;
            // The loop is bounded by both lists, because cells can outnumber items after a shorter
            // InitData.
            for (int i = 0; i < items.Count && i < cells.Count; i++)
            {
                cells[i].UpdateCell(i, items[i], i == selectedIndex);
            }
        }
    }
}
