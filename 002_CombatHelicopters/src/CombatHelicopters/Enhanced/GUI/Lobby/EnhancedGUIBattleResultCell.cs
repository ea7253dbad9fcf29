/*
 * A result-table cell with three mutually exclusive layouts: up to three icons, one text, or up to
 * four texts. Each setter first calls Clear, which hides all three layout roots, then turns on
 * only the chosen one and fills it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable IDE1006
// ReSharper disable once InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUIBattleResultCell : MonoBehaviour
	{
		public TextMeshProUGUI label;

		public Image icon;

		[Space]

		public GameObject multiIconRoot;

		public Image multiIcon1;

		public Image multiIcon2;

		public Image multiIcon3;

		[Space]

		public GameObject singleTextRoot;

		public TextMeshProUGUI singleText;

		[Space]

		public GameObject multiTextRoot;

		public TextMeshProUGUI multiText1;

		public TextMeshProUGUI multiText2;

		public TextMeshProUGUI multiText3;

		public TextMeshProUGUI multiText4;

		/// <summary>
		/// Leaves the label and icon fields untouched; only the three layout roots are hidden.
		/// </summary>
		private void Clear()
		{
			multiIconRoot.SetActive(false);
			singleTextRoot.SetActive(false);
			multiTextRoot.SetActive(false);
		}

		public void SetMultiIcon(Sprite a, Sprite b, Sprite c)
		{
			Clear();

			multiIconRoot.SetActive(true);

			// A null sprite disables its Image, so an unused slot is not drawn as a plain coloured
			// rectangle.
			multiIcon1.enabled = a != null;
			multiIcon1.sprite = a;

			multiIcon2.enabled = b != null;
			multiIcon2.sprite = b;

			multiIcon3.enabled = c != null;
			multiIcon3.sprite = c;
		}

		public void SetSingleText(string text)
		{
			Clear();

			singleTextRoot.SetActive(true);
			singleText.text = text;
		}

		/// <summary>
		/// Null values become empty strings through the string overload; for example (3, null, 7,
		/// null) shows "3", "", "7", "".
		/// </summary>
		public void SetMultiText(int? a, int? b, int? c, int? d)
		{
			SetMultiText(a?.ToString(), b?.ToString(), c?.ToString(), d?.ToString());
		}

		/// <summary>
		/// d defaults to null, so three-value callers leave the fourth text blank.
		/// </summary>
		public void SetMultiText(string a, string b, string c, string d = null)
		{
			Clear();

			multiTextRoot.SetActive(true);
			multiText1.text = a ?? string.Empty;
			multiText2.text = b ?? string.Empty;
			multiText3.text = c ?? string.Empty;
			multiText4.text = d ?? string.Empty;
		}
	}
}
