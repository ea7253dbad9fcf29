/*
 * Shows the name/value rows from GetData as pooled text cells under CellsRoot and refreshes them
 * each time the object is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerStatisticsUI : MonoBehaviour
{
    [SerializeField]
    GameObject CellTemplate;
    [SerializeField]
    Transform CellsRoot;

    List<Texts> Cells = new List<Texts>();

    /// <summary>
    /// Fills existing cells with the first rows, spawns cells from CellTemplate for any extra rows,
    /// and then recycles surplus cells from the end. With 6 cells and 4 rows, cells 0 to 3 are
    /// filled, none are spawned, and cells 5 and then 4 are removed. With 2 cells and 4 rows, 2 are
    /// reused and 2 are spawned.
    /// </summary>
    public void Refresh()
    {
        var data = GetData();
        int cellIndex = 0;
        for (int count = Mathf.Min(Cells.N(), data.N()); cellIndex < count; ++cellIndex)
        {
            var cell = Cells[cellIndex];
            var element = data[cellIndex];
            // Each cell's Texts needs at least two elements: the first holds the name and the
            // second the value.
            cell.Elements[0].text = element.First;
            cell.Elements[1].text = element.Second;
        }
        for (int count = data.N(); cellIndex < count; ++cellIndex)
        {
            var icell = CellTemplate.Spawn(CellsRoot);
            icell.SetActive(true);
            var cell = icell.GetComponent<Texts>();
            Cells.Add(cell);
            var element = data[cellIndex];
            cell.Elements[0].text = element.First;
            cell.Elements[1].text = element.Second;
        }
        for (int i = Cells.N() - 1; cellIndex <= i; --i)
        {
            Cells[i].Recycle();
            Cells.RemoveAt(i);
        }
    }

    /// <summary>
    /// Returns the same four name/value pairs on every call.
    /// </summary>
    Tuple<string, string>[] GetData()
    {
        Tuple<string, string>[] data = new Tuple<string, string>[]
        {
            new Tuple<string, string>("Name 1", "Value 1"),
            new Tuple<string, string>("Name 2", "Value 2"),
            new Tuple<string, string>("Name 3", "Value 3"),
            new Tuple<string, string>("Name 4", "Value 4")
        };
        return data;
    }

    void OnEnable()
    {
        Refresh();
    }
}
