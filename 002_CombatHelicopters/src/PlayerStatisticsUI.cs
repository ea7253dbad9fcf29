/*
 * Shows the name/value pairs from GetData as rows of Texts cells under CellsRoot and rebuilds them
 * on every enable. Refresh reuses existing cells, spawns more from CellTemplate when there are
 * more rows, and recycles surplus cells from the end when there are fewer.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatisticsUI : MonoBehaviour
{
    [SerializeField] GameObject CellTemplate;
    [SerializeField] Transform CellsRoot;

    private readonly List<Texts> _cells = new List<Texts>();

    /// <summary>
    /// All three passes share the index _i. Example: 6 cells and 4 rows fill cells 0–3, then
    /// recycle cells 5 and 4. With 2 cells and 4 rows, cells 0–1 are filled and cells 2–3 are
    /// spawned. Each Texts cell needs Elements[0] for the name and Elements[1] for the value.
    /// </summary>
    public void Refresh()
    {
        var _data = GetData();

        int _i = 0;
        for (int _count = Mathf.Min(_cells.Count,_data.N());
            _i < _count;
            _i++)
        {
            var _cell = _cells[_i];
            var (_name, _value) = _data[_i];
            
            _cell.Elements[0].text = _name;
            _cell.Elements[1].text = _value;
        }

        for (int _count = _data.N(); _i < _count; _i++)
        {
            var _cellObj = CellTemplate.Spawn(CellsRoot);
            _cellObj.SetActive(true);
            
            var _cell = _cellObj.GetComponent<Texts>();
            _cells.Add(_cell);

            var (_name, _value) = _data[_i];
            
            
            _cell.Elements[0].text = _name;
            _cell.Elements[1].text = _value;
        }

        for (int i = _cells.Count - 1; _i <= i; i--)
        {
            _cells[i].Recycle();
            _cells.RemoveAt(i);
        }
    }

    void OnEnable()
    {
        Refresh();
    }

    static Tuple<string,string>[] GetData() => new Tuple<string, string>[]
        {
            new ("Name 1","Value 1"),
            new ("Name 2","Value 2"),
            new ("Name 3","Value 3"),
            new ("Name 4","Value 4"),
        };
}
