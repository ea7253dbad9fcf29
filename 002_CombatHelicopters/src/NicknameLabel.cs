/*
 * Writes the player's nickname from the Photon launcher once at start, into a legacy Text and a
 * TextMeshPro label; when both exist, both are filled.
 */
using CombatHelicopters.Photon;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NicknameLabel : MonoBehaviour
{
    [SerializeField]
    Text Label;
    public TextMeshProUGUI LabelTMP;

    void Start()
    {
        // Without a launcher, the labels keep their existing text.
        if (PhotonLauncher.Instance == null)
        {
            return;
        }

        var launcher = PhotonLauncher.Instance;

        // An unassigned field falls back to a component on this object, and a label that is still
        // missing is skipped.
        var label = Label != null ? Label : GetComponent<Text>();
        if (label != null)
        {
            label.text = launcher.GetNickname();
        }

        var labelTMP = LabelTMP != null ? LabelTMP : GetComponent<TextMeshProUGUI>();
        if (labelTMP != null)
        {
            labelTMP.text = launcher.GetNickname();
        }
    }

}
