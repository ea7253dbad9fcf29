/*
 * Pages through the Steam items recorded in the combat log, one at a time. StartShowing copies the
 * item definition IDs into a list and shows the first. Each shown item rebuilds the Prev/Next
 * handlers and visibility from the current index, and starts a coroutine that downloads the item's
 * large icon. Close hides Body, and IsShowing reports Body's active state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemsReceivedGUI : MonoBehaviour
{
    public GameObject Body;
    public Button Close;
    public Button Prev;
    public Button Next;
    public Text ItemName;
    public Image ItemPreview;

    private List<string> itemDefsToShow = new List<string>();
    private int current;

    /// <summary>
    /// Resets the close handler and hides both navigation buttons; the item list itself is left
    /// untouched until StartShowing.
    /// </summary>
    public void Clear()
	{
        Close.onClick.RemoveAllListeners();
        Close.onClick.AddListener(() => { Body.SetActive(false); });
        Next.gameObject.SetActive(false);
        Prev.gameObject.SetActive(false);
    }

    public void StartShowing()
    {
        Close.onClick.RemoveAllListeners();
        Close.onClick.AddListener(() => { Body.SetActive(false); });

        itemDefsToShow.Clear();

        List<CombatLog.ReceivedSteamItem> steamItems = CombatLog.GetSteamItems();
        foreach (CombatLog.ReceivedSteamItem item in steamItems)
        {
            itemDefsToShow.Add(item.itemDef);
        }

        current = 0;

        // With no items nothing is drawn, and the navigation buttons keep the state Clear left
        // them in.
        if (itemDefsToShow.Count > 0)
        {
            ShowCurrentItem();
        }
    }

    private void NextItem()
    {
        // The index is clamped at the last item: with 3 items, current 2 stays 2 and the same item
        // is redrawn.
        if (current+1 < itemDefsToShow.Count)
        {
            ++current;
        }

        ShowCurrentItem();
    }

    private void PrevItem()
    {
        if (current != 0)
        {
            --current;
        }

        ShowCurrentItem();
    }

    private void ShowCurrentItem()
    {
        Next.gameObject.SetActive((current + 1 < itemDefsToShow.Count));
        Prev.gameObject.SetActive((current - 1 >= 0));

        Next.onClick.RemoveAllListeners();
        Prev.onClick.RemoveAllListeners();

        Next.onClick.AddListener(() => { NextItem(); });
        Prev.onClick.AddListener(() => { PrevItem(); });

        // An unknown definition hides Body entirely rather than showing a blank entry.
        SteamInventoryManager.SteamItemPreviewInfo previewInfo = Singleton<SteamInventoryManager>.Instance.GetSteamItemDefinitionName(itemDefsToShow[current]);

        if (previewInfo != null)
        {
            string itemName = previewInfo.NameInCurrentLanguage;
            ItemName.text = itemName;
            StartCoroutine(LoadImagePreview(previewInfo.IconLargeURL, ItemPreview));
        }
        else
        {
            Debug.Log("LoadImagePreview previewInfo is null, not showing received item");
            Body.SetActive(false);
        }
    }

    /// <summary>
    /// Polls every 0.05 s and gives up after 7 s of game time, leaving the image hidden. On success
    /// it builds a sprite from the whole texture.
    /// </summary>
    private IEnumerator LoadImagePreview(string url, Image image)
    {
        image.gameObject.SetActive(false);
        WWW www = new WWW(url);
        float startTime = Time.time;

        while (!www.isDone && Time.time - startTime < 7.0f)
        {
            yield return new WaitForSeconds(0.05f);
        }

        if (www.isDone)
        {
            image.overrideSprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0f, 0f));
            image.preserveAspect = true;
            image.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogError("LoadImagePreview got error '" + www.error + "' or timed out after '" + (Time.time - startTime) + "' seconds while loading '" + url + "' image");
        }
    }

    public bool IsShowing()
	{
        return Body.activeSelf;
	}
}
