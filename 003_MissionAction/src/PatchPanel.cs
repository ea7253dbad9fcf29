/*
 * Downloads a JSON list of patch notes at Start and shows them two ways: a full view of the one
 * patch chosen by PatchIndex, and a list with one cell per patch. Each patch holds titles,
 * descriptions and links for several languages, and the current language is looked up on every
 * refresh. UpdateData redraws the full view and UpdateList redraws the cells; both run after the
 * download and after a language switch. Pressing a cell or the left/right buttons changes
 * PatchIndex and redraws the full view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using GUIControl;

[Beebyte.Obfuscator.SkipRenameAttribute]
public class PatchPanel : MonoBehaviour
{
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public class Patch
    {
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public string PatchNumber { get; set; }
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public List<GUIControl.LocalizationString> Titles { get; set; }
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public List<GUIControl.LocalizationString> Descriptions { get; set; }
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public List<GUIControl.LocalizationString> Links { get; set; }
    }

    [SerializeField]
    GameObject Holder;

    [SerializeField]
    GameObject FullInfo;
    [SerializeField]
    GameObject PatchesList;

    [SerializeField]
    Text Title;
    [SerializeField]
    Text Details;
    [SerializeField]
    Button LinkButton;

    [SerializeField]
    Button LeftButton;
    [SerializeField]
    Button RightButton;


    [SerializeField]
    PatchPanelCell CellSample;

    /// <summary>
    /// Index into Patches of the patch shown in full; it is clamped into range before each use.
    /// </summary>
    int PatchIndex = 0;
    [SerializeField]
    TextAsset JsonDebug;
    /// <summary>
    /// Replaced wholesale by the deserialized list. It stays empty if the download fails or returns
    /// empty text.
    /// </summary>
    List<Patch> Patches = new List<Patch>();
    List<PatchPanelCell> PatchPanelCells = new List<PatchPanelCell>();

    public void LanguageSwitched()
    {
        UpdateData();
        UpdateList();
    }

    public void UpdateData()
    {
        if (Patches.Count == 0)
        {
            Holder.SetActiveWithTest(false);
            return;
        }
        PatchIndex = Mathf.Clamp(PatchIndex, 0, Patches.Count - 1);
        var patchData = Patches[PatchIndex];
        var currentTitle = LocalizationString.LookForText(patchData.Titles, Localization.CurrentLanguage);
        // A patch with no title in the current language hides the whole panel instead of showing a
        // blank entry.
        if (currentTitle == string.Empty)
        {
            Holder.SetActiveWithTest(false);
            return;
        }
        var currentDetails = LocalizationString.LookForText(patchData.Descriptions, Localization.CurrentLanguage);
        var link = LocalizationString.LookForText(patchData.Links, Localization.CurrentLanguage);
        Holder.SetActiveWithTest(true);
        Title.text = currentTitle;
        Details.text = currentDetails;
        // Old listeners are removed first, so each refresh leaves exactly one handler, bound to
        // this patch's link.
        LinkButton.onClick.RemoveAllListeners();
        LinkButton.onClick.AddListener(() =>
        {
            Debug.Log("User requested patch details from '" + link + "'");
            // Only absolute http or https links are opened; any other text is only logged.
            if (IsWebLink(link))
            {
                Application.OpenURL(link);
            }
        });
        // LeftButton shows while a higher index exists and RightButton while a lower one does.
        // With three patches at index 0, only LeftButton shows.
        LeftButton.gameObject.SetActiveWithTest(PatchIndex < Patches.Count - 1);
        RightButton.gameObject.SetActiveWithTest(0 < PatchIndex);
    }

    private static bool IsWebLink(string link)
    {
        Uri uri;
        return Uri.TryCreate(link, UriKind.Absolute, out uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public void UpdateList()
    {
        for (int i = 0, count = Patches.Count; i < count; ++i)
        {
            var patchData = Patches[i];
            PatchPanelCell patchCell = null;
            // Existing cells are reused by position. A new cell is spawned from the hidden sample
            // and moved down by its own height times its index, so cell 2 with a height of 40 sits
            // 80 units below the sample.
            if (i < PatchPanelCells.Count)
            {
                patchCell = PatchPanelCells[i];
            }
            else
            {
                var go = CellSample.gameObject.Spawn(CellSample.transform.parent, CellSample.gameObject.transform.localPosition);
                patchCell = go.GetComponent<PatchPanelCell>();
                PatchPanelCells.Add(patchCell);

                var newPosition = patchCell.GetComponent<RectTransform>().anchoredPosition;
                newPosition.y -= i * patchCell.GetComponent<RectTransform>().sizeDelta.y;
                patchCell.GetComponent<RectTransform>().anchoredPosition = newPosition;
                patchCell.OnPressed += OnButtonCellPressed;
            }

            patchCell.SetPatchData(patchData);
            patchCell.gameObject.SetActiveWithTest(true);
        }

        // Cells beyond the current patch count are hidden rather than destroyed, so a later call
        // can reuse them.
        for (int i = Patches.Count, count = PatchPanelCells.Count; i < count; ++i)
        {
            PatchPanelCells[i].gameObject.SetActiveWithTest(false);
        }
    }

    public void OnNextButtonPressed()
    {
        // Next steps toward index 0 and Previous toward the last patch; each result is clamped to
        // the list.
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
        FullInfo.SetActiveWithTest(false);
        PatchesList.SetActiveWithTest(true);
    }

    public void OnButtonCellPressed(Patch patchData)
    {
        // IndexOf returns -1 for a patch that is not in the list, and UpdateData then clamps that
        // to 0.
        PatchIndex = Patches.IndexOf(patchData);
        UpdateData();
        FullInfo.SetActiveWithTest(true);
        PatchesList.SetActiveWithTest(false);
    }

    void Awake()
    {
        Holder.SetActiveWithTest(false);
    }

    void Start()
    {
        CellSample.gameObject.SetActiveWithTest(false);
        // Starts on the full view with the list hidden. Awake has already hidden Holder until data
        // arrives.
        FullInfo.SetActiveWithTest(true);
        PatchesList.SetActiveWithTest(false);
        StartCoroutine(GatherLastPatchInformation());
    }

    IEnumerator GatherLastPatchInformation()
    {
        Patches.Clear();

        var www = new WWW("http://media.publisher.example/heliborne/data/last_patch.json");
        yield return www;
        // On a network error Patches stays empty, so the UpdateData call below hides the panel.
        if (www.error == null)
        {
            var json = www.text;
            if (json != string.Empty)
            {
                Patches = JsonConvert.DeserializeObject<List<Patch>>(json);
            }
        }
        else
        {
            Debug.Log("GatherLastPatchInformation got www.error: " + www.error);
        }

        UpdateData();
        UpdateList();
    }
}
