using UnityEngine;

/// <summary>
/// A cell of a recycled list: which item it shows now. The list hands it a new item when it is
/// reused; the content goes to the CellCtrl on the same object.
/// </summary>
public class CellController : MonoBehaviour
{
    public int index = -1;
    public CellCtrl cellCtrl;

    public void UpdateCell(int i, string item, bool selected)
    {
        index = i;
        if (cellCtrl == null)
        {
            cellCtrl = GetComponent<CellCtrl>();
        }
        if (cellCtrl != null)
        {
            cellCtrl.UpdateContent(item, selected);
        }
    }
}
