/*
 * Pages through the Steam inventory items received in the last battle, one at a time. StartShowing
 * copies the item definitions from CombatLog and shows the first one. ShowCurrentItem sets the
 * visibility of Next and Prev, rewires their listeners, looks up the item's localized name and
 * starts a coroutine that downloads its large icon. Body is the panel root: Close hides it, and
 * IsShowing reports whether it is active.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


using System.Collections;
using System.Collections.Generic;

using CombatHelicopters.HUD;

namespace CombatHelicopters.GUI.Lobby.BattleReport
{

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

        public void Clear()
        {
            // Listeners are removed before adding, so repeated calls do not stack duplicate close
            // handlers.
            Close.onClick.RemoveAllListeners();
            Close.onClick.AddListener(() => Body.SetActive(false));
            Next.gameObject.SetActive(false);
            Prev.gameObject.SetActive(false);
        }

        public void StartShowing()
        {
            Close.onClick.RemoveAllListeners();
            Close.onClick.AddListener(() => Body.SetActive(false));

            itemDefsToShow.Clear();
            foreach (var itemReceived in CombatLog.GetSteamItems())
            {
                itemDefsToShow.Add(itemReceived.itemDef);
            }

            // With no items received, nothing is displayed and Next and Prev keep whatever
            // visibility they had before.
            current = 0;
            if (itemDefsToShow.Count > 0)
            {
                ShowCurrentItem();
            }
        }

        private void NextItem()
        {
            // The index is clamped at the last item, so an extra Next click just redraws the same
            // item.
            if (current + 1 < itemDefsToShow.Count)
            {
                current++;
            }

            ShowCurrentItem();
        }

        private void PrevItem()
        {
            if (current != 0)
            {
                current--;
            }

            ShowCurrentItem();
        }

        private void ShowCurrentItem()
        {
            Next.gameObject.SetActive(current + 1 < itemDefsToShow.Count);
            // Prev is shown only when current is at least 1, and Next only when another item
            // follows.
            Prev.gameObject.SetActive(current - 1 >= 0);

            // Listeners are rebuilt on every display, and RemoveAllListeners keeps each button
            // bound to exactly one handler.
            Next.onClick.RemoveAllListeners();
            Prev.onClick.RemoveAllListeners();
            Next.onClick.AddListener(() => NextItem());
            Prev.onClick.AddListener(() => PrevItem());

            var previewInfo = CombatHelicopters.WorldCommon.Managers.SteamInventoryManager.GetSteamItemDefinitionName(itemDefsToShow[current]);

            if (previewInfo != null)
            {
                var itemName = previewInfo.NameInCurrentLanguage;
                ItemName.text = itemName;

                StartCoroutine(LoadImagePreview(previewInfo.IconLargeURL, ItemPreview));
            }
            else
            {
                // Without definition data the whole panel is hidden, even if more items remain in
                // the list.
                Debug.Log($"LoadImagePreview previewInfo is null, not showing received item");
                Body.SetActive(false);
            }
        }

        IEnumerator LoadImagePreview(string url, Image image)
        {
            // The preview is hidden while loading, so on timeout it stays hidden instead of
            // showing the previous item's icon.
            image.gameObject.SetActive(false);
            WWW www = new WWW(url);

            float startTime = Time.time;
            // Polls every 0.05 seconds and gives up after 7 seconds measured with Time.time.
            while (www.isDone is false && (Time.time - startTime) < 7)
            {
                yield return new WaitForSeconds(0.05f);
            }

            if (www.isDone)
            {
                // The sprite covers the whole downloaded texture with its pivot at the bottom-left
                // corner, and preserveAspect keeps non-square icons undistorted.
                image.overrideSprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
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
}
