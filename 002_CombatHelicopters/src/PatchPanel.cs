/*
 * Downloads a JSON list of patches at start and shows it two ways: a list with one cell per patch,
 * and a detail view of the patch at PatchIndex with buttons to step between entries.
 * GatherLastPatchInformation fills Patches and then calls UpdateData and UpdateList. A cell press
 * comes back through OnButtonCellPressed, which selects that patch and swaps the list for the
 * detail view; OnBackButtonPressed swaps back. UpdateData hides the whole panel while the list is
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using CombatHelicopters.HeliborneCommon.Utils;
using Newtonsoft.Json;
using Beebyte.Obfuscator;

[SkipRename]
public class PatchPanel: MonoBehaviour
{
    [SerializeField]
    private GameObject Holder;
    [SerializeField]
    private GameObject FullInfo;
    [SerializeField]
    private GameObject PatchesList;

    [SerializeField]
    private Text Title;
    [SerializeField]
    private Text Details;
    [SerializeField]
    private Button LinkButton;

    [SerializeField]
    private Button LeftButton;        
    [SerializeField]
    private Button RightButton;

    /// <summary>
    /// Hidden template that list cells are cloned from, under the template's own parent.
    /// </summary>
    [SerializeField]
    private PatchPanelCell CellSample;

    [SerializeField]
    private TextAsset JsonDebug;

    /// <summary>
    /// Index into Patches of the entry shown in detail; UpdateData clamps it into range each time
    /// it runs.
    /// </summary>
    private int PatchIndex;

    private List<Patch> Patches = new List<Patch>();

    /// <summary>
    /// Cells created so far; later UpdateList calls reuse them by index, and none are ever removed.
    /// </summary>
    private List<PatchPanelCell> PatchPanelCells = new List<PatchPanelCell>();

    /// <summary>
    /// Shape of one JSON entry; Json.NET fills PatchNumber from the field of the same name.
    /// </summary>
    [SkipRename]
    public class Patch
    {
        [SkipRename]
        public string PatchNumber{ get; set; }        
    }

    /// <summary>
    /// Rebuilds both the detail view and the list, for use when the language changes.
    /// </summary>
    public void LanguageSwitched()
    {
        UpdateData();
        UpdateList();
    }

    public void UpdateData()
    {
        if (Patches.Count == 0)
        {
            Holder.SetActive(false);
            return;
        }

        // The clamp keeps the index valid after the list shrinks: with 3 patches, an index of 5
        // becomes 2.
        PatchIndex = Mathf.Clamp(PatchIndex, 0, Patches.Count - 1);
        var patch = Patches[PatchIndex];
                       
        Holder.SetActive(true);
        // Left shows while a higher index exists and Right while a lower one does; with 3 patches
        // at index 0, only Left shows.
        LeftButton.gameObject.SetActive(PatchIndex < Patches.Count - 1);
        RightButton.gameObject.SetActive(0 < PatchIndex);
    }
        
    public void UpdateList()
    {
        var count = Patches.Count;
        for (int i = 0; i < count; i++)
        {
            var data = Patches[i];

	        PatchPanelCell patchPanelCell = null;

            // An existing cell is reused; a new cell is spawned only for an index that has none
            // yet.
            if (i < PatchPanelCells.Count)
            {
	            patchPanelCell = PatchPanelCells[i];
            }
            else
            {
	            patchPanelCell = CellSample.gameObject.Spawn(CellSample.transform.parent,
		            CellSample.gameObject.transform.localPosition).GetComponent<PatchPanelCell>();
                PatchPanelCells.Add(patchPanelCell);

	            var position = patchPanelCell.GetComponent<RectTransform>().anchoredPosition;
                // Each new cell is shifted down from the template by i cell heights: with a height
                // of 40, cell 2 sits 80 units lower.
                position.y -= patchPanelCell.GetComponent<RectTransform>().sizeDelta.y * i;
	            patchPanelCell.GetComponent<RectTransform>().anchoredPosition = position;
	            // The press handler is attached only when a cell is created, so reused cells are
	            // never subscribed twice.
	            patchPanelCell.OnPressed += OnButtonCellPressed;
            }

	        patchPanelCell.SetPatchData(data);
	        patchPanelCell.gameObject.SetActive(true);
        }

        var countPatch = PatchPanelCells.Count;
        // Cells past the current patch count are hidden, not destroyed.
        for (int i = Patches.Count; i < countPatch; i++)
        {
            PatchPanelCells[i].gameObject.SetActive(false);
        }
    }

    public void OnNextButtonPressed()
    {
        // Next steps to a lower index and Previous to a higher one; both clamp to the list.
        PatchIndex = Mathf.Clamp(PatchIndex - 1, 0, Patches.Count - 1);
        UpdateData();
    }

    public void OnPreviousButtonPressed()
    {
        PatchIndex = Mathf.Clamp(PatchIndex + 1, 0, Patches.Count - 1);
        UpdateData();
    }

    public void OnBackButtonPressed()
    {
        FullInfo.SetActive(false);
        PatchesList.SetActive(true);
    }

    public void OnButtonCellPressed(Patch patchData)
    {
        // IndexOf compares references; a patch not in the list gives -1, which UpdateData clamps
        // to 0.
        PatchIndex = Patches.IndexOf(patchData);
        UpdateData();
        FullInfo.SetActive(true);
        PatchesList.SetActive(false);
    }

    private void Awake()
    {
        // The panel stays hidden until data has arrived.
        Holder.SetActive(false);
    }

    private void Start()
    {
        CellSample.gameObject.SetActive(false);
        FullInfo.SetActive(true);
        PatchesList.SetActive(false);

        StartCoroutine(GatherLastPatchInformation());
    }

    private IEnumerator GatherLastPatchInformation()
    {
        // Clearing first means that a failed request or empty text leaves an empty list and a
        // hidden panel.
        Patches.Clear();

        var www = new WWW("http://media.publisher.example/heliborne/enhanced_tests/data/last_patch.json");
        // Yielding the WWW object resumes the coroutine once the request has finished.
        yield return www;
        if (www.error == null)
        {
            var t = www.text;
            if (t != "")
                Patches = JsonConvert.DeserializeObject<List<Patch>>(t);
        }
        else
        {
            Debug.Log("GatherLastPatchInformation got www.error: " + www.error);
        }
        
        // Both views refresh whether the request succeeded or failed.
        UpdateData();
        UpdateList();
    }

   }
